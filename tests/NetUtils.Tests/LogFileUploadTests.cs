using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace NetUtils.Tests
{
    public class LogFileUploadTests
    {
        private static int RunMain(params string[] args)
        {
            MethodInfo main = Assembly.Load("LogFileUpload").GetType("LogFileUpload.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void UploadsCommentAndLogWithProgress()
        {
            using (TempDir dir = new TempDir())
            using (TestServer server = new TestServer())
            {
                Environment.SetEnvironmentVariable("CRESTRON_SETTINGS", dir.Path);
                Environment.SetEnvironmentVariable("CRESTRON_LOG", dir.Path);
                File.WriteAllText(dir.File("comment.txt"), "it broke");
                File.WriteAllBytes(dir.File("logs.zip"), new byte[150000]);

                Assert.Equal(0, RunMain(server.Url + "upload", dir.File("comment.txt"), dir.File("logs.zip")));

                Assert.Equal(2, server.Requests.Count);
                string id = server.Requests[0].Url;
                Assert.StartsWith("/upload?id=", id);
                Assert.Equal(id, server.Requests[1].Url);
                Assert.Contains("it broke", Encoding.ASCII.GetString(server.Requests[0].Body));
                Assert.True(server.Requests[1].Body.Length > 150000);
                string ini = File.ReadAllText(dir.File("UtsUpdateScreen.ini"));
                Assert.Contains("[DISPLAY]", ini);
                Assert.Matches(@"UpdateCurrent=\d+", ini);
                Assert.Contains("successful", File.ReadAllText(dir.File("LogFileUpload.log")));
            }
        }

        [Fact]
        public void BadArgumentsExitMinusTwo()
        {
            Assert.Equal(-2, RunMain("http://127.0.0.1/x", "c.txt"));
            Assert.Equal(-2, RunMain("ftp://127.0.0.1/x", "c.txt", "l.zip"));
            Assert.Equal(-2, RunMain("http://127.0.0.1/x", "c.doc", "l.zip"));
            Assert.Equal(-2, RunMain("http://127.0.0.1/x", "c.txt", "l.tar"));
        }

        [Fact]
        public void RefusedConnectionExitsMinusOne()
        {
            using (TempDir dir = new TempDir())
            {
                File.WriteAllText(dir.File("comment.txt"), "x");
                File.WriteAllText(dir.File("logs.zip"), "x");
                Assert.Equal(-1, RunMain("http://127.0.0.1:" + TestServer.FreePort() + "/up", dir.File("comment.txt"), dir.File("logs.zip")));
            }
        }
    }
}
