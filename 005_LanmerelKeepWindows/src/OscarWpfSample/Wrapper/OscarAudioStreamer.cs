/*
 * Wraps a native audio streamer that sends timestamped audio samples to a set of cameras on one
 * DVR. The object passes a GCHandle to itself as the callback context, so the static error
 * callback can get back to the instance, and it frees that handle on failed construction or on
 * dispose.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using OscarWpfSample.Model;


namespace OscarWpfSample.Wrapper {

    public class OscarAudioStreamer : DisposableBase {

        private readonly UInt32 oscarStreamerHandle;

        /// <summary>
        /// Stored in an instance field so the delegate stays reachable for as long as the streamer
        /// can call it.
        /// </summary>
        private readonly ApiDefs.OscarCallback onErrorDelegate = OnErrorCallback;

        private GCHandle thisHandle;

        private const ApiDefs.OscarCodecType defaultCodec = ApiDefs.OscarCodecType.PCM_S16LE;
        private const UInt32 defaultSampleRate = 8000;

        private readonly ApiDefs.OscarCodecType codec;
        private readonly int sampleRate;

        public int SampleRate => sampleRate;

        public ApiDefs.OscarCodecType Codec => codec;

        internal OscarAudioStreamer(UInt32 oscarDvrHandle, String[] cameraIds): this(oscarDvrHandle, cameraIds, defaultCodec, defaultSampleRate){
        }
        
        internal OscarAudioStreamer(UInt32 oscarDvrHandle, String[] cameraIds, ApiDefs.OscarCodecType codecType, UInt32 sampleRate) {
            // Allocated before the native call because its pointer value is the callback context;
            // the failure path below frees it.
            thisHandle = GCHandle.Alloc(this);
            var thisContext = (IntPtr)thisHandle;
            codec = codecType;
            this.sampleRate = (int)sampleRate;

            // The camera count comes from the array length, so a null array throws before reaching
            // native code.
            Int32 result = ApiWrapper.oscarCreateAudioStreamer(oscarDvrHandle, cameraIds, (UInt32)cameraIds.Length, 
                codecType, sampleRate, 
                onErrorDelegate, 
                thisContext,
                ref oscarStreamerHandle);

            if (result != (Int32)ApiDefs.OscarResultCodes.ORESULT_OK) {
                thisHandle.Free();
                throw new ApiException(result, "ApiWrapper.oscarCreateAudioStreamer Failed");
            }
        }

        /// <summary>
        /// Converts the DateTime to library time before sending; a null data array throws before
        /// the native call.
        /// </summary>
        public void sendSample(DateTime timestamp, Byte[] data) {
            var oscarTimestamp = DateTimeUtility.DateTimeToOscarTimestamp(timestamp);
            Int32 result = ApiWrapper.oscarSendAudioSample(oscarStreamerHandle, oscarTimestamp, data, (UInt32)data.Length);

            if (result != (Int32)ApiDefs.OscarResultCodes.ORESULT_OK) {
                throw new ApiException(result, "ApiWrapper.oscarSendAudioSample Failed");
            }
        }

        // callbacks
        private static void OnErrorCallback(IntPtr context, Int32 result) {
            // Any exception, including the one OnError throws, is caught and written to debug
            // output, so none propagates back into native code.
            try {
                var gcHandle = GCHandle.FromIntPtr(context);
                var audioStreamer = (OscarAudioStreamer) gcHandle.Target;
                audioStreamer?.OnError(result);
            } catch (Exception ex) {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Turns the native result code into an ApiException, which OnErrorCallback then catches.
        /// </summary>
        private void OnError(Int32 result) {
            throw new ApiException(result, "OscarAudioStreamer error");
        }

        /// <summary>
        /// If the native destroy fails, the exception is thrown before the GCHandle is freed.
        /// </summary>
        protected override void OnDisposeManagedResources() {
            Int32 result = ApiWrapper.oscarDestroyAudioStreamer(oscarStreamerHandle);

            if (result != (Int32)ApiDefs.OscarResultCodes.ORESULT_OK) {
                throw new ApiException(result, "ApiWrapper.oscarDestroyAudioStreamer Failed");
            }
            thisHandle.Free();
        }
    }
}
