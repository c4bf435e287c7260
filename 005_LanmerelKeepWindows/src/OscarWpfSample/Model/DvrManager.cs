/*
 * Keeps the open recorders under integer ids handed out from 1 upward. The Add methods connect
 * through OscarContext, wrap the result in a Dvr and store it under a new id. Disposing the
 * manager disposes every stored Dvr.
 */
using OscarWpfSample.Wrapper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OscarWpfSample.Model
{
    public class DvrManager : DisposableBase
    {
        private int nextId;
        private readonly OscarContext oscarContext;

        private readonly Dictionary<int, Dvr> dvrs;
        
        public DvrManager(OscarContext oscarContext)
        {
            this.oscarContext = oscarContext;
            nextId = 1;
            dvrs = new Dictionary<int, Dvr>();
        }
        public async Task<int> AddDvr(string hostname,string username,string password)
        {
            // The id is taken before the connection is awaited, so a failed connection uses up its
            // id and the next one skips it.
            int dvrId = nextId++;
            var dvr = new Dvr(await oscarContext.StartConnectDvr(hostname,username,password,0,0));
            dvrs.Add(dvrId, dvr);
            return dvrId;
        }
        public async Task<int> AddCloudDvr(string cloudUrl, string stunServer, string companyId, string userName, string password, string deviceId)
        {
            int dvrId = nextId++;
            var dvr = new Dvr(await oscarContext.StartConnectCloudDvr(cloudUrl, stunServer, companyId, userName, password, deviceId));
            dvrs.Add(dvrId, dvr);
            return dvrId;
        }

        /// <summary>
        /// Only the Dvr objects are disposed here. The dictionary keeps its entries.
        /// </summary>
        protected override void OnDisposeManagedResources()
        {
            foreach(var entry in dvrs)
            {
                entry.Value.Dispose();
            }
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public Dvr GetDvr(int id)
        {
            if (dvrs.ContainsKey(id))
            {
                return dvrs[id];
            }

            return null;
        }
        /// <summary>
        /// Returns the live dictionary, so callers see later additions and can change it directly.
        /// </summary>
        public Dictionary<int,Dvr> GetAllDvrs()
        {
            return dvrs;
        }
    }
}
