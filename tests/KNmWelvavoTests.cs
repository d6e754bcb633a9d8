using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmWelvavoBD.Tests
{
    public class KNmWelvavoTests
    {
        static object[] Rows(KNmWelvavo gateway, params object[] sqlAndParameters)
        {
            object dataOut;
            string error;
            Assert.NotEqual(-1, gateway.EjecutarSQL(sqlAndParameters, out dataOut, out error));
            return (object[])dataOut;
        }

        /// <summary>
        /// Keeps the server busy for some seconds on another session, so that gateway's next call,
        /// which waits one second for an answer, times out after the server has taken it.
        /// </summary>
        static Task BusyServer(AppServerProcess server, KNmWelvavo gateway)
        {
            ((IContextChannel)typeof(KNmWelvavo).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gateway)).OperationTimeout = TimeSpan.FromSeconds(1);
            // Only gateway's channel got the one-second timeout; this second gateway keeps the
            // default, so the long query itself is not cut off.
            KNmWelvavo other = server.Connect();
            Task busy = Task.Run(() => Rows(other, "WITH RECURSIVE C(X) AS (SELECT 1 UNION ALL SELECT X + 1 FROM C WHERE X < 25000000) SELECT COUNT(*) FROM C"));
            // The pause lets the long query take the lock before the caller sends the call that is
            // meant to time out.
            Thread.Sleep(500);
            return busy;
        }

        [Fact]
        public void CallsThatFailBeforeReachingTheServerNameTheExceptionType()
        {
            KNmWelvavo gateway = new KNmWelvavo();
            // Before Set_Appserver the gateway has no channel, and the resulting
            // NullReferenceException is expected wrapped in a COMException whose message begins
            // with the type name.
            COMException beforeSetAppserver = Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
            Assert.StartsWith("System.NullReferenceException", beforeSetAppserver.Message);
            // A string where an object array is needed fails with InvalidCastException; no server
            // is running, so the failure happens locally.
            COMException notAnArray = Assert.Throws<COMException>(() => gateway.AS_DataRequest("P", "texto"));
            Assert.StartsWith("System.InvalidCastException", notAnArray.Message);
        }

        [Fact]
        public void ProgramLoginGivesTheUserBackOrTheServersError()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = new KNmWelvavo();
                gateway.Set_Appserver(server.Address, "KNmWelvavoWCF");
                object dataOut;
                string error;
                Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "otra" }, out dataOut, out error));
                Assert.Equal("Usuario o clave incorrectos", error);
                Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.Equal("ana", ((object[])dataOut)[0]);
            }
        }

        [Fact]
        public void ProgramLoginWhenTheServerHasGoneGivesZeroAndTheExceptionText()
        {
            KNmWelvavo gateway;
            using (AppServerProcess server = new AppServerProcess())
                gateway = server.Connect();
            object dataOut;
            string error;
            // With no server, the gateway is expected to return 0, put 0 in dataOut and put the
            // exception text in error rather than throw.
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerFaultReachesTheCallerAsComException()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect("otra");
                Assert.Equal("Debe iniciar sesión", Assert.Throws<COMException>(() => gateway.BuscarFechaServidor()).Message);
            }
        }

        [Fact]
        public void EjecutarSQLRunsStatementsAndReportsErrors()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect();
                Rows(gateway, "CREATE TABLE T (ID INTEGER, NOMBRE TEXT)");
                Rows(gateway, "INSERT INTO T VALUES (1, @p1)", "uno");
                Assert.Equal(new object[] { "1\tuno" }, Rows(gateway, "SELECT * FROM T"));
                object dataOut;
                string error;
                Assert.Equal(-1, gateway.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out dataOut, out error));
                Assert.Contains("NADA", error);
                Task busy = BusyServer(server, gateway);
                // The insert reaches the server, but the client stops waiting after one second.
                Assert.Throws<COMException>(() => Rows(gateway, "INSERT INTO T VALUES (2, 'dos')"));
                busy.Wait();
                // Rows 1 and 2 make a count of 2, so the timed-out insert ran exactly once and was
                // not resent.
                Assert.Equal(new object[] { "2" }, Rows(gateway, "SELECT COUNT(*) FROM T"));
            }
        }

        [Fact]
        public void ApplyUpdatesGivesDBNullOrCountsFailedRows()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect();
                Rows(gateway, "CREATE TABLE T (ID INTEGER PRIMARY KEY, NOMBRE TEXT)");
                object ownerData = null;
                int errorCount;
                Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("T", "ID\tNOMBRE\n1\tuno\n2\tdos", -1, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                Assert.Equal(new object[] { "1\tuno", "2\tdos" }, Rows(gateway, "SELECT * FROM T"));
                // Row 2 breaks the primary key and row 3 goes in, so the failure text comes back
                // as a string with one error counted.
                Assert.IsType<string>(gateway.AS_ApplyUpdates("T", "ID\tNOMBRE\n2\totra\n3\ttres", -1, out errorCount, ref ownerData));
                Assert.Equal(1, errorCount);
                Task busy = BusyServer(server, gateway);
                Assert.Throws<COMException>(() => gateway.AS_ApplyUpdates("T", "ID\tNOMBRE\n4\tcuatro", -1, out errorCount, ref ownerData));
                busy.Wait();
                // Rows 1, 2, 3 and the timed-out row 4 make 4, so that update also landed once.
                Assert.Equal(new object[] { "4" }, Rows(gateway, "SELECT COUNT(*) FROM T"));
            }
        }

        [Fact]
        public void GetRecordsHonoursCountAndHandsParamsBackEmpty()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect();
                Rows(gateway, "CREATE TABLE T (ID INTEGER, NOMBRE TEXT)");
                Rows(gateway, "INSERT INTO T VALUES (1, 'uno'), (2, 'dos')");
                object ownerData = null;
                // Whatever is passed in, Params is expected to read "" after each call.
                object parameters = DBNull.Value;
                int recsOut;
                Assert.Equal("ID\tNOMBRE\n1\tuno", gateway.AS_GetRecords("T", 1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(1, recsOut);
                Assert.Equal("", parameters);
                parameters = 2;
                // The value 2 binds as @p1, so only the row with ID 2 comes back, under a header
                // naming the single selected column.
                Assert.Equal("NOMBRE\ndos", gateway.AS_GetRecords("T", -1, out recsOut, 0, "SELECT NOMBRE FROM T WHERE ID = @p1", ref parameters, ref ownerData));
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void ProviderCallsAnswerFromTheServersData()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect();
                Rows(gateway, "CREATE TABLE T (ID INTEGER, NOMBRE TEXT)");
                object ownerData = null;
                object parameters = "uno";
                gateway.AS_Execute("T", "INSERT INTO T VALUES (1, @p1)", ref parameters, ref ownerData);
                Assert.Equal(new object[] { "1\tuno" }, Rows(gateway, "SELECT * FROM T"));
                Assert.Equal("RMT\nSALIDAS\nT", gateway.AS_GetProviderNames());
                Assert.Equal("ID\tNOMBRE", gateway.AS_GetParams("T", ref ownerData));
                // RowRequest matches Row against the table's first column, which is ID here.
                Assert.Equal("ID\tNOMBRE\n1\tuno", gateway.AS_RowRequest("T", 1, 0, ref ownerData));
                Assert.Equal("uno", gateway.AS_DataRequest("T", new object[] { "SELECT NOMBRE FROM T WHERE ID = @p1", 1 }));
            }
        }

        [Fact]
        public void GenericSendsDBNullAsAnEmptyString()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                object dataOut;
                // Generic echoes its input, so a DBNull sent is expected back as a one-element
                // array holding an empty string.
                Assert.Equal(1, server.Connect().Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            using (AppServerProcess server = new AppServerProcess())
                Assert.InRange(server.Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsProgramUserAndCompany()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect();
                // The company is kept on this session's service object and written with each
                // SALIDAS row.
                gateway.AsignaEmpresa(new object[] { "EMP1" });
                gateway.ActualizarSalidas("NOM001");
                Assert.Equal(new object[] { "NOM001\tana\tEMP1" }, Rows(gateway, "SELECT PROGRAMA, USUARIO, EMPRESA FROM SALIDAS"));
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesAPathForEachProgram()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                object dataOut;
                server.Connect().BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "", "", out dataOut);
                object[] paths = (object[])dataOut;
                Assert.Equal(2, paths.Length);
                Assert.EndsWith("NOM002.exe", (string)paths[1]);
            }
        }

        [Fact]
        public void GenerarRMTStoresEachCallUnderANewId()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect();
                // Each id comes from last_insert_rowid, and the values are stored tab-joined, so 1
                // is stored as "1".
                int first = gateway.GenerarRMT(new object[] { "A", 1 });
                int second = gateway.GenerarRMT(new object[] { "B", 2 });
                Assert.NotEqual(first, second);
                Assert.Equal(new object[] { "A\t1" }, Rows(gateway, "SELECT DATOS FROM RMT WHERE ID = @p1", first));
            }
        }

        [Fact]
        public void DroppedConnectionLogsInAgainOrRaisesTheServersError()
        {
            // The server is killed while the gateway's channel is still open, and the next process
            // reuses the same address.
            AppServerProcess server = new AppServerProcess();
            KNmWelvavo gateway = server.Connect();
            server.Dispose();
            object ownerData = null;
            object parameters = DBNull.Value;
            int recsOut;
            // With the same password, the gateway is expected to log in again and repeat the call;
            // "RMT" plays no part because CommandText is given.
            using (server = new AppServerProcess("secreto", server.Address))
                Assert.Equal("X\n1", gateway.AS_GetRecords("RMT", -1, out recsOut, 0, "SELECT 1 AS X", ref parameters, ref ownerData));
            using (server = new AppServerProcess("nueva", server.Address))
                Assert.Equal("Usuario o clave incorrectos", Assert.Throws<COMException>(() => gateway.AS_GetRecords("RMT", -1, out recsOut, 0, "SELECT 1 AS X", ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            using (AppServerProcess server = new AppServerProcess())
            {
                KNmWelvavo gateway = server.Connect();
                // After Dispose, further calls are expected to fail with COMException.
                gateway.Dispose();
                Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
            }
        }
    }
}
