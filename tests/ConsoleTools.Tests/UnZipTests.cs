using System.IO;
using System.IO.Compression;
using Xunit;

namespace ConsoleTools.Tests
{
    /// <summary>034 UnZip.</summary>
    public class UnZipTests
    {
        [Fact]
        public void EmptiesDestinationThenExtracts()
        {
            using (var r = new ProgramRunner())
            {
                string src = Path.Combine(r.Dir, "src"), dest = Path.Combine(r.Dir, "dest"), zip = Path.Combine(r.Dir, "p.zip");
                Directory.CreateDirectory(Path.Combine(src, "sub"));
                File.WriteAllText(Path.Combine(src, "sub", "a.txt"), "A");
                ZipFile.CreateFromDirectory(src, zip);
                Directory.CreateDirectory(Path.Combine(dest, "old", "deeper"));
                File.WriteAllText(Path.Combine(dest, "old", "deeper", "x.txt"), "x");
                File.WriteAllText(Path.Combine(dest, "sub.txt"), "x");

                Assert.Equal(0, r.Run("UnZip.exe", zip, dest));
                Assert.Equal(new[] { Path.Combine(dest, "sub") }, Directory.GetFileSystemEntries(dest));
                Assert.Equal("A", File.ReadAllText(Path.Combine(dest, "sub", "a.txt")));
            }
        }

        [Fact]
        public void MissingArgumentOrSourceLeavesDestination()
        {
            using (var r = new ProgramRunner())
            {
                string dest = Path.Combine(r.Dir, "dest");
                Directory.CreateDirectory(dest);
                File.WriteAllText(Path.Combine(dest, "keep.txt"), "k");
                Assert.Equal(0, r.Run("UnZip.exe", dest));
                Assert.Equal(0, r.Run("UnZip.exe", Path.Combine(r.Dir, "none.zip"), dest));
                string log = r.Log("UnZip.log");
                Assert.Contains("Error: Args= 1", log);
                Assert.Contains("Non-existant source file", log);
                Assert.True(File.Exists(Path.Combine(dest, "keep.txt")));
            }
        }
    }
}
