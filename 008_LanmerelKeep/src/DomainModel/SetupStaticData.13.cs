namespace Lanmerel.Keep.DomainModel
{
    using MongoDB.Bson;
    using MongoDB.Driver;
    using MongoDB.Driver.Linq;
    using Serilog;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public partial class SetupStaticData
    {
        /// <summary>
        /// Inserts the "Set User for Person" event type and then records build 6. Unlike Version1
        /// and Version2, this step has no try/catch, so failures propagate without the fatal log
        /// entry.
        /// </summary>
        private static async Task Version5()
        {
            // SingleOrDefaultAsync returns null when no App has this ApiKey. The property reads
            // below would then throw a NullReferenceException, and it throws as well if more than
            // one matches.
            var keepApi = await Repository.KeepObjects
                .AsQueryable()
                .OfType<App>()
                .SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");

            EventType[] types = { new EventType
                                    {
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
                                                Namespace = "KeepApiEvents",
                                                Nickname = "SetUserForPerson"
                                            },
                                        },
                                        Priority = 100,
                                        ObjectLinks = new[]
                                        {
                                            new ObjectLink
                                            {
                                                CommonName = keepApi.CommonName,
                                                LinkedObjectId = keepApi.Id,
                                                Relation = "App"
                                            },
                                            keepApi.ObjectLinks.Single(x => x.Relation == "InstanceScope"),
                                            keepApi.ObjectLinks.Single(x => x.Relation == "InInstance")
                                        }
                                    }
                                  };

            // With IsOrdered false, the server keeps going past a failed document. Any failure
            // still surfaces as an exception and skips the build update that follows.
            await Repository.KeepObjects.InsertManyAsync(
                types,
                new InsertManyOptions { BypassDocumentValidation = false, IsOrdered = false });

            // The build number is written only after the insert succeeds. A failed insert
            // therefore leaves the stored build unchanged, and this step runs again next time.
            await UpdateToBuild(6);
        }

        /// <summary>
        /// Performs no work and does not call UpdateToBuild, so it leaves the stored build number
        /// unchanged.
        /// </summary>
        private static Task Version3()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Inserts the "Permission Change" event type and then records build 3.
        /// </summary>
        private static async Task Version2()
        {
            try
            {
                var keepApi = await Repository.KeepObjects
                    .AsQueryable()
                    .OfType<App>()
                    .SingleOrDefaultAsync(x => x.ApiKey == "KeepApi");

                EventType[] types = { new EventType
                                        {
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

                await UpdateToBuild(3);
            }
            catch (Exception e)
            {
                // Logged before rethrowing so the failure is recorded even if the caller does not
                // log it. The bare throw keeps the original stack trace.
                Log.Fatal(e, "Unable to proceed.  SetupStaticData failed with exception {message}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Inserts the "User Login" event type and then records build 2. The new event type copies
        /// the API record's folder placement and its instance links, so it is placed alongside that
        /// record.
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
                                            CommonName = "User Login",
                                            InFolderId = keepApi.InFolderId,
                                            ParentFolderIds = keepApi.ParentFolderIds,
                                            MessageTemplateLong = "Login attempted by user "
                                                                  + "{User.CommonName}.  Outcome: {Outcome}",
                                            MessageTemplateShort = "Login attempted by user "
                                                                   + "{User.CommonName}.  Outcome: {Outcome}",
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

                await UpdateToBuild(2);
            }
            catch (Exception e)
            {
                Log.Fatal(e, "Unable to proceed.  SetupStaticData failed with exception {message}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets the "Build" value in the API record's "KeepApi" metadata entry. The "$" positional
        /// operator needs the "Metadata.Application" condition in the update filter itself; without
        /// it the update cannot tell which array element to change.
        /// </summary>
        private static async Task UpdateToBuild(int build)
        {
            var findBuilder = Builders<KeepObject>.Filter;
            var filter = findBuilder.And(
                Builders<KeepObject>.Filter.Eq("ApiKey", "KeepApi"),
                Builders<KeepObject>.Filter.Eq("Metadata.Application", "KeepApi"));

            // SingleAsync throws unless exactly one record matches. That stops the step if the API
            // record or its metadata entry is missing or duplicated.
            var current = await Repository.KeepObjects.Find(filter).SingleAsync();

            // Replaces the whole Values document rather than one field. Any other keys stored
            // under Values are dropped and only "Build" remains.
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

            await Repository.KeepObjects.UpdateOneAsync(
                Builders<KeepObject>.Filter.And(
                    Builders<KeepObject>.Filter.Eq(x => x.Id, current.Id),
                    Builders<KeepObject>.Filter.Eq("Metadata.Application", "KeepApi")),
                update);

            // There is no space before the placeholder, so the output runs together, for example
            // "set at6".
            Log.Information("Database version now set at{version}", build);
        }
    }
}
