/*
 * Applies two schema-upgrade steps to the KeepObjects collection, each finishing by calling
 * UpdateToBuild with its build number. UpdateToBuild32 locates the app whose ApiKey is "KeepApi"
 * and inserts one event type placed in the same folder and linked to it. UpdateToBuild33
 * recomputes the IsServiceApp flag on stored App documents. Both look up the root object, the one
 * with no InFolderId, and throw unless exactly one exists.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task UpdateToBuild32()
        {
            // Single throws if the root is missing or duplicated, which stops the upgrade before
            // anything is written.
            var allRoots = (from x in Repository.KeepObjects.AsQueryable()
                            where x.InFolderId == null
                            select x).Single();

            // Throws unless exactly one App has ApiKey "KeepApi".
            var app = Repository.KeepObjects.AsQueryable().OfType<App>().Single(x => x.ApiKey == "KeepApi");

            // The event type copies the app's InFolderId and ParentFolderIds, so it is filed
            // beside the app.
            KeepObject[] eventTypes =
            {
                new EventType
                {
                    CommonName = "Batch Person Add Complete",
                    InFolderId = app.InFolderId,
                    ParentFolderIds = app.ParentFolderIds,
                    MessageTemplateLong = "Added {ModifiedCount} People",
                    Monikers = new[]
                    {
                        new Moniker
                        {
                            Namespace = "KeepApiEvents",
                            Nickname = "BatchPersonAddComplete"
                        }
                    },
                    Priority = 50,
                    ObjectLinks = new []
                    {
                        new ObjectLink()
                        {
                            // Three links: a new "App" link to the app, plus the app's own
                            // InstanceScope and InInstance links reused as they are; each Single
                            // throws unless the app has exactly one link of that relation.
                            CommonName =
                                app.CommonName,
                            LinkedObjectId =
                                app.Id,
                            Relation = "App",
                        },
                        app.ObjectLinks.Single( x => x.Relation == "InstanceScope"),
                        app.ObjectLinks.Single( x => x.Relation == "InInstance")
                    }
                }
            };
            
            // The build number is only advanced after this insert succeeds; a failed insert throws
            // and skips UpdateToBuild(32).
            await Repository.KeepObjects.InsertManyAsync(eventTypes, new InsertManyOptions { BypassDocumentValidation = false }).ConfigureAwait(false);

            //go to schemaVersion 32
            await UpdateToBuild(32).ConfigureAwait(false);
        }

        public static async Task UpdateToBuild33()
        {
            Log.Information("Applying Version 33.  Setting IsServiceApp flag on all Root App Objects");

            var rootThings = await Repository.KeepObjects.AsQueryable().SingleAsync(x => x.InFolderId == null).ConfigureAwait(false);

            // All three conditions must hold: the app sits directly under the root, its
            // discriminator is exactly "App", and its ApiKey is one of the three listed.
            var filter = Builders<App>.Filter.And(
                Builders<App>.Filter.Eq(x => x.InFolderId, rootThings.Id),
                Builders<App>.Filter.Eq("_t", "App"),
                Builders<App>.Filter.In(x => x.ApiKey, new[] { "BoschCommands", "DorveviaCommands", "EngageServiceCommands" })
            );

            // Matches on the "_t" discriminator "App", so only documents stored exactly as App are
            // touched; the filter above also requires it.
            await Repository.KeepObjects.OfType<App>().UpdateManyAsync(Builders<App>.Filter.Eq("_t", "App"), Builders<App>.Update.Set(x => x.IsServiceApp, true)).ConfigureAwait(false);
            // Runs after the blanket set above so these three command apps, when filed
            // directly under the root folder, end up false; swapping the two updates would leave
            // every app flagged true.
            await Repository.KeepObjects.OfType<App>().UpdateManyAsync(filter, Builders<App>.Update.Set(x => x.IsServiceApp, false)).ConfigureAwait(false);

            //go to schemaVersion 33
            await UpdateToBuild(33).ConfigureAwait(false);
        }
    }
}
