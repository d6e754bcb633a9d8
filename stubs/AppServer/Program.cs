// Stand-in for the application server: hosts IKNmWelvavoWCF over net.tcp and keeps its data in an
// in-memory SQLite database. Where the contract says object it takes and gives a text packet: the
// column names on the first line, then a line per row, fields split by a tab, a NULL as empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using KNmWelvavoBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static string User, Password;
        public static SqliteConnection Db;

        public static void Main(string[] args)
        {
            User = args[1];
            Password = args[2];
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (PROGRAMA, USUARIO, EMPRESA, FECHA); CREATE TABLE RMT (ID INTEGER PRIMARY KEY, DATOS)", Db).ExecuteNonQuery();
            ServiceHost host = new ServiceHost(typeof(KNmWelvavoWCF));
            host.AddServiceEndpoint(typeof(IKNmWelvavoWCF), new NetTcpBinding(SecurityMode.None), args[0] + "KNmWelvavoWCF");
            host.Open();
            Console.WriteLine("Listening at " + args[0] + "KNmWelvavoWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class KNmWelvavoWCF : IKNmWelvavoWCF
    {
        string user, company;

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("Debe iniciar sesión");
        }

        static SqliteCommand Command(string sql, IEnumerable<object> values)
        {
            SqliteCommand command = new SqliteCommand(sql, Program.Db);
            int i = 0;
            foreach (object value in values)
                command.Parameters.AddWithValue("@p" + ++i, value);
            return command;
        }

        static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // A row's values joined by tabs, a NULL as empty.
        static string Fields(SqliteDataReader reader)
        {
            return string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(i => Text(reader[i])));
        }

        // Runs sql and gives a text packet of at most count rows (all when count is negative).
        static string Packet(string sql, IEnumerable<object> values, int count, out int rows)
        {
            lock (Program.Db)
                using (SqliteDataReader reader = Command(sql, values).ExecuteReader())
                {
                    StringBuilder packet = new StringBuilder(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
                    for (rows = 0; (count < 0 || rows < count) && reader.Read(); rows++)
                        packet.Append("\n").Append(Fields(reader));
                    return packet.ToString();
                }
        }

        static string Header(string table)
        {
            int rows;
            return Packet("SELECT * FROM \"" + table + "\"", new object[0], 0, out rows);
        }

        static int NonQuery(string sql, params object[] values)
        {
            lock (Program.Db)
                return Command(sql, values).ExecuteNonQuery();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Text(pDataIN[0]) == Program.User && Text(pDataIN[1]) == Program.Password)
            {
                user = Program.User;
                pDataOUT = new object[] { user, DateTime.Now };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Text(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            NonQuery("INSERT INTO SALIDAS VALUES (@p1, @p2, @p3, @p4)", pStCodProg, user, company, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            pDataOUT = pArrPrograma.Select(program => (object)Path.Combine(folder, Text(program) + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            lock (Program.Db)
            {
                NonQuery("INSERT INTO RMT (DATOS) VALUES (@p1)", string.Join("\t", pDataIN.Select(Text)));
                return Convert.ToInt32(new SqliteCommand("SELECT last_insert_rowid()", Program.Db).ExecuteScalar());
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                lock (Program.Db)
                    using (SqliteDataReader reader = Command(Text(pDataIN[0]), pDataIN.Skip(1)).ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                            return reader.RecordsAffected;
                        List<object> rows = new List<object>();
                        while (reader.Read())
                            rows.Add(Fields(reader));
                        pDataOUT = rows.ToArray();
                        return rows.Count;
                    }
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return -1;
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            int rows;
            return Packet("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0], -1, out rows).Substring("name\n".Length);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            return Packet(CommandText != "" ? CommandText : "SELECT * FROM \"" + ProviderName + "\"", Params, Count, out RecsOut);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            string[] lines = Text(Delta).Split('\n');
            string[] columns = lines[0].Split('\t');
            string sql = "INSERT INTO \"" + ProviderName + "\" (\"" + string.Join("\", \"", columns) + "\") VALUES ("
                + string.Join(", ", columns.Select((column, i) => "@p" + (i + 1))) + ")";
            List<string> failures = new List<string>();
            ErrorCount = 0;
            foreach (string line in lines.Skip(1))
            {
                if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                    break;
                try
                {
                    NonQuery(sql, line.Split('\t').Select(field => field == "" ? (object)DBNull.Value : field).ToArray());
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    failures.Add(ex.Message);
                }
            }
            return failures.Count == 0 ? null : string.Join("\n", failures);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Header(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            int rows;
            return Packet("SELECT * FROM \"" + ProviderName + "\" WHERE \"" + Header(ProviderName).Split('\t')[0] + "\" = @p1", new[] { Row }, -1, out rows);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            NonQuery(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            object value;
            lock (Program.Db)
                value = Command(Text(Data[0]), Data.Skip(1)).ExecuteScalar();
            return value is DBNull ? null : value;
        }
    }
}
