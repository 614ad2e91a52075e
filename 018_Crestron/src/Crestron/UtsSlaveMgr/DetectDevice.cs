/*
 * Turns device-change notifications into join updates for the IPC server. Initialize creates a
 * static management-event watcher and subscribes handleDeviceEvent to its static event. Each event
 * re-enumerates the devices, then runs the camera update and after it the capture-hardware update.
 * Each update fetches the list again and pushes one serial join through the base class's
 * m_ipcServer. When the camera list names one of four specific models, the camera update also runs
 * an external tool, under a named mutex, to read the firmware version, and pushes that on a second
 * join.
 */
using Crestron.Net.Utils;
using DetectDevices;
using HidSharp;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Windows.Forms;

using System.Diagnostics;

namespace Crestron.UtsSlaveMgr
{
  class DetectDevice : SlaveServerBase
  {
    public IpcServer mIpcServer = null;
    public MainWindow mMmainWindow = null;
    public SlaveType mType = SlaveType.HuddlySlave;

    public DetectDevice(IpcServer ipcServer, MainWindow mainWindow, SlaveType type) :
        base(ipcServer, mainWindow, type)
    {
      mIpcServer = ipcServer;
      mMmainWindow = mainWindow;
      mType = type;
    }
    /// <summary>
    /// Init replaces the static watcher before the handler is attached. The event is static, so
    /// each call to Initialize on any instance adds one more subscription, and the handler then
    /// runs once per subscription.
    /// </summary>
    public override void Initialize()
    {
      Init(); 
      MgmtEvtWatcher.EventFromDevice0 += new MgmtEvtWatcher.Notify0(handleDeviceEvent);
    }
    public static void Init()
    {
      m_MgmtEventWatcher = new MgmtEvtWatcher(null);
    }
    private static DetectDevices.MgmtEvtWatcher m_MgmtEventWatcher;
    /// <summary>
    /// Re-enumerates the device list and discards the result; the string argument is not read.
    /// </summary>
    private static void OnKeepRunningTimer(string str)
    {
      DbgTrace.TraceAlways("[DetectDevices] OnKeepRunningTimer() is called");
      DetectDevices.DeviceList.GetDeviceList();
    }

    /// <summary>
    /// Logs each device with a 1-based counter, then updates cameras before capture hardware. Both
    /// helpers enumerate again, so they may see a list that differs from the one logged here.
    /// </summary>
    private void handleDeviceEvent()
    {
      DbgTrace.TraceAlways("[DetectDevices] handleDeviceEvent is called");
      List<DetectDevices.Device> devList = DetectDevices.DeviceList.GetDeviceList();
      int i = 0;
      foreach (DetectDevices.Device s in devList)
      {
        DbgTrace.TraceAlways("[DetectDevices] {0}: {1}, {2} {3}", ++i, s.caption, s.name, s.status);
      }
      updateCameraJoins();
      updateHdConvJoins();
    }

    private void updateCameraJoins()
    {
      // Stays "Not Connected" when no device passes the filters below; otherwise it is replaced
      // when the first caption is accepted.
      string camera_list = "Not Connected";
      List<DetectDevices.Device> devList = DetectDevices.DeviceList.GetDeviceList();
      int idx = 0;
      foreach (DetectDevices.Device s in devList)
      {
        DbgTrace.TraceAlways("[DetectDevices] caption all Devices {0}", s.caption);

        // Only devices reporting status "OK" are considered; any other status is ignored without a
        // skip message.
        if (s.status == "OK")
        {
          DbgTrace.TraceAlways("[DetectDevices] caption Device is OK {0}", s.caption);
          // Captions with the converter text or "Content" are capture inputs, not cameras. The one
          // converter camera caption is the exception: it falls through and is listed.
          if (s.caption.Contains("HD-CONV") || s.caption.Contains("Content")) 
          {
            if (!s.caption.Contains("Crestron HD-CONV-USB-300 Camera"))
            {
              DbgTrace.TraceAlways("[DetectDevices] Skip, Not a camera '{0}' .", s.caption);
              continue;
            }
          }

          // The IP camera is listed only while its USB base is reported connected.
          if (s.caption.Contains("Huddly IP Camera") && !DetectDevices.DeviceList.IsHuddlyBaseConnected())
          {
            DbgTrace.TraceAlways("[DetectDevices] Skipped Huddly IP camera becuase USB Base is not connected");
            continue;
          }

          // Example: accepted captions A and B give "A;B;", with a trailing separator; no accepted
          // caption leaves "Not Connected".
          if (idx == 0) camera_list = "";
          idx++;

          camera_list += s.caption;
          camera_list += ";";                      
        }
      }

      DbgTrace.TraceAlways("[DetectDevices][updateCameraJoins] currently attached camera list {0}", camera_list);
      m_ipcServer.OnSerialSlave(Serial.UCENGINE_ATTACHED_CAMERAS, camera_list, SlaveType.HuddlySlave, null);

      // This is a substring test on the joined list, so any accepted caption containing one of
      // these model names triggers the version lookup. That lookup can block for up to a second
      // waiting for the mutex, plus the tool's run time.
      if (camera_list.Contains("Crestron 1 Beyond i20") || camera_list.Contains("Crestron 1 Beyond i12") || camera_list.Contains("Crestron 1 Beyond p20") || camera_list.Contains("Crestron 1 Beyond p12"))
      {
        string version = GetUVCCameraVersion();
        DbgTrace.TraceAlways("[DetectDevices][updateCameraJoins] currently attached camera version={0}", version);
        // Tool output containing "error" is replaced by an empty string, which clears the version
        // join; otherwise the output is sent untrimmed.
        if (version.Contains("error"))
        {
          string emptyString = "";
          m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, emptyString, SlaveType.HuddlySlave, null);
        }
        else
        {
          m_ipcServer.OnSerialSlave(Serial.UCENGINE_CAMERA_FW_VERSION, version, SlaveType.HuddlySlave, null);
        }
      }
    }

