/*
 * Runs a queued log-file upload for the device and maps incoming digital and serial join values
 * onto the device model. The request at the head of _LogFileRequestQueue is copied into
 * m_HCustomDevice.LogFile. When UploadLogFile receives a string containing "XiODone", it uploads
 * the local zip asynchronously over HTTP. The completion handler then either schedules a retry on
 * a one-shot timer, or deletes the file, removes it from the queue and raises join events to
 * request the next zip. The retry count, progress fields, file name and timers are instance fields
 * shared by these handlers, so each request moves through the steps in order: request, XiODone,
 * upload, completion. The join setters test a join number and a value and update one property of
 * the camera, presentation box, engine or UI project object; the camera and presentation box
 * setters also report whether the value changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Timers;
using Net.IOTHUB.Hydrogen;
using System.Management.Automation;
using Newtonsoft.Json;
using Crestron.Net.Utils;
using Crestron.Net.Utils.Http.Client;
using Crestron.Device.Models;
using Crestron.Device.Builders;
using Crestron.Component.Models;
using System.Security.Cryptography;

namespace Crestron.UtsSlaveMgr
{	
    internal partial class SlaveHydrogen : SlaveServerBase
	{  		
        /// <summary>
        ///     Upload log files
        /// </summary>
        bool UploadLogFile(string str)
		{
            DbgTrace.TraceAlways("[LogFile][UploadLogFile][string]-Call to UploadLogFile");
            bool b = false;

            try
            {
                // Input without "XiODone" is only traced. The retry timer passes exactly that
                // literal so the current queue head is uploaded again.
                if (str.Contains("XiODone") == true)
                {
                    //use HTTP to send the response to service for file uploading
                    string UploadUrl = m_HCustomDevice.LogFile.LogFilePathUrl + "/" + m_HCustomDevice.LogFile.LogFileName
                        + m_HCustomDevice.LogFile.SASToken;

                    // A first attempt starts the count at 1, and a call from a retry leaves the
                    // count as it is, so the completion handler can count attempts. The count
                    // returns to 0 only after a success or after giving up.
                    if (_UploadLogRetryCount == 0)
                    {
                        _UploadLogRetryCount = 1;
                    }

                    // The trace leaves out SASToken, which is appended to the URL directly after
                    // the file name with no separator.
                    DbgTrace.TraceAlways("[LogFile][UploadLogFile][string]-Starting Url Uploader url = [" 
                        + m_HCustomDevice.LogFile.LogFilePathUrl + "/" + m_HCustomDevice.LogFile.LogFileName
                        + "] File =[" + m_HCustomDevice.LogFile.LogFileName 
                        + "] UploadLogRetryCount=" + _UploadLogRetryCount.ToString());
                    
                    //create header
                    Crestron.Net.Utils.Printf.Header[] headers = new Crestron.Net.Utils.Printf.Header[m_HCustomDevice.LogFile.Headers.Count];
                    // Each Hydrogen header of the request is copied into the array handed to the
                    // HTTP client, so the array length equals the header count.
                    int idx = 0;

                    foreach (global::Net.IOTHUB.Hydrogen.Header uheader in m_HCustomDevice.LogFile.Headers)
                    {
                        headers[idx] = new Crestron.Net.Utils.Printf.Header();
                        headers[idx].Name = uheader.Name;
                        headers[idx].Value = uheader.Value;
                        idx++;
                    }
                    // Reset so the progress handler traces the first percentage above zero for
                    // this upload.
                    _LogFileProgressPercentage = 0;


                    // The local zip is looked up in the folder named by CRESTRON_FIRMWARE_UPDATE,
                    // under the same name used in the upload URL. The completion handler rebuilds
                    // this same path to delete the file.
                    string UploadPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
                    UploadPath = UploadPath + "\\";
                    UploadPath = UploadPath + m_HCustomDevice.LogFile.LogFileName;


                    // A new client is created for each attempt, and both handlers are attached
                    // before the upload starts so that its progress and completion events reach
                    // this class.
                    HTTPClient HttpClient = new HTTPClient();
                    HttpClient.UploadClient = new CertWebClient();

                    HttpClient.UploadClient.UploadProgressChanged +=
                        new UploadProgressChangedEventHandler(OnUploadClient_UploadProgressChanged);

                    HttpClient.UploadClient.UploadFileCompleted +=
                        new UploadFileCompletedEventHandler(OnUploadClient_UploadFileCompleted);

                    // The upload runs asynchronously. Its outcome arrives later in
                    // OnUploadClient_UploadFileCompleted, which handles retries, deletion and
                    // dequeuing.
                    HttpClient.HttpAsyncUpload(UploadUrl,
                        UploadPath,
                        headers,
                        "", "", false);

                }
                else
                {
                    DbgTrace.TraceAlways("[LogFile][UploadLogFile][string]-No Log Upload status");
                }

            }
            catch (Exception ex)
            {
                // Any exception while building or starting the upload is only traced, and no retry
                // timer is started from this path.
                DbgTrace.TraceAlways("[LogFile][UploadLogFile][string]-UploadLogFile Exception=" + ex.Message);
            }
            
			return b;
		}

        /// <summary>
        /// Counts progress events in UploadLogFileIndex and traces only when the reported
        /// percentage differs from the last one, resetting the counter at each change. For example,
        /// events at 3%, 3% and 4% trace 3% and 4%, and leave the index at 0 after the 4% event.
        /// </summary>
        void OnUploadClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            try
            {
                UploadLogFileIndex++;

                if (_LogFileProgressPercentage != e.ProgressPercentage)
                {
                    DbgTrace.TraceAlways("[LogFile]-Upload Log File progress: bytes  [" + e.ProgressPercentage + "%]");
                    _LogFileProgressPercentage = e.ProgressPercentage;
                    UploadLogFileIndex = 0;
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[LogFile]-OnUploadClient_UploadProgressChanged Exception=" + ex.Message);
            }           
        }

        /// <summary>
        /// Decides between retry, give-up and success for the request at the head of
        /// _LogFileRequestQueue. The give-up and success branches both delete the local zip, remove
        /// the head and, if requests remain, name the next zip and ask for it.
        /// </summary>
        void OnUploadClient_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Finish Log File Uploading");

                string str = String.Empty;

                // A null argument or a null Error both fall through to the success path with str
                // still empty.
                if (e != null)
                {
                    if (e.Error != null)
                    {
                        str = e.Error.ToString();
                        DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Error Msg=" + str);
                        //start a timer and check for log files
                        if (m_FileUploadRetryTimer != null)
                        {
                            // Any earlier retry timer is detached and stopped first, so only one
                            // retry is pending at a time.
                            m_FileUploadRetryTimer.Elapsed -= new ElapsedEventHandler(OnFileUploadRetryTimer_Elapsed);
                            m_FileUploadRetryTimer.Stop();
                            m_FileUploadRetryTimer = null;
                        }
                        // With the count starting at 1, failures at counts 1 and 2 schedule
                        // retries and raise the count to 2 and then 3. The third failure sees 3
                        // and gives up, so a file gets at most three attempts.
                        if (_UploadLogRetryCount <= 2)
                        {
                            DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Start a timer to retry again a little later. UploadLogRetryCount=" + _UploadLogRetryCount.ToString());
                            //start a timer and check for log files
                            m_FileUploadRetryTimer = new System.Timers.Timer(300000); //5 minutes
                            // Fires once after five minutes. OnFileUploadRetryTimer_Elapsed then
                            // runs on a thread-pool thread and calls UploadLogFile again for the
                            // same queue head and file name.
                            m_FileUploadRetryTimer.AutoReset = false;
                            m_FileUploadRetryTimer.Elapsed += new ElapsedEventHandler(OnFileUploadRetryTimer_Elapsed);
                            m_FileUploadRetryTimer.Start();

                            _UploadLogRetryCount++;
                        }
                        else
                        {
                            // Giving up resets the count so the next queued file starts again at
                            // 1.
                            _UploadLogRetryCount = 0;
                                DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Hit max retrys to upload logs[" +
                                m_HCustomDevice.LogFile.LogFileName + "] No more retrys to this file");
                            // Deleting the empty file.
                            string UploadPath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
                            UploadPath = UploadPath + "\\";
                            UploadPath = UploadPath + m_HCustomDevice.LogFile.LogFileName;
                            // The failed zip is removed from disk, the same cleanup the success
                            // path does. File.Delete does not throw when the file is already
                            // absent.
                            System.IO.File.Delete(UploadPath);
                            DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Listing request Queue size=" + _LogFileRequestQueue.Count);
                            DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Deleting file = " + UploadPath);
                            // The head of the queue is the request whose file was just attempted,
                            // since m_HCustomDevice.LogFile is taken from index 0.
                            _LogFileRequestQueue.RemoveAt(0); //remove current from queue
                            DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Removing failed file from queue");
                            DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Listing request Queue size=" + _LogFileRequestQueue.Count);
                            if (_LogFileRequestQueue.Count > 0)
                            {
                                DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-LogFile queue size = "
                                    + _LogFileRequestQueue.Count.ToString() + " UploadLogRetryCount=" + _UploadLogRetryCount.ToString());
                                //send next file request
                                m_HCustomDevice.LogFile = _LogFileRequestQueue[0];
                                // A new name is built from the current time. The pattern M/d/yyyy
                                // HH:mm:ss:ffff has its spaces, slashes and colons turned into
                                // underscores, giving a name shaped like
                                // UC_EngineLog_M_d_yyyy_HH_mm_ss_ffff.zip, with ten-thousandths of
                                // a second separating names made close together.
                                String sNewLogFileName = "UC_EngineLog_";
                                sNewLogFileName += String.Format("{0:M/d/yyyy HH:mm:ss:ffff}", DateTime.Now);
                                sNewLogFileName = sNewLogFileName.Replace(" ", "_");
                                sNewLogFileName = sNewLogFileName.Replace("/", "_");
                                sNewLogFileName = sNewLogFileName.Replace(":", "_");
                                sNewLogFileName = sNewLogFileName + ".zip";
                                m_HCustomDevice.LogFile.LogFileName = sNewLogFileName;

                                // With a firmware version on the presentation box, the next file
                                // is requested through RequestLogsFiles, which sends a join pulse
                                // followed by a delayed serial.
                                if (!string.IsNullOrEmpty(m_HDevice.UcPresentationBox.FirmwareVersion))
                                {
                                    RequestLogsFiles(m_HCustomDevice.LogFile.LogFileName);
                                }
                                else
                                {
                                    // Without a firmware version, the name goes straight to serial
                                    // join 33048, with no join pulse and no two-minute delay.
                                    HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33048, m_HCustomDevice.LogFile.LogFileName));
                                    DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]Sending To Firmware to create Log Zip file=[" + m_HCustomDevice.LogFile.LogFileName + "]");
                                }
                            }
                        }
                        // Returning here keeps the failure branches away from the success cleanup
                        // below, which would otherwise delete and dequeue the file a second time.
                        return;
                    }
                }
                // Reached only when there was no error. The retry count is cleared and the same
                // local path as in UploadLogFile is rebuilt for deletion.
                _UploadLogRetryCount = 0;
                string UploadFilePath = System.Environment.GetEnvironmentVariable("CRESTRON_FIRMWARE_UPDATE");
                UploadFilePath = UploadFilePath + "\\";
                UploadFilePath = UploadFilePath + m_HCustomDevice.LogFile.LogFileName;
                //success
                if (str == String.Empty)
                {//no error, lets send a response if we are still connected
                    //clear out upload information
                    m_HCustomDevice.LogFile.LogFileName = m_HCustomDevice.LogFile.LogFileName;// file name
                    // Headers and the SAS token are cleared before the object is reported, so the
                    // response sent to Hydrogen carries neither. The cid is copied from m_HDevice.
                    m_HCustomDevice.LogFile.Headers = null;
                    m_HCustomDevice.LogFile.SASToken = "";
                    m_HCustomDevice.cid = m_HDevice.cid;

                    //used to upload log file status to hydrogen
                    if (_bConnected && _HydrogenMgr != null)
                    {
                        // The response is sent only while connected and with a manager present.
                        // The file is still deleted and dequeued when it is not sent.
                        _HydrogenMgr.SendUploadedLogsResponseToHydrogen(m_HCustomDevice);
                    }

                }
                // Deleting  file.
                System.IO.File.Delete(UploadFilePath);
		DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Deleting file = "+UploadFilePath);
                //Success send next file request
                //remove from queue
                _LogFileRequestQueue.RemoveAt(0);//remove current from queue
                DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-Now check if something is in queue");
                // Continues the queue: the next head becomes the current request, gets a new zip
                // name by the same scheme as the give-up branch, and is requested the same way.
                // With an empty queue, the chain stops until something new is queued.
                if (_LogFileRequestQueue.Count > 0)
                {
                    DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-LogFile queue size = " + _LogFileRequestQueue.Count.ToString());

                    m_HCustomDevice.LogFile = _LogFileRequestQueue[0];

                    String sNewLogFileName = "UC_EngineLog_";
                    sNewLogFileName += String.Format("{0:M/d/yyyy HH:mm:ss:ffff}", DateTime.Now);
                    sNewLogFileName = sNewLogFileName.Replace(" ", "_");
                    sNewLogFileName = sNewLogFileName.Replace("/", "_");
                    sNewLogFileName = sNewLogFileName.Replace(":", "_");
                    sNewLogFileName = sNewLogFileName + ".zip";
                    m_HCustomDevice.LogFile.LogFileName = sNewLogFileName;

                    if (!string.IsNullOrEmpty(m_HDevice.UcPresentationBox.FirmwareVersion))
                    {
                        RequestLogsFiles(m_HCustomDevice.LogFile.LogFileName);
                    }
                    else
                    {
                        HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33048, m_HCustomDevice.LogFile.LogFileName));
                        DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]Sending To Firmware to create Log Zip file=[" + m_HCustomDevice.LogFile.LogFileName + "]");
                    }
                }
                else
                {
                    DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-LogFile queue size = " + _LogFileRequestQueue.Count.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception is only traced, and this handler starts no retry timer on that
                // path.
                DbgTrace.TraceAlways("[LogFile]-UploadClient_UploadFileCompleted Exception=" + ex.Message);
            }

        }

        /// <summary>
        /// Starts the two-step log request. It pulses digital join 27772, and after a two-minute
        /// one-shot delay, OnGetFileDelayTimer_Elapsed sends the file name on serial join 33048.
        /// </summary>
        void RequestLogsFiles(string fileName)
        {
            //start a timer, get the log files after the timer elapses
            try
            {
                DbgTrace.TraceAlways("[LogFile][RequestLogsFiles]");

                // Sending 1 and then 0 produces a pulse rather than leaving the join held at 1.
                HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27772, 1));
                HydrogenDeviceDigital(this, new HydrogenDeviceDigitalgUpdateEventArgs(27772, 0));
                //start timer to send the file path for the second half of the upload
                if (m_GetFileDelayTimer != null)
                {
                    m_GetFileDelayTimer.Elapsed -= new ElapsedEventHandler(OnFileUploadRetryTimer_Elapsed);
                    m_GetFileDelayTimer.Stop();
                    m_GetFileDelayTimer = null;
                }

                // A new one-shot timer takes the place of any pending one, so a repeated request
                // restarts the two-minute wait.
                m_GetFileDelayTimer = new System.Timers.Timer(120000); //2 minutes
                m_GetFileDelayTimer.AutoReset = false;
                m_GetFileDelayTimer.Elapsed += new ElapsedEventHandler(OnGetFileDelayTimer_Elapsed);
                m_GetFileDelayTimer.Start();

                // The timer handler reads this field rather than the argument, so a later call
                // changes the name it sends.
                _ActiveXiOfileName = fileName;
            }
            catch(System.Exception ex)
            {
                DbgTrace.TraceAlways("[LogFile]RequestLogsFiles-Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the delay ends and sends the most recently stored name
        /// on serial join 33048.
        /// </summary>
        void OnGetFileDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DbgTrace.TraceAlways("[LogFile][OnGetFileDelayTimer_Elapsed]");
            HydrogenDeviceSerial(this, new HydrogenDeviceSerialUpdateEventArgs(33048, _ActiveXiOfileName));
            DbgTrace.TraceAlways("[LogFile][OnGetFileDelayTimer_Elapsed]Sending To Firmware to create Log Zip file=[" + _ActiveXiOfileName + "]");
        }

        /// <summary>
        /// if a file is found in the queue it is sent to the app service
        /// </summary>
        void OnFileUploadRetryTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                DbgTrace.TraceAlways("[LogFile][OnFileUploadRetryTimer_Elapsed]-On File Upload Retry Time");
                // Does nothing if the queue has emptied in the meantime. Otherwise it uploads the
                // current LogFile again with the same name, URL and headers.
                if (_LogFileRequestQueue.Count > 0)
                {
                        DbgTrace.TraceAlways("[LogFile][UploadFileCompleted]-LogFile queue size = "
                            + _LogFileRequestQueue.Count.ToString());
                        //send last request again
                        UploadLogFile("XiODone");
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("[LogFile][OnFileUploadRetryTimer_Elapsed]-OnFileUploadRetryTimer_Elapsed Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Applies a camera digital join to CameraAccessory and returns true only when the targeted
        /// flag changes. Joins 17350 and 17351 set framing in opposite senses for any value; joins
        /// 27746 to 27749 act only on value 1; join 27729 and unknown joins change nothing.
        /// </summary>
        bool SetCameraDigital(int iJoinOut, int iValue)
		{
			bool b = false;

            try
            {
                // With no camera accessory, every join is ignored and false is returned.
                if (m_HDevice.CameraAccessory != null)
                {
                    // Value 1 turns framing off and any other value turns it on. For example, join
                    // 17350 with 1 while framing is on returns true and turns it off, and the same
                    // call again returns false.
                    if (iJoinOut == 17350)
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.CameraAccessory.IsGeniusFramingEnabled == true)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.IsGeniusFramingEnabled = false;
                        }
                        else
                        {
                            if (m_HDevice.CameraAccessory.IsGeniusFramingEnabled == false)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.IsGeniusFramingEnabled = true;
                        }
                    }

                    else if (iJoinOut == 17351)
                    {
                        // The reverse of join 17350: 1 enables framing and any other value
                        // disables it.
                        if (iValue == 1)
                        {
                            if (m_HDevice.CameraAccessory.IsGeniusFramingEnabled == false)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.IsGeniusFramingEnabled = true;
                        }
                        else
                        {
                            if (m_HDevice.CameraAccessory.IsGeniusFramingEnabled == true)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.IsGeniusFramingEnabled = false;
                        }
                    }
                    else if (iJoinOut == 27729)
                    {
                    }

                    else if (iJoinOut == 27746)
                    {
                        // Value 0 is ignored for this join. Clearing the flag is done by a
                        // separate join, 27747.
                        if (iValue == 1)
                        {
                            if (m_HDevice.CameraAccessory.OccupantCountEnabled == false)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.OccupantCountEnabled = true;
                        }
                    }
                    else if (iJoinOut == 27747)
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.CameraAccessory.OccupantCountEnabled == true)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.OccupantCountEnabled = false;
                        }
                    }
                    else if (iJoinOut == 27748)
                    {
                        // Joins 27748 and 27749 form the same on/off pair for
                        // OccupantCountConstant, again acting only on value 1.
                        if (iValue == 1)
                        {
                            if (m_HDevice.CameraAccessory.OccupantCountConstant == false)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.OccupantCountConstant = true;
                        }
                    }
                    else if (iJoinOut == 27749)
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.CameraAccessory.OccupantCountConstant == true)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.OccupantCountConstant = false;
                        }
                    }
                    else if (iJoinOut == 27750) //AlwaysActive
                    {
                        // Unlike the pairs above, this join carries the state itself: 0 clears
                        // OccupantCountActive and any other value sets it.
                        if (iValue == 0)//off
                        {
                            if (m_HDevice.CameraAccessory.OccupantCountActive == true)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.OccupantCountActive = false;
                        }
                        else
                        {//on
                            if (m_HDevice.CameraAccessory.OccupantCountActive == false)
                            {
                                b = true;
                            }
                            m_HDevice.CameraAccessory.OccupantCountActive = true;
                        }
                    }


				}

            }
            catch (Exception ex)
            {
                // On failure the exception is traced and false is returned, as if nothing changed.
                DbgTrace.TraceAlways("Exception calling SetCameraDigital , ex={0}", ex.Message);
            }
			return b;
		}

        /// <summary>
        /// Applies presentation box joins as on/off pairs, each acting only when the value is 1,
        /// and returns true when the targeted property flips. A null UcPresentationBox or an
        /// unknown join returns false.
        /// </summary>
        bool SetUCPRDigital(int iJoinOut, int iValue)
        {
            bool b = false;

            try
            {
                if (m_HDevice.UcPresentationBox != null)
                {
                    if (iJoinOut == 27752) //DisableUcPresentationBox
                    {
                        // For example, value 1 while IsConnected is true returns true and clears
                        // the flag, and value 0 leaves it untouched.
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.IsConnected == true)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.IsConnected = false;
                        }

                    }
                    else if (iJoinOut == 27751) //EnableUcPresentationBox
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.IsConnected == false)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.IsConnected = true;
                        }
                    }
                    else if (iJoinOut == 27753) //SetUsbTypeASerpentWired
                    {
                        // USB-A state is a single flag: join 27753 sets UsbAConnected and join
                        // 27754 clears it.
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.UsbAConnected == false)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.UsbAConnected = true;
                        }
                    }
                    else if (iJoinOut == 27754) //SetUsbTypeASerpentWireless
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.UsbAConnected == true)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.UsbAConnected = false;
                        }
                    }

                    else if (iJoinOut == 27755) //SetUsbTypeCConnectedYes
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.UsbCConnected == false)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.UsbCConnected = true;
                        }
                    }
                    else if (iJoinOut == 27756) //SetUsbTypeCConnectedNo
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.UsbCConnected == true)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.UsbCConnected = false;
                        }
                    }
                    else if (iJoinOut == 27757) //SetByodActiveYes
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.ByodActive == false)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.ByodActive = true;
                        }
                    }
                    else if (iJoinOut == 27758) //SetByodActiveNo
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.ByodActive == true)
                            {
                                b = true;
                            }
                            m_HDevice.UcPresentationBox.ByodActive = false;
                        }

                    }
                    else if (iJoinOut == 27760) //HdmiCableConnectedYes
                    {
                        if (iValue == 1) //HdmiCableConnectedYes
                        {
                            if (m_HDevice.UcPresentationBox.HdmiConnected == false)
                            {
                                b = true;
                            }

                            m_HDevice.UcPresentationBox.HdmiConnected = true;
                        }

                    }
                    else if (iJoinOut == 27761)//HdmiCableConnectedNo
                    {
                        if (iValue == 1)
                        {
                            if (m_HDevice.UcPresentationBox.HdmiConnected == true)
                            {
                                b = true;
                            }

                            m_HDevice.UcPresentationBox.HdmiConnected = false;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetUCPRDigital , ex={0}", ex.Message);
            }
            return b;
        }

        /// <summary>
        /// Applies engine joins without change tracking. Joins 27736 and 27737 set
        /// IsWindowsUpdateEnabled for both values, in opposite senses; joins 27738 and 27739 set
        /// IsLogitechSyncEnabled only when the value is 1.
        /// </summary>
        bool SetUCEngineDigital(int iJoinOut, int iValue)
        {
            bool b = false;


            try
            {
                if (m_HDevice.UCEngine != null)
                {

                    if (iJoinOut == 27736) //WindowsUpdatingDisabled
                    {
                        if (iValue == 1)
                        {
                            m_HDevice.UCEngine.IsWindowsUpdateEnabled = false;
                        }
                        else
                        {
                            m_HDevice.UCEngine.IsWindowsUpdateEnabled = true;
                        }
                    }
                    else if (iJoinOut == 27737) //WindowsUpdatingEnabled
                    {
                        if (iValue == 1)
                        {
                            m_HDevice.UCEngine.IsWindowsUpdateEnabled = true;
                        }
                        else
                        {
                            m_HDevice.UCEngine.IsWindowsUpdateEnabled = false;
                        }
                    }
                    // This starts a second if chain, so the sync joins are still tested after the
                    // Windows Update joins. Because the join numbers differ, at most one branch
                    // acts.
                    if (iJoinOut == 27739) //LogitechSyncDisabled
                    {
                        if (iValue == 1)
                        {
                            m_HDevice.UCEngine.IsLogitechSyncEnabled = false;
                        }
                    }
                    else if (iJoinOut == 27738) //LogitechSyncEnabled
                    {
                        if (iValue == 1)
                        {
                            m_HDevice.UCEngine.IsLogitechSyncEnabled = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetUCEngineDigital , ex={0}", ex.Message);
            }
            return b;

        }

        /// <summary>
        /// Ensures m_HDevice.UiUserProject exists, then stores str in the field chosen by the join:
        /// 33022 for CompiledOn, 27717 for ProjectFileHash and 32785 for ProjectName. Join 27718
        /// and any other join store nothing.
        /// </summary>
        void SetSerialUiUserProjectDetails(int iJoinOut, string str)
        {
            //create the device object if needed
            if (m_HDevice.UiUserProject == null)
            {
                m_HDevice.UiUserProject = new UiUserProject();
            }

            // PropertyType is rewritten on each call along with cid, even when the object already
            // existed.
            m_HDevice.UiUserProject.cid = m_HDevice.cid;//always copy the cloudData id
            m_HDevice.UiUserProject.PropertyType = "UiUserProject";
            if (iJoinOut == 27718)
            {

            }
            else if (iJoinOut == 33022)
            {
                m_HDevice.UiUserProject.CompiledOn = str;
            }
            else if (iJoinOut == 27717)
            {
                m_HDevice.UiUserProject.ProjectFileHash = str;
            }
            else if (iJoinOut == 32785)
            {
                m_HDevice.UiUserProject.ProjectName = str;
            }
        }

        /// <summary>
        /// Only join 27730 creates the UiUserProject object, and only when it is missing. An
        /// existing object is left as it is, and any other join or value does nothing.
        /// </summary>
        void SetDigitUiUserProjectDetails(int iJoinOut, int iValue)
        {


            try
            {
                //create the device object if needed
                if (iJoinOut == 27730 && m_HDevice.UiUserProject == null)
                {
                    m_HDevice.UiUserProject = new UiUserProject();
                    m_HDevice.UiUserProject.cid = m_HDevice.cid;
                    m_HDevice.UiUserProject.PropertyType = "UiUserProject";
                }



            }
            catch (Exception ex)
            {
                DbgTrace.TraceAlways("Exception calling SetDigitUiUserProjectDetails , ex={0}", ex.Message);
            }

        }

        /// <summary>
        /// Reads CRClientList.json from the folder named by CRESTRON_INTERNAL_SETTINGS and parses
        /// it as a map from string keys to ClientInfo.
        /// </summary>
        void ReadClientDetails()
        {
            try
            {
                string json = File.ReadAllText(Environment.GetEnvironmentVariable("CRESTRON_INTERNAL_SETTINGS") + "\\CRClientList.json");
                var CrClientJsonObj = JsonConvert.DeserializeObject<Dictionary<string, ClientInfo>>(json);
            }
            catch (Exception ex)
            {
                // A missing file or malformed JSON ends up here and is only traced as an error.
                DbgTrace.TraceError("Exception in SaveClientDetaiils, err={0}", ex.Message);
            }

        }
    }
}
