/*
 * Declares the native entry points of oscarapi.dll as static extern methods, all using the C
 * calling convention. Callers build every higher-level object from these calls: a context handle
 * comes from oscarInitContext, and cloud sessions, DVR connections, players, streams, render
 * surfaces and panes are created from it or from one another as UInt32 handles written back
 * through ref parameters. Each call returns a 32-bit result code, which the wrapper classes
 * compare with ORESULT_OK and turn into an ApiException. Long-running operations take a callback
 * delegate plus an IntPtr context that is handed back to the callback, and report an operation
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace OscarWpfSample.Wrapper
{
    /// <summary>
    /// Class responsible for low level API calls and API error decoding
    /// </summary>
    internal class ApiWrapper
    {
        /// <summary>
        /// Writes the new context handle through the ref parameter; that value is the first
        /// argument to oscarRun, oscarCreateCloudSession, oscarStartConnectDvr, oscarCreatePlayer
        /// and the render surface constructors.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarInitContext(
                ref UInt32 oscarContextHandle
            );

        /// <summary>
        /// Counterpart of oscarInitContext, taking the handle by value.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarDestroyContext(
                UInt32 oscarContextHandle
            );

        /// <summary>
        /// Takes only the context handle, as its counterpart oscarStop does.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarRun(
                UInt32 oscarContextHandle
            );

        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarStop(
                UInt32 oscarContextHandle
            );

        /// <summary>
        /// Takes the operation handle as an IntPtr, while the start functions below report
        /// operation handles as UInt32 through ref, so a caller converts the value before passing
        /// it here.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            int oscarCancelOp(
                IntPtr opHandle
            );

        /// <summary>
        /// All five strings are marshalled as null-terminated ANSI strings for the duration of the
        /// call. The handle written to the last parameter is what CloudSession keeps as its session
        /// handle and later passes to oscarStartConnectCloudDvr and oscarDestroyCloudSession.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarCreateCloudSession(
                UInt32 oscarContextHandle,
                [MarshalAs(UnmanagedType.LPStr)] String cloudUrl,
                [MarshalAs(UnmanagedType.LPStr)] String stunServerName,
                [MarshalAs(UnmanagedType.LPStr)] String companyId,
                [MarshalAs(UnmanagedType.LPStr)] String userName,
                [MarshalAs(UnmanagedType.LPStr)] String password,
                ref UInt32 oscarOpHandle
            );

        /// <summary>
        /// Releases a handle produced by oscarCreateCloudSession.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarDestroyCloudSession(
                UInt32 handle
            );


        /// <summary>
        /// Starts an asynchronous connection and reports the outcome through the callback, which
        /// receives cbContext back. The marshaller keeps the delegate alive only while this call
        /// runs, so the caller must hold a reference to it until the callback has fired.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarStartConnectDvr(
                UInt32 oscarContextHandle,
                [MarshalAs(UnmanagedType.LPStr)] String hostName,
                [MarshalAs(UnmanagedType.LPStr)] String userName,
                [MarshalAs(UnmanagedType.LPStr)] String password,
                Int32 httpPort,
                Int32 httpsPort,
                ApiDefs.OscarConnectDvrCallback callback,
                IntPtr cbContext,
                ref UInt32 oscarOpHandle
            );

        /// <summary>
        /// Same callback contract as oscarStartConnectDvr, but it is addressed through a cloud
        /// session handle and a tenant and device id instead of a context handle, host and
        /// credentials.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarStartConnectCloudDvr(
                UInt32 cloudHandle,
                [MarshalAs(UnmanagedType.LPStr)] String tenantId,
                [MarshalAs(UnmanagedType.LPStr)] String deviceId,
                ApiDefs.OscarConnectDvrCallback callback,
                IntPtr cbContext,
                ref UInt32 opHandle
            );

        /// <summary>
        /// Releases a DVR handle obtained from either connect call.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarDestroyDvrConnection(
                UInt32 handle
            );

        // information
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarGetCameraInfo(
                UInt32 dvrHandle,
                ref IntPtr cameraInfo,
                ref Int32 count
            );

        /// <summary>
        /// Releases the native array that oscarGetCameraInfo writes through its ref IntPtr,
        /// together with the element count. CameraInfo reads stream entries through pointers into
        /// that memory, so every CameraInfo must be built before this call.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarFreeCameraInfo(
                IntPtr cameraInfo
            );

        /// <summary>
        /// Asynchronous; completion is signalled through the generic OscarCallback and the returned
        /// operation handle.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarRefreshDvrInfo(
            UInt32 oscarDvrHandle,
            ApiDefs.OscarCallback callback,
            System.IntPtr cbContext,
            ref UInt32 opHandle
        );


        /// <summary>
        /// Asynchronous; the DVR time is delivered to the OscarTimeCallback rather than returned
        /// from this call.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarGetSystemTime(
                UInt32 oscarDvrHandle,
                ApiDefs.OscarTimeCallback callback,
                System.IntPtr cbContext,
                ref UInt32 opHandle
            );


        /// <summary>
        /// Addresses the camera by its string id on an already connected DVR handle and passes pan
        /// and tilt as doubles; completion arrives through the callback.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarPanTilt(
                UInt32 dvrHandle,
                [MarshalAs(UnmanagedType.LPStr)] String cameraId,
                Double pan,
                Double tilt,
                ApiDefs.OscarCallback callback,
                System.IntPtr cbContext,
                ref UInt32 opHandle
            );


        /// <summary>
        /// Same shape as oscarPanTilt with a single zoom value.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarZoom(
                UInt32 dvrHandle,
                [MarshalAs(UnmanagedType.LPStr)] String cameraId,
                Double zoom,
                ApiDefs.OscarCallback callback,
                System.IntPtr cbContext,
                ref UInt32 opHandle
            );

        /// <summary>
        /// The camera id array is marshalled as an array of ANSI string pointers, and its length is
        /// passed separately in cameraCount. The error callback stays registered for the streamer's
        /// lifetime, so its delegate must outlive this call.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarCreateAudioStreamer(
                UInt32 dvrHandle,
                [In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] cameraIds,
                UInt32 cameraCount,
                ApiDefs.OscarCodecType codecType,
                UInt32 sampleRate,
                ApiDefs.OscarCallback errorCallback,
                System.IntPtr cbContext,
                ref UInt32 streamerHandle
            );

        /// <summary>
        /// Releases a handle from oscarCreateAudioStreamer.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarDestroyAudioStreamer(
                UInt32 streamerHandle
            );

        /// <summary>
        /// The timestamp is in the library's 64-bit time units, which OscarAudioStreamer obtains
        /// through DateTimeUtility. count is the number of bytes of data to send.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarSendAudioSample(
                UInt32 streamerHandle,
                UInt64 timestamp,
                Byte[] data,
                UInt32 count
            );

        /// <summary>
        /// The player handle is written back through the ref parameter; streams are attached to it
        /// with oscarAddStream.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarCreatePlayer(
                UInt32 contextHandle,
                ref UInt32 playerHandle
            );

        /// <summary>
        /// Releases a handle from oscarCreatePlayer.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarDestroyPlayer(
                UInt32 playerHandle
            );

        // stream management and control

        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarCreateStream(
                UInt32 dvrHandle,
                [MarshalAs(UnmanagedType.LPStr)] String cameraId,
                ApiDefs.OscarStreamType streamType,
                ref UInt32 streamHandle
            );

        /// <summary>
        /// Releases a handle from oscarCreateStream.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarDestroyStream(
                UInt32 streamHandle
            );

        /// <summary>
        /// The switch is passed as a 32-bit integer rather than a bool.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarEnableAudio(
                UInt32 streamHandle,
                Int32 enable
            );

        /// <summary>
        /// Joins a stream handle from oscarCreateStream to a player from oscarCreatePlayer so the
        /// player's playback calls drive it.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarAddStream(
                UInt32 playerHandle,
                UInt32 streamHandle
            );

        /// <summary>
        /// Reverses oscarAddStream for the same pair of handles.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarRemoveStream(
                UInt32 playerHandle,
                UInt32 streamHandle
            );

        /// <summary>
        /// Plays the player's streams live; oscarStartRecorded is the recorded-media alternative.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarStartLive(
                UInt32 playerHandle
            );

        /// <summary>
        /// startTime uses the same 64-bit time units that oscarTimeFromParts and the conversion
        /// calls below produce.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarStartRecorded(
                UInt32 playerHandle,
                UInt64 startTime
            );

        /// <summary>
        /// Paired with oscarResume on the same player handle.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarPause(
                UInt32 playerHandle
            );

        /// <summary>
        /// Paired with oscarPause on the same player handle.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarResume(
                UInt32 playerHandle
            );

        /// <summary>
        /// The speed is a double; oscarGetSpeed reads it back.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarSetSpeed(
                UInt32 playerHandle,
                Double speed
            );

        /// <summary>
        /// Writes the current speed into the ref parameter; only the result code is returned.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarGetSpeed(
                UInt32 playerHandle,
                ref Double speed
            );

        /// <summary>
        /// Writes the player position in library time units into the ref parameter.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarGetPlaybackTime(
                UInt32 playerHandle,
                ref UInt64 time
            );

        // stream rendering functions

        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarEnableUserRendering(
                UInt32 streamHandle
            );

        /// <summary>
        /// Counterpart of oscarEnableUserRendering.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarDisableUserRendering(
                UInt32 streamHandle
            );

        /// <summary>
        /// The caller owns destBuffer and states its capacity in bufferSize; the library writes the
        /// number of bytes it produced into actualSize and fills frameInfo. onlyIfNew is passed as
        /// a 32-bit integer flag.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern
            Int32 oscarGetCurrentFrame(
                UInt32 streamHandle,
                Int32 onlyIfNew,
                ApiDefs.OscarFrameFormat format,
                ref ApiDefs.OscarFrameInfo frameInfo,
                IntPtr destBuffer,
                Int32 bufferSize,
                ref Int32 actualSize
            );

        /// <summary>
        /// Fills the caller's OscarStreamInfo struct in place.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarGetStreamInfo(
            UInt32 streamHandle,
            ref ApiDefs.OscarStreamInfo streamInfo
        );

        /// <summary>
        /// Fills frame metadata only, without copying pixel data as oscarGetCurrentFrame does.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarGetCurrentFrameInfo(
            UInt32 streamHandle,
            ref ApiDefs.OscarFrameInfo frameInfo
        );

        /// <summary>
        /// Fills the caller's OscarStreamError struct with the stream's error state.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarGetStreamError(
            UInt32 streamHandle,
            ref ApiDefs.OscarStreamError streamError
        );

        // surface rendering functions
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarCreateRenderSurface(
            UInt32 oscarContextHandle,
            IntPtr hWnd,
            Int32 width,
            Int32 height,
            ref UInt32 surfaceHandle
        );

        /// <summary>
        /// Unlike oscarCreateRenderSurface, it takes no window handle; the target it draws into is
        /// fetched with oscarGetRenderTarget.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarCreateIndirectRenderSurface(
            UInt32 oscarContextHandle,
            Int32 width,
            Int32 height,
            ref UInt32 surfaceHandle
        );

        /// <summary>
        /// The only declaration here that uses an out parameter; the render target comes back as a
        /// raw pointer.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarGetRenderTarget(
            UInt32 surfaceHandle,
            out IntPtr renderTarget
        );

        /// <summary>
        /// Releases a handle from either render surface constructor.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarDestroyRenderSurface(
            UInt32 surfaceHandle
        );

        /// <summary>
        /// Width and height are in the same units as at creation.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarResizeRenderSurface(
            UInt32 surfaceHandle,
            Int32 width,
            Int32 height
        );

        /// <summary>
        /// Renders the surface's panes in a single call.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarDrawRenderSurface(
            UInt32 surfaceHandle
        );

        /// <summary>
        /// Paired with oscarUnlockRenderSurface on the same handle.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarLockRenderSurface(
            UInt32 surfaceHandle
        );

        /// <summary>
        /// Ends the lock taken by oscarLockRenderSurface.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarUnlockRenderSurface(
            UInt32 surfaceHandle
        );

        // render pane functions
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarCreateRenderPane(
            UInt32 surfaceHandle,
            ref ApiDefs.RECT position,
            ref UInt32 paneHandle
        );

        /// <summary>
        /// Releases a handle from oscarCreateRenderPane.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarDestroyRenderPane(
            UInt32 paneHandle
        );

        /// <summary>
        /// The rectangle is passed by reference, as at creation.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarMoveRenderPane(
            UInt32 paneHandle,
            ref ApiDefs.RECT rectangle
        );

        /// <summary>
        /// Binds one stream to the pane; oscarGetPaneStream reads the binding back and
        /// oscarDetachPane removes it.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarAttachStreamToPane(
            UInt32 paneHandle,
            UInt32 streamHandle
        );

        /// <summary>
        /// Removes whatever stream oscarAttachStreamToPane bound to the pane.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarDetachPane(
            UInt32 paneHandle
        );

        /// <summary>
        /// Writes the attached stream's handle into the ref parameter.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarGetPaneStream(
            UInt32 paneHandle,
            ref UInt32 streamHandle
        );

        /// <summary>
        /// Reads the fill mode into the ref parameter; oscarSetPaneFillMode changes it.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarGetPaneFillMode(
            UInt32 paneHandle,
            ref ApiDefs.OscarFillMode fillMode
        );

        /// <summary>
        /// Takes the mode by value, in contrast to the getter's ref.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarSetPaneFillMode(
            UInt32 paneHandle,
            ApiDefs.OscarFillMode fillMode
        );

        /// <summary>
        /// Polling form of the status that oscarSetVideoStatusCallback delivers.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarGetVideoStatus(
            UInt32 streamHandle,
            ref ApiDefs.OscarMediaStatus mediaStatus
        );

        /// <summary>
        /// Registers the callback beyond this call, so the delegate must be kept reachable for as
        /// long as the stream can report status.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarSetVideoStatusCallback(
            UInt32 streamHandle,
            ApiDefs.OscarVideoStatusCallback callback,
            System.IntPtr context
        );

        /// <summary>
        /// Export options travel as a raw pointer. startTime is unsigned library time while
        /// duration is a signed 64-bit value. Progress and completion arrive through the export
        /// callback, and oscarCancelExport stops the job by its handle.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarStartExport(
           UInt32 oscarDvrHandle,
           [MarshalAs(UnmanagedType.LPStr)] String cameraId,
           ApiDefs.OscarStreamType streamType,
           UInt64 startTime,
           Int64 duration,
           IntPtr oscarExportOptions,
           ApiDefs.OscarExportCallback callback,
           System.IntPtr cbContext,
           ref UInt32 exportHandle
        );

        /// <summary>
        /// Produces a single image of the given size at startTime and reports it through
        /// OscarExportImageCallback.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarExportImage(
            UInt32 dvrHandle,
            [MarshalAs(UnmanagedType.LPStr)] String cameraId,
            ApiDefs.OscarStreamType streamType,
            UInt64 startTime,
            Int32 width,
            Int32 height,
            ApiDefs.OscarExportImageCallback callback,
            System.IntPtr cbContext,
            ref UInt32 exportHandle
        );

        /// <summary>
        /// Builds a library timestamp from calendar parts down to microseconds and writes it into
        /// result.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarTimeFromParts(
            int year,int month, int day, int hour, int minute, int second, int microseconds,
            ref UInt64 result
        );

        /// <summary>
        /// Takes a handle from oscarStartExport or oscarExportImage.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 oscarCancelExport(
           UInt32 exportHandle
        );

        /// <summary>
        /// Converts a library timestamp into a Windows FILETIME struct.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarTimeToFileTime(
            UInt64 time,
            ref ApiDefs.FILETIME fileTime
        );

        /// <summary>
        /// Inverse of oscarTimeToFileTime.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarTimeFromFileTime(
            ref ApiDefs.FILETIME fileTime,
            ref UInt64 time
        );

        /// <summary>
        /// Converts a library timestamp into a Windows SYSTEMTIME struct.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarTimeToSystemTime(
            UInt64 time,
            ref ApiDefs.SYSTEMTIME sysTime
        );

        /// <summary>
        /// Inverse of oscarTimeToSystemTime.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarTimeFromSystemTime(
            ref ApiDefs.SYSTEMTIME sysTime,
            ref UInt64 time
        );

        /// <summary>
        /// The conversion needs a DVR handle because it maps into that DVR's own time.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarConvertToDvrTime(
            UInt32 dvrHandle,
            UInt64 utcTime,
            ref UInt64 dvrTime
        );

        /// <summary>
        /// Inverse of oscarConvertToDvrTime for the same DVR.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarConvertToUtcTime(
            UInt32 dvrHandle,
            UInt64 dvrTime,
            ref UInt64 utcTime
        );

        /// <summary>
        /// Registers a process-wide log callback that takes no handle, so the delegate must stay
        /// reachable while logging can occur.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarSetLogCallback(
            ApiDefs.OscarLogCallback callback,
            System.IntPtr context
        );

        /// <summary>
        /// Sets the level for a named component, with the name passed as an ANSI string.
        /// </summary>
        [DllImport("oscarapi.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oscarSetLogLevel(
            [MarshalAs(UnmanagedType.LPStr)] string component,
            Int32 level
        );
    }
}
