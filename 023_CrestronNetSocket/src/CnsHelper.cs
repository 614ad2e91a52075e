/*
 * Invokes event delegates for the socket classes and moves byte payloads into and out of CnsMsg
 * objects. Every RaiseEvent overload follows one pattern. It skips a null delegate and invokes the
 * delegate synchronously on the caller's thread. It catches any exception a subscriber throws and
 * logs only its message through DbgTrace.TraceError, so a failing handler never propagates into
 * the calling code. The overloads differ only in delegate signature. ConvertByteArrayToCnsMsg
 * wraps a buffer and its length in a Data message, and ConvertCnsMsgToByteArray unwraps them
 * again.
 */
using System;
using Crestron.Net.Utils;
using System.Text;

namespace Crestron.Net.Socket
{
    public static class CnsHelper
    {
        public static void Trace(byte[] data, int iSize)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

        }
        /// <summary>
        /// Because handle is a parameter, the null check and the call see the same delegate even if
        /// the source event is unsubscribed meanwhile. For a multicast handle, subscribers run in
        /// order, and an exception in one skips all those after it.
        /// </summary>
        public static void RaiseEvent(Action<ushort, bool> handle, ushort arg1, bool arg2)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg1, arg2);
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so the caller continues as if every
                // subscriber had run.
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// Only the delegate is checked for null, so a null string is handed to subscribers as is.
        /// </summary>
        public static void RaiseEvent(Action<string, int> handle, string arg1, int arg2)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg1, arg2);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// The custom object is passed along untouched, neither inspected nor copied, next to the
        /// two strings.
        /// </summary>
        public static void RaiseEvent(Action<string, string, object> handle, string arg1, string arg2, object custObj)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg1, arg2, custObj);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// Two ints and a flag are forwarded positionally with no range checks.
        /// </summary>
        public static void RaiseEvent(Action<int, int, bool> handle, int arg1, int arg2, bool arg3)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg1, arg2, arg3);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// A subscriber exception is logged and this returns normally, so the caller cannot tell a
        /// failed handler from a successful one.
        /// </summary>
        public static void RaiseEvent(Action<int> handle, int arg)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Three ints and a bool are forwarded in the order received, with no validation of any of
        /// them.
        /// </summary>
        public static void RaiseEvent(Action<int, int, int, bool> handle, int arg1, int arg2, int arg3,
            bool arg4)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg1, arg2, arg3, arg4);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// The bool is named bPressed here, but it is forwarded like any other value; no press
        /// state is kept by this class.
        /// </summary>
        public static void RaiseEvent(Action<ushort, ushort, bool> handle, ushort arg1, ushort arg2, bool bPressed)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg1, arg2, bPressed);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }



        }

        /// <summary>
        /// SocketEventArgs has settable Data, IntValue, CustParam and ParseResult. A subscriber
        /// that changes them changes the same object the caller still holds after this returns.
        /// </summary>
        public static void RaiseEvent(Action<object, SocketEventArgs> handle, object sender, SocketEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Two ints, a SystemInput.MouseMsgType and a bool go through in the same order they
        /// arrive.
        /// </summary>
        public static void RaiseEvent(Action<int, int, SystemInput.MouseMsgType, bool> handle, int arg1, int arg2
            , SystemInput.MouseMsgType arg3
            , bool arg4)
        {
            try
            {
                if (handle != null)
                {

                    handle(arg1, arg2, arg3, arg4);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// This parameterless form is for notifications without data; the null check still covers
        /// an event with no subscribers.
        /// </summary>
        public static void RaiseEvent(Action handle)
        {
            try
            {
                if (handle != null)
                {

                    handle();
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Forwards a 64-bit value unchanged, so nothing above the int range is truncated on the
        /// way to subscribers.
        /// </summary>
        public static void RaiseEvent(Action<long> handle, long value)
        {
            try
            {
                if (handle != null)
                {

                    handle(value);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// TcpCipEventArgs is disposable, but nothing here disposes it. Disposal stays with the
        /// caller, and disposing it also disposes the CnsMsg it carries.
        /// </summary>
        public static void RaiseEvent(Action<object, TcpCipEventArgs> handle, object sender, TcpCipEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Only handle is checked, so a null sender reaches the subscriber as null.
        /// </summary>
        public static void RaiseEvent(Action<object, SystemInput.MouseEventArgs> handle, object sender
            , SystemInput.MouseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Subscribers run synchronously, so the caller resumes only after all of them have
        /// returned or one has thrown.
        /// </summary>
        public static void RaiseEvent(Action<object, AuthenticateRequestEventArgs> handle, object sender, AuthenticateRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// The args are passed through without inspection; nothing in them is parsed or validated
        /// here.
        /// </summary>
        public static void RaiseEvent(Action<object, JsonRequestEventArgs> handle, object sender, JsonRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Request and response overloads that follow use the same guard, invoke and log steps,
        /// differing only in the args type.
        /// </summary>
        public static void RaiseEvent(Action<object, InfoRequestEventArgs> handle, object sender, InfoRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        public static void RaiseEvent(Action<object, InfoResponseEventArgs> handle, object sender, InfoResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// The args object is the caller's instance, not a copy.
        /// </summary>
        public static void RaiseEvent(Action<object, CapabilityRequestEventArgs> handle, object sender
            , CapabilityRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }


        public static void RaiseEvent(Action<object, CapabilityResponseEventArgs> handle, object sender
            , CapabilityResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
               DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, LanguagesRequestEventArgs> handle, object sender
            , LanguagesRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }


        public static void RaiseEvent(Action<object, LanguagesResponseEventArgs> handle, object sender, LanguagesResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// Any exception from a subscriber ends up only as a log line, never as a failure returned
        /// to the caller.
        /// </summary>
        public static void RaiseEvent(Action<object, AuthenticateResponseEventArgs> handle, object sender, AuthenticateResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// The args carry DPDeviceName and a custom object, both read-only, so subscribers can read
        /// them but cannot replace them.
        /// </summary>
        public static void RaiseEvent(Action<object, RemoteDisplaysRequestEventArgs> handle, object sender
            , RemoteDisplaysRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// DisplayOutputList is the very List the raiser built, so a subscriber that edits it edits
        /// the raiser's list.
        /// </summary>
        public static void RaiseEvent(Action<object, RemoteDisplaysResponseEventArgs> handle, object sender
            , RemoteDisplaysResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }


        }
        /// <summary>
        /// The args hold only a read-only custom object, exposed as CustObj.
        /// </summary>
        public static void RaiseEvent(Action<object, RemoteCmdsRequestEventArgs> handle, object sender
            , RemoteCmdsRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }
        /// <summary>
        /// CmdList is the raiser's list reference, not a copy, so edits made in a subscriber are
        /// seen by the code that raised the event.
        /// </summary>
        public static void RaiseEvent(Action<object, RemoteCmdsResponseEventArgs> handle, object sender
            , RemoteCmdsResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }


        }
        public static void RaiseEvent(Action<object, RemoteCmdSendEventArgs> handle, object sender, RemoteCmdSendEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }


        }


        public static void RaiseEvent(Action<object, RemoteCmdFeedbackEventArgs> handle, object sender, RemoteCmdFeedbackEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }


        }

        /// <summary>
        /// Keyboard data is forwarded with its sender exactly as received.
        /// </summary>
        public static void RaiseEvent(Action<object, SystemInput.KeyboardEventArgs> handle, object sender
            , SystemInput.KeyboardEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// QueryFlag, HostName, IpAddr, IpId and CustParam are settable. A subscriber can fill them
        /// in, and the raiser reads them from the same object after this returns. PacketType stays
        /// as constructed.
        /// </summary>
        public static void RaiseEvent(Action<object, AutoDiscoveryQueryEventArgs> handle, object sender, AutoDiscoveryQueryEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }


        public static void RaiseEvent(Action<object, AutoDiscoveryQueryResponseEventArgs> handle, object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// MasterOperationEventArgs is disposable and is not disposed here; that is left to the
        /// raiser.
        /// </summary>
        public static void RaiseEvent(Action<object, MasterOperationEventArgs> handle, object sender, MasterOperationEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }

        /// <summary>
        /// The monitor and session status overloads below differ from this one only in their args
        /// type.
        /// </summary>
        public static void RaiseEvent(Action<object, MonitorStatusRequestEventArgs> handle, object sender, MonitorStatusRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }



        public static void RaiseEvent(Action<object, MonitorStatusResponseEventArgs> handle, object sender, MonitorStatusResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }


        public static void RaiseEvent(Action<object, SessionStatusRequestEventArgs> handle, object sender, SessionStatusRequestEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }

        }


        public static void RaiseEvent(Action<object, SessionStatusResponseEventArgs> handle, object sender, SessionStatusResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// The args are handed over unchanged; no time value is read or set here.
        /// </summary>
        public static void RaiseEvent(Action<object, DeviceTimeRequestEventArgs> handle, object sender, DeviceTimeRequestEventArgs args)
        {

            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, ClipboardResponseEventArgs> handle, object sender, ClipboardResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                {

                    handle(sender, args);
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", ex.Message.ToString());
            }
        }
        /// <summary>
        /// For a CnsMsgType.Data message, this copies IntValue into iSize and returns ByteData as
        /// the same array reference. For any other type, it returns null and leaves iSize as the
        /// caller set it. For example, a Data message built from a 64-byte buffer with length 10
        /// yields that buffer and iSize 10. obj must be a non-null CnsMsg, because the result of
        /// the cast is used without a check.
        /// </summary>
        public static byte[] ConvertCnsMsgToByteArray(object obj, ref int iSize)
        {

            byte[] buf = null;
            CnsMsg msg = obj as CnsMsg;
            switch (msg.MsgType)
            {
                case CnsMsgType.Data:
                    {
                        // iSize is the valid byte count, which is stored separately from the array
                        // and can be smaller than buf.Length, so readers should use only that many
                        // bytes.
                        iSize = msg.IntValue;
                        buf = msg.ByteData;
                    }
                    break;
                default:
                    break;
            }

            return buf;
        }


        /// <summary>
        /// Builds a new Data message. The buffer is kept by reference, so later writes to buf show
        /// in the message, and iSize is not checked against buf.Length.
        /// </summary>
        public static CnsMsg ConvertByteArrayToCnsMsg(byte[] buf, int iSize)
        {
            CnsMsg msg = new CnsMsg(CnsMsgType.Data);
            msg.IntValue = iSize;
            msg.ByteData = buf;
            return msg;
        }


        /// <summary>
        /// Works like the two-argument form, then attaches custParam so it travels with the
        /// payload; a null custParam leaves CustParam null.
        /// </summary>
        public static CnsMsg ConvertByteArrayToCnsMsg(byte[] buf, int iSize, object custParam)
        {
            CnsMsg msg = ConvertByteArrayToCnsMsg(buf, iSize);
            msg.CustParam = custParam;
            return msg;
        }
       
    }

}
