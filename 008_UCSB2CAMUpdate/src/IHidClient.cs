namespace UCSB2CAMUpdate
{
    /// <summary>
    /// Handler that HidDevice interact with
    /// This application will call Log to show results
    /// </summary>
    public interface IHidClient
    {
        /// <summary>
        /// Period read
        /// </summary>
        void ReceiveHandler();
        /// <summary>
        /// Period send
        /// </summary>
        void SendHandler();
        /// <summary>
        /// Open device
        /// </summary>
        bool Open();
        /// <summary>
        /// Close device
        /// </summary>
        void Close();
        /// <summary>
        /// Write data 
        /// </summary>
        bool Write(byte reportId, byte data);
        /// <summary>
        /// Print message to log
        /// </summary>
        void Log(string msg);
    }
}
