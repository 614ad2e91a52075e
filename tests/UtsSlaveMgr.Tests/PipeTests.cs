using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Crestron.UtsSlaveMgr;
using Xunit;

namespace UtsSlaveMgr.Tests
{
    public partial class FirmwareIpcTests
    {
        // The remote side of the slaves' pipes: a 4-byte little-endian length, then UTF-8.
        private static string ReadFrame(Stream s)
        {
            byte[] len = ReadBytes(s, 4);
            return Encoding.UTF8.GetString(ReadBytes(s, BitConverter.ToInt32(len, 0)));
        }

        private static byte[] ReadBytes(Stream s, int count)
        {
            byte[] buf = new byte[count];
            for (int read = 0; read < count;)
            {
                Task<int> n = s.ReadAsync(buf, read, count - read);
                Assert.True(n.Wait(10000) && n.Result > 0, "pipe read");
                read += n.Result;
            }
            return buf;
        }

        private static void WriteFrame(Stream s, string str)
        {
            byte[] data = Encoding.UTF8.GetBytes(str);
            s.Write(BitConverter.GetBytes(data.Length), 0, 4);
            s.Write(data, 0, data.Length);
            s.Flush();
        }

        // On Mono a named pipe is a file in the temp folder: the exe has the test host's TMPDIR.
        private static NamedPipeServerStream PipeServer(string name)
        {
            return new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        [Fact]
        public void CrPipeAsksForUpdateAndCarriesJoinsBothWays()
        {
            // No registry value: the slave uses its default pipe name.
            using (NamedPipeServerStream remote = PipeServer("CR2_IP_SM"))
            {
                Task connected = remote.WaitForConnectionAsync();
                m_fx.Firmware.CreateSlave((int)SlaveType.CRSlave);
                Assert.True(connected.Wait(10000));

                // Connected while the firmware is up: the slave asks for the current joins.
                Assert.Equal((int)SlaveType.CRSlave, Wait.Take(m_fx.Firmware.Msgs, m => m.Type == 0x54).Slave);

                m_fx.Firmware.Digital((int)SlaveType.CRSlave, 5, 1);
                Assert.Equal("{\"MsgDic\":{\"DigitalJoin\":\"{\\\"Join\\\":\\\"5\\\",\\\"Value\\\":\\\"1\\\"}\"}}", ReadFrame(remote));

                WriteFrame(remote, "{\"MsgDic\":{\"PSerialJoin\":\"{\\\"Join\\\":\\\"9\\\",\\\"Value\\\":\\\"hi\\\"}\"}}");
                IpcMsg msg = m_fx.Firmware.Next(0x43, 9);
                Assert.Equal("hi", msg.Value);
                Assert.Equal((int)SlaveType.CRSlave, msg.Slave);
            }
        }

        [Fact]
        public void UcprPipeSendsUrgentJoinsAtOnceAndDebouncesTheRest()
        {
            using (NamedPipeServerStream remote = PipeServer("CR_IP_SM"))
            {
                Task connected = remote.WaitForConnectionAsync();
                m_fx.Firmware.CreateSlave((int)SlaveType.UCPR);
                Assert.True(connected.Wait(10000));

                // 27753 goes 1 then 0 inside the debounce window: only its last value is written,
                // after the immediate 27770.
                m_fx.Firmware.Digital((int)SlaveType.UCPR, 27753, 1);
                m_fx.Firmware.Digital((int)SlaveType.UCPR, 27753, 0);
                m_fx.Firmware.Digital((int)SlaveType.UCPR, 27770, 1);
                Assert.Contains("\\\"Join\\\":\\\"27770\\\",\\\"Value\\\":\\\"1\\\"", ReadFrame(remote));
                Assert.Contains("\\\"Join\\\":\\\"27753\\\",\\\"Value\\\":\\\"0\\\"", ReadFrame(remote));

                WriteFrame(remote, "{\"MsgDic\":{\"AnalogJoin\":\"{\\\"Join\\\":\\\"30\\\",\\\"Value\\\":\\\"7\\\"}\"}}");
                IpcMsg msg = m_fx.Firmware.Next(0x22, 30);
                Assert.Equal("7", msg.Value);
                Assert.Equal((int)SlaveType.UCPR, msg.Slave);
            }
        }
    }
}
