using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UsbTools.Tests
{
    static class Tools
    {
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "usbtools-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs a built program under Mono (directly on Windows) and returns its exit code and output.</summary>
        public static (int Code, string Output) Run(Assembly program, string workDir, string[] env, params string[] args)
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            string exe = new Uri(program.CodeBase).LocalPath;
            string quoted = string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\""));
            var psi = new ProcessStartInfo(windows ? exe : "mono", windows ? quoted : "\"" + exe + "\" " + quoted)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            for (int i = 0; i + 1 < env.Length; i += 2)
                psi.EnvironmentVariables[env[i]] = env[i + 1];
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(exe); }
                return (p.ExitCode, output);
            }
        }

        /// <summary>Process exit codes keep only the low byte off Windows.</summary>
        public static int ExitCode(int code) => Environment.OSVersion.Platform == PlatformID.Win32NT ? code : code & 0xFF;

        public static object Call(Type type, string method, params object[] args)
        {
            MethodInfo m = type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return m.Invoke(null, args);
        }
    }
}
