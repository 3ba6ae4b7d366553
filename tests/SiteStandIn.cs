// Starts the website stand-in (stubs/site/server.py) once on a free port and points the default
// proxy at it, then runs one site's job: list, select by keyword, import.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HouseClient.WebInfoImport;

namespace HouseClient.Tests
{
    public static class SiteStandIn
    {
        public static readonly Lazy<int> Port = new Lazy<int>(Start);

        private static int Start()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "site", "server.py")))
            {
                dir = dir.Parent;
            }
            var port = FreePort();
            var server = Process.Start(new ProcessStartInfo("python3", "server.py " + port)
            {
                WorkingDirectory = Path.Combine(dir.FullName, "stubs", "site"),
                RedirectStandardError = true,
            });
            // The server logs each request to stderr; read and drop it so the pipe never fills.
            server.ErrorDataReceived += (sender, e) => { };
            server.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Kill();
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            return port;
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static WebInfoImportBase LoadList(string key, string start = null)
        {
            _ = Port.Value;
            var import = ImportCreateManager.Create(key);
            if (start != null)
            {
                import.PostHelper.DownloadString(start);
            }
            import.LoadViewList();
            return import;
        }

        /// <summary>
        /// Selects the listings matching keyword from both lists and imports them all.
        /// </summary>
        public static HouseData ImportOne(WebInfoImportBase import, string keyword)
        {
            var data = import.ImportData;
            data.SelectList.AddRange(data.GetViewDataList(HouseDataType.Rent, keyword));
            data.SelectList.AddRange(data.GetViewDataList(HouseDataType.Sell, keyword));
            while (import.ImportNext())
            {
            }
            return data.SelectList.Single().HouseData;
        }
    }
}
