/*
 * Grants Publish on the EventType system to every non-deleted group for every non-deleted,
 * non-service App, then records build 35. Both lists are loaded up front, and the nested loop
 * inserts one OperationRight per pair. So 3 groups and 4 apps give 12 documents.
 */
using Flurl;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task Version34()
        {
            Log.Information("Applying Version 34.  Assigning Publish Permission for all groups that have Publish on the instance");

            var groups = await Repository.KeepObjects
                    .OfType<Group>()
                    .Find(Builders<Group>.Filter.And(
                        Builders<Group>.Filter.Eq(x => x.IsDeleted, false),
                        Builders<Group>.Filter.Eq("_t", "Group")))
                    .ToListAsync();

            var apps = await Repository.KeepObjects
                .OfType<App>()
                .Find(Builders<App>.Filter.And(
                        Builders<App>.Filter.Eq("_t", "App"),
                        Builders<App>.Filter.Eq(x => x.IsDeleted, false),
                        Builders<App>.Filter.Eq(x => x.IsServiceApp, false)))
                .ToListAsync();

            foreach (var group in groups)
            {
                foreach (var app in apps)
                {
                    // Each right goes in the group's own folder with the group's _r and
                    // ParentFolderIds. It reuses the group's existing InstanceScope and InInstance
                    // links and links the app as Application and the group as Credential.
                    var newRight = new OperationRight
                    {
                        System = "EventType",
                        Actions = new[] { "Publish" },
                        GrantType = GrantTypes.Grant,
                        Enabled = true,
                        InFolderId = group.InFolderId,
                        Id = ObjectId.GenerateNewId(),
                        CommonName = $"Publish for {app.CommonName} to {group.CommonName}",
                        _r = group._r,
                        ParentFolderIds = group.ParentFolderIds,
                        IsDeleted = false,
                        ObjectLinks = new[]
                        {
                            group.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            group.ObjectLinks.Single(x => x.Relation == "InInstance"),
                            app.AsObjectLink("Application"),
                            group.AsObjectLink("Credential"),
                        }
                    };
                    // Inserts go one per round trip. If a group lacks exactly one InstanceScope or
                    // InInstance link, Single throws above, and the rights already inserted stay.
                    await Repository.KeepObjects.InsertOneAsync(newRight);
                    Log.Information("Added Op Right {operationRight}", newRight.CommonName);
                }
            }

            await UpdateToBuild(35);
        }
    }
}
