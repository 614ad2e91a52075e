namespace UCCresStore
{
    /// <summary>
    /// Update published on tcp 41901. requestType is also sent first as the topic frame, e.g.
    /// "ChildDevices"; requestPayLoad is JSON text.
    /// </summary>
    public class SubscribeMsg
    {
        public string requestType { get; set; }
        public string requestAction { get; set; }
        public string requestSubType { get; set; }
        public string requestPayLoad { get; set; }
    }
}
