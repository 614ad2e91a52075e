/*
 * Adapts the pipe listener to a peer that exchanges UTF-8 text. It opens the pipe with
 * write-through as well as asynchronous options and sends its own JSON heartbeat, leaving
 * connecting, reading and reconnecting to the base class.
 */
using Crestron.Net.Utils;
using Crestron.Net.Utils.Http.Bson;
using System.IO.Pipes;

namespace Crestron.UtsSlaveMgr
{
    public class TeamsAgentStreamListener : StreamListener
    {
        public TeamsAgentStreamListener(string sName) : base(sName) 
        {
            // The base constructor has already created the stream by this point; CreateStream does
            // not use the encoder, so changing it here still applies to every send and read.
            m_encoder = System.Text.Encoding.UTF8;
        }

        protected override NamedPipeClientStream CreateStream(string sName)
        {
            return new NamedPipeClientStream(
                ".",
                sName,
                PipeDirection.InOut,
                PipeOptions.WriteThrough | PipeOptions.Asynchronous);
        }

        protected override void SendHeartbeatMessage()
        {
            try
            {
                if (m_Stream.IsConnected)
                {
                    // The heartbeat is built from fixed arguments, then serialized and written the
                    // same way as the base heartbeat.
                    TeamsAgentMessage  msg  = new TeamsAgentMessage("98765", "Ping");
                    var str = BSonUtil.jsonSerialize(msg);
                    byte[] buffer = m_encoder.GetBytes(str);
                    this.m_Stream.Write(buffer, 0, buffer.Length);
                    this.m_Stream.Flush();
                }
                else
                {
                    DbgTrace.TraceAlways("[{0}] Heartbeat message send failed.", m_streamName);
                }
            }
            catch (System.Exception err)
            {
                DbgTrace.TraceError("[{0}] Exception SlaveSfb-SendHeartbeatMessage, err={1}", m_streamName, err.Message);
            }
        }
    }
}
