/*
 * Three migration steps seed documents into Repository.KeepObjects and then record the next build
 * number through UpdateToBuild. ApplyVersion33 grants each app under the root folder except
 * KeepApi a Publish right on EventType for each group under the root. ApplyVersion35 adds a Read
 * right on MobilePlatformApp linked to a credential named Everyone, and ApplyVersion38 adds one
 * event type beside the KeepApi app. Each method calls UpdateToBuild only after its inserts
 * finish, so an exception leaves the build number unchanged.
 */
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        public static async Task ApplyVersion38()
        {
            // Single throws unless exactly one object has no parent folder, so the method stops
            // here, before any insert, if that does not hold.
            Repository.KeepObjects.AsQueryable().Single(x => x.InFolderId == null);
            // Throws unless exactly one App has the ApiKey KeepApi.
            var app = Repository.KeepObjects.AsQueryable().OfType<App>().Single(x => x.ApiKey == "KeepApi");
            var eventTypes = new[]
            {
                new EventType()
                {
                    // The event type sits in the app's own folder and copies its folder ancestry.
                    CommonName = "Local Area cleared of all people",
                    InFolderId = app.InFolderId,
                    ParentFolderIds = app.ParentFolderIds,
                    MessageTemplateLong = "Local Area {LocalArea} cleared of {PersonCount} people",
                    MessageTemplateShort = "{LocalArea} cleared {PersonCount} people",
                    Monikers = new[] { new Moniker() { Namespace = "KeepApiEvents", Nickname = "LocalAreaCleared" } },
                    Priority = 50,
                    ObjectLinks = new[]
                    {
                        new ObjectLink()
                        {
                            // The links are a new link to the app plus the app's own InstanceScope
                            // and InInstance links, and Single throws if the app has none or
                            // several of either.
                            CommonName = app.CommonName,
                            LinkedObjectId = app.Id,
                            Relation = "App"
                        },
                        app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                        app.ObjectLinks.Single(x => x.Relation == "InInstance")
                    }
                }
            };

            // Validation is not bypassed, so any server-side validation rules still apply to this
            // insert.
            await Repository.KeepObjects.InsertManyAsync(eventTypes, new InsertManyOptions() { BypassDocumentValidation = false });
            await UpdateToBuild(39);
        }

        public static async Task ApplyVersion35()
        {
            Log.Information("Applying Version 35.  Assigning Read Permission for everyone on MobilePlatformApp objects");

            // The root is the Instance with no parent folder, and SingleAsync throws unless there
            // is exactly one.
            var instance = await Repository.KeepObjects.OfType<Instance>().Find(x => x.InFolderId == null).SingleAsync();
            var app = await Repository.KeepObjects.OfType<App>().Find(x => x.ApiKey == "KeepApi").SingleAsync();
            var operationRights = Repository.KeepObjects.OfType<OperationRight>();
            var operationRight = new OperationRight()
            {
                System = "MobilePlatformApp",
                Actions = new[] { "Read" },
                GrantType = GrantTypes.Grant,
                Enabled = true,
                InFolderId = instance.Id,
                Id = ObjectId.GenerateNewId(),
                CommonName = "Everyone ReadOnly for EventTypes",
                _r = instance._r,
                ParentFolderIds = new[] { instance.Id },
                IsDeleted = false
            };
            // Besides two links to the root instance and one to the KeepApi app, the Credential
            // link points at ObjectId.Empty under the name Everyone rather than at a real group.
            operationRight.ObjectLinks = new[] { instance.AsObjectLink("InstanceScope"), instance.AsObjectLink("InInstance"), app.AsObjectLink("Application"), new ObjectLink()
            {
                LinkedObjectId = ObjectId.Empty,
                CommonName = "Everyone",
                Relation = "Credential"
            }};

            // No lookup precedes this insert, unlike ApplyVersion33, so each run adds another
            // document.
            await operationRights.InsertOneAsync(operationRight);
            await UpdateToBuild(36);
        }

        public static async Task ApplyVersion33()
        {
            Log.Information("Applying Version 33.  Assigning Publish Permission for all apps to the Enterprise Group");
            var root = await Repository.KeepObjects.AsQueryable().SingleAsync(x => x.InFolderId == null);
            // Only apps directly in the root folder are taken, excluding KeepApi.
            var apps = await Repository.KeepObjects.AsQueryable().OfType<App>().Where(x => x.InFolderId == root.Id && x.ApiKey != "KeepApi").ToListAsync();
            var groups = await Repository.KeepObjects.AsQueryable().OfType<Group>().Where(x => x.InFolderId == root.Id).ToListAsync();
            // Every app is paired with every group, so 3 apps and 2 groups give 6 checks and up to
            // 6 inserts.
            foreach (var app in apps)
            {
                foreach (var group in groups)
                {
                    // A match needs an OperationRight for EventType whose Actions include Publish,
                    // with one link of Relation Application to this app and one of Relation
                    // Credential to this group; Enabled, GrantType and IsDeleted are not checked,
                    // so a disabled or deleted right still counts as existing.
                    var existing = await Repository.KeepObjects.OfType<OperationRight>().Find(Builders<OperationRight>.Filter.And(
                        Builders<OperationRight>.Filter.Eq("_t", "OperationRight"),
                        Builders<OperationRight>.Filter.Eq(x => x.System, "EventType"),
                        Builders<OperationRight>.Filter.All(x => x.Actions, new[] { "Publish" }),
                        Builders<OperationRight>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                            Builders<ObjectLink>.Filter.Eq(x => x.Relation, "Application"),
                            Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, app.Id))),
                        Builders<OperationRight>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                            Builders<ObjectLink>.Filter.Eq(x => x.Relation, "Credential"),
                            Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, group.Id))))).AnyAsync();

                    // Skipping existing pairs lets a rerun after a failed run add only what is
                    // missing.
                    if (existing)
                    {
                        Log.Information("Skipping {app} {group} because a Publish OpRight already exists", app.CommonName, group.CommonName);
                        continue;
                    }

                    var operationRight = new OperationRight()
                    {
                        System = "EventType",
                        Actions = new[] { "Publish" },
                        GrantType = GrantTypes.Grant,
                        Enabled = true,
                        InFolderId = root.Id,
                        Id = ObjectId.GenerateNewId(),
                        CommonName = $"Publish for {app.CommonName} to {group.CommonName}",
                        _r = root._r,
                        ParentFolderIds = new[] { root.Id },
                        IsDeleted = false
                    };
                    // These links match the filter above, so a later run finds this right and
                    // skips the pair.
                    operationRight.ObjectLinks = new[] { root.AsObjectLink("InstanceScope"), root.AsObjectLink("InInstance"), app.AsObjectLink("Application"), group.AsObjectLink("Credential") };

                    await Repository.KeepObjects.InsertOneAsync(operationRight);
                    Log.Information("Added {operationRight}", operationRight.CommonName);
                }
            }

            // Build 34 is recorded only after every pair has been handled.
            await UpdateToBuild(34);
        }
    }
}
