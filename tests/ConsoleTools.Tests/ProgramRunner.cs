using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace ConsoleTools.Tests
{
    /// <summary>
    /// Runs one of the built programs from its Main in its own Mono process, in a temp working
    /// folder, with CRESTRON_* and Mono's registry pointed inside that folder.
    /// </summary>
    public sealed class ProgramRunner : IDisposable
    {
        public string Dir { get; }
        public string Logs { get; }
        public Dictionary<string, string> Env { get; } = new Dictionary<string, string>();

        public ProgramRunner()
        {
            Dir = Path.Combine(Path.GetTempPath(), "ctt-" + Guid.NewGuid().ToString("N"));
            Logs = Path.Combine(Dir, "logs");
            Directory.CreateDirectory(Logs);
            Env["MONO_IOMAP"] = "all";
            Env["CRESTRON_LOG"] = Logs;
            Env["CRESTRON_LOGS"] = Logs;
            Env["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
        }

        public static string Built(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        public int Run(string exe, params string[] args)
        {
            var psi = new ProcessStartInfo("mono")
            {
                UseShellExecute = false,
                WorkingDirectory = Dir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var sb = new StringBuilder("\"" + Built(exe) + "\"");
            foreach (var a in args) sb.Append(" \"" + a + "\"");
            psi.Arguments = sb.ToString();
            foreach (var kv in Env) psi.EnvironmentVariables[kv.Key] = kv.Value;
            using (var p = Process.Start(psi))
            {
                p.OutputDataReceived += (s, e) => { };
                p.BeginOutputReadLine();
                Stderr = p.StandardError.ReadToEnd();
                if (!p.WaitForExit(240000)) { p.Kill(); throw new TimeoutException(exe); }
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public string Stderr { get; private set; }

        /// <summary>Sets a value under HKLM in Mono's file registry (values.xml of the key).</summary>
        public void SetMachineValue(string subKey, string name, object value)
        {
            string dir = Path.Combine(Dir, "registry", "LocalMachine", subKey.ToLowerInvariant().Replace('\\', '/'));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "values.xml");
            string old = File.Exists(file) ? File.ReadAllText(file).Replace("<values>", "").Replace("</values>", "") : "";
            string type = value is int ? "int" : "string";
            File.WriteAllText(file, "<values>" + old + "<value name=\"" + name + "\" type=\"" + type + "\">" + value + "</value></values>");
        }

        /// <summary>
        /// Lays a file the code names by a fixed Windows path (e.g. C:\inetpub\wwwroot\x). Mono looks such
        /// relative names up as one file name in the working folder for some calls and as folders for
        /// others, so the file is placed in the folder tree and the literal name links to it.
        /// </summary>
        public string LayWindowsFile(string winPath, string sourceFile = null, string text = null)
        {
            string tree = Path.Combine(Dir, winPath.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(tree));
            if (sourceFile != null) File.Copy(sourceFile, tree, true); else File.WriteAllText(tree, text ?? "");
            Shell("chmod", "+x", tree);
            Link(winPath.Replace('\\', '/'), winPath);
            return tree;
        }

        public void Link(string target, string linkName) => Shell("ln", "-sfn", target, Path.Combine(Dir, linkName));

        public string Literal(string winPath) => Path.Combine(Dir, winPath);

        // The literal names are asked of test/cat: with MONO_IOMAP in the test host, its own File calls
        // would read the backslashes as folders.
        public bool LiteralExists(string winPath) => Shell("test", "-e", Literal(winPath)) == 0;

        public string ReadLiteral(string winPath)
        {
            string text;
            Assert.Equal(0, Shell(out text, "cat", Literal(winPath)));
            return text;
        }

        public static int Shell(string cmd, params string[] args) => Shell(out _, cmd, args);

        static int Shell(out string output, string cmd, params string[] args)
        {
            var sb = new StringBuilder();
            foreach (var a in args) sb.Append(" \"" + a + "\"");
            using (var p = Process.Start(new ProcessStartInfo(cmd, sb.ToString()) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public string Log(string name)
        {
            string path = Path.Combine(Logs, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
