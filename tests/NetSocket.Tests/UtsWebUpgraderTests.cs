using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Crestron.Net.Socket;
using Microsoft.Win32;
using Xunit;

namespace NetSocket.Tests
{
    /// <summary>
    /// Runs UtsWebUpgrader.exe from its start. The IPC port 49353 is fixed by the program, so all
    /// tests that use it stay in this class.
    /// </summary>
    public class UtsWebUpgraderTests : IDisposable
    {
        const int Digital = 0x21, Analog = 0x22, Serial = 0x43;
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "uwu" + Guid.NewGuid().ToString("N"));
        Process m_proc;

        static int Join(string enumName, string member)
        {
            Type t = Assembly.Load("UtsWebUpgrader").GetType("UtsWebUpgrader." + enumName);
            return (int)Enum.Parse(t, member);
        }

        string Dir(string name)
        {
            string d = Path.Combine(m_dir, name);
            Directory.CreateDirectory(d);
            return d;
        }

        Process Start(params string[] args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(UtsWebUpgraderTests).Assembly.Location), "UtsWebUpgrader.exe");
            var psi = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["CRESTRON_SETTINGS"] = Dir("settings");
            psi.EnvironmentVariables["CRESTRON_LOG"] = Dir("log");
            psi.EnvironmentVariables["CRESTRON_FIRMWARE"] = Dir("firmware");
            psi.EnvironmentVariables["CRESTRON_USB_UPDATE"] = Dir("usb");
            psi.EnvironmentVariables["CRESTRON_FIRMWARE_UPDATE"] = Dir("fwupdate");
            m_proc = Process.Start(psi);
            return m_proc;
        }

        int ExitCode(int ms = 60000)
        {
            Assert.True(m_proc.WaitForExit(ms), "program did not exit");
            // The exit status keeps only the low byte on this system.
            return m_proc.ExitCode;
        }

        public void Dispose()
        {
            if (m_proc != null && !m_proc.HasExited)
                m_proc.Kill();
            if (Environment.GetEnvironmentVariable("KEEP_TEST_DIRS") == null)
                try { Directory.Delete(m_dir, true); } catch { }
        }

        [Fact]
        public void ParseErrorExits2000()
        {
            Start("-t=MS", "x", "-v");
            Assert.Equal(2000 & 0xFF, ExitCode());
        }

        [Fact]
        public void TwoArgumentsOnlyFetchPacksFile()
        {
            using (WebServer web = new WebServer())
            {
                web.Files["/dev/packs.xml"] = Encoding.UTF8.GetBytes("<packs/>");
                File.WriteAllText(Path.Combine(Dir("settings"), "console.ini"), "[Security]\r\nInternalUpgradeServerURL=" + web.Url + "dev\r\n");
                Start("UC-ENGINE", "packs");
                Assert.Equal(0, ExitCode());
                Assert.Equal("<packs/>", File.ReadAllText(Path.Combine(Dir("usb"), "packs.xml")));
            }
        }

        [Fact]
        public void OnlineUpdateDownloadsChangedPacksAndStartsUpdate()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string regPath = @"SOFTWARE\Wow6432Node\Crestron Electronics Inc.\Packs\";
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(regPath + "C" + tag)) k.SetValue("Version", "3.0");
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(regPath + "D" + tag)) k.SetValue("Version", "4.0");
            try
            {
                using (WebServer web = new WebServer())
                using (Firmware fw = new Firmware((int)TcpPort.IPC_Update))
                {
                    string Pack(string name, string ver, string file) =>
                        "<pack id='1' name='" + name + "' target='t'><properties><file>" + file + "</file><version>" + ver + "</version></properties></pack>";
                    web.Files["/dev/packs.xml"] = Encoding.UTF8.GetBytes("<packs>" + Pack("A" + tag, "1.0", "a.bin") + Pack("B" + tag, "2.0", "b.bin") +
                        Pack("C" + tag, "3.1", "c.bin") + Pack("D" + tag, "4.0", "d.bin") + "</packs>");
                    web.Files["/dev/b.bin"] = Enumerable.Repeat((byte)'b', 3000000).ToArray();
                    web.Files["/dev/c.bin"] = Encoding.ASCII.GetBytes("cc");
                    File.WriteAllText(Path.Combine(Dir("settings"), "console.ini"), "[Security]\r\nInternalUpgradeServerURL=" + web.Url + "dev\r\n");

                    Start("UC-ENGINE");
                    Assert.Equal("MSI", fw.Next(Serial, Join("Serial", "Update_Ver_Query")).Item3);
                    fw.Client.SendSerial(Join("Serial", "Update_Ver_Response_Msi"), "MSI,A" + tag + ",t,1.0,B" + tag + ",t,1.9,END", 0);

                    Assert.Equal("ONLINE", fw.Next(Serial, Join("Serial", "Update_Start"), 60000).Item3);
                    int current = Join("Analog", "Update_Current_Num");
                    List<int> progress;
                    lock (fw.All) progress = fw.All.Where(j => j.Item1 == Analog && j.Item2 == current).Select(j => int.Parse(j.Item3)).ToList();
                    Assert.Contains(100, progress);
                    Assert.True(progress.Count > 3);
                    Assert.Equal(3000000, new FileInfo(Path.Combine(Dir("usb"), "b.bin")).Length);
                    Assert.Equal("cc", File.ReadAllText(Path.Combine(Dir("usb"), "c.bin")));
                    Assert.DoesNotContain("/dev/a.bin", web.Requests);
                    Assert.DoesNotContain("/dev/d.bin", web.Requests);

                    fw.Client.SendSerial(Join("Serial", "Update_Start_Response"), "0", 0);
                    Assert.Equal(0, ExitCode());
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(regPath + "C" + tag, false);
                Registry.LocalMachine.DeleteSubKey(regPath + "D" + tag, false);
            }
        }

        [Theory]
        [InlineData(true, false, 0)]
        [InlineData(false, false, 1000 & 0xFF)]
        [InlineData(true, true, 1000 & 0xFF)]
        public void VerifyChecksFinishFileOnReconnect(bool finished, bool failed, int exit)
        {
            using (Firmware fw = new Firmware((int)TcpPort.IPC_Update))
            {
                Start("-t=MS", "-f=packs.xml", "-v");
                fw.Next(Serial, Join("Serial", "Update_Ver_Query"));
                // The firmware finishes (or not) and restarts: the program reconnects and checks
                // the result files. The program empties the folder at start, so they are written now.
                if (finished)
                    File.WriteAllText(Path.Combine(Dir("fwupdate"), "finish.dat"), "");
                if (failed)
                    File.WriteAllText(Path.Combine(Dir("fwupdate"), "fail.dat"), "");
                fw.Client.Dispose();
                Assert.Equal(exit, ExitCode());
                Assert.True(fw.Connects >= 2);
            }
        }
    }
}
