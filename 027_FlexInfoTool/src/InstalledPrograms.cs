/*
 * Builds a JSON list of installed programs from the Uninstall registry keys and writes it to
 * Windows-InstalledPrograms.txt in the results folder. GetInstalledPrograms reads the 64-bit
 * machine key, the WOW6432Node machine key and the current-user key on a worker thread. It merges
 * the three lists and passes them to CreateFile, while the calling thread advances the progress
 * bar for up to about 30 seconds. Each reader returns null when its key cannot be opened, and the
 * caller replaces null with an empty list. ProgramHeaders is the serialized shape of one entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace FlexInfoTool
{
    public class InstalledPrograms
    {
        GlobalVars GV = GlobalVars.Instance;
        ProgressInfo Progress;
        ErrorLogger ErrorLog;

        public InstalledPrograms() { }
        /// <summary>
        /// GetInstalledPrograms needs this constructor, because the parameterless one leaves
        /// Progress and ErrorLog null.
        /// </summary>
        public InstalledPrograms(ProgressInfo Progress, ErrorLogger ErrorLog)
        {
            this.Progress = Progress;
            this.ErrorLog = ErrorLog;
        }

        public void GetInstalledPrograms()
        {
            Progress.Increment = 0;
            Progress.Value = 0;
            // 300 ticks of 100 ms is about 30 seconds.
            Progress.Max = 300;
            string FileName = Path.Combine(GV.ResultsLocation, "Windows-InstalledPrograms.txt");

            Thread ProgramsList = new Thread(() =>
            {
                // The null coalescing keeps the query below and the Concat calls from failing when
                // a key is absent.
                List<ProgramHeaders> _regListHKCU = GetHkcu() ?? new List<ProgramHeaders>();
                List<ProgramHeaders> _regListHKLMWow = GetHklmWow() ?? new List<ProgramHeaders>();

                // Keeps each 64-bit machine entry that Contains does not find in the WOW or
                // current-user lists.
                var _regListHKLM = (from rec in GetHklm() ?? new List<ProgramHeaders>()
                                    where !(from rec64 in _regListHKLMWow select rec64).Contains(rec)
                                    where !(from rec64 in _regListHKCU select rec64).Contains(rec)
                                    select rec).ToList();

                List<ProgramHeaders> _regList = new List<ProgramHeaders>();

                foreach (ProgramHeaders _reg in _regListHKLM)
                    _regList.Add(_reg);

                // The final order is 64-bit machine entries, then WOW entries, then current-user
                // entries; for example, 120, 80 and 5 entries give a 205-entry file when the query
                // removes none.
                List<ProgramHeaders> AllRegItems = _regListHKLM.Concat(_regListHKLMWow)
                                                               .Concat(_regListHKCU)
                                                               .ToList();

                //write to file
                CreateFile(AllRegItems, FileName);
            });
            ProgramsList.Start();

            // The loop needs both the thread finished and the file on disk; if CreateFile logs an
            // error instead of writing, the loop keeps ticking until the timeout branch.
            while (ProgramsList.IsAlive || !File.Exists(FileName))
            {
                Progress.Increment += 1;
                Progress.Value = Progress.Increment;
                Thread.Sleep(100);

                // On timeout the method logs and returns; the worker thread is not aborted.
                if (Progress.Value == Progress.Max)
                {
                    ErrorLog.Add(new Exception("Windows Installed Programs Report Error"), "Windows Installed Programs Report timedout occurred for unknown reason");
                    Progress.LabelText = "Windows Installed Programs Report Timeout Occurred";
                    return;
                }
            }
            Progress.Value = Progress.Max;
            Progress.LabelText = "Windows Installed Programs Report Complete";
            Thread.Sleep(1000);
        }

        private void CreateFile(List<ProgramHeaders> ProgramList, string FileName)
        {
            try
            {
                if (File.Exists(FileName))
                    File.Delete(FileName);

                using (StreamWriter File = System.IO.File.CreateText(FileName))
                {
                    // Indented JSON writes one object per program, using the keys set by the
                    // JsonProperty attributes.
                    var json = JsonConvert.SerializeObject(ProgramList, Newtonsoft.Json.Formatting.Indented);
                    File.WriteLine(json);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the worker thread ends normally with no
                // file written.
                ErrorLog.Add(e, "UC-Engine Error");
            }
        }

        /// <summary>
        /// This data reflects a common registry entry for version details
        /// </summary>
        /// <returns></returns>
        private static List<ProgramHeaders> GetHklm()
        {
            // Stays null when the Uninstall key cannot be opened, or when an exception occurs
            // before the list is created.
            List<ProgramHeaders> _results = null;

            try
            {
                string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                // The explicit 64-bit view reads the native key even when the process runs as
                // 32-bit.
                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey openKey = rk.OpenSubKey(uninstallKey))
                    {
                        if (openKey != null)
                        {
                            _results = new List<ProgramHeaders>();
                            string[] skNames = openKey.GetSubKeyNames();
                            foreach (string skName in skNames)
                            {
                                // Each subkey is reopened by its full path from the base key, not
                                // from openKey.
                                using (RegistryKey sk = rk.OpenSubKey($@"{uninstallKey}\{skName}"))
                                {
                                    // Subkeys without a DisplayName value are skipped.
                                    if (sk != null && sk.GetValue("DisplayName") != null)
                                    {
                                        ProgramHeaders ProgHeaders = new ProgramHeaders();
                                        // Missing values become empty strings, so
                                        // NullValueHandling.Ignore never drops these four fields
                                        // from the JSON.
                                        ProgHeaders.DisplayName = sk.GetValue("DisplayName") == null ? string.Empty : sk.GetValue("DisplayName").ToString();
                                        ProgHeaders.DisplayVersion = sk.GetValue("DisplayVersion") == null ? string.Empty : sk.GetValue("DisplayVersion").ToString();
                                        ProgHeaders.Publisher = sk.GetValue("Publisher") == null ? string.Empty : sk.GetValue("Publisher").ToString();
                                        ProgHeaders.InstallDate = sk.GetValue("InstallDate") == null ? string.Empty : sk.GetValue("InstallDate").ToString();
                                        _results.Add(ProgHeaders);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors only go to the console, and whatever _results holds at that point is
                // returned: null, or a partial list if the failure came mid-loop.
                Console.WriteLine(ex.Message);
            }

            return _results;
        }

        /// <summary>
        /// This data reflects a common registry entry for version details
        /// </summary>
        /// <returns></returns>
        private static List<ProgramHeaders> GetHklmWow()
        {
            List<ProgramHeaders> _results = null;

            try
            {
                // Reads the WOW6432Node path through the 64-bit view, where 32-bit programs
                // register on 64-bit Windows.
                string uninstallKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey openKey = rk.OpenSubKey(uninstallKey))
                    {
                        if (openKey != null)
                        {
                            _results = new List<ProgramHeaders>();
                            string[] skNames = openKey.GetSubKeyNames();
                            foreach (string skName in skNames)
                            {
                                using (RegistryKey sk = rk.OpenSubKey($@"{uninstallKey}\{skName}"))
                                {
                                    if (sk != null && sk.GetValue("DisplayName") != null)
                                    {
                                        ProgramHeaders ProgHeaders = new ProgramHeaders();
                                        ProgHeaders.DisplayName = sk.GetValue("DisplayName") == null ? string.Empty : sk.GetValue("DisplayName").ToString();
                                        ProgHeaders.DisplayVersion = sk.GetValue("DisplayVersion") == null ? string.Empty : sk.GetValue("DisplayVersion").ToString();
                                        ProgHeaders.Publisher = sk.GetValue("Publisher") == null ? string.Empty : sk.GetValue("Publisher").ToString();
                                        ProgHeaders.InstallDate = sk.GetValue("InstallDate") == null ? string.Empty : sk.GetValue("InstallDate").ToString();
                                        _results.Add(ProgHeaders);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return _results;
        }

        /// <summary>
        /// This data reflects a common registry entry for version details
        /// </summary>
        /// <returns></returns>
        private static List<ProgramHeaders> GetHkcu()
        {
            List<ProgramHeaders> _results = null;

            try
            {
                string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                // The same scan under the current user's hive, which holds per-user installs.
                using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey openKey = rk.OpenSubKey(uninstallKey))
                    {
                        if (openKey != null)
                        {
                            _results = new List<ProgramHeaders>();
                            string[] skNames = openKey.GetSubKeyNames();
                            foreach (string skName in skNames)
                            {
                                using (RegistryKey sk = rk.OpenSubKey($@"{uninstallKey}\{skName}"))
                                {
                                    if (sk != null && sk.GetValue("DisplayName") != null)
                                    {
                                        ProgramHeaders ProgHeaders = new ProgramHeaders();
                                        ProgHeaders.DisplayName = sk.GetValue("DisplayName") == null ? string.Empty : sk.GetValue("DisplayName").ToString();
                                        ProgHeaders.DisplayVersion = sk.GetValue("DisplayVersion") == null ? string.Empty : sk.GetValue("DisplayVersion").ToString();
                                        ProgHeaders.Publisher = sk.GetValue("Publisher") == null ? string.Empty : sk.GetValue("Publisher").ToString();
                                        ProgHeaders.InstallDate = sk.GetValue("InstallDate") == null ? string.Empty : sk.GetValue("InstallDate").ToString();
                                        _results.Add(ProgHeaders);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return _results;
        }
    }

    /// <summary>
    /// One program row; each property is written under the JSON name in its attribute, for example
    /// DisplayVersion as "Version".
    /// </summary>
    [Serializable]
    public class ProgramHeaders
    {
        [JsonProperty("Display Name", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }
        [JsonProperty("Version", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayVersion { get; set; }
        [JsonProperty("Publisher", NullValueHandling = NullValueHandling.Ignore)]
        public string Publisher { get; set; }
        [JsonProperty("Install Date", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallDate { get; set; }
    }
}
