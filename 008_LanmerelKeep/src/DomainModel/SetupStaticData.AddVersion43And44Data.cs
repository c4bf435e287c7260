/*
 * Two steps of a numbered static-data setup sequence seed event types for the app with ApiKey
 * "Lanmerel.Keep.Origo" in the KeepObjects collection. Version 43 finds the single root object (no
 * InFolderId), reuses or creates the app, inserts two event types and calls UpdateToBuild(44).
 * Version 44 adds a third event type and calls UpdateToBuild(45). It needs the app to exist
 * exactly once, so it must run after version 43. Each event type sits in the app's folder and
 * links to the app, its instance scope and its instance.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel {
    public partial class SetupStaticData {
        /// <summary>
        /// Any exception is logged and swallowed. UpdateToBuild(44) is then skipped, but the task
        /// still completes normally.
        /// </summary>
        public async static Task AddVersion43Data() {
            Serilog.Log.Information("Running SetupStaticData Version 43");

            try {
                // Single throws unless exactly one object has no InFolderId. The catch below then
                // ends the step before anything is inserted.
                var instanceScopeObject = Repository.KeepObjects.AsQueryable().Single(x => x.InFolderId == null);

                // Yields null when no app has this ApiKey, or the first one when several do.
                var storedApp = await Repository.KeepObjects.OfType<App>().Find(x => x.ApiKey == "Lanmerel.Keep.Origo").FirstOrDefaultAsync();
                // A new app goes directly under the root object. It has two links to the root,
                // with the relations "InstanceScope" and "InInstance", which the event types below
                // copy.
                var myApp = storedApp ?? new App {
                    CommonName = "HID Origo Integration",
                    ApiKey = "Lanmerel.Keep.Origo",
                    InFolderId = instanceScopeObject.Id,
                    ParentFolderIds = new ObjectId[] { instanceScopeObject.Id },
                    ObjectLinks = new ObjectLink[]
                    {
                        instanceScopeObject.AsObjectLink("InstanceScope"),
                        instanceScopeObject.AsObjectLink("InInstance")
                    }
                };
                // The app is stored before the event types use myApp.Id in their App link. If a
                // later step fails, a rerun reuses the app already stored with this ApiKey.
                if (storedApp == null) {
                    await Repository.KeepObjects.InsertOneAsync(myApp);
                }

                // Single on the app's links throws unless exactly one link has each relation. A
                // newly built app always meets this, but a stored app may not.
                var eventtypes = new EventType[] {
                    new EventType {
                            // The moniker namespace matches the app's ApiKey, and the nickname
                            // tells the event types apart.
                            CommonName = "Origo Callback Received",
                            InFolderId = myApp.InFolderId,
                            ParentFolderIds = myApp.ParentFolderIds,
                            MessageTemplateLong = "Origo Callback Received",
                            MessageTemplateShort = "Origo Callback Received",
                            Monikers = new Moniker[] { new Moniker { Namespace = "Lanmerel.Keep.Origo", Nickname = "CallbackReceived" } },
                            ObjectLinks = new ObjectLink[] {
                                new ObjectLink { CommonName = myApp.CommonName, LinkedObjectId = myApp.Id, Relation = "App" },
                                myApp.ObjectLinks.Single(x=>x.Relation=="InstanceScope"),
                                myApp.ObjectLinks.Single(x=>x.Relation=="InInstance")
                            }
                        },
                        new EventType {
                            CommonName = "Origo Command Sent",
                            InFolderId = myApp.InFolderId,
                            ParentFolderIds = myApp.ParentFolderIds,
                            MessageTemplateLong = "Origo Command Sent",
                            MessageTemplateShort = "Origo Command Sent",
                            Monikers = new Moniker[] { new Moniker { Namespace = "Lanmerel.Keep.Origo", Nickname = "CommandSent" } },
                            ObjectLinks = new ObjectLink[] {
                                new ObjectLink { CommonName = myApp.CommonName, LinkedObjectId = myApp.Id, Relation = "App" },
                                myApp.ObjectLinks.Single(x=>x.Relation=="InstanceScope"),
                                myApp.ObjectLinks.Single(x=>x.Relation=="InInstance")
                            }
                        },
                };
                // Both event types go in one call, and the build number moves to 44 only after it
                // returns.
                await Repository.KeepObjects.InsertManyAsync(eventtypes);
                await UpdateToBuild(44);
            } catch (Exception ex) {
                Serilog.Log.Error(ex, "Unable to run setup static data version 43");
            }
        }

        public async static Task AddVersion44Data() {
            Serilog.Log.Information("Running SetupStaticData Version 44");

            try {
                // Single throws unless exactly one root object exists. The catch below logs that
                // and rethrows it.
                var instanceScopeObject = Repository.KeepObjects.AsQueryable().Single(x => x.InFolderId == null);
                // SingleAsync throws when no app, or more than one, has this ApiKey.
                var origoApp = await Repository.KeepObjects.OfType<App>().Find(x => x.ApiKey == "Lanmerel.Keep.Origo").SingleAsync();
                var eventtypes = new EventType[] {
                    new EventType {
                        // This has the same shape as the version 43 event types, told apart by the
                        // nickname CommandFailed.
                        CommonName = "Origo Command Failed",
                        InFolderId = origoApp.InFolderId,
                        ParentFolderIds = origoApp.ParentFolderIds,
                        MessageTemplateLong = "Origo Command Failed",
                        MessageTemplateShort = "Origo Command Failed",
                        Monikers = new Moniker[] { new Moniker { Namespace = "Lanmerel.Keep.Origo", Nickname = "CommandFailed" } },
                        ObjectLinks = new ObjectLink[] {
                        new ObjectLink { CommonName = origoApp.CommonName, LinkedObjectId = origoApp.Id, Relation = "App" },
                        origoApp.ObjectLinks.Single(x=>x.Relation=="InstanceScope"),
                        origoApp.ObjectLinks.Single(x=>x.Relation=="InInstance")
                    }
                    }
                };
                await Repository.KeepObjects.InsertManyAsync(eventtypes);
                // This is reached only after the insert succeeds, so a failed step leaves the
                // build number unchanged.
                await UpdateToBuild(45);
            }
            catch (Exception ex) {
                Serilog.Log.Error(ex, "Unable to complete version44");
                // Unlike version 43, the error is rethrown with its original stack trace, so the
                // caller sees the failure.
                throw;
            }
        }

    }
}
