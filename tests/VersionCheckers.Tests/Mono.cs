using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace VersionCheckers.Tests
{
    /// <summary>
    /// Runs a program of the tree under Mono as its own process, in a temp folder that holds the
    /// Windows paths the programs name: with MONO_IOMAP=all, "C:\Program Files\Crestron\CCS400\..."
    /// is the folder "C:/Program Files/Crestron/CCS400/..." below the current folder.
    /// </summary>
    sealed class Mono : IDisposable
    {
        public static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/', '\\')).Parent.Name;

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "verchk-" + Guid.NewGuid().ToString("N"));
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

        public Mono()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "logs"));
            Env["CRESTRON_LOG"] = Path.Combine(Dir, "logs");
            Env["CRESTRON_LOGS"] = Path.Combine(Dir, "logs");
        }

        /// <summary>The folder that C:\Program Files\Crestron\CCS400 names, created.</summary>
        public string Ccs400(string sub = "")
        {
            string path = Path.Combine(Dir, "C:", "Program Files", "Crestron", "CCS400", sub);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string Built(string project, string file)
        {
            return Path.Combine(Root, project, "bin", Configuration, "net48", file);
        }

        public string Log(string name)
        {
            return File.ReadAllText(Path.Combine(Dir, "logs", name));
        }

        /// <summary>
        /// Output is read to its end unless <paramref name="capture"/> is false, for a program that
        /// leaves a child running with its output.
        /// </summary>
        public (int Code, string Output) Run(string exe, string args = "", string workDir = null, bool capture = true)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = capture,
                RedirectStandardError = capture,
                WorkingDirectory = workDir ?? Dir,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var pair in Env)
            {
                info.EnvironmentVariables.Remove(pair.Key);
                if (pair.Value != null)
                {
                    info.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }
            using (var process = Process.Start(info))
            {
                var error = capture ? process.StandardError.ReadToEndAsync() : null;
                string output = capture ? process.StandardOutput.ReadToEnd() : string.Empty;
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(exe);
                }
                return (process.ExitCode, output + error?.Result);
            }
        }

        public void Dispose()
        {
            // rm, as names that hold backslashes are read as folders by the test's own File calls.
            Process.Start(new ProcessStartInfo("rm", "-rf \"" + Dir + "\"") { UseShellExecute = false }).WaitForExit();
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Directory.Build.props")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
