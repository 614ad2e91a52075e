/*
 * Contract for a HID client: open, close, write reports, receive and log.
 */
using System;

namespace VerchkUCSB2CAM
{
    public interface IHidClient
    {
        void ReceiveHandler();

        void SendHandler();

        bool Open();

        void Close();

        bool Write(Byte reportId,Byte data);

        void Log(String msg);

    }
}
