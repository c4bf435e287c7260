/*
 * Models one connected recorder on top of an OscarDvr, which it owns and disposes. Its camera list
 * is taken from OscarDvr.GetCameraInfo at construction and rebuilt by Refresh. PanTilt and Zoom
 * share one flag so that only one pan/tilt or zoom request runs at a time. While one is running,
 * later calls return at once and are dropped. StopPtz bypasses the flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using OscarWpfSample.Wrapper;

namespace OscarWpfSample.Model
{
    public class Dvr : DisposableBase
    {
        private readonly OscarDvr oscarDvr;

        private readonly List<Camera> cameras = new List<Camera>();

        /// <summary>
        /// 0 means idle and 1 means a PanTilt or Zoom request is running. It is changed only
        /// through Interlocked.
        /// </summary>
        private int ptzActive;
        #region public properties
        public bool IsConnected => oscarDvr.IsConnected;
        public string HostName => oscarDvr.HostName;
        public string UserName => oscarDvr.UserName;
        public string Password => oscarDvr.Password;
        public string DeviceId => oscarDvr.DeviceId;
        /// <summary>
        /// Falls back to HostName when DeviceId is null or empty.
        /// </summary>
        public string Name
        {
            get
            {
                if(string.IsNullOrEmpty(oscarDvr.DeviceId))
                {
                    return HostName;
                }
                return DeviceId;
            }
        }
        public List<Camera> Cameras => cameras;
        public OscarDvr OscarDvr => oscarDvr;
        #endregion
        #region public methods
        public Dvr(OscarDvr oscarDvr)
        {
            this.oscarDvr = oscarDvr;

            foreach (var cameraInfo in oscarDvr.GetCameraInfo())
            {
                cameras.Add(new Model.Camera(cameraInfo));
            }

        }

        /// <summary>
        /// Linear search by exact Id match. Returns null when no camera matches.
        /// </summary>
        public Camera GetCamera (string cameraId)
        {
            foreach(var camera in cameras)
            {
                if(camera.Id == cameraId)
                {
                    return camera;
                }
            }

            return null;
        }
        #endregion
        #region protected methods
        protected override void OnDisposeManagedResources()
        {
            oscarDvr.Dispose();
        }
        #endregion


        /// <summary>
        /// The list is cleared only after RefreshDvrInfo completes, so a failed refresh leaves the
        /// old cameras in place. Fresh Camera objects replace the old ones, so any AudioEnabled
        /// values set earlier are reset to false.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                await oscarDvr.RefreshDvrInfo();
                cameras.Clear();
                foreach (var cameraInfo in oscarDvr.GetCameraInfo())
                {
                    cameras.Add(new Model.Camera(cameraInfo));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Fire-and-forget. Errors from the native call are swallowed, and the caller cannot await
        /// completion.
        /// </summary>
        public async void PanTilt(string cameraId, double pan, double tilt)
        {
            try
            {
                // If we are active return
                if (System.Threading.Interlocked.CompareExchange(ref ptzActive, 1, 0) != 0)
                {
                    return;
                }
                await oscarDvr.PanTilt(cameraId, pan, tilt);
            }
            catch (Exception)
            {
            }
            // Reached only by the call that took the flag, after its request finished or failed. A
            // call that found the flag set returned early and leaves it alone.
            System.Threading.Interlocked.Exchange(ref ptzActive, 0);
        }
        public async void Zoom(string cameraId, double zoom)
        {
            try
            {
                // If we are active return
                if (System.Threading.Interlocked.CompareExchange(ref ptzActive, 1, 0) != 0)
                {
                    return;
                }
                await oscarDvr.Zoom(cameraId, zoom);
            }
            catch (Exception)
            {
            }
            System.Threading.Interlocked.Exchange(ref ptzActive, 0);
        }

        /// <summary>
        /// Sends the pan/tilt stop and then the zoom stop in turn, without taking the flag, so
        /// neither stop is dropped. Failures are swallowed.
        /// </summary>
        public async void StopPtz(string cameraId)
        {
            try
            {
                await oscarDvr.PanTilt(cameraId, 0, 0);
                await oscarDvr.Zoom(cameraId, 0);
            }
            catch (Exception)
            {
            }
        }
    }
    
}
