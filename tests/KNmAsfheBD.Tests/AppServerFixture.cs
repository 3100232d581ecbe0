using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmAsfheBD.Tests
{
    /// <summary>
    /// Runs the built stand-in server under mono on a free loopback port with one provider, for
    /// as long as the tests run.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public const string Provider = "EMPLEADOS";
        public readonly string Port = PuertoLibre();
        private readonly string exe;
        private Process server;

        public AppServerFixture()
        {
            // The tests run from tests/KNmAsfheBD.Tests/bin/<configuration>/net10.0/.
            DirectoryInfo configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent;
            DirectoryInfo raiz = configuracion;
            while (!File.Exists(Path.Combine(raiz.FullName, "KNmAsfheBD.slnx")))
                raiz = raiz.Parent;
            exe = Path.Combine(raiz.FullName, "stubs", "AppServer", "bin", configuracion.Name, "net48", "AppServer.exe");
            Start();
        }

        public static string PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string puerto = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            return puerto;
        }

        private void Start()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono");
            info.ArgumentList.Add(exe);
            info.ArgumentList.Add(Port);
            info.ArgumentList.Add(Provider);
            info.RedirectStandardOutput = true;
            server = Process.Start(info);
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Ends the stand-in and starts it again on the same port, so every open session is lost.
        /// </summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
