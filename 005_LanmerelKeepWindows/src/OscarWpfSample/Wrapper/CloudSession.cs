/*
 * Wraps a native cloud session handle, creating it in the constructor, releasing it when managed
 * resources are disposed, and using it to start cloud DVR connections.
 */
using System;
using System.Runtime.InteropServices;
using OscarWpfSample.Model;
using System.Threading.Tasks;

namespace OscarWpfSample.Wrapper {

    public class CloudSession : DisposableBase
    {
        private readonly UInt32 cloudSessionHandle;
        private GCHandle cloudSessionGcHandle;

        internal CloudSession(UInt32 oscarContextHandle,
            String cloudUrl,
            String stunServer,
            String companyId,
            String userName,
            String password) {
            // The handle comes back through the ref parameter; on a non-OK result the constructor
            // throws before any GCHandle is allocated.
            Int32 result = ApiWrapper.oscarCreateCloudSession(oscarContextHandle,
                cloudUrl,
                stunServer,
                companyId,
                userName,
                password,
                ref cloudSessionHandle);

            if (result != (Int32)ApiDefs.OscarResultCodes.ORESULT_OK) {
                throw new ApiException(result, "ApiWrapper.oscarCreateCloudSession failed");
            }

            // Allocates a GCHandle over a boxed copy of the handle value, which the dispose
            // override frees.
            cloudSessionGcHandle = GCHandle.Alloc(cloudSessionHandle);
        }

        /// <summary>
        /// If the native destroy fails, the exception is thrown before the GCHandle is freed.
        /// </summary>
        protected override void OnDisposeManagedResources() {
            var result = ApiWrapper.oscarDestroyCloudSession(cloudSessionHandle);

            if (result != (Int32)ApiDefs.OscarResultCodes.ORESULT_OK) {
                throw new ApiException(result, "ApiWrapper.oscarDestroyCloudSession failed");
            }

            cloudSessionGcHandle.Free();
        }

        /// <summary>
        /// Builds the DVR object first and then awaits its cloud connect with this session's
        /// handle, returning it only once that completes.
        /// </summary>
        public async Task<OscarDvr> StartConnectCloudDvr(String deviceId, String companyId) {
            var dvr = new OscarDvr(companyId, deviceId);
            await dvr.StartConnectCloudDvr(cloudSessionHandle);
            return dvr;
        }
    }
}
