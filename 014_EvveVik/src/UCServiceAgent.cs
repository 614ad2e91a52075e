using System;
using System.ServiceProcess;
using System.Threading;

namespace EvveVik
{
    /// <summary>
    /// The service that hosts ServiceProc: starting the service launches the helper programs,
    /// stopping it closes them.
    /// </summary>
    public class UCServiceAgent : ServiceBase
    {
        private ServiceProc m_ServiceProc;

        public UCServiceAgent()
        {
            this.ServiceName = "UCServiceAgent";
        }

        protected override void OnStart(string[] args)
        {
            TagLogger.DeleteLogFile();
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnStart", "Service starting");
            m_ServiceProc = new ServiceProc();
            m_ServiceProc.Initialize();
        }

        protected override void OnStop()
        {
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnStop", "Service stopping");
            if (m_ServiceProc != null)
            {
                m_ServiceProc.Dispose();
                m_ServiceProc = null;
            }
            TagLogger.WriteToLog(Thread.CurrentThread.ManagedThreadId.ToString(), "OnStop", "Service stopped");
        }

        /// <summary>
        /// Runs as a Windows service when started by the service manager. From a console it starts
        /// the helpers at once and stops them when Enter is pressed (or its input ends).
        /// </summary>
        static void Main(string[] args)
        {
            UCServiceAgent service = new UCServiceAgent();
            if (Environment.UserInteractive)
            {
                service.OnStart(args);
                Console.WriteLine("UCServiceAgent running, press Enter to stop");
                Console.ReadLine();
                service.OnStop();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }
    }
}
