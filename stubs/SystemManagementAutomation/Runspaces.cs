// Stands in for the PowerShell hosting API (System.Management.Automation): the members a caller
// uses to run a script text through a pipeline. The script runs in the PowerShell program
// ("pwsh", or the one named by PWSH_PATH); without one, Invoke throws.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly object m_value;

        public PSObject(object value)
        {
            m_value = value;
        }

        public override string ToString()
        {
            return m_value == null ? string.Empty : m_value.ToString();
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    public class Runspace : IDisposable
    {
        public void Open() { }

        public void Close() { }

        public void Dispose() { }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }
    }

    public class CommandCollection
    {
        internal readonly List<string> Items = new List<string>();

        public void AddScript(string scriptContents)
        {
            Items.Add("& {" + scriptContents + "}");
        }

        public void Add(string command)
        {
            Items.Add(command);
        }
    }

    public class Pipeline
    {
        public CommandCollection Commands { get; } = new CommandCollection();

        /// <summary>
        /// Runs the commands piped into each other and returns the output as one object.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            string exe = Environment.GetEnvironmentVariable("PWSH_PATH");
            ProcessStartInfo psi = new ProcessStartInfo(string.IsNullOrEmpty(exe) ? "pwsh" : exe, "-NoProfile -NonInteractive -Command -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.WriteLine(string.Join(" | ", Commands.Items));
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return new Collection<PSObject> { new PSObject(output) };
            }
        }
    }
}
