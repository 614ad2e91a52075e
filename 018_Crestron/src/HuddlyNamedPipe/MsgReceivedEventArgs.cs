/*
 * Wraps text received from the pipe as event data and replaces a null or empty message with a
 * serialized SrvSlvMsg that reports ConnectionState as Disconnected.
 */
using HuddlyDotNetSlave;
using System;

namespace HuddlyNamedPipe
{
    public class MsgReceivedEventArgs : EventArgs
    {
        public MsgReceivedEventArgs(string message)
        {
            try
            {
                // Null and empty both end as {"Message":{"ConnectionState":"Disconnected"}}, so
                // handlers receive JSON instead of empty text.
                if (string.IsNullOrEmpty(message)) 
                {
                    if(message == null)
                    {
                        message = "null string message from client";
                    }
                    // Generate the disconnected message
                    message = GetConnectionStateMsg("ConnectionState", "Disconnected");
                    Crestron.Net.Utils.DbgTrace.TraceAlwaysJson(message);
                }

                Message = message;
            }
            catch (Exception ex)
            {
                // If anything throws, Message stays null.
                Crestron.Net.Utils.DbgTrace.TraceAlways("[HuddlyDotNet][PipeClient][MsgReceivedEventArgs] Exception raised, error msg: " + ex.Message);
            }
        }

        public string Message { get; private set; }

        /// <summary>
        /// Still returns JSON, with an empty dictionary, if adding the pair fails.
        /// </summary>
        private string GetConnectionStateMsg(string Key, string Value)
        {
            SrvSlvMsg msg = new SrvSlvMsg();
            try
            {
                // add the connection state
                msg.AddItem(Key, Value);
            }
            catch (Exception ex)
            {
                Crestron.Net.Utils.DbgTrace.TraceAlways(string.Format("[HuddlyDotNet][PipeClient][GetUpdateMessage] Excpetion error: {0}", ex));
            }

            // note, always return a json string message
            return msg.SerializeToString();
        }

    }
}
