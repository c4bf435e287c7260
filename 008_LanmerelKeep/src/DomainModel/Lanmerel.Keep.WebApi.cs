/*
 * Repairs the KeepObjects collection at startup in awaited passes: it purges deleted
 * InstanceSettings, restores missing InstanceScope and InInstance links by copying them from each
 * object's parent folder, moves InstanceSettings under the instance their InstanceScope link
 * names, and gives each non-deleted Instance exactly one linked InstanceSettings. Each pass reads
 * the collection only after the previous pass has written, so the move pass can rely on links that
 * the repair pass added. UpdateToBuild(26) runs last.
 */
namespace Lanmerel.Keep.DomainModel {
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MongoDB.Driver;
    using MongoDB.Bson;
    using MongoDB.Driver.Linq;
    
    /// <summary>
    /// Data migration utility to update object colletions that do could not be loaded with default serialization/deserialization
    /// </summary>
    public partial class SetupStaticData {
        /// <summary>
        /// Newly build solution initializes the database 
        /// </summary>
        public async Task ApplicationStartup() {
            // Remove any instance setting that are flagged as deleted
            var instanceSettingsDeleteFilter = Builders<InstanceSettings>.Filter.And(Builders<InstanceSettings>.Filter.Eq(x => x.IsDeleted, true), Builders<InstanceSettings>.Filter.Eq("_t", "InstanceSettings"));
            // The explicit "_t" condition matches only documents whose stored discriminator is
            // exactly "InstanceSettings", on top of the type filter that OfType applies.
            var instanceSettingsDeleteResult = await Repository.KeepObjects.OfType<InstanceSettings>().DeleteManyAsync(instanceSettingsDeleteFilter);
            Serilog.Log.Information("Scanned for deleted Instance Settings. {@deleteResult}", instanceSettingsDeleteResult);

            // Fix objects that do not have the correct ObjectLinks for InstanceScope and InInstance.
            var busted = await Repository.KeepObjects.AsQueryable().Where(x => x.ObjectLinks.Any(ol => ol.Relation == "InstanceScope") == false || x.ObjectLinks.Any(ol => ol.Relation == "InInstance") == false).ToListAsync();
            Serilog.Log.Information("Scanned KeepObjects for missing InstanceScope or InInstance values.  Found {count} documents needing repair", busted.Count());
            foreach (var o in busted) {
                // When the folder is missing or InFolderId matches no document, the object is
                // logged and skipped instead of aborting the whole startup.
                var parent = Repository.KeepObjects.AsQueryable().SingleOrDefault(k => k.Id == o.InFolderId);
                if (parent == null) {
                    Serilog.Log.Error("Failed to fix busted object {objectId} because its parent Folder {parentFolderId} was not found", o.Id, o.InFolderId);
                    continue;
                }
                var parentScope = parent.ObjectLinks.SingleOrDefault(ol => ol.Relation == "InstanceScope");
                var parentInInstance = parent.ObjectLinks.SingleOrDefault(ol => ol.Relation == "InInstance");
                // Both links must exist on the parent before anything is written, so an object is
                // skipped even when it lacks only the link the parent does have.
                if (parentScope == null || parentInInstance == null) {
                    Serilog.Log.Error("Failed to fix busted object {objectId} because the parent Folder {parentFolderId} does not have an InstanceScope and/or InInstance", o.Id, parent.Id);
                    continue;
                }
                var restorePushes = new List<ObjectLink>();
                // Only the absent relations are pushed, so an existing link is never duplicated.
                // The parent's own link values are copied, so the child points at the same linked
                // objects.
                if (o.ObjectLinks.Any(r => r.Relation == "InstanceScope") == false) { restorePushes.Add(parentScope); }
                if (o.ObjectLinks.Any(r => r.Relation == "InInstance") == false) { restorePushes.Add(parentInInstance); }
                // PushEach appends to the stored ObjectLinks array rather than replacing it.
                await Repository.KeepObjects.UpdateOneAsync(x => x.Id == o.Id, Builders<KeepObject>.Update.PushEach(x => x.ObjectLinks, restorePushes));
                Serilog.Log.Information("Added InstanceScope and/or InInstance to {objectId}", o.Id);
            }

            // Check for InstanceSettings at the object level.  Move them to the instance level.
            Serilog.Log.Information("Scanning KeepObjects of InstanceSettings not at the InstanceScope level");
            var findSettingsObjects = await Repository.KeepObjects.OfType<InstanceSettings>().AsQueryable().ToListAsync();
            // A setting moves when its folder differs from the object its InstanceScope link
            // names, or when it has no folder. Single throws if a setting has zero or several
            // InstanceScope links.
            var settingsToMove = findSettingsObjects.Where(x => (x.InFolderId != x.ObjectLinks.Single(r => r.Relation == "InstanceScope").LinkedObjectId) || x.InFolderId == null);
            Serilog.Log.Information("Found {count} InstanceSettings objects that need to be moved", settingsToMove.Count());
            foreach (var setting in settingsToMove) {
                var instanceScope = setting.ObjectLinks.Single(l => l.Relation == "InstanceScope").LinkedObjectId;
                // SingleAsync throws if the scope id matches no document, which stops the rest of
                // startup.
                KeepObject instance = await Repository.KeepObjects.Find(x => x.Id == instanceScope).SingleAsync();
                var parents = instance.ParentFolderIds.Union(new ObjectId[] { instance.Id });
                await Repository.KeepObjects.UpdateOneAsync(x => x.Id == setting.Id, Builders<KeepObject>.Update.Set(x => x.InFolderId, instance.Id).Set(x => x.ParentFolderIds, parents));
                Serilog.Log.Information("Moved InstanceSettings {objectId} to the InstanceScope location {instance}", setting.Id, instance.CommonName);
            }

            // All instances need an InstanceSettings.  
            // Create any that are missing.
            // Remove any that are in the Instances that have too many.
            Serilog.Log.Information("Find Instances without InstanceSettings");
            // This projection is only a query definition. It runs at the ToListAsync below, and
            // the relation check is then done in memory.
            var instancesWithExpectedObjectLinks = 
                from x in Repository.KeepObjects.OfType<Instance>().AsQueryable()
                where x.IsDeleted == false
                select new { x.Id, x.CommonName, x.ObjectLinks };
            var instancesMissingSettings =
                from x in await instancesWithExpectedObjectLinks.ToListAsync()
                where x.ObjectLinks.Any(r => r.Relation == "InstanceSettings" ) == false
                select x;
            foreach (var i in instancesMissingSettings.ToList()) {
                Serilog.Log.Information("Working on {instance} key:{key}", i.CommonName, i.Id.ToString());
                InstanceSettings settings;
                // Only non-deleted settings sitting directly in the instance folder count, which
                // is where the move pass has just placed them.
                var settingsObject = Repository.KeepObjects.OfType<InstanceSettings>().AsQueryable().Where(x => x.IsDeleted == false && x.InFolderId == i.Id);
                var foundSettings = await settingsObject.ToListAsync();
                var instance = await Repository.KeepObjects.OfType<Instance>().Find(x => x.Id == i.Id).SingleAsync();
                if (foundSettings.Any() == false) {
                    settings = InstanceSettings.CreateDefault();
                    settings.Tags = new[] { "DefaultValue" };
                    settings._r = instance._r;
                    settings.Id = ObjectId.GenerateNewId();
                    settings.InFolderId = instance.Id;
                    settings.ParentFolderIds = new [] { instance.Id }.Concat(instance.ParentFolderIds).ToArray();
                    // SingleOrDefault passes null for a relation the instance lacks, instead of
                    // throwing.
                    settings.SetInstanceScope(instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope"), instance.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance"));
                    await Repository.KeepObjects.InsertOneAsync(settings);
                    Serilog.Log.Information("Instance {instance} did not have an InstanceSettings.  Default has been created", i.CommonName);
                }
                else if (foundSettings.Count() == 1) {
                    settings = foundSettings.Single();
                }
                else {
                    // ObjectId.CreationTime comes from the timestamp embedded in the id. For
                    // settings created at t1 < t2 < t3, the t3 one is kept and the other two are
                    // deleted.
                    settings = foundSettings.OrderByDescending(x => x.Id.CreationTime).First();
                    var tossTheseIds = foundSettings.Where(x => x.Id != settings.Id).Select(x => x.Id).ToArray();
                    Serilog.Log.Information("Removing {count} duplicate instance settings from instance {instance} with creation times of {@creationTimes}", tossTheseIds.Length, i.CommonName, tossTheseIds.Select(x => x.CreationTime));
                    var deleteTaskFilter = Builders<KeepObject>.Filter.In(x => x.Id, tossTheseIds);
                    var deleteMessage = await Repository.KeepObjects.DeleteManyAsync(deleteTaskFilter);
                    Serilog.Log.Information("Delete InstanceSettings result for {instance} {@result}", i.CommonName, deleteMessage);
                }
                // Every existing link with the "InstanceSettings" relation is dropped and exactly
                // one link to the chosen settings is appended. The whole array is then written
                // with Set rather than pushed.
                var updatedLinks = instance.ObjectLinks.Where(x => x.Relation != nameof(InstanceSettings)).Concat(new[] { settings.AsObjectLink(nameof(InstanceSettings)) }).ToArray();
                await Repository.KeepObjects.UpdateOneAsync(x => x.Id == i.Id, Builders<KeepObject>.Update.Set(x => x.ObjectLinks, updatedLinks));
            }

            // Reached only when every pass has completed, because an exception thrown by any
            // earlier await skips this call.
            await UpdateToBuild(26);
        }
    }
}