    private void updateHdConvJoins()
    {
      // As with the camera list, "Not Connected" survives only when no OK device matches; the
      // first match wins and the loop stops.
      string hdconv_list = "Not Connected";

        List<DetectDevices.Device> devList = DetectDevices.DeviceList.GetDeviceList();
        
            foreach (DetectDevices.Device s in devList)
            {
              if (s.status == "OK")
              {
                // Converter captions containing "Camera" are the camera side of the device and are
                // left to updateCameraJoins.
                if (s.caption.Contains("HD-CONV") && !s.caption.Contains("Camera"))
                {
                    hdconv_list = s.caption;
                    break;
                }
              }
            }

            // Any caption containing this model text is reduced to the bare model string tested
            // here, dropping any surrounding words.
            if (hdconv_list.Contains("HD-CONV-USB-300"))
            {
              hdconv_list = "HD-CONV-USB-300";
            }

      DbgTrace.TraceAlways("[DetectDevices][updateHdConvJoins] currently attached capture hardware name {0}", hdconv_list);
      m_ipcServer.OnSerialSlave(Serial.RIGEL_CAPTURE_HARDWARE_NAME, hdconv_list, SlaveType.HuddlySlave, null);
    }

    /// <summary>
    /// Runs the camera tool to read the firmware version of camera index 0 and returns its standard
    /// output unchanged. The mutex is shared by name with other processes. If it is not obtained
    /// within 1000 ms, the tool is not run and an empty string is returned.
    /// </summary>
    private static string GetUVCCameraVersion()
    {
        System.Threading.Mutex mutex = null;
        string version = string.Empty;
        mutex = new System.Threading.Mutex(false, "UVCCamera_APP_Locker");
        // 硬件锁
        bool flag = false;
        bool owned = false;
        DbgTrace.TraceAlways("[DetectDevices][GetUVCCameraVersion] enter");
        try
        {
            flag = mutex.WaitOne(1000);
            owned = flag;
        }
        catch (System.Threading.AbandonedMutexException)
        {
            // An abandoned mutex is granted to this thread anyway, so it is marked owned, the tool
            // runs and the mutex is released below.
            flag = true;
            owned = true;
        }

        // Runs only when the mutex is held. The tool path is the firmware-directory environment
        // variable plus the tool's subfolder, and that same directory is the working directory.
        if (flag)
        {
            DbgTrace.TraceAlways("[DetectDevices][GetUVCCameraVersion] mutex acquired");
            string exeFile = "UVCCamera.exe";
            string firmwareDirectory = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE");
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.FileName = firmwareDirectory + @"\UVCCamera\" + exeFile;
            process.StartInfo.WorkingDirectory = firmwareDirectory;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = "--get-fw-ver 0";
            process.Start();
            // Standard output is read to its end before standard error, so this returns only after
            // the tool closes its output stream.
            string output = process.StandardOutput.ReadToEnd();
            version = output;
            DbgTrace.TraceAlways("[DetectDevices][GetUVCCameraVersion] output={0}", output);
            string err = process.StandardError.ReadToEnd();
            DbgTrace.TraceAlways("[DetectDevices][GetUVCCameraVersion] err={0}", err);
            // Waits at most 1000 ms more for the process to exit after both streams are drained;
            // the returned value does not depend on whether it exited.
            process.WaitForExit(1000);

        }
        // Releases only a mutex this thread owns, because releasing an unowned mutex throws
        // ApplicationException.
        if (mutex != null && owned)
            mutex.ReleaseMutex();
        DbgTrace.TraceAlways("[DetectDevices][GetUVCCameraVersion] version={0}", version);
        return version;
    }
  }
}
