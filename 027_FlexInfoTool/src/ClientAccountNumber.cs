/*
 * Reads the client app version and mode from the "ClientAppVer" entry of the shared GlobalVars
 * command list and stores both back on GlobalVars. It then looks up the room account in that app's
 * log. For Teams it takes the last line of the version-specific init log that contains "SIP
 * Address:" and splits the address into account and domain. For Zoom it takes the last "register
 * at service:" line of a problem log and keeps the part after '@' as the room. The result is null
 * when the mode is neither, the log is absent, or nothing matches.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Management;
using System.Windows;

namespace FlexInfoTool
{
    /// <summary>
    /// Holds one room's account name and tenant (domain); both start as empty strings, though the
    /// Zoom path sets TenantName to null.
    /// </summary>
    public class RoomAcctInfo
    {
        public string RoomName { get; set; } = string.Empty;
        public string TenantName { get; set; } = string.Empty;
    }

    public class ClientAccountInfomration
    {

        public static RoomAcctInfo AccountInformation()
        {
            var Gv = GlobalVars.Instance;
            RoomAcctInfo acctTeams = null;
            var clientAppVerInfo = (AppInfo) Gv.UceInfoCommands
                .FirstOrDefault(c => c.Name == "ClientAppVer").Result;
            Gv.UceClientAppVersion = clientAppVerInfo.AppVersion;
            Gv.UceClientAppMode = clientAppVerInfo.AppMode;
            if (Gv.UceClientAppMode == GlobalVars.UcAppMode.Teams)
            {
                var logFile = System.IO.Path.Combine(System.IO.Path.Combine(GlobalVars.SystemDrive, @"Users\Skype\AppData\Local\Packages\Microsoft.SkypeRoomSystem_8wekyb3d8bbwe"), @"LocalState\Tracing\SkypeRoom-Init-" + Gv.UceClientAppVersion + ".log");
                var sRegExAcctTeams = @"(?:SIP\sAddress:\s')(?<acct>[\w-_.]*)(?:@)(?<domain>[\w-_.]*)";
                if (System.IO.File.Exists(logFile))
                {
                    // Scanning the reversed lines makes the first hit the newest entry in the log.
                    var sLinesReverse = System.IO.File.ReadAllLines(logFile).Reverse();
                    var sLines = string.Empty;
                    foreach (var sFileLine in sLinesReverse)
                    {
                        if (sFileLine.Contains("SIP Address:"))
                        {
                            sLines = sFileLine;
                            break;
                        }
                    }

                    // When no line matched, sLines is still empty, the match fails and acctTeams
                    // stays null.
                    var m = Regex.Match(sLines, sRegExAcctTeams);
                    if (m.Success)
                    {
                        acctTeams = new RoomAcctInfo();
                        acctTeams.RoomName = m.Groups["acct"].Value;
                        acctTeams.TenantName = m.Groups["domain"].Value;
                    }
                }
            }
            else if (Gv.UceClientAppMode == GlobalVars.UcAppMode.Zoom)
            {
                // The LN model uses the ZoomRooms user profile; every other model uses the CrestUC
                // profile.
                var sType = Gv.UceModelType == GlobalVars.UcModel.LN ? "ZoomRooms" : "CrestUC";
                var logFile = System.IO.Path.Combine(GlobalVars.SystemDrive, @"Users", sType, @"AppData\Roaming\ZoomRooms\Logs\share", @"airhost-problem.log");
                // Any digits, spaces, word characters and colons may sit between "register at
                // service:" and '@'; "register at service: 123 abc@room1" yields room "room1".
                var sRegExAcctZoom = @"(?:register\sat\sservice:[\d\s\w:]*\@)(?<room>[\w-_.]*)";
                if (System.IO.File.Exists(logFile))
                {
                    var sLinesReverse = System.IO.File.ReadAllLines(logFile).Reverse();
                    var sLines = string.Empty;
                    foreach (var sFileLine in sLinesReverse)
                    {
                        if (sFileLine.Contains("register at service:"))
                        {
                            sLines = sFileLine;
                            break;
                        }
                    }

                    var m = Regex.Match(sLines, sRegExAcctZoom);
                    if (m.Success)
                    {
                        acctTeams = new RoomAcctInfo();
                        acctTeams.RoomName = m.Groups["room"].Value;
                        // The Zoom log line carries no domain, so the tenant is set to null here
                        // rather than left empty.
                        acctTeams.TenantName = null;
                    }
                }
            }

            return acctTeams;
        }
    }
}
