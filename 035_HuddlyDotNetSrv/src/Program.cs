using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Huddly.Sdk;

namespace HuddlyDotNetSrv
{
    /// <summary>
    /// Monitors the camera and serves the slave manager over the pipe HuddlyDotNetSrvPipe, one
    /// JSON SrvSlvMsg per line each way. Messages raised before the slave connects wait for it.
    /// </summary>
    public static class Program
    {
        public const string PipeName = "HuddlyDotNetSrvPipe";

        internal static string LogDirectory =>
            Environment.GetEnvironmentVariable("CRESTRON_LOG") ?? @"C:\Program Files\Crestron\CCS400\User\Logs";

        private static readonly Channel<string> mToSlave = Channel.CreateUnbounded<string>();

        public static async Task Main(string[] args)
        {
            HuddlyDevice.DetectionEvent += ToSlave;
            DeviceInfo.DeviceInfoEvent += ToSlave;
            DeviceLog.DeviceLogEvent += ToSlave;
            AutoFraming.AutoFramingEvent += CSaveMessages.Log;
            _ = Task.Run(HuddlyDevice.StartMonitoring);

            // The slave starts this program once its camera is attached; the pipe opens when the
            // camera is found.
            while (HuddlyDevice.GetConnectedDevice() == null)
            {
                await Task.Delay(500);
            }

            while (true)
            {
                using var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync();
                CSaveMessages.Log("[Main] slave connected");
                using var cts = new CancellationTokenSource();
                Task sending = SendToSlave(new StreamWriter(pipe) { AutoFlush = true }, cts.Token);
                var reader = new StreamReader(pipe);
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    await FromSlave(line);
                }
                cts.Cancel();
                await sending;
                CSaveMessages.Log("[Main] slave disconnected");
            }
        }

        private static void ToSlave(string message)
        {
            mToSlave.Writer.TryWrite(message);
        }

        private static async Task SendToSlave(StreamWriter writer, CancellationToken ct)
        {
            try
            {
                await foreach (string message in mToSlave.Reader.ReadAllAsync(ct))
                {
                    await writer.WriteLineAsync(message);
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is IOException)
            {
            }
        }

        /// <summary>
        /// Applies a Setup or Update message of the slave: framing mode, people counting and its
        /// mode, throttle, device log collection.
        /// </summary>
        internal static async Task FromSlave(string json)
        {
            try
            {
                CSaveMessages.Log("[FromSlave] " + json);
                SrvSlvMsg msg = SrvSlvMsg.DesrializeToObject(json);
                IDevice device = HuddlyDevice.GetConnectedDevice();
                string value;

                if (msg.GetValue("Setup", out value)) HuddlyDevice.m_strSetup = value;
                if (msg.GetValue("Throttle", out value)) int.TryParse(value, out HuddlyDevice.m_iThrottle);
                if (msg.GetValue("AutoFrameEnable", out value)) HuddlyDevice.m_strAutoFrame = value;
                if (msg.GetValue("AutoZoomMode", out value) && value.Length > 0)
                {
                    HuddlyDevice.m_strAutoZoomMode = value;
                    await new AutoFraming(device, value).SetNewModeAsync(value);
                }

                bool counting = msg.GetValue("CountingEnable", out value);
                if (counting) HuddlyDevice.m_strCountingEnable = value;
                if (msg.GetValue("CountingMode", out value))
                {
                    HuddlyDevice.m_strCountingMode = value;
                    counting = true;
                }
                if (counting)
                {
                    HuddlyDevice.StopDetections();
                    HuddlyDevice.StartDetections();
                }

                if (msg.GetValue("CollectDeviceLogs", out value) && value.Length > 0)
                {
                    await DeviceLog.RetrieveDeviceLogs(device, CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                CSaveMessages.Log("[FromSlave] Exception caught, error msg:" + e.Message);
            }
        }
    }
}
