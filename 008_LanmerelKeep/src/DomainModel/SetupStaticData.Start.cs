using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        /// <summary>
        /// Brings the server's static data up to the newest step at the server's start. Without a KeepApi app
        /// (an empty database, seeded with its root instance and administrators group) the security objects
        /// are made first, at build 1. Then every step from the build recorded on the KeepApi app runs in order.
        /// Any exception is logged and not rethrown, so the server starts with the data left at the last step
        /// that completed, and the next start runs the failed step again.
        /// </summary>
        public static async Task StartAsync()
        {
            // Each step with the build it starts from: a step records the next build with UpdateToBuild (Version3
            // records none, Version31/33/38 their own number), so the stored build N means that the steps before
            // the first one numbered N are done. Version31 is left out: Version30 adds the same rights and records
            // the same build.
            var steps = new (int Build, Func<Task> Step)[]
            {
                (1, Version1), (2, Version2), (3, Version3), (4, KeepImageCapture), (5, Version5),
                (6, Version6), (7, Version7), (8, Version8), (9, Version9), (10, Version10),
                (11, SetupEventDataObjects), (12, AddMobileAndroidPlatformAsync), (13, AddMobileIosPlatformAsync),
                (14, Version14), (15, Version15), (16, Version16),
                (17, AddServiceContainerAppAsync), (18, AddServiceContainerCommandsAppAsync),
                (25, () => new SetupStaticData().ApplicationStartup()), (27, Version27), (30, Version30),
                (31, UpdateToBuild32), (32, UpdateToBuild33), (33, Version33), (33, ApplyVersion33), (34, Version34),
                (35, Version35), (35, ApplyVersion35), (36, Version36), (37, Version37), (38, Version38),
                (38, ApplyVersion38), (39, Version39), (40, Run), (43, AddVersion43Data), (44, AddVersion44Data)
            };
            try
            {
                if (!await Repository.KeepObjects.OfType<App>().Find(x => x.ApiKey == "KeepApi").AnyAsync())
                    await SetupSecurityObjects();

                var keepApi = await Repository.KeepObjects.OfType<App>().Find(x => x.ApiKey == "KeepApi").SingleAsync();
                var build = keepApi.Metadata.Single(x => x.Application == "KeepApi").Values["Build"].ToInt32();
                Console.WriteLine($"KeepApi static data build is {build}");

                foreach (var step in steps.Where(x => x.Build >= build))
                    await step.Step();
            }
            catch (Exception e)
            {
                // Startup has not set up the log yet: the console shows it too.
                Log.Error(e, "Error in Setup Static Data {message}", e.Message);
                Console.Error.WriteLine($"Error in Setup Static Data {e}");
            }
        }
    }
}
