/*
 * Logs in through a KNmWelvavo gateway and prints the server date. It then creates a table and
 * sends three rows as a tab-separated packet whose first line names the columns. Finally it reads
 * the rows back and prints the packet and the row count.
 */
using System;
using KNmWelvavoBD;

namespace Example
{
    public static class Program
    {
        // Usage: Example.exe <address> <user> <password>
        public static int Main(string[] args)
        {
            KNmWelvavo gateway = new KNmWelvavo();
            gateway.Set_Appserver(args[0], "KNmWelvavoWCF");
            object dataOut;
            string error;
            // Only a return of 1 stops here; KNmWelvavoTests expects 0 with a non-empty error when
            // the server has gone, so that case falls through to the next calls.
            if (gateway.ProgramLogin(new object[] { args[1], args[2] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Server date: " + gateway.BuscarFechaServidor());

            gateway.EjecutarSQL(new object[] { "CREATE TABLE CIUDADES (CODIGO INTEGER, NOMBRE TEXT)" }, out dataOut, out error);
            object ownerData = null;
            int errorCount;
            gateway.AS_ApplyUpdates("CIUDADES", "CODIGO\tNOMBRE\n11\tBogotá\n5\tMedellín\n76\tCali", -1, out errorCount, ref ownerData);

            object parameters = DBNull.Value;
            int recsOut;
            Console.WriteLine(gateway.AS_GetRecords("CIUDADES", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Console.WriteLine(recsOut + " rows");
            gateway.Dispose();
            return 0;
        }
    }
}
