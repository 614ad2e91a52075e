/*
 * Gives the socket classes helpers for raising events and for converting data messages. Each
 * RaiseEvent overload invokes the delegate only when it is non-null and logs any exception instead
 * of propagating it, so a failing subscriber never unwinds into the socket code that raised the
 * event. The conversion methods wrap a byte array and its valid length into a data CnsMsg, or
 * extract them back out.
 */
using System;
using System.Text;

using Crestron.Net.Utils.SystemInput;

namespace Crestron.Net.Socket
{
    public static class CnsHelper
    {
        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed unless the TRACE
        /// symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("TRACE")]
        public static void Trace(byte [] data, int iSize)
        {
            ASCIIEncoding encoder = new ASCIIEncoding();
        }
        // 
        // BOOLEAN repeat 
        // 
        public static void RaiseEvent(Action<ushort, bool> handle, ushort arg1, bool arg2)
        {
            // Invoking a multicast delegate stops at the first subscriber that throws. Subscribers
            // after it are skipped for that raise, and only the exception message is logged.
            try
            {
                if (handle != null)
                    handle(arg1, arg2);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        public static void RaiseEvent(
            Action<int, int, bool> handle, int arg1, int arg2, bool arg3)
        {
            try
            {
                if (handle != null)
                    handle(arg1, arg2, arg3);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        // 
        // INTEGER 
        // 
        public static void RaiseEvent(
            Action<int> handle, int arg)
        {
            try
            {
                if (handle != null)
                    handle(arg);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        /// <summary>
        /// Follows the same null check and logging rule as the other overloads, here for four
        /// arguments.
        /// </summary>
        public static void RaiseEvent(
            Action<int, int, int, bool> handle, int arg1, int arg2, int arg3, bool arg4)
        {
            try
            {
                if (handle != null)
                    handle(arg1, arg2, arg3, arg4);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        // 
        // INTEGER repeat 
        // 
        public static void RaiseEvent(
            Action<ushort, ushort, bool> handle, ushort arg1, ushort arg2, bool bPressed)
        {
            // The HID server uses this overload to pass key code, modifier and pressed state
            // through unchanged.
            try
            {
                if (handle != null)
                    handle(arg1, arg2, bPressed);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        // 
        // SOCKET 
        // 
        public static void RaiseEvent(
            Action<object, SocketEventArgs> handle, object sender, SocketEventArgs args)
        {
            // Socket events such as Connected, Closed and Data pass through here. A Data
            // subscriber that throws is logged, and its ParseResult stays as it was.
            try
            {
                if (handle != null)
                    handle(sender, args);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        public static void RaiseEvent(
            Action<int, int, MouseMsgType, bool> handle, int arg1, int arg2, MouseMsgType arg3, bool arg4)
        {
            try
            {
                if (handle != null)
                    handle(arg1, arg2, arg3, arg4);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        /// <summary>
        /// Even parameterless notifications get the same guard, so a handler exception is logged
        /// and not thrown.
        /// </summary>
        public static void RaiseEvent(Action handle)
        {
            try
            {
                if (handle != null)
                    handle();
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        #region Cip
        public static void RaiseEvent(
            Action<object, TcpCipEventArgs> handle, object sender, TcpCipEventArgs args)
        {
            // The CIP client's DoDispatch raises CipEvent through this overload, and its args may
            // be null.
            try
            {
                if (handle != null)
                    handle(sender, args);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        #endregion
        #region Mouse
        public static void RaiseEvent(
            Action<object, MouseEventArgs> handle, object sender, MouseEventArgs args)
        {
            // The HID server relays mouse events through this overload with itself as sender.
            try
            {
                if (handle != null)
                    handle(sender, args);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        #endregion
        #region AutoDiscovery
        public static void RaiseEvent(
            Action<object, AutoDiscoveryQueryEventArgs> handle, 
            object sender, AutoDiscoveryQueryEventArgs args)
        {
            // The two auto-discovery overloads differ only in argument type. Both follow the same
            // null check and logging rule.
            try
            {
                if (handle != null)
                    handle(sender, args);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        public static void RaiseEvent(
            Action<object, AutoDiscoveryQueryResponseEventArgs> handle,
            object sender, AutoDiscoveryQueryResponseEventArgs args)
        {
            try
            {
                if (handle != null)
                    handle(sender, args);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        #endregion
        #region MasterOperation
        public static void RaiseEvent(
            Action<object, MasterOperationEventArgs> handle, object sender, MasterOperationEventArgs args)
        {
            // Master-operation events follow the same guard as every other overload.
            try
            {
                if (handle != null)
                    handle(sender, args);
            }
            catch (Exception exp)
            {
                CnsDbg.TraceAlways(
                    System.Diagnostics.TraceEventType.Error,
                    "Failed to raise event, err={0}", exp.Message.ToString());
            }
        }
        #endregion

        #region Convert Api
        //
        // when the msg is Data type, convert the msg to byte array 
        // otherwise ignore. 
        //
        public static byte[] ConvertCnsMsgToByteArray(Object obj, ref int iSize)
        {
            // obj must be a CnsMsg. For a Data message, iSize is set from IntValue, the count of
            // valid bytes, which can be smaller than the array. For any other type, null is
            // returned and iSize is left unchanged.
            CnsMsg msg = obj as CnsMsg;
            if (msg.MsgType == CnsMsgType.Data)
            {
                iSize = msg.IntValue;
                return msg.ByteData;
            }
            return null;
        }
        /// <summary>
        /// The array is stored by reference and not copied, so changing buf before it is sent
        /// changes the message. IntValue carries the number of bytes to use.
        /// </summary>
        public static CnsMsg ConvertByteArrayToCnsMsg(byte[] buf, int iSize)
        {
            CnsMsg msg = new CnsMsg(CnsMsgType.Data);
            msg.IntValue = iSize;
            msg.ByteData = buf;
            return msg;
        }
        /// <summary>
        /// Same as the two-argument form, with CustParam set as well.
        /// </summary>
        public static CnsMsg ConvertByteArrayToCnsMsg(byte[] buf, int iSize, object custParam)
        {
            CnsMsg msg = CnsHelper.ConvertByteArrayToCnsMsg(buf, iSize);
            msg.CustParam = custParam;
            return msg;
        }
        #endregion
    }
}
