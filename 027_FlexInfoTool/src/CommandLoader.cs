/*
 * Holds a list of text commands loaded from JSON, either from an embedded resource or from a file,
 * and exposes it for data binding. Each time Cmd is set, Command expands brace groups in its text
 * into concrete sub-commands, so one entry such as 'get {1-3}' stands for several. CommandLoader
 * holds the commands, device list, description and notes, and raises PropertyChanged for the bound
 * properties. It sums the Timeout of enabled commands to give total and elapsed time. Load and
 * LoadResource replace the whole content and report errors in message boxes instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Text;
using System.IO;
using System.Linq;
using StringSearchOptions;

namespace FlexInfoTool
{
    public class Command
    {
        // Is used to generate Sublist when Cmd property is updated.
        private string _Cmd;
        public string Cmd
        {
            get { return _Cmd; }
            set
            {
                _Cmd = value;
                // Expansion runs on every assignment, including the one in the constructor; this
                // works because the Sublist field initializer runs before any constructor body.
                Sublist = GenerateSublist(new List<Command> { this });
            }
        }
        public bool Enabled { get; set; }
        public int Timeout { get; set; }

        [JsonIgnore]
        public bool HasSublist
        {
            // True when Cmd contains a brace group that produced at least one parsable value.
            get { return Sublist.Count > 0; }
        }

        /// <summary>
        /// Both shorter constructors default the timeout to 5000 and go through the full
        /// constructor, so Enabled starts true.
        /// </summary>
        public Command() : this(string.Empty, 5000) { }
        public Command(string Cmd) : this(Cmd, 5000) { }

        private List<Command> Sublist = new List<Command>();

        /// <summary>
        /// Timeout is set before Cmd because the Cmd setter builds sub-commands that copy the
        /// current Timeout; in the reverse order every sub-command would get 0.
        /// </summary>
        public Command(string Cmd, int Timeout)
        {
            this.Timeout = Timeout;
            this.Cmd = Cmd;
            this.Enabled = true;
        }

        public List<Command> GetSublist()
        {
            return Sublist;
        }

        /// <summary>
        /// Expands only the first brace group of each command. Commas separate items, and each item
        /// is a single value or a Start-End range. Every value is put back between the text left
        /// and right of the group, and the result is expanded again so later groups multiply out.
        /// E.g. 'set {1-2} x{5,7}' gives 'set 1 x5', 'set 1 x7', 'set 2 x5', 'set 2 x7'. A command
        /// without groups contributes nothing, so an empty return means no expansion.
        /// </summary>
        public static List<Command> GenerateSublist(List<Command> CmdList)
        {
            List<Command> NewCmdList = new List<Command>();

            foreach (Command cmd in CmdList)
            {
                System.Text.RegularExpressions.MatchCollection matches = SubListGroupRegex.Matches(cmd.Cmd);
                if (matches.Count > 0)
                {
                    System.Text.RegularExpressions.Match match = matches[0];

                    System.Text.RegularExpressions.MatchCollection matches_values = SubListGroupItemsRegex.Matches(match.Value.Replace(" ", ""));
                    // Each group decides on hex from its own text. Any '0x' or letter a-f switches
                    // all of that group's items to base 16 and the output to upper-case hex
                    // without a prefix; e.g. '{0x0A-0x0C}' gives A, B, C, and '{8-B}' gives 8, 9,
                    // A, B.
                    bool _IsHex = match.Value.ToLower().ContainsAny("0x", "a", "b", "c", "d", "e", "f");

                    // Left and Right are the text around the group and are reused unchanged for
                    // every value.
                    string Left = cmd.Cmd.Substring(0, match.Index);
                    string Right = cmd.Cmd.Substring(match.Index + match.Value.Length, cmd.Cmd.Length - (match.Index + match.Value.Length));

                    foreach (System.Text.RegularExpressions.Match m in matches_values)
                    {
                        // An item containing a hyphen is treated as a range. Both ends are
                        // inclusive, and Start greater than End yields nothing. An item like '-3'
                        // is read as a range with an empty start.
                        System.Text.RegularExpressions.Match r = SubListRangeRegex.Match(m.Value);

                        if (r.Success)
                        {
                            try
                            {
                                // Items that fail to parse are dropped by the empty catch without
                                // stopping the other items; this covers an empty range end, as in
                                // '{1-}' or '-3', and values beyond int.
                                int Start = System.Convert.ToInt32(r.Groups[1].Value, _IsHex == true ? 16 : 10);
                                int End = System.Convert.ToInt32(r.Groups[2].Value, _IsHex == true ? 16 : 10);

                                for (int v = Start; v <= End; v++)
                                {
                                    Command c = CreateSubCommand(Left, v, Right, _IsHex, cmd.Timeout);

                                    var SubcmdList = GenerateSublist(new List<Command> { c });
                                    if (SubcmdList.Count == 0)
                                        NewCmdList.Add(c);
                                    else
                                        foreach (Command SurCmd in SubcmdList)
                                            NewCmdList.Add(SurCmd);
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                int v = System.Convert.ToInt32(m.Value, _IsHex == true ? 16 : 10);
                                Command c = CreateSubCommand(Left, v, Right, _IsHex, cmd.Timeout);

                                var SubcmdList = GenerateSublist(new List<Command> { c });
                                if (SubcmdList.Count == 0)
                                    NewCmdList.Add(c);
                                else
                                    foreach (Command SurCmd in SubcmdList)
                                        NewCmdList.Add(SurCmd);
                            }
                            catch { }
                        }
                    }
                }
            }

            return NewCmdList;
        }

        /// <summary>
        /// Hex values are formatted with X: upper case, with no prefix and no padding, so 10
        /// becomes 'A'. The new Command expands its own text again in its constructor.
        /// </summary>
        public static Command CreateSubCommand(string Left, int Value, string Right, bool IsHex, int Timeout)
        {
            string Cs = string.Empty;

            if (IsHex)
                Cs = string.Format("{0}{1:X}{2}", Left, Value, Right);
            else
                Cs = string.Format("{0}{1}{2}", Left, Value, Right);

            return new Command(Cs, Timeout);
        }

        #region Regular Expressions
        /// <summary>
        /// A group is '{', then only hex digits, x, hyphens, commas and spaces, then '}'; braces
        /// holding any other character are left as plain text.
        /// </summary>
        private static System.Text.RegularExpressions.Regex SubListGroupRegex = new System.Text.RegularExpressions.Regex(@"({[-0-9A-Fa-fx, ]*})");
        /// <summary>
        /// Runs on the group text after spaces are removed, so each run between commas is one item.
        /// </summary>
        private static System.Text.RegularExpressions.Regex SubListGroupItemsRegex = new System.Text.RegularExpressions.Regex(@"([-0-9A-Fa-fx]+)");
        private static System.Text.RegularExpressions.Regex SubListRangeRegex = new System.Text.RegularExpressions.Regex(@"([0-9A-Fa-fx]*)-([0-9A-Fa-fx]*)");
        #endregion
    }

    public class CommandLoader : INotifyPropertyChanged
    {
        /// <summary>
        /// Starting with an empty delegate means the direct Invoke calls in the finally blocks
        /// always have a handler, even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        private ObservableCollection<Command> _CommandList = new ObservableCollection<Command>();
        /// <summary>
        /// The load methods clear and refill this same instance rather than assigning a new one, so
        /// bound views see the collection's own change events.
        /// </summary>
        public ObservableCollection<Command> CommandList {
            get { return _CommandList; }
            private set
            {
                _CommandList = value;
                RaisePropertyChanged(nameof(CommandList));
            }
        }

        private List<string> _DeviceList = new List<string>();
        /// <summary>
        /// A plain List: the Clear and Add calls in the load methods raise no change notification.
        /// </summary>
        public List<string> DeviceList
        {
            get { return _DeviceList; }
            private set
            {
                _DeviceList = value;
                RaisePropertyChanged(nameof(DeviceList));
            }
        }

        private string _Description = null;
        public string Description {
            get { return _Description; }
            set
            {
                _Description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        private string _Notes = null;
        public string Notes {
            get { return _Notes; }
            set
            {
                _Notes = value;
                RaisePropertyChanged(nameof(Notes));
            }
        }

        private bool? _Default = null;
        public bool? Default
        {
            get { return _Default; }
            private set
            {
                _Default = value;
                RaisePropertyChanged(nameof(Default));
            }
        }

        private bool _IsBuiltIn = false;
        /// <summary>
        /// Excluded from Serialize; set by whichever load method ran last.
        /// </summary>
        [JsonIgnore]
        public bool IsBuiltIn
        {
            get { return _IsBuiltIn; }
            set
            {
                _IsBuiltIn = value;
                RaisePropertyChanged(nameof(IsBuiltIn));
            }
        }

        [JsonIgnore]
        public bool HaveCommands
        {
            // HaveCommands and the totals are computed, so they raise no notification themselves;
            // the load methods raise one for HaveCommands explicitly.
            get { return TotalCommands > 0; }
        }

        [JsonIgnore]
        public int TotalCommands
        {
            get { return CommandList.Count; }
        }

        [JsonIgnore]
        public int TotalTime
        {
            // Counts each enabled entry once, not its expansions; e.g. timeouts 5000, 2000
            // (disabled) and 3000 give 8000.
            get {
                int t = 0;
                foreach (Command cmd in CommandList)
                {
                    if (cmd.Enabled)
                        t += cmd.Timeout;
                }
                return t;
            }
        }

        private string _CommandListPath;
        [JsonIgnore]
        public string CommandListPath
        {
            get { return _CommandListPath; }
            private set
            {
                _CommandListPath = value;
                RaisePropertyChanged(nameof(CommandListPath));
            }
        }

        public CommandLoader()
        {
            // A new loader starts with a single 'time' command, which the load methods clear.
            CommandList.Add(new Command("time"));
        }

        /// <summary>
        /// Reads a JSON list embedded under the given manifest name. An unknown name makes
        /// GetManifestResourceStream return null, so CopyTo throws and the message box shows the
        /// exception.
        /// </summary>
        public void LoadResource(string ResourcePath) {
            try
            {
                Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourcePath);
                MemoryStream memStream = new MemoryStream();
                strm.CopyTo(memStream);
                byte[] bytes = memStream.ToArray();
                // Encoding.ASCII turns any non-ASCII byte into '?' before parsing.
                string Json = Encoding.ASCII.GetString(bytes);

                // Clearing happens before parsing, so malformed JSON leaves both lists empty.
                CommandList.Clear();
                DeviceList.Clear();

                JObject Instance = JObject.Parse(Json);
                IsBuiltIn = true;
                // Keeps only the part of the manifest name after the command list prefix.
                CommandListPath = ResourcePath.Replace("FlexInfoTool.Command_Lists.", "");

                // Unlike Load, a missing Description leaves the previous value in place.
                if (Instance["Description"] != null)
                    Description = Instance["Description"].ToString();

                if (Instance["Notes"] != null)
                    Notes = Instance["Notes"].ToString();
                else
                    Notes = string.Empty;

                if (Instance["DeviceList"] != null)
                {
                    foreach (JToken a in Instance["DeviceList"])
                    {
                        DeviceList.Add(a.ToString());
                    }
                }

                if (Instance["CommandList"] != null)
                {
                    // Each entry needs Timeout and Cmd. A missing one throws, which stops loading
                    // at that entry and keeps the entries added before it. Timeout is assigned
                    // first so the Cmd setter's sub-commands get it, and Enabled stays true when
                    // absent.
                    foreach (JObject a in Instance["CommandList"])
                    {
                        Command cmd = new Command();
                        cmd.Timeout = int.Parse(a["Timeout"].ToString());
                        cmd.Cmd = a["Cmd"].ToString();
                        if (a["Enabled"] != null)
                            cmd.Enabled = bool.Parse(a["Enabled"].ToString());
                        CommandList.Add(cmd);
                    }
                }
                else
                    _ = MessageBox.Show("The resource you selected does not contain any commands.", "Invalid Command File");
            }
            catch (Exception e)
            {
               _ = MessageBox.Show(e.Message + "\r\n\r\n" + e.StackTrace, e.GetType().ToString());
            }
            finally
            {
                // Raised in finally so bound views re-read HaveCommands after both success and
                // failure.
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("HaveCommands"));
            }
        }

        /// <summary>
        /// Follows the same steps as LoadResource for a file on disk, with these differences:
        /// IsBuiltIn is false, the full path is kept, a blank Description falls back to the file
        /// name, and errors show a fixed message.
        /// </summary>
        public void Load(string FileName) {
            try
            {
                byte[] bytes = File.ReadAllBytes(FileName);
                string Json = Encoding.ASCII.GetString(bytes);

                CommandList.Clear();
                DeviceList.Clear();

                JObject Instance = JObject.Parse(Json);
                IsBuiltIn = false;
                CommandListPath = FileName;

                if (!string.IsNullOrWhiteSpace(Instance["Description"]?.ToString()))
                    Description = Instance["Description"].ToString();
                else
                    Description = FileName;

                if (Instance["Notes"] != null)
                    Notes = Instance["Notes"].ToString();
                else
                    Notes = string.Empty;

                if (Instance["DeviceList"] != null)
                {
                    foreach (JToken a in Instance["DeviceList"])
                    {
                        DeviceList.Add(a.ToString());
                    }
                }

                if (Instance["CommandList"] != null)
                {
                    foreach (JObject a in Instance["CommandList"])
                    {
                        Command cmd = new Command();
                        cmd.Timeout = int.Parse(a["Timeout"].ToString());
                        cmd.Cmd = a["Cmd"].ToString();

                        if (a["Enabled"] != null)
                            cmd.Enabled = bool.Parse(a["Enabled"].ToString());

                        CommandList.Add(cmd);
                    }
                }
                else
                {
                    _ = MessageBox.Show("The file you selected does not contain any commands.", "Invalid Command File");
                }
            }
            catch (Exception e)
            {
                _ = MessageBox.Show("The file you selected does not appear to be a valid command list", "Error Loading File");
                _ = e.Message;
            }
            finally
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("HaveCommands"));
            }
        }

        /// <summary>
        /// Negative K, or K at or past the end, gives null, because ElementAtOrDefault returns null
        /// for any out-of-range index.
        /// </summary>
        public Command GetCommand(int K)
        {
            if (K <= CommandList.Count)
                return CommandList.ElementAtOrDefault(K);
            else
                return null;
        }

        /// <summary>
        /// Sums the timeouts of enabled commands from index 0 through K inclusive; e.g. enabled
        /// timeouts 5000, 3000, 2000 with K = 1 give 8000. K at or past the end gives TotalTime,
        /// and negative K gives 0.
        /// </summary>
        public int GetElapsedTime(int K)
        {
            if (K >= CommandList.Count) { return TotalTime; }
            if (K < 0) { return 0; }

            int t = 0;
            for (int i = 0; i <= K; i++)
            {
                if (CommandList[i].Enabled)
                    t += CommandList[i].Timeout;
            }
            return t;
        }

        public string Serialize()
        {
            // Writes the public properties not marked JsonIgnore, which include the Description,
            // Notes, DeviceList and CommandList keys the load methods read; each Command writes
            // Cmd, Enabled and Timeout.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public void InsertCommand(int Index, string Command)
        {
            // A negative index is ignored; an index above Count makes Insert throw.
            if (Index < 0) { return; }
            Command newCommand = new Command(Command);
            CommandList.Insert(Index, newCommand);
        }

        public void EnableAll(bool state)
        {
            foreach (Command cmd in CommandList)
            {
                cmd.Enabled = state;
            }
        }

        public bool IsLastCommand(Command C)
        {
            // Position is counted among enabled commands only; the result is true when C is the
            // last enabled one.
            var q = CommandList.Where(a => a.Enabled);
            var k = q.ToList();
            int l = k.IndexOf(C);
            if (l == k.Count - 1)
                return true;
            else
                return false;
        }
    }
}
