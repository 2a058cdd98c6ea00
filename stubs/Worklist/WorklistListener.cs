// Stand-in for the worklist listener of the imaging devices (SERVERPACSIQWL_IPListener and
// SERVERPACSIQWL_PortListener): over TCP it takes each request as one line, as the SDK's SendRequest
// sends it, keeps it as the file <id>.json in its folder, and acknowledges it with the id, one line.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Worklist
{
    public class WorklistListener : IDisposable
    {
        private readonly TcpListener listener;

        public WorklistListener(string ip, int port, string folder)
        {
            Folder = folder;
            listener = new TcpListener(IPAddress.Parse(ip), port);
            listener.Start();
            Listen();
        }

        /// <summary>Where the requests are kept.</summary>
        public string Folder { get; }

        private async void Listen()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true })
                {
                    try
                    {
                        var request = await reader.ReadLineAsync().ConfigureAwait(false);
                        if (string.IsNullOrEmpty(request))
                            continue;
                        var id = Guid.NewGuid().ToString("N");
                        Directory.CreateDirectory(Folder);
                        File.WriteAllText(Path.Combine(Folder, id + ".json"), request);
                        await writer.WriteLineAsync(id).ConfigureAwait(false);
                    }
                    catch (IOException) { }
                }
            }
        }

        public void Dispose() => listener.Stop();

        /// <summary>
        /// Listens at the SERVERPACSIQWL_IPListener and SERVERPACSIQWL_PortListener of the web
        /// application's Web.config (the argument), keeping the requests in Worklist under its
        /// DataFolder, until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = args[0] }, ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            var folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), settings["DataFolder"]?.Value ?? "App_Data", "Worklist");
            var ip = settings["SERVERPACSIQWL_IPListener"].Value;
            var port = int.Parse(settings["SERVERPACSIQWL_PortListener"].Value);
            using (new WorklistListener(ip, port, folder))
            {
                Console.WriteLine($"worklist listener stand-in on {ip}:{port}, requests kept in {folder}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
