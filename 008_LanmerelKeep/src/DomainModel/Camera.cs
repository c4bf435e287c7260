using System;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Represents a Camera device in Lanmerel Keep based
    /// on the API of a specified VideoService
    /// </summary>
    public class Camera : KeepObject
    {
        /// <summary>
        /// The specific plugin to use the API of in order
        /// to control the Camera device.
        /// </summary>
        public string PluginId { get; set; }

        /// <summary>
        /// A unique ID for the RTSP stream for a specified camera
        /// </summary>
        public string CameraId { get; set; }

        /// <summary>
        /// What amount of the Video stream to start storing before
        /// an event has occured.
        /// </summary>
        public int PreEventDeafult { get; set; }

        /// <summary>
        /// An amount of the Video stream to continue storing
        /// after an event has occured.
        /// </summary>
        public int PostEventDefault { get; set; }

        /// <summary>
        /// Flags whether the Camera device is capable
        /// of being controlled using a PTZ (Pan-Tilt-Zoom) 
        /// </summary>
        public bool IsPTZ { get; set; }
    }
}
