using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using FlexInfoTool;
using Xunit;

namespace FlexInfoTool.Tests
{
    // GlobalVars holds the uploader window, so UploaderMetaData, UceTask, UC2DeviceInfo, VersionInfo
    // and the uploader window itself don't load on this runtime; these run the pieces they call.
    public class FinalZipTests
    {
        [Fact]
        public void ResultsFolderIsZippedWholeAndLogSetsLandUnderTheirFolder()
        {
            string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                string Results = Directory.CreateDirectory(Path.Combine(Root, "Results", "sub")).Parent.FullName;
                File.WriteAllText(Path.Combine(Results, "VersionInfo.json"), "{}");
                File.WriteAllText(Path.Combine(Results, "sub", "b.log"), "b");
                string Logs = Directory.CreateDirectory(Path.Combine(Root, "Logs")).FullName;
                File.WriteAllText(Path.Combine(Logs, "x.log"), "x");
                File.WriteAllText(Path.Combine(Logs, "y.txt"), "y");
                string FinalZip = Path.Combine(Root, "FlexInfo_Room_20240101-000000.zip");
                File.WriteAllText(FinalZip, "stale");

                var Z = new Zip();
                Z.ZipFromDirectory(Results, FinalZip);
                Z.AddFilesToZip(FinalZip, new List<FlexInfoTool.Logs>
                {
                    new FlexInfoTool.Logs { Source = Logs, IncludeDir = "Panel/", IncludeFile = "*.log" },
                    new FlexInfoTool.Logs { Source = Path.Combine(Root, "missing") }
                });

                using (var Archive = ZipFile.OpenRead(FinalZip))
                    Assert.Equal(new[] { "Panel/x.log", "VersionInfo.json", "sub/b.log" },
                        Archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n, StringComparer.Ordinal));

                Z.ZipFromDirectory(Path.Combine(Root, "missing"), FinalZip);
                Assert.False(File.Exists(FinalZip));
            }
            finally
            {
                Directory.Delete(Root, true);
            }
        }
    }

    public class UploaderTests
    {
        [Fact]
        public async System.Threading.Tasks.Task FileIsStreamedWholeInTheMultipartPostWithProgress()
        {
            byte[] Data = Enumerable.Range(0, 10000).Select(i => (byte)('a' + i % 26)).ToArray();
            string Received = null;
            var Progress = new UploadProgress();
            int LastPercent = -1;
            Progress.ProgressChanged += (s, e) => LastPercent = e.Percent;

            using (var Server = new TestHttpServer(ctx =>
            {
                using (var Reader = new StreamReader(ctx.Request.InputStream, Encoding.ASCII))
                    Received = Reader.ReadToEnd();
                return "FlexInfo.zip uploaded";
            }))
            using (var Client = new HttpClient())
            using (var Form = new MultipartFormDataContent())
            {
                // The uploader's own stream content (internal to the program).
                var ContentType = typeof(UploadProgress).Assembly.GetType("FlexInfoTool.ProgressableStreamContent", true);
                Form.Add((HttpContent)Activator.CreateInstance(ContentType, new MemoryStream(Data), Progress), "upfile", "FlexInfo.zip");
                Form.Add(new StringContent("1"), "operation");
                var Response = await Client.PostAsync(Server.Url + "/ucupld.php", Form);
                Assert.Contains("FlexInfo.zip", await Response.Content.ReadAsStringAsync());
            }

            Assert.Equal(Data.Length, Progress.Filesize);
            Assert.Equal(100, LastPercent);
            Assert.Contains("filename=FlexInfo.zip", Received);
            Assert.Contains(Encoding.ASCII.GetString(Data), Received);
        }
    }
}
