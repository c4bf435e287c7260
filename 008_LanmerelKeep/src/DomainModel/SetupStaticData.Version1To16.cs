/*
 * Seeds event-type records into a MongoDB collection one numbered step at a time and tracks which
 * step the database has reached. Each VersionN method reads the App document whose ApiKey is
 * "KeepApi" and builds EventType documents that share its folder placement and link back to it. It
 * inserts them into Repository.KeepObjects, then calls UpdateToBuild with a build number. The App
 * document and its "InstanceScope" and "InInstance" links must already exist, and a step that
 * throws before UpdateToBuild leaves the stored build unchanged.
 */
namespace Lanmerel.Keep.DomainModel
{
    using MongoDB.Bson;
    using MongoDB.Driver;
    using MongoDB.Driver.Linq;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public partial class SetupStaticData
    {
        /// <summary>
        /// Adds two event types, one at Low and one at Critical priority, then sets the build to
        /// 17. Both are sent in one unordered insert, so one can be stored while the other fails;
        /// the exception then skips UpdateToBuild.
        /// </summary>
        public static async Task Version16()
        {
            try
            {
                // SingleOrDefaultAsync yields null when no App has this ApiKey, and the first read
                // of app.InFolderId then throws a NullReferenceException, which the catch below
                // logs and rethrows. More than one matching App also throws.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                // Both entries copy the app's InFolderId and ParentFolderIds, so the event types
                // sit in the same folder tree as the app.
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // Each ObjectLinks array starts with a new "App" link to this app,
                        // followed by the app's own "InstanceScope" and "InInstance" links. Single
                        // throws if the app has no link, or more than one link, with either
                        // relation.
                        CommonName = "Message Sent",
                        NonLogging = false,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "Message sent to {ToUserName} by {FromUserName}",
                        MessageTemplateShort = "Message sent to {ToUserName} by {FromUserName}",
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
                        MessageTemplateLong = "Failed to send message to {ToUserName} by {FromUserName}",
                        MessageTemplateShort = "Failed to send message to {ToUserName} by {FromUserName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PushNotificationFailed" } },
                        Priority = EventPriority.Critical,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // IsOrdered = false lets the server attempt every document even after one fails,
                // and any failure still surfaces here as an exception. BypassDocumentValidation =
                // false keeps the collection's validation rules in force.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                // Reached only when the insert call returned without throwing, so build 17 is
                // written only after the insert reports success.
                await UpdateToBuild(17);
            }
            catch (Exception ex)
            {
                // Logs at Fatal level with the message as a structured property. The bare throw
                // then rethrows the same exception with its original stack trace, so the caller
                // still sees the failure.
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Adds the "Alarm Acknowledged" event type at Noteworthy priority and sets the build to
        /// 16.
        /// </summary>
        public static async Task Version15()
        {
            try
            {
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
                        // NonLogging is true here. The Version16 types set it to false, and the
                        // earlier steps leave it at the EventType default.
                        CommonName = "Alarm Acknowledged",
                        NonLogging = true,
                        InFolderId = app.InFolderId,
                        ParentFolderIds = app.ParentFolderIds,
                        MessageTemplateLong = "{MessageLong} acknowledgement updated by {User.CommonName}",
                        MessageTemplateShort = "{MessageLong} acknowledgement updated by {User.CommonName}",
                        Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "AddedAlarmAck" } },
                        Priority = EventPriority.Noteworthy,
                        ObjectLinks = new[] {
                            new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                            app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                            app.ObjectLinks.Single(x => x.Relation == "InInstance")
                        }
                    }
                };
                // Nothing checks whether an event type with this moniker already exists, so
                // running this step a second time inserts a second copy.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                // Build 16 is written only if the insert above did not throw.
                await UpdateToBuild(16);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Adds "Visitor Status Changed" at Elevated priority and sets the build to 15. NonLogging
        /// is not assigned, so it keeps the EventType default.
        /// </summary>
        public static async Task Version14()
        {
            try
            {
                // A missing App makes the first property read below throw inside the try, so the
                // failure is logged as Fatal before it propagates.
                var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
                var allEventTypes = new List<EventType>
                {
                    new EventType
                    {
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
                // Same unordered, validated insert as the other steps; a duplicate run inserts
                // another copy.
                await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
                // Build 15 is recorded only after the insert returns.
                await UpdateToBuild(15);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Unable to proceed.  SetupStaticData failed with exception {message}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Version5 to Version10 have no try/catch, so a missing App, a missing link or a failed
        /// insert propagates to the caller without the Fatal log line. This step adds "User Removed
        /// TFA" at Critical priority and sets the build to 11.
        /// </summary>
        private static async Task Version10()
        {
            var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
            var allEventTypes = new List<EventType>
            {
                new EventType
                {
                    // The long template names both the person and the username, while the short
                    // one keeps only the person's name.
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
            // A failure here leaves the build at its previous value, because UpdateToBuild below
            // is never reached.
            await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
            await UpdateToBuild(11);
        }

        /// <summary>
        /// Adds "User Enabled TFA" at Critical priority and sets the build to 10, following the
        /// same lookup, build, insert and record sequence as Version10.
        /// </summary>
        private static async Task Version9()
        {
            var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
            var allEventTypes = new List<EventType>
            {
                new EventType
                {
                    // The templates mirror those of the removal step, with "enabled" in place of
                    // "removed".
                    CommonName = "User Enabled TFA",
                    InFolderId = app.InFolderId,
                    ParentFolderIds = app.ParentFolderIds,
                    MessageTemplateLong = "{TargetPerson.CommonName} ({TargetUser.Username}) has enabled Two Factor Authentication",
                    MessageTemplateShort = "{TargetPerson.CommonName} enabled TFA",
                    Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "EnabledTFA" } },
                    Priority = EventPriority.Critical,
                    ObjectLinks = new[] {
                        new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                        app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                        app.ObjectLinks.Single(x => x.Relation == "InInstance")
                    }
                }
            };
            await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
            await UpdateToBuild(10);
        }

        /// <summary>
        /// Adds "User changed Password" at Critical priority and sets the build to 9.
        /// </summary>
        private static async Task Version8()
        {
            var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
            var allEventTypes = new List<EventType>
            {
                new EventType
                {
                    CommonName = "User changed Password",
                    InFolderId = app.InFolderId,
                    ParentFolderIds = app.ParentFolderIds,
                    MessageTemplateLong = "{TargetPerson.CommonName} ({TargetUser.Username}) changed password",
                    MessageTemplateShort = "{TargetPerson.CommonName} changed password",
                    Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "PasswordChanged" } },
                    Priority = EventPriority.Critical,
                    ObjectLinks = new[] {
                        new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                        app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                        app.ObjectLinks.Single(x => x.Relation == "InInstance")
                    }
                }
            };
            await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
            await UpdateToBuild(9);
        }

        /// <summary>
        /// Adds "Login Failed" at Critical priority and sets the build to 8.
        /// </summary>
        private static async Task Version7()
        {
            var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
            var allEventTypes = new List<EventType>
            {
                new EventType
                {
                    // The long and short templates are identical here, and they use the lower-case
                    // {account.name} placeholder rather than the TargetPerson form used by the
                    // neighbouring steps.
                    CommonName = "Login Failed",
                    InFolderId = app.InFolderId,
                    ParentFolderIds = app.ParentFolderIds,
                    MessageTemplateLong = "{account.name} login failed",
                    MessageTemplateShort = "{account.name} login failed",
                    Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "LoginFailed" } },
                    Priority = EventPriority.Critical,
                    ObjectLinks = new[] {
                        new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                        app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                        app.ObjectLinks.Single(x => x.Relation == "InInstance")
                    }
                }
            };
            await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
            await UpdateToBuild(8);
        }

        /// <summary>
        /// Adds "Reset password for User" at Critical priority and sets the build to 7.
        /// </summary>
        private static async Task Version6()
        {
            var app = await Repository.KeepObjects.AsQueryable().OfType<App>().SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");
            var allEventTypes = new List<EventType>
            {
                new EventType
                {
                    // The moniker nickname for this type is SetPasswordForUser, so it differs from
                    // its CommonName.
                    CommonName = "Reset password for User",
                    InFolderId = app.InFolderId,
                    ParentFolderIds = app.ParentFolderIds,
                    MessageTemplateLong = "{TargetPerson.CommonName} ({TargetUser.Username}) password has been reset",
                    MessageTemplateShort = "{TargetPerson.CommonName} password has been reset",
                    Monikers = new[] { new Moniker { Namespace = "KeepApiEvents", Nickname = "SetPasswordForUser" } },
                    Priority = EventPriority.Critical,
                    ObjectLinks = new[] {
                        new ObjectLink { CommonName = app.CommonName, LinkedObjectId = app.Id, Relation = "App" },
                        app.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                        app.ObjectLinks.Single(x => x.Relation == "InInstance")
                    }
                }
            };
            await Repository.KeepObjects.InsertManyAsync(allEventTypes, new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });
            await UpdateToBuild(7);
        }

        /// <summary>
        /// Adds "Set User for Person" and sets the build to 6. It builds an array instead of a
        /// List; InsertManyAsync takes either as an enumerable.
        /// </summary>
        private static async Task Version5()
        {
            // The result is dereferenced without a null check, so an absent App surfaces as a
            // NullReferenceException on the first property read.
            var keepApi = await Repository.KeepObjects
                .AsQueryable()
                .OfType<App>()
                .SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");

            EventType[] types = { new EventType
                                    {
                                        // The two string pieces in each template are concatenated
                                        // into a single template string.
                                        CommonName = "Set User for Person",
                                        InFolderId = keepApi.InFolderId,
                                        ParentFolderIds = keepApi.ParentFolderIds,
                                        MessageTemplateLong = "{TargetPerson.CommonName} can now log in as "
                                                              + " {TargetUser.Username}",
                                        MessageTemplateShort = "{TargetPerson.CommonName} can now log in as "
                                                               + " {TargetUser.Username}",
                                        Monikers = new[]
                                        {
                                            new Moniker
                                            {
                                                // Every step in this file uses the KeepApiEvents
                                                // namespace with a nickname that no other step here
                                                // repeats.
                                                Namespace = "KeepApiEvents",
                                                Nickname = "SetUserForPerson"
                                            },
                                        },
                                        Priority = 100,
                                        ObjectLinks = new[]
                                        {
                                            new ObjectLink
                                            {
                                                // The "App" link is built from the found document's
                                                // CommonName and Id, so it points at whichever App
                                                // matched the ApiKey query.
                                                CommonName = keepApi.CommonName,
                                                LinkedObjectId = keepApi.Id,
                                                Relation = "App"
                                            },
                                            keepApi.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                                            keepApi.ObjectLinks.Single(x => x.Relation == "InInstance")
                                        }
                                    }
                                  };

            // Inserts the single-element array with the same unordered, validated options as the
            // other steps.
            await Repository.KeepObjects.InsertManyAsync(
                types,
                new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });

            // Writes build 6 once the insert has returned.
            await UpdateToBuild(6);
        }

        /// <summary>
        /// Does no work and does not call UpdateToBuild, so the stored build is left unchanged when
        /// it runs.
        /// </summary>
        private static Task Version3()
        {
            // Returns an already completed task, so an awaiting caller continues at once.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds "Permission Change" and sets the build to 3. Priority is never assigned here or in
        /// Version1, so both types keep the EventType default.
        /// </summary>
        private static async Task Version2()
        {
            try
            {
                // A null result or a duplicate App throws inside the try and is logged before it
                // propagates.
                var keepApi = await Repository.KeepObjects
                    .AsQueryable()
                    .OfType<App>()
                    .SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");

                EventType[] types = { new EventType
                                        {
                                            // The long template ends with the {CurrentPermissions}
                                            // value, while the short one stops after the acting
                                            // user's name.
                                            CommonName = "Permission Change",
                                            InFolderId = keepApi.InFolderId,
                                            ParentFolderIds = keepApi.ParentFolderIds,
                                            MessageTemplateLong = "Permissions on {CommonName} changed for "
                                                                  + "{Credential.CommonName} by {User.CommonName},"
                                                                  + " permission set now {CurrentPermissions}",
                                            MessageTemplateShort = "Permissions on {CommonName} changed for "
                                                                   + "{Credential.CommonName} by {User.CommonName}",
                                            Monikers = new[]
                                            {
                                                new Moniker
                                                {
                                                    Namespace = "KeepApiEvents",
                                                    Nickname = "Permissions"
                                                },
                                            },
                                            ObjectLinks = new[]
                                            {
                                                new ObjectLink
                                                {
                                                    // The link's CommonName is copied from the app at
                                                    // insert time.
                                                    CommonName = keepApi.CommonName,
                                                    LinkedObjectId = keepApi.Id,
                                                    Relation = "App"
                                                },
                                                keepApi.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                                                keepApi.ObjectLinks.Single(x => x.Relation == "InInstance")
                                            }
                                        }
                                      };

                // On failure the exception skips UpdateToBuild, and the stored build stays at its
                // prior value.
                await Repository.KeepObjects.InsertManyAsync(
                    types,
                    new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });

                // Records build 3.
                await UpdateToBuild(3);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unable to proceed.  SetupStaticData failed with exception {message}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Adds "User Login" and sets the build to 2, the lowest build number written in this file.
        /// </summary>
        private static async Task Version1()
        {
            try
            {
                var keepApi = await Repository.KeepObjects
                    .AsQueryable()
                    .OfType<App>()
                    .SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");

                EventType[] types = { new EventType
                                        {
                                            // One event type covers every login attempt, with the
                                            // outcome carried in the {result} placeholder.
                                            CommonName = "User Login",
                                            InFolderId = keepApi.InFolderId,
                                            ParentFolderIds = keepApi.ParentFolderIds,
                                            MessageTemplateLong = "Login attempted by user "
                                                                  + "{user.username}.  Outcome: {result}",
                                            MessageTemplateShort = "Login attempted by user "
                                                                   + "{user.username}.  Outcome: {result}",
                                            Monikers = new[]
                                            {
                                                new Moniker
                                                {
                                                    Namespace = "KeepApiEvents",
                                                    Nickname = "Login"
                                                },
                                            },
                                            ObjectLinks = new[]
                                            {
                                                new ObjectLink
                                                {
                                                    // Uses the same three-link layout as every other
                                                    // step: a new App link plus the app's two existing
                                                    // links.
                                                    CommonName = keepApi.CommonName,
                                                    LinkedObjectId = keepApi.Id,
                                                    Relation = "App"
                                                },
                                                keepApi.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                                                keepApi.ObjectLinks.Single(x => x.Relation == "InInstance")
                                            }
                                        }
                                      };

                await Repository.KeepObjects.InsertManyAsync(
                    types,
                    new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });

                // Records build 2 only after the insert has succeeded.
                await UpdateToBuild(2);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unable to proceed.  SetupStaticData failed with exception {message}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Stores a build number on the KeepApi document's metadata in two round trips. It first
        /// finds the document and then updates it by Id, so a failure in either call throws to the
        /// calling step.
        /// </summary>
        private static async Task UpdateToBuild(int build)
        {
            var findBuilder = Builders<KeepObject>.Filter;
            // Matches a document whose ApiKey is "KeepApi" and whose Metadata array has at least
            // one element with Application "KeepApi". A dotted path on an array field matches if
            // any element satisfies it.
            var filter = findBuilder.And(
                Builders<KeepObject>.Filter.Eq("ApiKey", "KeepApi"),
                Builders<KeepObject>.Filter.Eq("Metadata.Application", "KeepApi"));

            // SingleAsync throws when no document or more than one document matches, so the build
            // can only be stored when exactly one such document exists.
            var current = await Repository.KeepObjects.Find(filter).SingleAsync();

            // "Metadata.$.Values" uses the positional operator, which resolves to the first
            // Metadata element matched by the Application condition in the update filter. Set
            // replaces the whole Values subdocument, so Values { Build: 16, X: 1 } becomes {
            // Build: 17 } after UpdateToBuild(17).
            var update = Builders<KeepObject>.Update
                .Set(
                    "Metadata.$.Values",
                    new BsonDocument
                    {
                        {
                            "Build",
                            build
                        }
                    });

            // The Metadata.Application condition is repeated because the positional $ needs the
            // array to appear in the query filter; with the Id condition alone the server cannot
            // resolve $ and rejects the update.
            await Repository.KeepObjects.UpdateOneAsync(
                Builders<KeepObject>.Filter.And(
                    Builders<KeepObject>.Filter.Eq(x => x.Id, current.Id),
                    Builders<KeepObject>.Filter.Eq("Metadata.Application", "KeepApi")),
                update);

            // Serilog captures the build as a structured "version" property alongside the rendered
            // message.
            Log.Information("Database version now set at{version}", build);
        }
    }
}
