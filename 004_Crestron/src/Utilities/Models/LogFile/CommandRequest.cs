/*
 * Command message that asks a device to upload a log file. Its payload carries the log file's path
 * URL, file name, SAS token, version and HTTP headers, plus a Cid. The constructor sets Stype to
 * LogFileUpload, so every instance gets that sub-type without the caller setting it.
 */
using Crestron.Component.Models;
using Crestron.CynolorMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel.DataAnnotations;

namespace Crestron.Utilities.Models.LogFile
{
    public class CommandRequest : Crestron.CynolorMessage.Command
    {
        public CommandRequestPayload Device { get; set; }
        public CommandRequest()
        {
            this.Stype = PayloadSubTypeEnum.LogFileUpload;
        }
        public string Action { get; set; }
        public string ScheduleActionId { get; set; }
    }

    public class CommandRequestPayload
    {
        public LogFile LogFile { get; set; }
        public string Cid { get; set; }
    }

    public class LogFile
    {
        public Header[] Headers { get; set; }
        public string LogFilePathUrl { get; set; }
        public string LogFileName { get; set; }
        public string SASToken { get; set; }
        public string Version { get; set; }
    }

    public class Header
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
