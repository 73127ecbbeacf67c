using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmSalmiBD;

namespace KNmSalmiBD.Tests
{
    /// <summary>The stand-in application server, run as its own process on a free loopback port.</summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// Binding port 0 lets the OS pick the port; it is chosen once and kept across Restart.
        /// </summary>
        public readonly int Port = FreePort();
        Process process;

        public Server() { Start(); }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Start()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " Salmi")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            // Blocks until the server prints its listening line, which comes after host.Open, so a
            // client never connects early.
            process.StandardOutput.ReadLine();
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            // Closing standard input ends the server's ReadLine, and the server then exits.
            process.StandardInput.Close();
            process.WaitForExit();
        }

        /// <summary>Creates KNmSalmi as a COM client would, points it at this server and logs in.</summary>
        public KNmSalmi Connect(string user = "ana")
        {
            var salmi = new KNmSalmi();
            salmi.Set_Appserver("localhost:" + Port, "Salmi");
            object dataOut;
            string error;
            // The login result is not checked, so a failed login still returns a client.
            salmi.ProgramLogin(new object[] { user }, out dataOut, out error);
            return salmi;
        }
    }
}
