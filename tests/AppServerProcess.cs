using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmWelvavoBD.Tests
{
    /// <summary>
    /// The stand-in application server, run as its own process on 127.0.0.1 with user "ana".
    /// </summary>
    public sealed class AppServerProcess : IDisposable
    {
        public readonly string Address;
        readonly Process process;

        public AppServerProcess(string password = "secreto", string address = null)
        {
            if (address == null)
            {
                // Binding port 0 makes the system choose a free port, which is read back from
                // LocalEndpoint and released for the server process to bind.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                address = "net.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
                listener.Stop();
            }
            Address = address;
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe") + "\" " + address + " ana " + password)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(start);
            // The server prints its listening line only after its host opens, so this read waits
            // until connections are accepted; null means the process ended first.
            if (process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("The stand-in server did not start at " + address);
        }

        /// <summary>
        /// A gateway connected to this server, logged in with the given password.
        /// </summary>
        public KNmWelvavo Connect(string password = "secreto")
        {
            KNmWelvavo gateway = new KNmWelvavo();
            gateway.Set_Appserver(Address, "KNmWelvavoWCF");
            object dataOut;
            string error;
            // The login result is ignored, so a test can build a gateway with a wrong password and
            // watch its later calls fail.
            gateway.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
            return gateway;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
