/*
 * Manages one native media stream handle created for a camera on a recorder. The constructor
 * creates the handle, and every later call passes it to ApiWrapper, turning a nonzero return code
 * into an ApiException. The internal methods tie the stream to a player or to a render pane by
 * their handles. Frames are read with a size-query call followed by a copy into a pinned managed
 * array. Disposal destroys the handle and resets it to 0.
 */
using System;
using System.Runtime.InteropServices;
using OscarWpfSample.Model;
using static OscarWpfSample.Wrapper.ApiDefs;

namespace OscarWpfSample.Wrapper
{
    public class VideoStream : DisposableBase
    {
        private uint streamHandle;
        private GCHandle gcHandleStreamHandle;
        private bool audioEnabled;
        internal VideoStream(uint oscarDvrHandle,string cameraId,OscarStreamType streamType)
        {
            StreamType = streamType;

            var returnCode = ApiWrapper.oscarCreateStream(oscarDvrHandle,cameraId,streamType,ref streamHandle);
            // Boxes a copy of the handle value. The GCHandle is freed in OnDisposeManagedResources
            // alongside the native destroy call.
            gcHandleStreamHandle = GCHandle.Alloc(streamHandle);
            if (returnCode != 0)
            {
                throw new ApiException(returnCode,"ApiWrapper.oscarCreateStream Failed");
            }
        }
        /// <summary>
        /// Converts the raw int status to OscarMediaStatus and raises VideoStatusCallback with this
        /// stream as the sender.
        /// </summary>
        private void OscarVideoStatusCallback(IntPtr context, int status)
        {
            VideoStatusCallback?.Invoke(this,((OscarMediaStatus)status));
        }

        public OscarStreamInfo GetStreamInfo()
        {
            var info = new OscarStreamInfo();
            var returnCode = ApiWrapper.oscarGetStreamInfo(streamHandle,ref info);
            if (returnCode != 0)
            {
                throw new ApiException(returnCode, "ApiWrapper.oscarGetStreamInfo Failed");
            }

            return info;
        }

        public OscarFrameInfo GetCurrentFrameInfo()
        {
            var frameInfo = new OscarFrameInfo();
            var returnCode = ApiWrapper.oscarGetCurrentFrameInfo(streamHandle, ref frameInfo);
            if (returnCode != 0)
            {
                throw new ApiException(returnCode, "ApiWrapper.oscarGetCurrentFrameInfo Failed");
            }

            return frameInfo;
        }

        public OscarStreamError GetStreamError()
        {
            // Preset to StreamUnknownError, so that value stands if the native call leaves it
            // unchanged.
            var error = OscarStreamError.StreamUnknownError;
            var returnCode = ApiWrapper.oscarGetStreamError(streamHandle, ref error);
            if (returnCode != 0)
            {
                throw new ApiException(returnCode, "ApiWrapper.oscarGetVideoError Failed");
            }

            return error;

        }

        public OscarStreamType StreamType { get; private set; }

        public event EventHandler<OscarMediaStatus> VideoStatusCallback;

        public bool AudioEnabled
        {
            get => audioEnabled;
            // The field changes only after the native call succeeds, so the getter reports the
            // last state the library accepted.
            set
            {
                int returnCode = ApiWrapper.oscarEnableAudio(this.streamHandle,value ? 1 : 0);
                if(returnCode != 0)
                {
                    throw new ApiException(returnCode,"oscarEnableAudio failed");
                }
                audioEnabled = value;
            }
        }
        public byte[] GetFrameBytes(out OscarFrameInfo frameInfo)
        {
            frameInfo = new OscarFrameInfo();

            var bytesRequired = 0;

            // Size query: with no buffer and a length of 0, the call is expected to fill
            // bytesRequired. Any return code other than 16 makes the method return null.
            var returnCode = ApiWrapper.oscarGetCurrentFrame(streamHandle,1,OscarFrameFormat.OscarFormatRgb24,ref frameInfo,IntPtr.Zero,0,ref bytesRequired);
            if(returnCode != 16)
            {
                return null;
            }

            var frameBytes = new byte[bytesRequired];
            var gcHandleFrame = GCHandle.Alloc(frameBytes,GCHandleType.Pinned);
            returnCode = ApiWrapper.oscarGetCurrentFrame(streamHandle,1,OscarFrameFormat.OscarFormatRgb24, ref frameInfo, gcHandleFrame.AddrOfPinnedObject(),frameBytes.Length,ref bytesRequired);
            // Unpinned immediately after the copy, before the return code is checked, so the
            // handle is released even when the method then throws.
            gcHandleFrame.Free();

            if(returnCode != 0)
            {
                throw new ApiException(returnCode, "oscarGetCurrentFrame failed");
            }

            return frameBytes;
        }

