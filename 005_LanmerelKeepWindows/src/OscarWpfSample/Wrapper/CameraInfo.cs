/*
 * Copies one native camera description into managed properties and turns its native array of
 * stream entries into a managed list. The constructor steps a pointer through the array one struct
 * size at a time, so the native memory behind the passed-in struct must still be valid while it
 * runs.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OscarWpfSample.Wrapper {

    public class CameraInfo {

        /// <summary>
        /// Filled only by the constructor; Streams exposes this same list instance rather than a
        /// copy.
        /// </summary>
        private readonly List<ApiDefs.StreamDefinitions> streams = new List<ApiDefs.StreamDefinitions>();

        public CameraInfo(ApiDefs.OscarCameraInfo cameraInfoParam) {
            Id = cameraInfoParam.id;
            Name = cameraInfoParam.name;
            IpAddress = cameraInfoParam.ipAddress;
            IntegrationId = cameraInfoParam.integrationId;
            Manufacturer = cameraInfoParam.manufacturer;
            Model = cameraInfoParam.model;
            Audio = cameraInfoParam.audio;
            AccessUrl = cameraInfoParam.accessUrl;
            PtzEnabled = cameraInfoParam.ptzEnabled;
            AfzEnabled = cameraInfoParam.afzEnabled;
            FocusEnabled = cameraInfoParam.focusEnabled;
            HiddenEnabled = cameraInfoParam.hiddenEnabled;
            MotionDetection = cameraInfoParam.motionDetection;
            Protocol = cameraInfoParam.protocol;
            Status = cameraInfoParam.status;

            // With numStreams 3, reads happen at the array start, one struct size further, then
            // two struct sizes further. With numStreams 0, no entry is read.
            for (var i = 0; i < cameraInfoParam.numStreams; i++) {
                // Reads the entry the pointer currently addresses; the pointer lives in the
                // by-value copy of the struct, so advancing it does not affect the caller.
                var streamInfo = (ApiDefs.StreamInfo)Marshal.PtrToStructure(cameraInfoParam.streamInfo, typeof(ApiDefs.StreamInfo));
                streams.Add(new ApiDefs.StreamDefinitions {
                    Type = (ApiDefs.OscarStreamType)streamInfo.type,
                    Name = streamInfo.name,
                    RtspUrl = streamInfo.rtspUrl
                });

                // Advances by the marshalled size of StreamInfo, which must match the native
                // struct layout for later entries to line up.
                cameraInfoParam.streamInfo = System.IntPtr.Add(cameraInfoParam.streamInfo, Marshal.SizeOf(typeof(ApiDefs.StreamInfo)));
            }
            Id = cameraInfoParam.id;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string IpAddress { get; set; }

        public int IntegrationId { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public List<ApiDefs.StreamDefinitions> Streams => streams;

        public bool Audio { get; set; }

        public string State { get; set; }

        public string AccessUrl { get; set; }

        public bool PtzEnabled { get; set; }

        public bool AfzEnabled { get; set; }

        public bool FocusEnabled { get; set; }

        public bool HiddenEnabled { get; set; }

        public bool MotionDetection { get; set; }

        public string Protocol { get; set; }

        public string Status { get; set; }
    }
}
