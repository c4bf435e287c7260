/*
 * Adds two Read grants to the root Instance. It loads the one Instance with no parent folder and
 * the App whose ApiKey is "KeepApi", then builds one OperationRight for the EventType system and
 * one for App. Each right is placed in the root and linked to the root, that App and an "Everyone"
 * credential link. Both are inserted in one call, and the method then records build 31.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task Version30()
        {
            Log.Information("Applying Version 30");

            // Filtering InFolderId on null also matches documents where the field is absent.
            // SingleAsync throws if no Instance or more than one matches, so the step stops before
            // anything is written.
            var root = await Repository.KeepObjects
                  .OfType<Instance>()
                  .Find(Builders<Instance>.Filter.And(
                      Builders<Instance>.Filter.Eq("_t", "Instance"),
                      Builders<Instance>.Filter.Eq<ObjectId?>("InFolderId", null)))
                  .SingleAsync();

            // SingleAsync likewise needs exactly one App with this ApiKey.
            var keepApiApp = await Repository.KeepObjects
                  .OfType<App>()
                  .Find(x => x.ApiKey == "KeepApi")
                  .SingleAsync();

            var rights = Repository.KeepObjects.OfType<OperationRight>();

            // The right lives in the root folder and takes the root's _r. The two root links
            // differ only in their Relation name, and the second right below differs from this one
            // only in System and CommonName.
            var eventTypesRight = new OperationRight
            {
                System = "EventType",
                Actions = new[] { "Read" },
                GrantType = GrantTypes.Grant,
                Enabled = true,
                InFolderId = root.Id,
                Id = ObjectId.GenerateNewId(),
                CommonName = "Everyone ReadOnly for EventTypes",
                _r = root._r,
                ParentFolderIds = new[] { root.Id },
                IsDeleted = false,
                ObjectLinks = new[]
                {
                    root.AsObjectLink("InstanceScope"),
                    root.AsObjectLink("InInstance"),
                    keepApiApp.AsObjectLink("Application"),
                    new ObjectLink { LinkedObjectId = ObjectId.Empty, CommonName = "Everyone", Relation = "Credential" }
                }
            };

            var appsRight = new OperationRight
            {
                System = "App",
                Actions = new[] { "Read" },
                GrantType = GrantTypes.Grant,
                Enabled = true,
                InFolderId = root.Id,
                Id = ObjectId.GenerateNewId(),
                CommonName = "Everyone ReadOnly for Apps",
                _r = root._r,
                ParentFolderIds = new[] { root.Id },
                IsDeleted = false,
                ObjectLinks = new[]
                {
                    root.AsObjectLink("InstanceScope"),
                    root.AsObjectLink("InInstance"),
                    keepApiApp.AsObjectLink("Application"),
                    new ObjectLink { LinkedObjectId = ObjectId.Empty, CommonName = "Everyone", Relation = "Credential" }
                }
            };

            // Both rights go in one ordered insert, so a failure on the first keeps the second
            // from being written.
            await rights.InsertManyAsync(new[] { eventTypesRight, appsRight });

            await UpdateToBuild(31);
        }
    }
}
