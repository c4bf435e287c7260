/*
 * Exposes the connection string and database name from the JsonConfig global settings. Each
 * property read goes back to Config.Global; nothing is cached.
 */
using Serilog;
using JsonConfig;
using System.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public static class LocalConfig
    {
        /// <summary>
        /// Runs once, before the class is first used. Each value is probed in its own try, so a
        /// missing one logs a Fatal entry instead of failing type initialisation. The properties
        /// below do no such catching.
        /// </summary>
        static LocalConfig()
        {
            try
            {
                var val = JsonConfig.Config.Global.ConnectionString;
            }
            catch
            {
                Log.Fatal("Unable to get connectionString from configuration");
            }
            try
            {
                var val = JsonConfig.Config.Global.DatabaseName;
            }
            catch
            {
                Log.Fatal("Unable to get databaseName from configuration");
            }
        }
        public static string ConnectionString
        {
            get
            {
                return JsonConfig.Config.Global.ConnectionString;
            }
        }
        public static string DatabaseName
        {
            get
            {
                return JsonConfig.Config.Global.DatabaseName;
            }
        }
    }
}
