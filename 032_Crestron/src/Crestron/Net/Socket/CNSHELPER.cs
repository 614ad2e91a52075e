/*
 * Gives the socket layer one place to invoke callbacks and to wrap raw byte buffers as CnsMsg data
 * messages. Each RaiseEvent overload takes an Action of one fixed signature plus its arguments. It
 * calls the Action only when it is non-null, and it catches any exception the Action throws,
 * logging the message through DbgTrace.TraceError instead of letting it reach the caller. The
 * compiler picks the overload from the static types of the delegate and arguments, so a new event
 * signature needs a new overload of the same shape. ConvertByteArrayToCnsMsg and
 * ConvertCnsMsgToByteArray are inverses for Data messages: the size goes into IntValue and the
 * buffer into ByteData, and both come back out the same way.
 */
using System;
using System.Diagnostics;
using Crestron.Net.Utils;
using Crestron.Net.Utils.SystemInput;

namespace Crestron.Net.Socket
{
    public static class CnsHelper
    {
        public static void Trace(byte[] data, int iSize)
        {
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
        }

        //
        // Raise different events with different signatures
        // 
        public static void RaiseEvent(Action<UInt16, bool> handle, UInt16 arg1, bool arg2)
        {
            // The try wraps both the null check and the invocation, so an exception thrown by a
            // subscriber does not reach the code that raised the event, and that code keeps
            // running after a subscriber fails.
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    // handle is a parameter, so the null check and the call read the same delegate
                    // reference; a subscriber that unsubscribes from the source event between the
                    // two cannot turn this into a call on null.
                    handle(arg1, arg2);
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is logged, not its type or stack trace, and nothing
                // is rethrown, so the raiser cannot tell whether the handler ran to completion.
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<string, int> handle, string arg1, int arg2)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    // If handle combines several subscribers, they run in subscription order, and
                    // an exception from one stops the remaining ones from being called before
                    // control reaches the catch below.
                    handle(arg1, arg2);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// custObj may be null; it is forwarded without inspection, since only handle is checked.
        /// </summary>
        public static void RaiseEvent(Action<string, string, object> handle, string arg1, string arg2, object custObj)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(arg1, arg2, custObj);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// A delegate whose type matches none of these overloads does not compile against this
        /// helper; to raise a new event shape, add an overload that copies this
        /// null-check-and-catch pattern.
        /// </summary>
        public static void RaiseEvent(Action<int, int, bool> handle, int arg1, int arg2, bool arg3)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(arg1, arg2, arg3);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Action&lt;int&gt; and the parameterless Action taken by a later overload are distinct
        /// types, so a one-argument subscriber cannot be raised through the parameterless overload,
        /// or the reverse.
        /// </summary>
        public static void RaiseEvent(Action<int> handle, int arg)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(arg);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<int, int, int, bool> handle, int arg1, int arg2, int arg3, bool arg4)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(arg1, arg2, arg3, arg4);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Differs from the Action&lt;UInt16, bool&gt; overload only by the extra UInt16, so the
        /// argument count decides between the two; bPressed is forwarded exactly as given.
        /// </summary>
        public static void RaiseEvent(Action<UInt16, UInt16, bool> handle, UInt16 arg1, UInt16 arg2, bool bPressed)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(arg1, arg2, bPressed);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }


        /// <summary>
        /// From here on, the overloads follow the sender-plus-args shape of .NET events; sender and
        /// args are forwarded as given, including null.
        /// </summary>
        public static void RaiseEvent(Action<object, SocketEventArgs> handle, object sender, SocketEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// MouseMsgType as the third parameter keeps this overload apart from Action&lt;int, int,
        /// int, bool&gt;, even though both take four arguments.
        /// </summary>
        public static void RaiseEvent(Action<int, int, MouseMsgType, bool> handle, int arg1, int arg2, MouseMsgType arg3, bool arg4)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(arg1, arg2, arg3, arg4);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// With no arguments there is nothing to forward; the null check still makes raising an
        /// event that has no subscribers a no-op.
        /// </summary>
        public static void RaiseEvent(Action handle)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle();
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// TcpCipEventArgs, like SocketEventArgs above, is passed through without being read, so
        /// this helper does not depend on what the argument classes contain.
        /// </summary>
        public static void RaiseEvent(Action<object, TcpCipEventArgs> handle, object sender, TcpCipEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, MouseEventArgs> handle, object sender, MouseEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }

        }

        public static void RaiseEvent(Action<object, AuthenticateRequestEventArgs> handle, object sender, AuthenticateRequestEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }

        }

        public static void RaiseEvent(Action<object, CapabilityRequestEventArgs> handle, object sender, CapabilityRequestEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }


        public static void RaiseEvent(Action<object, CapabilityResponseEventArgs> handle, object sender, CapabilityResponseEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }

        }

        public static void RaiseEvent(Action<object, LanguagesRequestEventArgs> handle, object sender, LanguagesRequestEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, LanguagesResponseEventArgs> handle, object sender, LanguagesResponseEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, AuthenticateResponseEventArgs> handle, object sender, AuthenticateResponseEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }

        }

        public static void RaiseEvent(Action<object, RemoteDisplaysRequestEventArgs> handle, object sender, RemoteDisplaysRequestEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, RemoteDisplaysResponseEventArgs> handle, object sender, RemoteDisplaysResponseEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }

        }


        public static void RaiseEvent(Action<object, RemoteCmdsRequestEventArgs> handle, object sender, RemoteCmdsRequestEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, RemoteCmdsResponseEventArgs> handle, object sender, RemoteCmdsResponseEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, RemoteCmdSendEventArgs> handle, object sender, RemoteCmdSendEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, RemoteCmdFeedbackEventArgs> handle, object sender, RemoteCmdFeedbackEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }

        }

        public static void RaiseEvent(Action<object, KeyboardEventArgs> handle, object sender, KeyboardEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, AutoDiscoveryQueryEventArgs> handle, object sender, AutoDiscoveryQueryEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, AutoDiscoveryQueryResponseEventArgs> handle, object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        public static void RaiseEvent(Action<object, MasterOperationEventArgs> handle, object sender, MasterOperationEventArgs args)
        {
            try
            {
                // Raises the event (notifies all subscribers)
                if (handle != null)
                {
                    handle(sender, args);
                }
            }
            catch (Exception exc)
            {
                // The log text is the same in every overload; the exception message is the only
                // detail that varies between failures.
                DbgTrace.TraceError("Failed to raise event, err={0}", exc.Message.ToString());
            }
        }

        /// <summary>
        /// Extracts the payload of a Data message. obj must be a non-null CnsMsg: the as cast
        /// yields null for anything else, and reading MsgType then throws NullReferenceException to
        /// the caller, because this method has no catch.
        /// </summary>
        public static byte[] ConvertCnsMsgToByteArray(object obj, ref int iSize)
        {
            // Stays null for any MsgType other than Data, and in that case iSize keeps whatever
            // value the caller passed in, so callers need to check the result for null before
            // trusting iSize.
            byte[] buff = null;
            CnsMsg cnsmsg = obj as CnsMsg;
            switch (cnsmsg.MsgType)
            {
                case CnsMsgType.Data:
                    {
                        // Example: a message built by ConvertByteArrayToCnsMsg(buf, 12) has
                        // IntValue 12, so iSize becomes 12 and the method returns the array held
                        // in ByteData; iSize, not the array's Length, is the byte count the
                        // message carries.
                        iSize = (int)cnsmsg.IntValue;
                        buff = cnsmsg.ByteData;
                        break;
                    }
            }
            return buff;
        }

        public static CnsMsg ConvertByteArrayToCnsMsg(byte[] buf, int iSize)
        {
            // Always builds a Data message, the only type ConvertCnsMsgToByteArray unpacks, so a
            // buffer and size put in here come back out unchanged there.
            CnsMsg cnsmsg = new CnsMsg(CnsMsgType.Data);
            cnsmsg.IntValue = iSize;
            // buf is stored as given; iSize is not checked against its length, and buf is not
            // checked for null.
            cnsmsg.ByteData = buf;
            return cnsmsg;
        }
        public static CnsMsg ConvertByteArrayToCnsMsg(byte[] buf, int iSize, object custParam)
        {
            // Builds through the two-argument overload first, so both paths set the type, IntValue
            // and ByteData the same way; CustParam is attached afterwards and is not read by
            // ConvertCnsMsgToByteArray.
            CnsMsg cnsmsg = CnsHelper.ConvertByteArrayToCnsMsg(buf, iSize);
            cnsmsg.CustParam = custParam;
            return cnsmsg;
        }
    }

}
