/*
 * Advances the stored data build step by step, one static method per build number. Each step seeds
 * event type documents, creates indexes or a capped collection, or rewrites fields on App
 * documents in the shared Repository.KeepObjects collection. The steps that need placement data
 * first load the one App whose ApiKey is "KeepApi". Every step ends by calling UpdateToBuild with
 * its own number plus one, so VersionN leaves the build at N+1 once its writes have been awaited.
 * Where a step wraps its work in try/catch, a failure is logged and rethrown before UpdateToBuild
 * runs, so the build number does not move.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        /// <summary>
        /// Replaces the KeepApi app's allowed Actions and its Systems tree, then moves the build to
        /// 30. Systems is built by reflection over the assembly that defines KeepObject. Each type
        /// that can be assigned to KeepObject, KeepObject included, becomes one parent/child Node.
        /// </summary>
        public static async Task Version29()
        {
            var kType = typeof(KeepObject);
            // The query is deferred and only runs when the update definition is rendered inside
            // UpdateOneAsync. For example, a class B that derives straight from KeepObject yields
            // ParentNode "KeepObject" and NodeName "B". A class C derived from B yields ParentNode
            // "B". KeepObject's own entry names its base class as parent, which lets the tree root
            // above KeepObject.
            var allKeepTypes = kType.Assembly.GetTypes()
                    .Where(x => kType.IsAssignableFrom(x)) //Select KeepObject and every type derived from it
                    .Select(x => new Node { ParentNode = x.BaseType.Name, NodeName = x.Name });

            // Both conditions must hold: ApiKey equals "KeepApi", and the "_t" discriminator
            // contains "App". A server equality test on an array field matches when any element
            // equals the value, so a hierarchical discriminator array such as [..., "App"] also
            // passes.
            var filter = Builders<App>.Filter.And(Builders<App>.Filter.Eq(x => x.ApiKey, "KeepApi"), Builders<App>.Filter.AnyEq("_t", "App"));
            // Set replaces both arrays whole rather than merging into them. Any action or system
            // entry stored before this step and missing from these lists is dropped.
            var valueToSet = Builders<App>.Update.Set(x => x.Actions, new[] { "Create", "Read", "Update", "Delete", "AddLink", "Publish" }).Set(x => x.Systems, allKeepTypes);
            // UpdateOneAsync changes at most the first matching document. If none matches, nothing
            // is written, no exception is raised, and the build still advances below.
            await Repository.KeepObjects.OfType<App>().UpdateOneAsync(filter, valueToSet);

            await SetupStaticData.UpdateToBuild(30);
        }

        /// <summary>
        /// Makes no data change and only moves the build number from 28 to 29.
        /// </summary>
        public static async Task Version28()
        {
            await SetupStaticData.UpdateToBuild(29);
        }

        /// <summary>
        /// Adds two indexes to the ObjectLock collection and moves the build to 27. The try/catch
        /// logs at Error level and rethrows, so the caller still sees the failure and the build
        /// stays at 26.
        /// </summary>
        public static async Task Version26()
        {
            try
            {
                Log.Information("Applying Version 26, Creating indexes on ObjectLock");
                // This is a TTL index with ExpireAfter set to zero, so the server's background
                // expiry task removes a lock once the date in ExpiresOn has passed. Removal is
                // periodic rather than immediate. A document whose ExpiresOn is missing or not a
                // date is never expired by this index.
                var createIndex = new CreateIndexModel<ObjectLock>(Builders<ObjectLock>.IndexKeys.Ascending(x => x.ExpiresOn), new CreateIndexOptions { ExpireAfter = TimeSpan.FromSeconds(0) });
                await Repository.ObjectLocks.Indexes.CreateOneAsync(createIndex);

                // The unique compound key allows at most one lock per FolderId, ExistingObject and
                // Type. A second insert with the same three values fails with a duplicate key
                // error. If duplicates already exist when this runs, creating the index throws and
                // control goes to the catch below.
                var uniqueIndex = new CreateIndexModel<ObjectLock>(Builders<ObjectLock>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.ExistingObject).Ascending(x => x.Type), new CreateIndexOptions { Name = "FolderObjectTypeIdx", Unique = true });
                await Repository.ObjectLocks.Indexes.CreateOneAsync(uniqueIndex);

                await UpdateToBuild(27);
            }
            catch (Exception ex)
            {
                // Rethrowing after logging keeps UpdateToBuild(27) from running when index
                // creation fails.
                Log.Error(ex, "Failed to apply Version26 to the database");
                throw;
            }
        }

        /// <summary>
        /// Seeds two event types, one for a message that was sent and one for a failed delivery,
        /// then moves the build to 28.
        /// </summary>
        public static async Task Version27()
        {
            try
            {
                Log.Information("Applying Version 26, Updating Events");
                // SingleOrDefaultAsync throws if more than one App has ApiKey "KeepApi". The App
                // found here supplies the folder placement and links copied into each new event
                // type.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // Each event type takes the app's InFolderId and ParentFolderIds, so it
                        // sits in the same folder tree as the app. ObjectLinks gets a new "App"
                        // link plus the app's own InstanceScope and InInstance link objects. Each
                        // Single call throws unless the app has exactly one link with that
                        // relation.
                        CommonName = "Message Sent",
                        NonLogging = false,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "Message sent to {Person} by {User}",
                        MessageTemplateShort = "Message sent to {Person} by {User}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PushNotificationSent" } },
                        Priority = EventPriority.Low,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    },
                    new EventType
                    {
                        CommonName = "Message Delivery Failed",
                        NonLogging = false,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "Failed to send message to {Person} by {User}",
                        MessageTemplateShort = "Failed to send message to {Person} by {User}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PushNotificationFailed" } },
                        Priority = EventPriority.Critical,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // IsOrdered = false lets the server try every document even after one fails, but
                // any failure still surfaces as an exception. BypassDocumentValidation = false
                // keeps the collection's validation rules in force for these inserts.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                await UpdateToBuild(28);
            }
            catch (Exception ex)
            {
                // The fatal log carries the exception and its message. The rethrow stops the
                // chain, so the build stays at 27.
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates the query indexes for the main document types stored in KeepObjects, then moves
        /// the build to 26. OfType&lt;T&gt; only supplies typed key builders. Every index is built
        /// on the collection behind Repository.KeepObjects.
        /// </summary>
        public static async Task Version25()
        {
            try
            {
                Log.Information("Applying Version 25, Indexing crucial collections");

                //PersonNote
                Log.Information("Adding Index on {Collection}", nameof(PersonNote));
                // Compound key FolderId then PersonId, for note lookups by person within a folder.
                await Repository.KeepObjects.OfType<PersonNote>().Indexes.CreateOneAsync(new CreateIndexModel<PersonNote>(Builders<PersonNote>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.PersonId), new CreateIndexOptions { Name = "Folder_PersonId" }));

                //PersonEnrollment
                Log.Information("Adding Index on {Collection}", nameof(PersonEnrollment));
                // Unique: a folder may hold only one enrollment per PersonId and
                // EnrolledCredential pair. If existing data already breaks this rule, creation
                // throws and the catch rethrows.
                await Repository.KeepObjects.OfType<PersonEnrollment>().Indexes.CreateOneAsync(new CreateIndexModel<PersonEnrollment>(Builders<PersonEnrollment>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.PersonId).Ascending(x => x.EnrolledCredential), new CreateIndexOptions { Name = "Folder_PersonId_EnrolledCredential", Unique = true }));

                //Person
                Log.Information("Adding Index on {Collection}", nameof(Person));
                // The name ends in "Active", but the keys are only FolderId, CommonName and
                // PersonalName, and the index is explicitly non-unique.
                await Repository.KeepObjects.OfType<Person>().Indexes.CreateOneAsync(new CreateIndexModel<Person>(Builders<Person>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.CommonName).Ascending(x => x.PersonalName), new CreateIndexOptions { Name = "Folder_CommonName_PersonalName_Active", Unique = false }));

                //Alarm
                Log.Information("Adding Index on {Collection}", nameof(Alarm));
                // Key order matters for use by queries. An equality match on FolderId can use the
                // ReportedOn prefix for date ranges or sorting. The IsAcked, IsCleared and
                // Priority keys follow after it.
                await Repository.KeepObjects.OfType<Alarm>().Indexes.CreateOneAsync(new CreateIndexModel<Alarm>(Builders<Alarm>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.ReportedOn).Ascending(x => x.IsAcked).Ascending(x => x.IsCleared).Ascending(x => x.Priority), new CreateIndexOptions { Name = "Folder_DateSort_Status_Priority", Unique = false }));

                //Event
                Log.Information("Adding Index on {Collection}", nameof(Event));
                // ObjectLinks is an array, which makes this a multikey index. The server rejects
                // inserting a document in which more than one key field of a compound index holds
                // an array.
                await Repository.KeepObjects.OfType<Event>().Indexes.CreateOneAsync(new CreateIndexModel<Event>(Builders<Event>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.EventType).Ascending(x => x.ObjectLinks).Descending(x => x.Occurred), new CreateIndexOptions { Name = "Folder_Occurred_EventType_ObjectLinks_Desc", Unique = false }));

                //Credential
                Log.Information("Adding Index on {Collection}", nameof(Credential));
                // Also multikey through ObjectLinks. ValidFrom and ValidTo come last, after the
                // type and link keys.
                await Repository.KeepObjects.OfType<Credential>().Indexes.CreateOneAsync(new CreateIndexModel<Credential>(Builders<Credential>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.CredentialType).Ascending(x => x.ObjectLinks).Ascending(x => x.ValidFrom).Ascending(x => x.ValidTo), new CreateIndexOptions { Name = "Folder_Type_ObjectLinks_Validity", Unique = false }));

                //Device
                Log.Information("Adding Index on {Collection}", nameof(Device));
                // Nested Position fields are given as dotted strings, not lambdas.
                // PartialFilterExpression indexes only devices where Position.Coordinates exists.
                // A query can use this index only when its filter implies that same condition.
                await Repository.KeepObjects.OfType<Device>().Indexes.CreateOneAsync(new CreateIndexModel<Device>(Builders<Device>.IndexKeys.Ascending(x => x.FolderId).Ascending("Position.Coordinates.Latitude").Ascending("Position.Coordinates.Longitude"), new CreateIndexOptions { Name = "Folder_CoordinatesExist", Unique = false, PartialFilterExpression = Builders<Device>.Filter.Exists("Position.Coordinates") }));
                // Covers only devices that have Position.SpaceId, keyed by folder, space and
                // level.
                await Repository.KeepObjects.OfType<Device>().Indexes.CreateOneAsync(new CreateIndexModel<Device>(Builders<Device>.IndexKeys.Ascending(x => x.FolderId).Ascending("Position.SpaceId").Ascending("Position.LevelId"), new CreateIndexOptions { Name = "Folder_SpaceIdExist", Unique = false, PartialFilterExpression = Builders<Device>.Filter.Exists("Position.SpaceId") }));
                // Covers only devices that have Position.LevelId. Position.Levels is placed before
                // SpaceId and LevelId in the key.
                await Repository.KeepObjects.OfType<Device>().Indexes.CreateOneAsync(new CreateIndexModel<Device>(Builders<Device>.IndexKeys.Ascending(x => x.FolderId).Ascending("Position.Levels").Ascending("Position.SpaceId").Ascending("Position.LevelId"), new CreateIndexOptions { Name = "Folder_LevelIdExist", Unique = false, PartialFilterExpression = Builders<Device>.Filter.Exists("Position.LevelId") }));
                // Non-partial and multikey through ObjectLinks. It serves lookups by folder and
                // DeviceType.
                await Repository.KeepObjects.OfType<Device>().Indexes.CreateOneAsync(new CreateIndexModel<Device>(Builders<Device>.IndexKeys.Ascending(x => x.FolderId).Ascending(x => x.DeviceType).Ascending(x => x.ObjectLinks), new CreateIndexOptions { Name = "Folder_DeviceType_ObjectLinks", Unique = false }));

                //Space
                Log.Information("Adding Index on {Collection}", nameof(Space));
                // Same key shape and partial condition as the Device LevelId index, applied to
                // Space documents.
                await Repository.KeepObjects.OfType<Space>().Indexes.CreateOneAsync(new CreateIndexModel<Space>(Builders<Space>.IndexKeys.Ascending(x => x.FolderId).Ascending("Position.Levels").Ascending("Position.SpaceId").Ascending("Position.LevelId"), new CreateIndexOptions { Name = "Folder_LevelIdExist", Unique = false, PartialFilterExpression = Builders<Space>.Filter.Exists("Position.LevelId") }));
                // Covers spaces that have Position.SpaceId, keyed by folder, Levels and SpaceId,
                // with no LevelId key.
                await Repository.KeepObjects.OfType<Space>().Indexes.CreateOneAsync(new CreateIndexModel<Space>(Builders<Space>.IndexKeys.Ascending(x => x.FolderId).Ascending("Position.Levels").Ascending("Position.SpaceId"), new CreateIndexOptions { Name = "Folder_SpaceLevelIdExist", Unique = false, PartialFilterExpression = Builders<Space>.Filter.Exists("Position.SpaceId") }));

                // Runs only after every index above was created without an exception.
                await UpdateToBuild(26);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Makes no data change and only moves the build number from 24 to 25.
        /// </summary>
        public static async Task Version24()
        {
            await UpdateToBuild(25);
        }

        /// <summary>
        /// Seeds one "Alarm Raised" event type linked to the KeepApi app, then moves the build to
        /// 24. It uses the same load, build, insert and advance pattern as the other event seeding
        /// steps.
        /// </summary>
        public static async Task Version23()
        {
            try
            {
                Log.Information("Applying Version 23, Updating Events");
                // Requires at most one KeepApi app; SingleOrDefaultAsync throws on duplicates.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // The moniker is in the "KeepApiEvents" namespace. The long and short
                        // templates are identical here.
                        CommonName = "Alarm Raised",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{MessageLong} acknowledged by {User.CommonName}",
                        MessageTemplateShort = "{MessageLong} acknowledged by {User.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "AlarmAcknowledged" } },
                        Priority = EventPriority.Normal,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    },
                };
                // Inserts go into KeepObjects alongside the app itself. An insert error propagates
                // to the catch, and UpdateToBuild(24) is skipped.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                await UpdateToBuild(24);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Seeds one "Alarm Escalated" event type linked to the KeepApi app, then moves the build
        /// to 23.
        /// </summary>
        public static async Task Version22()
        {
            try
            {
                Log.Information("Applying Version 22, Updating Events");
                // The app supplies InFolderId, ParentFolderIds, CommonName, Id and its
                // InstanceScope and InInstance links.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // The moniker namespace and nickname below are set literally, not through
                        // constants.
                        CommonName = "Alarm Escalated",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{MessageLong} acknowledged by {User.CommonName}",
                        MessageTemplateShort = "{MessageLong} acknowledged by {User.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "AlarmAcknowledged" } },
                        Priority = EventPriority.Normal,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // Unordered insert of the one-element list. A failure is rethrown, which keeps the
                // build at 22.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                await UpdateToBuild(23);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates the capped "EventsQueue" collection and moves the build to 21. This step sits in
        /// the code before Version21, but it still advances to 21, so the run order follows the
        /// build numbers, not the position in the file.
        /// </summary>
        public static async Task Version20()
        {
            try
            {
                // Capped with MaxSize 10,000,000 bytes. The collection keeps insertion order, and
                // once full the server overwrites the oldest documents. The call is synchronous
                // and throws if the collection already exists, which sends control to the catch.
                Repository.Database.CreateCollection("EventsQueue", new CreateCollectionOptions { Capped = true, MaxSize = 10000000 });
                await UpdateToBuild(21);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Seeds three event types: alarm acknowledged, person access granted and person access
        /// denied. Each is linked to the KeepApi app, and the build then moves to 22.
        /// </summary>
        public static async Task Version21()
        {
            try
            {
                Log.Information("Applying Version 20, Updating Events");
                // All three event types reuse this one loaded app for placement and links.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // Each entry sets NonLogging = true and has one moniker. The two access
                        // entries use the TargetPerson and Place placeholders in their templates.
                        CommonName = "Alarm Acknowledged",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{MessageLong} acknowledged by {User.CommonName}",
                        MessageTemplateShort = "{MessageLong} acknowledged by {User.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "AddedAlarmAck" } },
                        Priority = EventPriority.Normal,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    },
                    new EventType
                    {
                        CommonName = "Person Access Granted",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{TargetPerson.CommonName} was allowed into {Place.CommonName}",
                        MessageTemplateShort = "{TargetPerson.CommonName} was allowed into {Place.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PersonAllowedIn" } },
                        Priority = EventPriority.Low,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    },
                    new EventType
                    {
                        CommonName = "Person Access Denied",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{TargetPerson.CommonName} was not allowed into {Place.CommonName}",
                        MessageTemplateShort = "{TargetPerson.CommonName} was not allowed into {Place.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PersonDeniedIn" } },
                        Priority = EventPriority.Low,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // With an unordered insert the server still attempts the remaining documents if
                // one fails. Any failure is rethrown, and UpdateToBuild(22) is skipped.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                await UpdateToBuild(22);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Updates the version and install fields of one App document, then moves the build to 20.
        /// </summary>
        public static async Task Version19()
        {
            try
            {
                Log.Information("Updating Keep Order Explorer application to version 1.0.4413.9774");
                // The filter is raw JSON text combined with an ApiKey equality. The JSON matches
                // when InFolderId's "$id" subfield equals the given ObjectId, the shape of a
                // stored reference.
                var filter = Builders<App>.Filter.And("{'InFolderId':{'$id':{'$oid':'5ce1c0c1a217cb0605da335f'}}}", Builders<App>.Filter.Eq(x => x.ApiKey, "KeepOrderExplorer-WPF"));
                // Sets four fields in one update: Version, ApplicationUrl, DownloadUrl and
                // MinSupportedVersion. If no document matches both conditions, nothing changes and
                // no error is raised.
                var values = Builders<App>.Update.Set(x => x.Version, "1.0.4419.9774").Set(x => x.ApplicationUrl, "https://install.vendor.example/application/keeporderexplorer-wpf/KeepOrderExplorer.application").Set(x => x.DownloadUrl, "https://install.vendor.example/cdn/keeporderexplorer-wpf/KeepOrderExplorer.application").Set(x => x.MinSupportedVersion, "1.0.1219.8146");
                await Repository.KeepObjects.OfType<App>().UpdateOneAsync(filter, values);
                await UpdateToBuild(20);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Same update pattern as the step that follows it, applied to the App whose ApiKey equals
        /// ADMIN_EXPLORER_APP_KEY. The build then moves to 19.
        /// </summary>
        public static async Task Version18()
        {
            try
            {
                Log.Information("Updating Admin Explorer application to version 2.1.4248.x");
                // Uses the same raw JSON folder condition, combined with the key constant, not a
                // literal.
                var filter = Builders<App>.Filter.And("{'InFolderId':{'$id':{'$oid':'5ce1c0c1a217cb0605da335f'}}}", Builders<App>.Filter.Eq(x => x.ApiKey, E.ADMIN_EXPLORER_APP_KEY));
                var values = Builders<App>.Update.Set(x => x.Version, "1.0.4411.9488").Set(x => x.ApplicationUrl, "https://install.vendor.example/application/AdminExplorer-WPF/AdminExplorer.application").Set(x => x.DownloadUrl, "https://install.vendor.example/cdn/AdminExplorer-WPF/AdminExplorer.application").Set(x => x.MinSupportedVersion, "1.0.1201.8290");
                // UpdateOneAsync writes at most one document. The build advances whether or not a
                // document matched.
                await Repository.KeepObjects.OfType<App>().UpdateOneAsync(filter, values);
                await UpdateToBuild(19);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Seeds one "Visitor Status Changed" event type at Elevated priority, then moves the build
        /// to 18.
        /// </summary>
        public static async Task Version17()
        {
            try
            {
                // This step has no Information log before loading the app, unlike the later event
                // seeding steps.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // NonLogging is not set here, so the EventType default applies. The short
                        // and long templates match.
                        CommonName = "Visitor Status Changed",
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{TargetPerson.CommonName} visit status changed to {Status}",
                        MessageTemplateShort = "{TargetPerson.CommonName} visit status changed to {Status}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "VisitorStatusChanged" } },
                        Priority = EventPriority.Elevated,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // Unordered insert of the one-element list. A failure is rethrown and keeps the
                // build at 17.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                await UpdateToBuild(18);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Adds two monikers to every stored EventType document, then moves the build to 14.
        /// </summary>
        public static async Task Version13()
        {
            try
            {
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                // Matches documents whose "_t" discriminator equals "EventType" or, as an array,
                // contains it.
                var filter = Builders<EventType>.Filter.Eq("_t", "EventType");
                // AddToSet appends a moniker only when no equal element already exists. Equality
                // compares the whole subdocument, including field order, so running this step
                // twice adds nothing the second time.
                var values = Builders<EventType>.Update.AddToSet(x => x.Monikers, new Moniker { Namespace = De.KEEP_NS_EVENTS, Nickname = De.KEEP_NN_ALARM_ACK })
                                                       .AddToSet(x => x.Monikers, new Moniker { Namespace = De.KEEP_NS_EVENTS, Nickname = De.KEEP_NN_FIRST_AUTH_DENIED });

                // UpdateManyAsync applies both AddToSet operations to every matched document in
                // one call.
                await Repository.KeepObjects.OfType<EventType>().UpdateManyAsync(filter, values);

                await UpdateToBuild(14);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Seeds the person access granted and denied event types, both NonLogging at Low priority,
        /// then moves the build to 13.
        /// </summary>
        public static async Task Version12()
        {
            try
            {
                // The two Single link lookups below throw unless this app has exactly one
                // InstanceScope link and exactly one InInstance link.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // Each moniker nickname is "PersonAllowedIn" or "PersonDeniedIn" within
                        // the "KeepApiEvents" namespace.
                        CommonName = "Person Access Granted",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{TargetPerson.CommonName} was allowed into {Place.CommonName}",
                        MessageTemplateShort = "{TargetPerson.CommonName} was allowed into {Place.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PersonAllowedIn" } },
                        Priority = EventPriority.Low,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    },
                    new EventType
                    {
                        CommonName = "Person Access Denied",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{TargetPerson.CommonName} was not allowed into {Place.CommonName}",
                        MessageTemplateShort = "{TargetPerson.CommonName} was not allowed into {Place.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PersonDeniedIn" } },
                        Priority = EventPriority.Low,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // With an unordered insert, a duplicate or validation failure on one document does
                // not stop the other from being attempted. The exception still reaches the catch.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                await UpdateToBuild(13);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Seeds one event type at Critical priority for a user removing two factor authentication,
        /// then moves the build to 12.
        /// </summary>
        public static async Task Version11()
        {
            try
            {
                // Requires at most one KeepApi app; SingleOrDefaultAsync throws if there are
                // several.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // Unlike most entries, the short template differs from the long one. It
                        // drops the username and shortens the wording to "removed TFA".
                        CommonName = "User Removed TFA",
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{TargetPerson.CommonName} ({TargetUser.Username}) has removed Two Factor Authentication",
                        MessageTemplateShort = "{TargetPerson.CommonName} removed TFA",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "RemovedTFA" } },
                        Priority = EventPriority.Critical,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // Inserts the single event type. A failure is rethrown, and UpdateToBuild(12) is
                // not reached.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                await UpdateToBuild(12);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }
    }
}