        #region internal methods
        internal void AddStream(uint oscarPlayerHandle)
        {
            var returnCode = ApiWrapper.oscarAddStream(oscarPlayerHandle,streamHandle);
            if (returnCode != 0)
            {
                throw new ApiException(returnCode,"ApiWrapper.oscarAddStream Failed");
            }
        }

        internal void RemoveStream(uint oscarPlayerHandle)
        {
            var returnCode = ApiWrapper.oscarRemoveStream(oscarPlayerHandle, streamHandle);
            if (returnCode != 0)
            {
                throw new ApiException(returnCode, "ApiWrapper.oscarRemoveStream Failed");
            }

        }
        internal void AttachStream(uint renderPaneHandle)
        {
            var returnCode = ApiWrapper.oscarAttachStreamToPane(renderPaneHandle,streamHandle);
            if (returnCode != 0)
            {
                throw new ApiException(returnCode,"ApiWrapper.oscarAttachStreamToPane Failed");
            }

        }
        #endregion

        /// <summary>
        /// The nonzero check keeps a repeated Dispose from destroying the handle again or freeing
        /// the GCHandle twice.
        /// </summary>
        protected override void OnDisposeManagedResources()
        {
            if(streamHandle != 0)
            {
                ApiWrapper.oscarDestroyStream(streamHandle);
                streamHandle = 0;
                gcHandleStreamHandle.Free();
            }
            
        }

        public void EnableUserRendering()
        {
            // The return code is ignored here, unlike the other wrapper calls.
            ApiWrapper.oscarEnableUserRendering(streamHandle);
        }

        /// <summary>
        /// Makes three native calls and checks none of their return codes. The frameInfo from the
        /// first call is overwritten by GetFrameBytes, and the final call's frameInfo is what gets
        /// returned. The pixel bytes are dropped. If GetFrameBytes returned null, the last call
        /// gets a length of 0.
        /// </summary>
        public OscarFrameInfo GetCurrentFrame()
        {
            var frameInfo = new OscarFrameInfo();
            GCHandle gchandle;

            // We don't want the library to try allocating the buffer so we send it a pinned object with a zero size. This way
            // we get back the frameInfo (with the correct buffer size)
            gchandle = GCHandle.Alloc(new byte[0], GCHandleType.Pinned);
            var frameBuffer = gchandle.AddrOfPinnedObject();
            var frameBufferSize = 0;

            var error = ApiWrapper.oscarGetCurrentFrame(streamHandle, 0, OscarFrameFormat.OscarFormatRgb24, ref frameInfo, frameBuffer, 0, ref frameBufferSize );
            gchandle.Free();

            // Get the correct frame
            var frameBytes = GetFrameBytes(out frameInfo);
            gchandle = GCHandle.Alloc(frameBytes, GCHandleType.Pinned);
            frameBuffer = gchandle.AddrOfPinnedObject();

            // The size passed is the length of the buffer actually pinned
            error = ApiWrapper.oscarGetCurrentFrame(streamHandle, 0, OscarFrameFormat.OscarFormatRgb24, ref frameInfo, frameBuffer, frameBytes?.Length ?? 0, ref frameBufferSize);
            gchandle.Free();

            return frameInfo;
        }
    }
}
