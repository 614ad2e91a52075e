using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ConsoleTools.Tests
{
    /// <summary>005 ManifestFileDownloader against an HTTP server on 127.0.0.1.</summary>
    public class ManifestFileDownloaderTests
    {
        const string WwwRoot = @"c:\inetpub\wwwroot";

        [Fact]
        public void CleansUnlistedFiles_AndDownloadsListedFile()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var requests = new List<string>();
            using (var http = new HttpListener())
            using (var r = new ProgramRunner())
            {
                http.Prefixes.Add("http://127.0.0.1:" + port + "/pkg/");
                http.Start();
                var server = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var ctx = http.GetContext();
                            lock (requests) requests.Add(ctx.Request.Url.AbsolutePath);
                            byte[] body = Encoding.ASCII.GetBytes("firmware " + ctx.Request.Url.AbsolutePath);
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch { }
                }) { IsBackground = true };
                server.Start();

                r.SetMachineValue(@"SOFTWARE\Crestron Electronics Inc.\UTS", "PackageUpdateURL", "http://127.0.0.1:" + port + "/pkg/");
                string root = Path.Combine(r.Dir, "c:", "inetpub", "wwwroot");
                Directory.CreateDirectory(Path.Combine(root, "temp"));
                File.WriteAllText(Path.Combine(root, "ccsupdate.txt"),
                    "[{\"DeviceModel\":\"TSW-*60\",\"filesToUpdate\":[{\"FileUrl\":\"https://pc/tsw.puf\",\"FileHashUrl\":\"https://pc/TSW-x60_version.txt\",\"FileType\":\"firmware\"}]}]");
                foreach (var f in new[] { "old.puf", "old.bin", "OLD_version.txt", "temp/partial.puf" })
                    File.WriteAllText(Path.Combine(root, f), "x");
                // Mono takes these Windows names as one name for some calls and as folders for others:
                // link each name the run uses to its folder path.
                r.Link("c:/inetpub/wwwroot", WwwRoot);
                r.Link("c:/inetpub/wwwroot/temp", WwwRoot + @"\temp");
                r.Link("c:/inetpub/wwwroot/temp/tsw.puf", WwwRoot + @"\temp\tsw.puf");

                Assert.Equal(0, r.Run("ManifestFileDownloader.exe"));

                Assert.False(File.Exists(Path.Combine(root, "old.puf")));
                Assert.False(File.Exists(Path.Combine(root, "old.bin")));
                Assert.False(File.Exists(Path.Combine(root, "OLD_version.txt")));
                Assert.False(File.Exists(Path.Combine(root, "temp", "partial.puf")));
                Assert.Equal(new[] { "/pkg/tsw.puf" }, requests.ToArray());
                Assert.Equal("firmware /pkg/tsw.puf", r.ReadLiteral(WwwRoot + @"\tsw.puf"));
                Assert.Contains("File Download Path is http://127.0.0.1:" + port + "/pkg/", File.ReadAllText(Path.Combine(r.Logs, "ManifestUpdater.log")));
                http.Stop();
            }
        }
    }
}
