namespace HuddlyClient
{
    /// <summary>
    /// The JSON messages exchanged with the camera tool's local web socket. Every message carries
    /// "type"; HuddlyMsgType reads only that to pick the full shape.
    /// </summary>
    class HuddlyMsgType
    {
        public string type { get; set; }
    }

    /// <summary>"Pong" reply to the tool's heartbeat.</summary>
    class HeartBeat : HuddlyMsgType
    {
        public int PongCount { get; set; }
    }

    /// <summary>"CameraStatus": what the tool reads from the attached camera.</summary>
    class CameraStatus : HuddlyMsgType
    {
        public string Huddly_Camera_Name { get; set; } = "";
        public string Huddly_Camera_Version { get; set; } = "";
        public string Huddly_Serial_Number { get; set; } = "";
        public string Huddly_Software_Version { get; set; } = "";
        public string Huddly_Upgrade_Status { get; set; } = "";
        public string Huddly_Room_Occupant { get; set; } = "0";
        public string Huddly_PeopleCount_Active { get; set; } = "0";

        /// <summary>
        /// False when any field reads "Not Connected", the tool's mark for a value it could not get.
        /// </summary>
        public bool ValidStatusMessage()
        {
            string[] fields = { Huddly_Camera_Name, Huddly_Camera_Version, Huddly_Serial_Number, Huddly_Software_Version,
                Huddly_Upgrade_Status, Huddly_Room_Occupant, Huddly_PeopleCount_Active };
            foreach (string field in fields)
            {
                if (field == "Not Connected")
                {
                    return false;
                }
            }
            return true;
        }

        public string Print()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>"setup": the full camera configuration sent to the tool.</summary>
    class CameraSettings : HuddlyMsgType
    {
        public string autoFrame { get; set; }
        public string autoZoomMode { get; set; }
        public string countingEnable { get; set; }
        public string countingMode { get; set; }
        public int throttle { get; set; }

        public string Print()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>A single type/value command sent to the tool.</summary>
    class Cmd : HuddlyMsgType
    {
        public string value { get; set; }

        public string Print()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
