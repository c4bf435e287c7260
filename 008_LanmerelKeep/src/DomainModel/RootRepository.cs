/*
 * Builds a root repository the first time RootRepo is read and returns the cached instance after
 * that. Each creation attempt is logged with its instance and user names, and a failure is logged
 * as fatal.
 */
using Serilog;
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class RootRepository : IRootRepository
    {
        /// <summary>
        /// The lock is static, so all RootRepository instances share it, although each instance
        /// caches its own repository.
        /// </summary>
        private static readonly object padlock = new object();
        private IRepository _repository;

        public IRepository RootRepo
        {
            get
            {
                lock (padlock)
                {
                    if (_repository == null)
                    {
                        try
                        {
                            Log.Information("{module} Creating a Root Repository", "RootRepository");
                            _repository = Repository.GetRootRepository();
                            Log.Information("{module} Root Repository connected to {instance} as user {user}", "RootRepository", _repository.CurrentInstance.CommonName, _repository.CurrentUser.CommonName);
                        }
                        catch (Exception e)
                        {
                            Log.Fatal(e, "{module} Failed to create a Root Repository object", "RootRepository");
                            // On failure the getter returns null and leaves _repository unset, so
                            // the next read tries to create it again.
                            return null;
                        }
                    }
                    return _repository;
                }
            }
        }
    }
}
