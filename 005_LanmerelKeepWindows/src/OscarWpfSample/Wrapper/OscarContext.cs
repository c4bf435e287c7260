/*
 * Wraps a native context that the other wrapper objects are created from. The constructor pins
 * this object and the log delegate with GC handles, and registers the log callback with this
 * object's handle as context. Init fills the context handle. Every player, render surface, DVR
 * connection and cloud session made here receives that handle. Dispose destroys the native context
 * and then releases the handles.
 */
using System;
using System.Threading.Tasks;
using OscarWpfSample.Model;

namespace OscarWpfSample.Wrapper
{
    public class OscarContext : DisposableBase
    {
        /// <summary>
        /// Kept in a field and pinned by gcHandleLogCallBack, so the delegate given to native code
        /// stays reachable while this context lives.
        /// </summary>
        private readonly ApiDefs.OscarLogCallback logDelegate = LogCallback;
        private System.Runtime.InteropServices.GCHandle gcHandleThis;
        private uint oscarContextHandle;
        private System.Runtime.InteropServices.GCHandle gcHandleContext;
        private System.Runtime.InteropServices.GCHandle gcHandleLogCallBack;
        private CloudSession cloudSession;

        public OscarContext()
        {
            // The handle to this object is passed as the context pointer of the log callback. It
            // and the other two handles are freed only in OnDisposeManagedResources.
            gcHandleThis = System.Runtime.InteropServices.GCHandle.Alloc(this);
            gcHandleContext = System.Runtime.InteropServices.GCHandle.Alloc(oscarContextHandle);
            gcHandleLogCallBack = System.Runtime.InteropServices.GCHandle.Alloc(logDelegate);
            ApiWrapper.oscarSetLogCallback(logDelegate, System.Runtime.InteropServices.GCHandle.ToIntPtr(gcHandleThis));
            ApiWrapper.oscarSetLogLevel(string.Empty, 5);
        }

        public void Init()
        {
            // Fills oscarContextHandle, which stays 0 until this succeeds. CreatePlayer,
            // CreateRenderSurface and the connect methods all pass it on, so Init has to come
            // before them.
            int result = ApiWrapper.oscarInitContext(ref oscarContextHandle);
            if (result != 0)
                throw new Exception("ApiWrapper.oscarInitContext failed with code: " + result);
        }

        public OscarPlayer CreatePlayer()
        {
            return new OscarPlayer(oscarContextHandle);
        }


        public RenderSurface CreateRenderSurface(ControlHost controlHost)
        {
            return new RenderSurface(oscarContextHandle, controlHost);
        }

        public void Run()
        {
            // Any exception from the native run call is caught and dropped, so Run always returns
            // normally.
            try
            {
                ApiWrapper.oscarRun(oscarContextHandle);
            }
            catch (Exception)
            {
            }
        }

        public void Stop()
        {
            ApiWrapper.oscarStop(oscarContextHandle);
        }

        protected override void OnDisposeManagedResources()
        {
            // Destroys the native context first, then releases the three handles taken in the
            // constructor.
            ApiWrapper.oscarDestroyContext(oscarContextHandle);
            gcHandleThis.Free();
            gcHandleContext.Free();
            gcHandleLogCallBack.Free();
        }

        static void LogCallback(IntPtr context, int level, string message)
        {            
        }

        public async Task<OscarDvr> StartConnectDvr(string hostName, string userName, string password, int httpPort = 0, int httpsPort = 0)
        {
            // Ports default to 0 when they are not given. If the connection fails, the awaited
            // task rethrows the error and no DVR is returned.
            OscarDvr dvr = new OscarDvr(hostName, userName, password) { HttpPort = httpPort, HttpsPort = httpsPort };
            await dvr.StartConnectDvr(oscarContextHandle);
            return dvr;
        }

        public async Task<OscarDvr> StartConnectCloudDvr(string cloudUrl, string stunServer, string companyId, string userName, string password, string deviceId)
        {
            // Each call replaces cloudSession with a new session, and the DVR comes from that
            // session.
            CreateCloudSession(cloudUrl, stunServer, companyId, userName, password);
            return await cloudSession.StartConnectCloudDvr(deviceId, companyId);
        }

        private void CreateCloudSession(string cloudUrl, string stunServer, string companyId, string userName, string password)
        {
            cloudSession = new CloudSession(oscarContextHandle, cloudUrl, stunServer, companyId, userName, password);           
        }
    }
}
