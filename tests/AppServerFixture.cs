using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using KNmProarBD;

namespace Tests
{
    // Starts the stand-in app server (stubs/AppServer) with mono on a free port, and stops it.
    public class AppServerFixture : IDisposable
    {
        static readonly string Exe = typeof(AppServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(a => a.Key == "AppServer").Value;
        public readonly string Address;
        Process server;

        public AppServerFixture()
        {
            // Binding to port 0 lets the system pick a free port. The listener is then stopped so
            // the server process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public void Start()
        {
            server = Process.Start(new ProcessStartInfo("mono", Exe + " " + Address.Split(':')[1]) { RedirectStandardOutput = true });
            // Reading this first output line blocks until the server has finished its warm-up
            // session, so no client connects before it is ready.
            Assert.StartsWith("listening", server.StandardOutput.ReadLine());
        }

        public void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose() => Stop();

        public KNmProar Connect()
        {
            var client = new KNmProar();
            client.Set_Appserver(Address, "KNmProarWCF");
            return client;
        }

        public KNmProar Login(string user = "ANA")
        {
            var client = Connect();
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "clave" }, out _, out _));
            return client;
        }
    }
}
