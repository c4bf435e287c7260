/*
 * Wraps one CameraInfo record so the views can bind to a camera. Every read-only property forwards
 * straight to that record, while AudioEnabled is separate state held only on this wrapper.
 */
using OscarWpfSample.Wrapper;
using System.Collections.Generic;
using static OscarWpfSample.Wrapper.ApiDefs;
using System.Drawing.Imaging;

namespace OscarWpfSample.Model
{
    public class Camera
    {
        private readonly CameraInfo cameraInfo;
        public Camera(CameraInfo cameraInfo)
        {
            this.cameraInfo = cameraInfo;
        }
        #region public properites
        public string Id => cameraInfo.Id;

        public string Name => cameraInfo.Name;

        public string IpAddress => cameraInfo.IpAddress;

        public string Manufacturer => cameraInfo.Manufacturer;

        public string Model => cameraInfo.Model;

        public List<StreamDefinitions> Streams => cameraInfo.Streams;

        #endregion

        /// <summary>
        /// Not stored in cameraInfo, so it starts false on every new Camera and is lost when the
        /// list of Camera objects is rebuilt.
        /// </summary>
        public bool AudioEnabled { get; set;  }
    }

}
