/*
 * Inserts the same pair of Read grants that Version30 builds, for the EventType and App systems,
 * under the root Instance. It looks up the parentless Instance and the "KeepApi" App with the
 * driver's blocking Find/Single calls. It then builds both OperationRights inline as the argument
 * to one InsertManyAsync call and records build 31. Each right sits in the Instance's folder,
 * shares its _r and carries four links: the Instance twice (InstanceScope and InInstance), the App
 * as Application, and a credential link named "Everyone".
 */
using Flurl;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task Version31()
        {
            Log.Information("Applying Version 31");

            // Single here is synchronous, so the calling thread blocks on the lookup. It throws
            // when zero or several Instances have a null or missing InFolderId.
            var instance = Repository.KeepObjects
                  .OfType<Instance>()
                  .Find(Builders<Instance>.Filter.And(
                      Builders<Instance>.Filter.Eq("_t", "Instance"),
                      Builders<Instance>.Filter.Eq(x => x.InFolderId, null))
                  ).Single();

            // Needs exactly one App whose ApiKey is "KeepApi", or Single throws before any right
            // is built.
            var keepApi = Repository.KeepObjects
                  .OfType<App>()
                  .Find(x => x.ApiKey == "KeepApi").Single();

            var collection = Repository.KeepObjects.OfType<OperationRight>();
            // Both documents are built inside this call, so nothing is written unless both lookups
            // succeeded. Their ids come from ObjectId.GenerateNewId on the client, not from the
            // server.
            await collection.InsertManyAsync(
                    new OperationRight[]
                    {
                        new OperationRight
                        {
                            // The second right below differs from this one only in System ("App")
                            // and CommonName; both use the same four links and folder placement.
                            System = "EventType",
                            Actions = new[] { "Read" },
                            GrantType = GrantTypes.Grant,
                            Enabled = true,
                            InFolderId = instance.Id,
                            Id = ObjectId.GenerateNewId(),
                            CommonName = $"Everyone ReadOnly for EventTypes",
                            _r = instance._r,
                            ParentFolderIds = new[] { instance.Id },
                            IsDeleted = false,
                            ObjectLinks = new []
                            {
                                instance.AsObjectLink("InstanceScope"),
                                instance.AsObjectLink("InInstance"),
                                keepApi.AsObjectLink("Application"),
                                new ObjectLink
                                {
                                    LinkedObjectId = ObjectId.Empty,
                                    CommonName = "Everyone",
                                    Relation = "Credential"
                                }
                            }
                        },
                        new OperationRight
                        {
                            System = "App",
                            Actions = new[] { "Read" },
                            GrantType = GrantTypes.Grant,
                            Enabled = true,
                            InFolderId = instance.Id,
                            Id = ObjectId.GenerateNewId(),
                            CommonName = $"Everyone ReadOnly for Apps",
                            _r = instance._r,
                            ParentFolderIds = new[] { instance.Id },
                            IsDeleted = false,
                            ObjectLinks = new []
                            {
                                instance.AsObjectLink("InstanceScope"),
                                instance.AsObjectLink("InInstance"),
                                keepApi.AsObjectLink("Application"),
                                new ObjectLink
                                {
                                    LinkedObjectId = ObjectId.Empty,
                                    CommonName = "Everyone",
                                    Relation = "Credential"
                                }
                            }
                        }
                    }
            );

            await UpdateToBuild(31);
        }
    }
}
