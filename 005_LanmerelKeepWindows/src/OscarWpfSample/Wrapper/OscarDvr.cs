/*
 * Wraps one native DVR connection and turns its callback-based operations into tasks. Each
 * operation stores a TaskCompletionSource and an operation handle. It then calls native code with
 * the matching static delegate and a GCHandle to this object as context. The static callback
 * recovers the object from that handle and completes the source in an On…Done method.
 * oscarDvrHandle is set only in OnConnectDvrDone, so the other operations depend on a finished
 * connection. Exports write each chunk delivered by their callback to a file stream, and the last
 * chunk closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using OscarWpfSample.Model;
using static OscarWpfSample.Wrapper.ApiDefs;
using static OscarWpfSample.Wrapper.ApiWrapper;

namespace OscarWpfSample.Wrapper
{
    public class OscarDvr : DisposableBase
    {
        /// <summary>
        /// Delegates given to native code are held in readonly fields, so they stay reachable for
        /// as long as this object does.
        /// </summary>
        private readonly OscarConnectDvrCallback connectDelegate = StartConnectDvrCallback;
        private readonly OscarCallback refreshDelegate = RefreshCallback;
        private readonly OscarCallback panTiltDelegate = PanTiltCallback;
        private readonly OscarCallback zoomDelegate = ZoomCallback;
        private readonly OscarTimeCallback systemTimeDelegate = SystemTimeCallback;

        /// <summary>
        /// Each source is non-null while its operation is pending. IsConnecting and the PanTilt and
        /// Zoom busy checks read them.
        /// </summary>
        private TaskCompletionSource<object> startConnectSource = null;
        private TaskCompletionSource<object> refreshSource = null;
        private TaskCompletionSource<object> exportSource = null;
        private TaskCompletionSource<object> exportImageSource = null;
        private TaskCompletionSource<object> panTiltSource = null;
        private TaskCompletionSource<object> zoomSource = null;
        private TaskCompletionSource<DateTime> systemTimeSource = null;

        /// <summary>
        /// oscarDvrHandle stays 0 until a connection succeeds. The other handles are non-zero while
        /// their native operation runs and are reset in the callbacks.
        /// </summary>
        private uint oscarDvrHandle = 0;
        private uint connectOpHandle = 0;
        private uint refreshOpHandle = 0;
        private uint panTiltOpHandle = 0;
        private uint zoomOpHandle = 0;
        private uint systemTimeOpHandle = 0;
        private uint exportHandle = 0;
        private uint exportImageHandle = 0;

        /// <summary>
        /// The export delegates are pinned by their own GCHandles, which are freed in
        /// OnDisposeManagedResources.
        /// </summary>
        private readonly OscarExportCallback oscarExportCallback;
        private GCHandle gcOscarExportCallback;
        private readonly OscarExportImageCallback oscarExportImageCallback;
        private GCHandle gcOscarExportImageCallback;
        private GCHandle gcOscarDvr;
        private Stream outputFile;
        private Stream outputImageFile;

        public event EventHandler<EventArgs> ExportFinished;
        public event EventHandler<EventArgs> Connected;

        /// <summary>
        /// Used for a direct connection by host name and credentials; the other constructor takes a
        /// company and device id for a cloud connection. Both allocate the handle to this object
        /// that serves as callback context.
        /// </summary>
        public OscarDvr(string hostname, string username, string password)
        {
            HostName = hostname;
            UserName = username;
            Password = password;
            IsConnected = false;
            gcOscarDvr = GCHandle.Alloc(this);
            oscarExportCallback = new OscarExportCallback(OscarExportCallback);
            gcOscarExportCallback = GCHandle.Alloc(oscarExportCallback);
            oscarExportImageCallback = new OscarExportImageCallback(OscarExportImageCallback);
            gcOscarExportImageCallback = GCHandle.Alloc(oscarExportImageCallback);
        }

        public OscarDvr(string companyId, string deviceId)
        {
            CompanyId = companyId;
            DeviceId = deviceId;
            IsConnected = false;
            gcOscarDvr = GCHandle.Alloc(this);
            oscarExportCallback = new OscarExportCallback(OscarExportCallback);
            gcOscarExportCallback = GCHandle.Alloc(oscarExportCallback);
            oscarExportImageCallback = new OscarExportImageCallback(OscarExportImageCallback);
            gcOscarExportImageCallback = GCHandle.Alloc(oscarExportImageCallback);
        }

        public int HttpPort { get; set; }
        public int HttpsPort { get; set; }
        /// <summary>
        /// True only between the start of a connect call and either its callback or an immediate
        /// failure.
        /// </summary>
        public bool IsConnecting => startConnectSource != null;
        public bool IsConnected { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
        public string CompanyId { get; set; }

        /// <summary>
        /// Cloud DVRs are named by DeviceId. When it is null or empty, as for a direct connection,
        /// the host name is used instead.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(DeviceId))
                {
                    return HostName;
                }
                else
                {
                    return DeviceId;
                }
            }
        }

        /// <summary>
        /// Destroys the native connection, then frees the pinned export delegates and the handle
        /// used as callback context.
        /// </summary>
        protected override void OnDisposeManagedResources()
        {
            oscarDestroyDvrConnection(oscarDvrHandle);
            gcOscarExportCallback.Free();
            gcOscarExportImageCallback.Free();
            if (gcOscarDvr.IsAllocated)
            {
                gcOscarDvr.Free();
            }
        }

        internal Task StartConnectDvr(uint oscarContextHandle)
        {
            // A second call while one is pending gets a faulted task and leaves the pending source
            // untouched.
            if (IsConnecting)
            {
                TaskCompletionSource<object> tcs = new TaskCompletionSource<object>(this);
                tcs.SetException(new Exception("Already attempting to connect to DVR..."));
                return tcs.Task;
            }

            startConnectSource = new TaskCompletionSource<object>(this);
            // The handle to this object travels as context, so the static callback can find the
            // instance.
            IntPtr context = (IntPtr) gcOscarDvr;
            int result = oscarStartConnectDvr(oscarContextHandle, HostName, UserName, Password, HttpPort, HttpsPort, connectDelegate, context, ref connectOpHandle);
            // On an immediate error the source is faulted and then cleared. IsConnecting turns
            // false, so a retry is allowed.
            if (result != 0)
            {
                startConnectSource.SetException(new ApiException(result, "ApiWrapper.oscarStartConnectDvr failed"));
                Task<object> task = startConnectSource.Task;
                startConnectSource = null;
                return task;
            }

            return startConnectSource.Task;
        }

        /// <summary>
        /// Follows the same flow as StartConnectDvr, but the native call connects through a cloud
        /// session handle with CompanyId and DeviceId.
        /// </summary>
        internal Task StartConnectCloudDvr(uint cloudSessionHandle)
        {
            if (IsConnecting)
            {
                TaskCompletionSource<object> tcs = new TaskCompletionSource<object>(this);
                tcs.SetException(new Exception("Already attempting to connect to DVR..."));
                return tcs.Task;
            }

            startConnectSource = new TaskCompletionSource<object>(this);
            IntPtr context = (IntPtr)gcOscarDvr;
            int result = oscarStartConnectCloudDvr(cloudSessionHandle, CompanyId, DeviceId, connectDelegate, context, ref connectOpHandle);
            if (result != 0)
            {
                startConnectSource.SetException(new ApiException(result, "ApiWrapper.oscarStartConnectCloudDvr failed"));
                Task<object> task = startConnectSource.Task;
                startConnectSource = null;
                return task;
            }

            return startConnectSource.Task;
        }

        /// <summary>
        /// Like the other static callbacks, it maps the context back to the instance and forwards
        /// the result. A null target is ignored.
        /// </summary>
        static void StartConnectDvrCallback(IntPtr context, int result, uint dvrHandle)
        {
            GCHandle gcOscarDvr = GCHandle.FromIntPtr(context);
            OscarDvr dvr = (OscarDvr)gcOscarDvr.Target;
            if (dvr != null)
            {
                dvr.OnConnectDvrDone(result, dvrHandle);
            }
        }

        void OnConnectDvrDone(int result, uint dvrHandle)
        {
            // On success, the handle given by native code becomes oscarDvrHandle, which every
            // later call uses. The source is cleared in both branches so another connect can
            // start. Connected fires after the task completes, with a null sender.
            connectOpHandle = 0;
            if (result != 0)
            {
                IsConnected = false;
                startConnectSource.SetException(new ApiException(result, "ApiWrapper.oscarStartConnect failed"));
                startConnectSource = null;
                return;
            }

            IsConnected = true;
            oscarDvrHandle = dvrHandle;
            startConnectSource.SetResult(result);
            startConnectSource = null;
            Connected?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Reads count structures laid out back to back in native memory. For example, with count 3
        /// and a structure size of 40 bytes it reads at offsets 0, 40 and 80, then frees the array
        /// from its saved start. A failed native call returns an empty list.
        /// </summary>
        public List<CameraInfo> GetCameraInfo()
        {
            System.IntPtr ptrToArray = IntPtr.Zero;
            System.IntPtr nextItemPtr;
            int count = 0;

            List<CameraInfo> list = new List<CameraInfo>();
            if (oscarGetCameraInfo(oscarDvrHandle, ref ptrToArray, ref count) != 0)
                return list;
            // The start address is kept because ptrToArray moves forward in the loop, and the free
            // call needs the original.
            nextItemPtr = ptrToArray;
            for (int iIndex = 0; iIndex < count; iIndex++)
            {
                OscarCameraInfo cameraInfo = (OscarCameraInfo)System.Runtime.InteropServices.Marshal.PtrToStructure(ptrToArray, typeof(OscarCameraInfo));
                list.Add(new CameraInfo(cameraInfo));
                ptrToArray = System.IntPtr.Add(ptrToArray, Marshal.SizeOf(typeof(OscarCameraInfo)));
            }

            oscarFreeCameraInfo(nextItemPtr);
            return list;
        }

        public Task RefreshDvrInfo()
        {
            // A call made while one is pending, or without a connection, gets a task that is
            // already done, and the pending source is kept.
            if (!IsConnected || refreshOpHandle != 0)
            {
                TaskCompletionSource<object> done = new TaskCompletionSource<object>(this);
                done.SetResult(null);
                return done.Task;
            }

            // The source is replaced on each started call, and OnRefreshDone completes whichever
            // source is current.
            refreshSource = new TaskCompletionSource<object>(this);
            // The context is the handle made in the constructor, which Dispose frees.
            IntPtr context = (IntPtr)gcOscarDvr;
            int result = oscarRefreshDvrInfo(oscarDvrHandle, refreshDelegate, context, ref refreshOpHandle);
            if (result != 0)
            {
                refreshSource.SetException(new ApiException(result, "ApiWrapper.oscarRefreshDvrInfo failed"));
            }

            return refreshSource.Task;
        }

        static void RefreshCallback(IntPtr context, int result)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(context);
            OscarDvr dvr = (OscarDvr)gcHandle.Target;
            if (dvr != null)
            {
                dvr.OnRefreshDone(result);
            }
        }

        void OnRefreshDone(int result)
        {
            // Clearing the op handle first lets the next RefreshDvrInfo start a new request.
            refreshOpHandle = 0;
            if (result != 0)
            {
                refreshSource.SetException(new ApiException(result, "ApiWrapper.oscarRefreshDvrInfo callback failed"));
            }
            else
            {
                refreshSource.SetResult(null);
            }
        }

        public Task PanTilt(string cameraId, double pan, double tilt)
        {
            // Busy or unconnected calls get an already completed task, so the request is dropped
            // without an error.
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>(this);
            if (panTiltSource != null || !IsConnected || panTiltOpHandle != 0)
            {
                tcs.SetResult(null);
                return tcs.Task;
            }
            IntPtr context = (IntPtr)gcOscarDvr;
            int result = oscarPanTilt(oscarDvrHandle, cameraId, pan, tilt, panTiltDelegate, context, ref panTiltOpHandle);
            if (result != 0)
            {
                // An immediate error faults only the returned task. panTiltSource stays null, so
                // the next call can try again.
                tcs.SetException(new ApiException(result, "ApiWrapper.oscarPanTilt failed"));
                return tcs.Task;
            }
            // The source is stored only when the native call started, so later
            // PanTilt calls are ignored until a callback clears it.
            panTiltSource = tcs;
            return tcs.Task;
        }

        static void PanTiltCallback(IntPtr context, int result)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(context);
            OscarDvr dvr = (OscarDvr)gcHandle.Target;
            if (dvr != null)
            {
                dvr.OnPanTiltDone(result);
            }
        }

        void OnPanTiltDone(int result)
        {
            // Both the op handle and the source are cleared, which reopens PanTilt for new
            // requests.
            panTiltOpHandle = 0;
            if (result != 0)
            {
                panTiltSource.SetException(new ApiException(result, "ApiWrapper.oscarPanTilt callback failed"));
            }
            else
            {
                panTiltSource.SetResult(null);
            }
            panTiltSource = null;
        }

        /// <summary>
        /// Works like PanTilt: only one zoom runs at a time, and extra calls are answered by a
        /// completed task.
        /// </summary>
        public Task Zoom(string cameraId, double zoom)
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>(this);
            if (zoomSource != null || !IsConnected || zoomOpHandle != 0)
            {
                tcs.SetResult(null);
                return tcs.Task;
            }
            IntPtr context = (IntPtr)gcOscarDvr;
            int result = oscarZoom(oscarDvrHandle, cameraId, zoom, zoomDelegate, context, ref zoomOpHandle);
            if (result != 0)
            {
                tcs.SetException(new ApiException(result, "ApiWrapper.oscarZoom failed"));
                return tcs.Task;
            }
            // The source is stored only when the call started, so further zooms are dropped
            // until a callback comes.
            zoomSource = tcs;
            return tcs.Task;
        }

        static void ZoomCallback(IntPtr context, int result)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(context);
            OscarDvr dvr = (OscarDvr)gcHandle.Target;
            if (dvr != null)
            {
                dvr.OnZoomDone(result);
            }
        }

        void OnZoomDone(int result)
        {
            zoomOpHandle = 0;
            if (result != 0)
            {
                zoomSource.SetException(new ApiException(result, "ApiWrapper.oscarZoom callback failed"));
            }
            else
            {
                zoomSource.SetResult(null);
            }
            zoomSource = null;
        }

        /// <summary>
        /// Both this and CreateAudioStreamer pass oscarDvrHandle on, which is 0 before a connection
        /// succeeds.
        /// </summary>
        public VideoStream CreateStream(string cameraId, OscarStreamType streamType)
        {
            return new VideoStream(oscarDvrHandle, cameraId, streamType);
        }

        public OscarAudioStreamer CreateAudioStreamer(string[] cameraIds)
        {
            return new OscarAudioStreamer(oscarDvrHandle, cameraIds);
        }

        /// <summary>
        /// Only one export runs at a time: while exportHandle is non-zero, a call gets a faulted
        /// task. The output file is opened before the native call starts, and each chunk from the
        /// callback is appended to it.
        /// </summary>
        internal Task StartExport(string cameraId, OscarStreamType streamType, ulong startTime, long duration, bool includeAudio, bool limitResolution, int quality, string fileName)
        {
            if (exportHandle != 0)
            {
                TaskCompletionSource<object> tcs = new TaskCompletionSource<object>(this);
                tcs.SetException(new Exception("Already exporting..."));
                return tcs.Task;
            }

            IntPtr ptr = (IntPtr)GCHandle.Alloc(new OscarExportOptions() { includeAudio = includeAudio ? 1 : 0, limitResolution = !limitResolution ? 1 : 0, quality = quality });
            // FileMode.Create overwrites an existing file of that name.
            outputFile = new FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            exportSource = new TaskCompletionSource<object>(this);

            IntPtr context = (IntPtr)gcOscarDvr;
            int result = oscarStartExport(oscarDvrHandle, cameraId, streamType, startTime, duration, ptr, oscarExportCallback, context, ref exportHandle);
            if (result != 0)
            {
                exportSource.SetException(new ApiException(result, "ApiWrapper.oscarStartExport failed"));
                Task<object> task = exportSource.Task;
                exportSource = null;
                return task;
            }

            return exportSource.Task;
        }

        static void OscarExportCallback(IntPtr context, int result, int finished, IntPtr data, int size)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(context);
            OscarDvr dvr = (OscarDvr)gcHandle.Target;
            if (dvr != null)
            {
                dvr.OnExportDone(result, finished, data, size);
            }
        }

        /// <summary>
        /// Called once per chunk. A chunk with data is written, and a non-zero finished marks the
        /// last chunk, which closes the file, completes the task and raises ExportFinished. For
        /// example, three calls of sizes 4096, 4096 and 100, the last with finished set, give an
        /// 8292-byte file.
        /// </summary>
        void OnExportDone(int result, int finished, IntPtr data, int size)
        {
            // Cleared on the last chunk or on failure, so a later StartExport waits until this
            // export ends.
            if (result != 0 || finished != 0)
            {
                exportHandle = 0;
            }
            if (result != 0)
            {
                outputFile = null;
                exportSource.SetException(new Exception("Export failed with code: " + result));
                return;
            }

            try
            {
                // A zero-size chunk writes nothing, so a final callback may carry no data.
                if (size > 0 && outputFile != null)
                {
                    byte[] bytes = new byte[size];
                    Marshal.Copy(data, bytes, 0, size);
                    outputFile.Write(bytes, 0, size);
                }

                if (finished != 0)
                {
                    if (outputFile != null)
                    {
                        outputFile.Flush();
                        outputFile.Close();
                    }

                    outputFile = null;
                    exportSource.SetResult(null);
                    ExportFinished?.Invoke(null, new EventArgs());
                }
            }
            catch (Exception e)
            {
                // A write error closes the stream and faults the export task.
                Stream stream = outputFile;
                outputFile = null;
                // TrySetException is used because the task may already be complete, for example
                // when an ExportFinished handler throws after SetResult.
                exportSource.TrySetException(e);
                try
                {
                    stream?.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns 0 when no export runs, otherwise the native cancel result. The task is faulted
        /// with OperationCanceledException whatever that result is, and the handle is cleared so a
        /// new export can start.
        /// </summary>
        public int CancelExport()
        {
            int result = 0;
            if (exportHandle != 0)
            {
                result = oscarCancelExport(exportHandle);
                exportSource.SetException(new OperationCanceledException());
                exportHandle = 0;
            }

            return result;
        }

        /// <summary>
        /// Uses the same chunk-to-file scheme as StartExport, but with its own handle, source and
        /// stream, so an image export and a clip export are tracked apart.
        /// </summary>
        internal Task StartExportImage(string cameraId, OscarStreamType streamType, ulong startTime, int width, int height, string fileName)
        {
            if (exportImageHandle != 0)
            {
                TaskCompletionSource<object> tcs = new TaskCompletionSource<object>(this);
                tcs.SetException(new Exception("Already exporting Image..."));
                return tcs.Task;
            }

            // Image export writes to its own stream, separate from the clip export stream.
            outputImageFile = new FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            exportImageSource = new TaskCompletionSource<object>(this);

            IntPtr context = (IntPtr)gcOscarDvr;
            // The operation handle is kept in exportImageHandle for the busy check above.
            int result = oscarExportImage(oscarDvrHandle, cameraId, streamType, startTime, width, height, oscarExportImageCallback, context, ref exportImageHandle);

            if (result != 0)
            {
                exportImageSource.SetException(new ApiException(result, "ApiWrapper.oscarExportImage failed"));
                Task<object> task = exportImageSource?.Task;
                exportImageSource = null;
                return task;
            }

            return exportImageSource.Task;
        }

        private static void OscarExportImageCallback(IntPtr context, int result, int finished, IntPtr data, int size)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(context);
            OscarDvr dvr = (OscarDvr)gcHandle.Target;
            if (dvr != null)
            {
                dvr.OnExportImageDone(result, finished, data, size);
            }
        }

        /// <summary>
        /// Mirrors OnExportDone, except that no event is raised when the image is finished.
        /// </summary>
        void OnExportImageDone(int result, int finished, IntPtr data, int size)
        {
            if (result != 0 || finished != 0)
            {
                exportImageHandle = 0;
            }
            if (result != 0)
            {
                outputImageFile = null;
                exportImageSource.SetException(new Exception("Image Export failed with code: " + result));
                return;
            }

            try
            {
                if (size > 0 && outputImageFile != null)
                {
                    byte[] bytes = new byte[size];
                    Marshal.Copy(data, bytes, 0, size);
                    outputImageFile.Write(bytes, 0, size);
                }

                if (finished != 0)
                {
                    if (outputImageFile != null)
                    {
                        outputImageFile.Flush();
                        outputImageFile.Close();
                    }

                    outputImageFile = null;
                    exportImageSource.SetResult(null);
                }
            }
            catch (Exception e)
            {
                // A write error closes the stream and faults the image export task.
                Stream stream = outputImageFile;
                outputImageFile = null;
                exportImageSource.TrySetException(e);
                try
                {
                    stream?.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public Task<DateTime> GetSystemTime()
        {
            // A call made while one is pending gets a faulted task, and the pending source is
            // kept.
            if (!IsConnected || systemTimeOpHandle != 0)
            {
                // A call made without a connection also gets this faulted task.
                TaskCompletionSource<DateTime> failed = new TaskCompletionSource<DateTime>(this);
                failed.SetException(new Exception("ApiWrapper.oscarGetSystemTime is not valid at this time."));
                return failed.Task;
            }

            systemTimeSource = new TaskCompletionSource<DateTime>(this);
            IntPtr context = (IntPtr)gcOscarDvr;
            int result = oscarGetSystemTime(oscarDvrHandle, systemTimeDelegate, context, ref systemTimeOpHandle);
            if (result != 0)
            {
                systemTimeSource.SetException(new ApiException(result, "ApiWrapper.oscarGetSystemTime failed"));
            }

            return systemTimeSource.Task;
        }

        static void SystemTimeCallback(IntPtr context, int result, ulong systemTime)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(context);
            OscarDvr dvr = (OscarDvr)gcHandle.Target;
            if (dvr != null)
            {
                dvr.OnSystemTimeDone(result, systemTime);
            }
        }

        void OnSystemTimeDone(int result, ulong systemTime)
        {
            systemTimeOpHandle = 0;
            if (result != 0)
            {
                systemTimeSource.SetException(new ApiException(result, "ApiWrapper.oscarGetSystemTime callback failed"));
            }
            else
            {
                // The native value is cast to long before DateTimeUtility converts it.
                systemTimeSource.SetResult(DateTimeUtility.OscarTimestampToDateTime((long)systemTime));
            }
        }

        /// <summary>
        /// Converts through native code: the UTC time becomes a native timestamp, is mapped to the
        /// DVR's time and comes back as a DateTime. A non-zero code throws ApiException.
        /// </summary>
        public DateTime ConvertToDvrTime(DateTime utcTime)
        {
            ulong dvrTime = 0;
            ulong oscarUtcTime = DateTimeUtility.DateTimeToOscarTimestamp(utcTime);
            int result = oscarConvertToDvrTime(oscarDvrHandle, oscarUtcTime, ref dvrTime);
            if (result != 0)
            {
                throw new ApiException(result, "ApiWrapper.oscarConvertToDvrTime failed");
            }

            return DateTimeUtility.OscarTimestampToDateTime((long)dvrTime);
        }

        /// <summary>
        /// Does the reverse of ConvertToDvrTime, with the same error handling.
        /// </summary>
        public DateTime ConvertToUtcTime(DateTime dvrTime)
        {
            ulong utcTime = 0;
            ulong oscarDvrTime = DateTimeUtility.DateTimeToOscarTimestamp(dvrTime);
            int result = ApiWrapper.oscarConvertToUtcTime(oscarDvrHandle, oscarDvrTime, ref utcTime);
            if (result != 0)
            {
                throw new ApiException(result, "ApiWrapper.oscarConvertToUtcTime failed");
            }

            return DateTimeUtility.OscarTimestampToDateTime((long)utcTime);
        }
    }
}
