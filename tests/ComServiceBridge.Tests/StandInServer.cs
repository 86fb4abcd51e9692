using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ComServiceBridge.Tests
{
    // Runs stubs/AppServer with mono on a free loopback port for the tests.
    public sealed class StandInServer : IDisposable
    {
        Process process;

        public StandInServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public string Port { get; }

        public void Restart()
        {
            Dispose();
            Start();
        }

        void Start()
        {
            var binDirectory = new DirectoryInfo(AppContext.BaseDirectory).Parent;
            // From a base directory such as ComServiceBridge.Tests/bin/Debug/ plus the target
            // folder, binDirectory is Debug, and four more Parents reach the repository root,
            // giving stubs/AppServer/bin/Debug/net48/AppServer.exe.
            var exe = Path.Combine(binDirectory.Parent.Parent.Parent.Parent.FullName, "stubs/AppServer/bin", binDirectory.Name, "net48/AppServer.exe");
            process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {Port}") { RedirectStandardInput = true, RedirectStandardOutput = true } };
            var listening = new ManualResetEventSlim();
            process.OutputDataReceived += (sender, e) => { if (e.Data?.StartsWith("Listening") == true) listening.Set(); };
            process.Start();
            process.BeginOutputReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("The stand-in server did not start");
        }

        public void Dispose()
        {
            // Waiting for exit means Restart starts the next process only after this one has
            // released the port.
            process.Kill();
            process.WaitForExit();
        }
    }
}
