/*
 * Runs one virtual camera device that a native driver exposes through the CamDev handle. The
 * device turns driver events into .NET events and sends pan, tilt, zoom, name, extension-unit
 * replies and video frames back to the driver. Open marks the device initialized, starts a
 * background loop that waits for driver events, and then pushes the starting camera state. Every
 * driver call holds handleLock. Calls that only use the handle take a read lock, and the write
 * lock is held while the handle or frame buffer fields are replaced. Once the event loop ends, the
 * stopped flag makes later calls return without touching the driver, and Dispose closes the handle
 * and frees the frame buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using RalroTia.Exceptions;
using RalroTia.Logging;
using RalroTia.SwdCamera.Models;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace RalroTia.SwdCamera
{
    /// <summary>
    /// IP Swd Camera device representing a virtual loopback camera device.
    /// </summary>
    public sealed class SwdCameraDevice : ISwdCameraDevice, IDisposable
    {
        /// <summary>
        /// Class-wide logger. The event loop declares its own local logger that hides this one
        /// inside the lambda.
        /// </summary>
        private readonly ILogger logger;
        private readonly CancellationTokenSource eventLoopCts;
        /// <summary>
        /// Recursion is allowed because the event loop holds a read lock while it raises events. A
        /// subscriber that calls a read-locking method such as SetPan from that handler re-enters
        /// the read lock on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim handleLock = new(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Native device handle from the constructor. Dispose sets it to IntPtr.Zero, and
        /// ShouldAbort treats zero as a closed device.
        /// </summary>
        internal IntPtr CamDev { get; private set; }
        /// <summary>
        /// Set only by Open. Until then ShouldAbort blocks every driver call.
        /// </summary>
        private volatile bool initialized;
        /// <summary>
        /// Set by the event loop once it exits after its last wait. ShouldAbort then rejects calls
        /// silently, without the warning given for an uninitialized device.
        /// </summary>
        private volatile bool stopped;
        /// <summary>
        /// Last frame number sent. PushFrame pre-increments it, so the first frame after Open or
        /// after a state-change event is numbered 1.
        /// </summary>
        private uint frameSequence;
        /// <summary>
        /// Capacity in bytes of cachedBuffer, or 0 when nothing is allocated. GetBuffer and
        /// FreeBuffer both decide what to do from this value.
        /// </summary>
        private int bufferSize;
        private IntPtr cachedBuffer;
        private string currentName;
        /// <summary>
        /// The last auto-zoom, pan, tilt and zoom values known to this object. Driver events and
        /// the setters both update them, and the change events fire only when an incoming value
        /// differs from these.
        /// </summary>
        private bool _autoZoom;
        private SwdPan _pan;
        private SwdTilt _tilt;
        private SwdZoom _zoom;

        /// <summary>
        /// True when the device was successfully opened.
        /// </summary>
        public bool IsOpen => initialized && CamDev != IntPtr.Zero;

        /// <summary>
        /// Virtual device path.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Fired when device removal is triggered internally.
        /// </summary>
        public event EventHandler Removing;

        /// <summary>
        /// Event reporting user configuration.
        /// </summary>
        public event EventHandler<StreamInfo> StreamStateChanged;

        /// <summary>
        /// Event reporting zoom mode configured by the user.
        /// </summary>
        public event EventHandler<bool> AutoZoomChanged;

        /// <summary>
        /// Event reporting pan angle configured by the user.
        /// </summary>
        public event EventHandler<SwdPan> PanChanged;

        /// <summary>
        /// Event reporting tilt angle configured by the user.
        /// </summary>
        public event EventHandler<SwdTilt> TiltChanged;

        /// <summary>
        /// Event reporting zoom level configured by the user.
        /// </summary>
        public event EventHandler<SwdZoom> ZoomChanged;

        /// <summary>
        /// Event reporting an Extension Unit command received by the device.
        /// </summary>
        public event EventHandler<DriverXu> XuReceive;

        /// <summary>
        /// Takes ownership of an already created driver handle, with its initial name and PTZ
        /// settings. The object stays unopened, so driver calls are refused until Open runs.
        /// </summary>
        internal SwdCameraDevice(
            IntPtr camDev,
            string path,
            string name,
            bool autoZoom,
            SwdPan pan,
            SwdTilt tilt,
            SwdZoom zoom
        )
        {
            eventLoopCts = new CancellationTokenSource();
            initialized = false;
            stopped = false;
            logger = LogFactory.CreateLogger<SwdCameraDevice>();
            CamDev = camDev;
            Path = path;
            currentName = name;
            _autoZoom = autoZoom;
            _pan = pan;
            _tilt = tilt;
            _zoom = zoom;
        }

        /// <summary>
        /// Open configures the device driver.
        /// </summary>
        public void Open()
        {
            // The write lock keeps any read-locked driver call from seeing the fields half reset.
            handleLock.EnterWriteLock();
            try
            {
                // A second Open, or an Open after Dispose has zeroed the handle, throws instead of
                // starting a second event loop.
                if (initialized || CamDev == IntPtr.Zero)
                    throw new InvalidOperationException("'{DevicePath}' already open or disposed.");

                frameSequence = 0;
                bufferSize = 0;
                cachedBuffer = IntPtr.Zero;
                initialized = true;
            }
            finally
            {
                handleLock.ExitWriteLock();
            }

            // The loop starts before SetState. Events the driver raises in reaction to the initial
            // state therefore already have a listener.
            StartEventLoop();
            // Sends the constructor's auto-zoom, pan, tilt and zoom to the driver. SetState has no
            // catch, so anything the driver call throws reaches the caller of Open.
            SetState();
        }

        /// <summary>
        /// Fire-and-forget. Open returns as soon as the loop task is scheduled, and failures are
        /// only logged here.
        /// </summary>
        private async void StartEventLoop()
        {
            // One 4096-byte native buffer receives every event from the driver and is reused for
            // each wait.
            var buffer = Marshal.AllocHGlobal(4096);
            try
            {
                var ct = eventLoopCts.Token;
                var task = Task.Run(
                    () =>
                    {
                        AsyncId.Set($"Swd_{CamDev}_EventLoop");
                        var logger = LogFactory.CreateLogger("EventLoop");
                        logger.LogDebug("'{DevicePath}' EventLoop started.", Path);

                        var status = DriverStatus.Error;
                        do
                        {
                            // The read lock is held across the blocking wait and the event
                            // handlers. Dispose's write lock therefore waits until the current
                            // wait and its handlers finish.
                            handleLock.EnterReadLock();
                            try
                            {
                                // Returning here leaves through the finally, so the lock is
                                // released. It also skips the Removing event and the stopped flag
                                // below.
                                if (ShouldAbort("WaitForEvent"))
                                {
                                    logger.LogInformation("'{DevicePath}' EventLoop aborted.", Path);
                                    return;
                                }

                                status = SwdCameraDriver.IPDRV_WaitForEvent(CamDev, buffer);
                                if (status == DriverStatus.Success)
                                {
                                    // Only the common header is read first to learn the event
                                    // type. HandleDriverEvent then re-reads the same buffer as the
                                    // full typed struct.
                                    var evt = Marshal.PtrToStructure<IpDrvEvent>(buffer);
                                    HandleDriverEvent(evt.Type, buffer);
                                }
                                else if (status != DriverStatus.Timeout)
                                {
                                    logger.LogDebug(
                                        "'{DevicePath}' IPDRV_WaitForEvent returned: {DriverStatus}.",
                                        Path,
                                        status
                                    );
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from a handler or the driver, for example the
                                // NotImplementedException for an unknown event type, ends the loop
                                // with status Error.
                                status = DriverStatus.Error;
                                logger.LogError(
                                    ex,
                                    "'{DevicePath}' IPDRV_WaitForEvent failed. {ErrorType}: {ErrorMessage}",
                                    Path,
                                    ex.GetType().Name,
                                    ex.Message
                                );
                                break;
                            }
                            finally
                            {
                                handleLock.ExitReadLock();
                            }
                        } while (
                            (status == DriverStatus.Success || status == DriverStatus.Timeout)
                            && !ct.IsCancellationRequested
                        );

                        logger.LogDebug("'{DevicePath}' removing...", Path);
                        // Raised on the loop thread after the read lock has been released.
                        Removing?.Invoke(this, EventArgs.Empty);
                        stopped = true;

                        // Success, Timeout and Aborted count as a normal stop and are logged as
                        // information. Error and every other status are logged as an error.
                        var level =
                            status == DriverStatus.Success
                            || status == DriverStatus.Timeout
                            || status == DriverStatus.Aborted
                                ? LogLevel.Information
                                : LogLevel.Error;
                        // Written through the class field logger, not the local one declared
                        // inside the lambda.
                        this.logger.Log(
                            level,
                            "'{DevicePath}' EventLoop stopped. Status: {DriverStatus}.",
                            Path,
                            status
                        );
                    },
                    ct
                );
                // Logged after Task.Run has scheduled the loop. It may appear before or after the
                // loop's own start message.
                logger.LogDebug("'{DevicePath}' EventLoop started.", Path);

                // Awaiting keeps the finally below from freeing the event buffer until the loop
                // task has finished using it.
                await task;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "'{DevicePath}' StartEventLoop() failed. {ErrorType}: {ErrorMessage}", Path, ex.GetType().Name, ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Chooses the typed struct from the header's type and re-marshals the same native buffer
        /// into it. An unknown type throws, and the event loop catches that and stops.
        /// </summary>
        private void HandleDriverEvent(IpDrvEventType eventType, IntPtr ptr)
        {
            switch (eventType)
            {
                case IpDrvEventType.StateChange:
                    HandleStateChangeEvent(Marshal.PtrToStructure<IpDrvStateEvent>(ptr));
                    break;

                case IpDrvEventType.Pan:
                    HandlePanEvent(Marshal.PtrToStructure<IpDrvPanEvent>(ptr));
                    break;

                case IpDrvEventType.Tilt:
                    HandleTiltEvent(Marshal.PtrToStructure<IpDrvTiltEvent>(ptr));
                    break;

                case IpDrvEventType.Zoom:
                    HandleZoomEvent(Marshal.PtrToStructure<IpDrvZoomEvent>(ptr));
                    break;

                case IpDrvEventType.PowerFrequency:
                    HandlePowerFrequencyEvent(Marshal.PtrToStructure<IpDrvFreqEvent>(ptr));
                    break;

                case IpDrvEventType.XU:
                    HandleXuEvent(Marshal.PtrToStructure<IpDrvXuEvent>(ptr));
                    break;

                case IpDrvEventType.Msg:
                    HandleMessageEvent(Marshal.PtrToStructure<IpDrvMsgEvent>(ptr));
                    break;

                default:
                    throw new NotImplementedException(
                        $"'{Path}' returned unexpected event: {eventType}."
                    );
            }
        }

        private void HandleStateChangeEvent(IpDrvStateEvent stateEvent)
        {
            // A new stream state restarts frame numbering, so the next pushed frame is sequence 1.
            frameSequence = 0;

            var streamInfo = new StreamInfo(
                stateEvent.State,
                stateEvent.Width,
                stateEvent.Height
            );
            logger.LogDebug(
                "'{DevicePath}' StateChange event: {StreamState}.",
                Path,
                streamInfo
            );

            StreamStateChanged?.Invoke(this, streamInfo);
        }

        private void HandlePanEvent(IpDrvPanEvent panEvent)
        {
            logger.LogDebug("'{DevicePath}' Pan event: {PanValue}.", Path, panEvent.Pan);
            // Repeated events with the same pan value are logged but do not raise PanChanged.
            if (_pan.Value != panEvent.Pan)
            {
                _pan = new SwdPan(panEvent.Pan);
                PanChanged?.Invoke(this, _pan);
            }
        }

        private void HandleTiltEvent(IpDrvTiltEvent tiltEvent)
        {
            logger.LogDebug("'{DevicePath}' Tilt event: {TiltValue}.", Path, tiltEvent.Tilt);
            if (_tilt.Value != tiltEvent.Tilt)
            {
                _tilt = new SwdTilt(tiltEvent.Tilt);
                TiltChanged?.Invoke(this, _tilt);
            }
        }

        private void HandleZoomEvent(IpDrvZoomEvent zoomEvent)
        {
            // The driver reports auto zoom as an integer, and any non-zero value means enabled.
            var autoZoom = zoomEvent.AutoZoom != 0;
            logger.LogDebug(
                "'{DevicePath}' Zoom event: AZ={AutoZoomEnabled}, Zoom={ZoomValue}.",
                Path,
                autoZoom,
                zoomEvent.Zoom
            );

            // Auto zoom and zoom level are compared separately, so one event can raise
            // AutoZoomChanged, ZoomChanged, both or neither, in that order.
            if (_autoZoom != autoZoom)
            {
                _autoZoom = autoZoom;
                AutoZoomChanged?.Invoke(this, _autoZoom);
            }
            if (_zoom.Value != zoomEvent.Zoom)
            {
                _zoom = new SwdZoom(zoomEvent.Zoom);
                ZoomChanged?.Invoke(this, _zoom);
            }
        }

        private void HandlePowerFrequencyEvent(IpDrvFreqEvent freqEvent) =>
            logger.LogDebug(
                "'{DevicePath}' PowerFrequency event: {Frequency}.",
                Path,
                freqEvent.Frequency
            );

        private void HandleXuEvent(IpDrvXuEvent xuEvent)
        {
            // Only Set operations carry payload bytes. For other operations an empty array is
            // used, so the slice below has length 0.
            var buffer =
                xuEvent.Operation == XuOperation.Set ? xuEvent.XuBuffer : Array.Empty<byte>();
            // Len caps the copy to the bytes actually sent. For example, Len 4 with a 60-byte
            // XuBuffer keeps the first 4 bytes, and a Len larger than the array is clipped to the
            // array length.
            int count = Math.Min(buffer.Length, (int)xuEvent.Len);
            var driverXu = new DriverXu(
                xuEvent.XuGuid,
                xuEvent.Property,
                xuEvent.Operation,
                xuEvent.XuId,
                buffer[..count]
            );
            logger.LogDebug("'{DevicePath}' XU event: {XuData}.", Path, driverXu);

            XuReceive?.Invoke(this, driverXu);
        }

        private void HandleMessageEvent(IpDrvMsgEvent msgEvent) =>
            logger.LogDebug("'{DevicePath}' Msg event: {Message}.", Path, msgEvent.Message);

        /// <summary>
        /// Sends all four PTZ values in one driver call. Unlike the single-property setters, it
        /// does not check ShouldAbort.
        /// </summary>
        private void SetState()
        {
            handleLock.EnterReadLock();
            try
            {
                var state = new IpDrvCameraState
                {
                    AutoZoom = _autoZoom,
                    Pan = _pan.Value,
                    Tilt = _tilt.Value,
                    Zoom = _zoom.Value
                };
                SwdCameraDriver.SetState(CamDev, state);
                logger.LogDebug(
                    "'{DevicePath}' SetState successful: AZ={AutoZoomEnabled}, Pan={PanValue}, Tilt={TiltValue}, Zoom={ZoomValue}.",
                    Path,
                    _autoZoom,
                    _pan,
                    _tilt,
                    _zoom
                );
            }
            finally
            {
                handleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Changes the device filedriver name if changed.
        /// </summary>
        public void Rename(string name)
        {
            // The name is cut down by SanitizeString with limit 64 before comparison. A name that
            // becomes blank or whitespace falls back to the fixed default.
            name = SwdCameraDriver.SanitizeString(name, 64);
            if (string.IsNullOrWhiteSpace(name))
                name = "Obrotec IP Camera";

            // Unlike the property setters, this takes the write lock, so no other driver call runs
            // during the rename.
            handleLock.EnterWriteLock();
            try
            {
                if (ShouldAbort("SetDeviceName"))
                    return;

                // The driver is only called when the sanitized name differs from the last one
                // recorded. Renaming to the current name does nothing.
                if (currentName != name)
                {
                    currentName = name;
                    SwdCameraDriver.SetDeviceName(CamDev, name);
                    logger.LogDebug(
                        "'{DevicePath}' successfully renamed to: {DeviceName}",
                        Path,
                        name
                    );
                }
            }
            catch (Exception e)
            {
                logger.LogError(
                    "'{DevicePath}' SetDeviceName failed. {ErrorType}: {ErrorMessage}",
                    Path,
                    e.GetType().Name,
                    e.Message
                );
            }
            finally
            {
                handleLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Changes the device auto zoom mode if changed.
        /// </summary>
        public void SetAutoZoom(bool autoZoom)
        {
            handleLock.EnterReadLock();
            try
            {
                if (ShouldAbort("SetAutoZoom"))
                    return;

                // ZoomCfg carries both the zoom level and the auto-zoom flag. The currently stored
                // zoom is sent along so the level stays as it is.
                var property = new IpDrvProperty
                {
                    Type = IpDrvPropertyType.ZoomCfg,
                    Zoom = _zoom.Value,
                    AutoZoom = (uint)(autoZoom ? 1 : 0)
                };
                // The property is sent even when the mode is unchanged. Only the field update and
                // debug log depend on a change.
                SwdCameraDriver.SetProperty(CamDev, property);

                if (_autoZoom != autoZoom)
                {
                    _autoZoom = autoZoom;
                    logger.LogDebug(
                        "'{DevicePath}' SetProperty successful: AZ={AutoZoomEnabled}.",
                        Path,
                        autoZoom
                    );
                }
            }
            catch (Exception e)
            {
                logger.LogError(
                    "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Zoom={ZoomValue}. {ErrorType}: {ErrorMessage}",
                    Path,
                    autoZoom,
                    _zoom,
                    e.GetType().Name,
                    e.Message
                );
            }
            finally
            {
                handleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Changes the device pan value if changed.
        /// </summary>
        public void SetPan(SwdPan pan)
        {
            handleLock.EnterReadLock();
            try
            {
                if (ShouldAbort("SetPan"))
                    return;

                var property = new IpDrvProperty
                {
                    Type = IpDrvPropertyType.PanCfg,
                    Pan = pan.Value
                };
                // The field is updated only after SetProperty returns. If it throws, _pan keeps
                // the previous value and the error is only logged.
                SwdCameraDriver.SetProperty(CamDev, property);
                _pan = pan;
            }
            catch (Exception e)
            {
                logger.LogError(
                    "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Pan={PanValue}. {ErrorType}: {ErrorMessage}",
                    Path,
                    _autoZoom,
                    pan,
                    e.GetType().Name,
                    e.Message
                );
            }
            finally
            {
                handleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Changes the device tilt value if changed.
        /// </summary>
        public void SetTilt(SwdTilt tilt)
        {
            handleLock.EnterReadLock();
            try
            {
                if (ShouldAbort("SetTilt"))
                    return;

                var property = new IpDrvProperty
                {
                    Type = IpDrvPropertyType.TiltCfg,
                    Tilt = tilt.Value
                };
                // The stored tilt changes only after the driver accepts the property.
                SwdCameraDriver.SetProperty(CamDev, property);
                _tilt = tilt;
            }
            catch (Exception e)
            {
                logger.LogError(
                    "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Tilt={TiltValue}. {ErrorType}: {ErrorMessage}",
                    Path,
                    _autoZoom,
                    tilt,
                    e.GetType().Name,
                    e.Message
                );
            }
            finally
            {
                handleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Changes the device zoom level if changed.
        /// </summary>
        public void SetZoom(SwdZoom zoom)
        {
            handleLock.EnterReadLock();
            try
            {
                if (ShouldAbort("SetZoom"))
                    return;

                // The current auto-zoom flag goes with the new level, because ZoomCfg carries both
                // values.
                var property = new IpDrvProperty
                {
                    Type = IpDrvPropertyType.ZoomCfg,
                    Zoom = zoom.Value,
                    AutoZoom = (uint)(_autoZoom ? 1 : 0)
                };
                SwdCameraDriver.SetProperty(CamDev, property);
                _zoom = zoom;
            }
            catch (Exception e)
            {
                logger.LogError(
                    "'{DevicePath}' SetProperty failed: AZ={AutoZoomEnabled}, Zoom={ZoomValue}. {ErrorType}: {ErrorMessage}",
                    Path,
                    _autoZoom,
                    zoom,
                    e.GetType().Name,
                    e.Message
                );
            }
            finally
            {
                handleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Sends an Extension Unit reply to a command imitating real camera behavior.
        /// </summary>
        public void SendXuReply(XuReply reply)
        {
            handleLock.EnterReadLock();
            try
            {
                if (ShouldAbort("SendXuReply"))
                    return;

                // Converted to the driver's reply layout before sending. Errors from the
                // conversion or the send are logged rather than thrown.
                var xuReply = IpDrvXuReply.From(reply);
                SwdCameraDriver.SendXuReply(CamDev, xuReply);
                logger.LogDebug(
                    "'{DevicePath}' Send XU successfull: {XuReply}.",
                    Path,
                    reply
                );
            }
            catch (Exception e)
            {
                logger.LogError(
                    "'{DevicePath}' Send XU failed: {XuReply}. {ErrorType}: {ErrorMessage}",
                    Path,
                    reply,
                    e.GetType().Name,
                    e.Message
                );
            }
            finally
            {
                handleLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns true when a driver call must be skipped. It does so silently once the event loop
        /// has stopped, and with a warning when Open has not run or Dispose has zeroed the handle.
        /// </summary>
        private bool ShouldAbort(string eventName)
        {
            if (stopped)
                return true;

            if (!initialized || CamDev == IntPtr.Zero)
            {
                logger.LogWarning(
                    "'{DevicePath}' {EventName} aborted. CamDev not initialized or closed.",
                    Path,
                    eventName
                );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pushes the next video frame to the device for streaming.
        /// </summary>
        public void PushFrame(byte[] buffer, uint width, uint height)
        {
            try
            {
                // The counter is advanced before the push. A failed push still uses up its
                // sequence number, and the next frame gets the following one.
                PushFrameInternal(buffer, ++frameSequence, width, height);
            }
            catch (Exception ex)
            {
                logger.LogWarning(
                    "'{DevicePath}' PushFrame failed: S={FrameSequence}, W={Width}, H={Height}, BS={BufferSize}. {ErrorType}: {ErrorMessage}",
                    Path,
                    frameSequence,
                    width,
                    height,
                    buffer.Length,
                    ex.GetType().Name,
                    ex.Message
                );
            }
        }

        private unsafe void PushFrameInternal(
            byte[] buffer,
            uint frameSequence,
            uint width,
            uint height
        )
        {
            DriverStatus status;
            // Filling the buffer and the driver call are inside the read lock. That keeps Dispose
            // from clearing CamDev or freeing the buffer during the push.
            handleLock.EnterReadLock();
            try
            {
                if (ShouldAbort("PushFrame"))
                    return;

                // The native block holds an IpDrvFrame header followed directly by the pixel
                // bytes, so the size is header plus payload.
                nint ptr = GetBuffer(sizeof(IpDrvFrame) + buffer.Length);
                var frame = (IpDrvFrame*)ptr;
                frame->Sequence = frameSequence;
                frame->Width = width;
                frame->Height = height;
                frame->Size = (uint)buffer.Length;
                // The payload is copied just after the header, at offset sizeof(IpDrvFrame) from
                // the start of the block.
                Marshal.Copy(buffer, 0, ptr + sizeof(IpDrvFrame), buffer.Length);

                status = SwdCameraDriver.IPDRV_PushFrame(CamDev, ptr);
            }
            finally
            {
                handleLock.ExitReadLock();
            }

            if (status == DriverStatus.InvalidParameter)
            {
                // Needed to be ignored because the Linux implementation will cause an infinite internal retry if it returns -EINVAL;
                logger.LogDebug(
                    "'{DevicePath}' PushFrame parameter incorrect: S={FrameSequence}, W={Width}, H={Height}, BS={BufferSize}.",
                    Path,
                    frameSequence,
                    width,
                    height,
                    buffer.Length
                );
                return;
            }

            // Aborted is treated like success. Every other status except InvalidParameter and
            // Success throws, together with the last Win32 error code.
            if (status != DriverStatus.Success && status != DriverStatus.Aborted)
            {
                throw new SoftCameraException(
                    $"IPDRV_PushFrame failed.",
                    status,
                    Marshal.GetLastWin32Error()
                );
            }
        }

        /// <summary>
        /// Reuses one native block for all frames and grows it only when a frame needs more room. A
        /// smaller frame reuses the larger block.
        /// </summary>
        private IntPtr GetBuffer(int size)
        {
            if (size > bufferSize)
            {
                FreeBuffer();

                // Align to next 64KB
                var alignedSize = (size + 65536) & ~65535;
                cachedBuffer = Marshal.AllocHGlobal(alignedSize);
                bufferSize = alignedSize;
            }

            return cachedBuffer;
        }

        /// <summary>
        /// Releases the block only when one is recorded, and sets the capacity to 0 so the next
        /// GetBuffer allocates a new one.
        /// </summary>
        private void FreeBuffer()
        {
            if (bufferSize > 0)
            {
                Marshal.FreeHGlobal(cachedBuffer);
                bufferSize = 0;
            }
        }

        /// <summary>
        /// Closes the device first under a read lock, which can be held alongside the event loop's
        /// read lock. It then cancels the loop and takes the write lock to clear the handle and
        /// free the frame buffer.
        /// </summary>
        public void Dispose()
        {
            handleLock.EnterReadLock();
            try
            {
                // A second Dispose finds the zeroed handle and returns before closing or
                // cancelling again.
                if (CamDev == IntPtr.Zero)
                    return;

                SwdCameraDriver.CloseSoftDevice(logger, CamDev);

            }
            finally
            {
                handleLock.ExitReadLock();
            }

            eventLoopCts.Cancel();
            // The write lock waits until the event loop and any push or setter have released their
            // read locks. Nothing is still using the handle or buffer when they are cleared.
            handleLock.EnterWriteLock();
            try {
                CamDev = IntPtr.Zero;
                FreeBuffer();
            }
            finally
            {
                handleLock.ExitWriteLock();
            }

            // Disposed last, after Cancel, so the loop's token stays valid until cancellation has
            // been requested.
            eventLoopCts.Dispose();
            logger.LogDebug("'{DevicePath}' disposed.", Path);
        }
    }
}
