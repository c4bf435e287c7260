/*
 * Holds process-wide services: a repository signed in as the configured service account on the
 * root instance, a mapper and a message sender. Repository and Mapper stay unset until Initialize
 * completes.
 */
using System;
using System.Threading.Tasks;
using JsonConfig;
using Lanmerel.Keep.DomainModel;
using AutoMapper;
using TinyIoC;

namespace Lanmerel.Keep.WebApi
{
    static class SystemRepo
    {
        public static Repository Repository { get; set; }

        /// <summary>
        /// This is resolved from the container on every access rather than stored.
        /// </summary>
        public static ISendMessage MessageService => TinyIoCContainer.Current.Resolve<ISendMessage>();

        public static IMapper Mapper { get; set; }

        public static string RootFolderId { get; set; }

        public static async Task Initialize()
        {
            string instance = Config.Global.RootInstance;
            string serviceAccount = Config.Global.ServiceAccount;
            string password = Config.Global.Password;

            try
            {
                Repository =
                    await Repository.GetRepositoryForUserAsync(instance, serviceAccount, password);

            }
            catch (KeepException kex)
            {
                Serilog.Log.Error(kex, "Unable to initialize with {instance} {serviceAccount}  KeepException Error: {error}", instance, serviceAccount, kex.Error);
                // The failure is logged with the instance and account, then rethrown so the caller
                // sees it, and Mapper is left unset.
                throw;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Unable to initialize with {instance} {serviceAccount}  ", instance, serviceAccount);
                throw;
            }





            Mapper = TinyIoCContainer.Current.Resolve<IMapper>();

        }
    }
}
