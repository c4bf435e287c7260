/*
 * Migrates per-instance access rights into OperationRight documents, then moves the schema on to
 * build 28. Instances and credentials are read from the KeepObjects collection as raw BSON. Each
 * AccessRights entry of a non-deleted Instance becomes one granted OperationRight, but only if the
 * entry's credential is a live child of that instance. If no right is created at all, every Group
 * instead gets a wildcard grant scoped to the root instance. Any exception is logged and rethrown,
 * so the build number is only advanced when every insert succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using BsonDocument = MongoDB.Bson.BsonDocument;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task Version27()
        {
            try
            {
                // SingleAsync throws unless exactly one App has this ApiKey; the same holds for
                // the root Instance (null InFolderId). Their links are copied into every grant
                // below.
                var app = await (await Repository.KeepObjects.OfType<App>().FindAsync(x => x.ApiKey == "KeepApi"))
                    .SingleAsync();
                var instance = await (await Repository.KeepObjects.OfType<Instance>().FindAsync(x => x.InFolderId == null))
                    .SingleAsync();

                // Untyped view of KeepObjects, so fields such as AccessRights and ParentFolderIds
                // can be read directly from the stored documents.
                var oplogUser = Repository.Database.GetCollection<BsonDocument>("KeepObjects", null);

                // Selects non-deleted Instance documents by their stored discriminator "_t".
                var instances = await oplogUser.Find(Builders<BsonDocument>.Filter
                    .And(Builders<BsonDocument>.Filter.Eq("_t", typeof(Instance).Name),
                        Builders<BsonDocument>.Filter.Eq("IsDeleted", false))).ToListAsync();
                
                var updatePerformed = false;

                foreach (var bsonInstance in instances)
                {
                    // The typed copy supplies Id and ObjectLinks, while the raw document still
                    // supplies CommonName, AccessRights and ParentFolderIds.
                    var currentInstance = BsonSerializer.Deserialize<Instance>(bsonInstance);

                    Log.Information("Generating Operation Right for {instance}", bsonInstance["CommonName"].AsString);

                    // Instances without an AccessRights field produce no rights.
                    if (bsonInstance.Contains("AccessRights"))
                    {
                        foreach (var right in bsonInstance["AccessRights"].AsBsonArray)
                        {
                            var credential = right["CommonName"].AsString;
                            var userId = right["UserId"].AsObjectId;

                            // Lazy sequence: it is re-evaluated by each Sum and Contains below,
                            // and AsInt32 throws on a non-integer element.
                            var privileges = right["Privileges"].AsBsonArray.Select(x => x.AsInt32);

                            // Matches only a non-deleted Credential whose _id is the right's
                            // UserId and which sits directly in this instance. It yields null when
                            // none exists and throws if several match.
                            var groupOrUser = await (await oplogUser.FindAsync(Builders<BsonDocument>.Filter
                                    .And(Builders<BsonDocument>.Filter.Eq("_t", typeof(Credential).Name),
                                        Builders<BsonDocument>.Filter.Eq("InFolderId", currentInstance.Id),
                                        Builders<BsonDocument>.Filter.Eq("IsDeleted", false),
                                        Builders<BsonDocument>.Filter.Eq("_id", right["UserId"].AsObjectId))))
                                .SingleOrDefaultAsync();

                            // Rights pointing to missing, deleted or foreign credentials are
                            // dropped silently.
                            if (groupOrUser == null)
                            {
                                continue;
                            }

                            Log.Information("Calculating rights for user/group {credential} {credentialId} {@rights}", credential, userId, privileges);

                            var actions = new List<string>();

                            // A sum of 254 becomes a single wildcard action. Otherwise each known
                            // code is mapped on its own: for example [4,16] sums to 20 and yields
                            // Read and Update. Codes not listed add nothing, so [2] yields an
                            // empty action list.
                            if (privileges.Sum(x => x) == 254) actions.Add("*");
                            else
                            {
                                if (privileges.Contains(4)) actions.Add("Read");
                                if (privileges.Contains(8)) actions.Add("Create");
                                if (privileges.Contains(16)) actions.Add("Update");
                                if (privileges.Contains(32)) actions.Add("Delete");
                                if (privileges.Contains(128)) actions.Add("Publish");
                            }

                            // The name joins the credential and actions, e.g. "Rights for editors
                            // Read,Update". Single throws if the instance lacks, or duplicates,
                            // its InInstance or InstanceScope link.
                            var operationRight = new OperationRight
                            {
                                CommonName = string.Format("Rights for {0} {1}", credential,
                                    string.Join(",", actions)),
                                InFolderId = currentInstance.Id,
                                ParentFolderIds = bsonInstance["ParentFolderIds"].AsBsonArray.Select(x => x.AsObjectId).ToArray(),
                                ObjectLinks = new List<ObjectLink>
                                {
                                    app.AsObjectLink("Application"),
                                    new ObjectLink {LinkedObjectId = userId, CommonName = credential, Relation = "Credential"},
                                    currentInstance.ObjectLinks.Single(x => x.Relation == "InInstance"),
                                    currentInstance.ObjectLinks.Single(x => x.Relation == "InstanceScope")
                                }.ToArray(),
                                System = "*",
                                Actions = actions.ToArray(),
                                GrantType = GrantTypes.Grant,
                                Enabled = true
                            };
                            

                            await Repository.KeepObjects.InsertOneAsync(operationRight);
                            // Set only after a successful insert, so it records whether any right
                            // was written during the whole run.
                            updatePerformed = true;
                        }
                    }
                }

                // Fallback when no instance produced a right, so the system is still left with
                // grants.
                if (!updatePerformed)
                {
                    // Covers every Group in the collection. Each keeps its own folder placement
                    // but links to the root instance fetched above rather than to its own
                    // instance.
                    foreach (var group in Repository.KeepObjects.AsQueryable().OfType<Group>())
                    {
                        var operationRight = new OperationRight();
                        operationRight.CommonName = string.Format("Rights for {0} *", group.CommonName);
                        operationRight.InFolderId = group.InFolderId;
                        operationRight.ParentFolderIds = group.ParentFolderIds.ToArray();
                        operationRight.ObjectLinks = new List<ObjectLink>
                            {
                                app.AsObjectLink("Application"),
                                new ObjectLink
                                {
                                    LinkedObjectId = group.Id,
                                    CommonName = group.CommonName,
                                    Relation = "Credential"
                                },
                                instance.ObjectLinks.Single(x => x.Relation == "InInstance"),
                                instance.ObjectLinks.Single(x => x.Relation == "InstanceScope")
                            }.ToArray();
                        operationRight.System = "*";
                        operationRight.Actions = new[] {"*"};
                        operationRight.GrantType = GrantTypes.Grant;
                        operationRight.Enabled = true;

                        await Repository.KeepObjects.InsertOneAsync(operationRight);
                    }
                }

                // Reached only when all inserts completed without an exception.
                await UpdateToBuild(28);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed applying Version27");
                // Rethrows so the caller sees the failure; rights inserted before the error are
                // not removed here.
                throw;
            }
        }
    }
}
