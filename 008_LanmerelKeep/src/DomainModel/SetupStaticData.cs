/*
 * Creates MongoDB indexes on the Configurations, KeepObjects and OrigoAccessTokens collections in
 * three numbered steps that Run executes in order. Each step builds a key definition with the
 * driver's Builders and wraps it with options in a CreateIndexModel. It sends that model through
 * the shared Repository collection's Indexes.CreateOneAsync and logs the index name that comes
 * back. After its indexes, each step calls UpdateToBuild with the number one above its own: 41, 42
 * and 43. Version41 and Version42 catch and log failures, while Version40 lets any exception
 * escape and so ends Run before the later steps.
 */
using System;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Serilog;
using Lanmerel.Keep.Origo;

namespace Lanmerel.Keep.DomainModel
{
    public partial class SetupStaticData
    {
        /// <summary>
        /// The steps are awaited one after another, so each step's index requests finish before the
        /// next step begins. Version40 has no try/catch, so a failure there propagates to the
        /// caller and Version41 and Version42 never run. For example, existing Configurations
        /// documents that share an InstanceId and System pair make its unique index build fail.
        /// </summary>
        public static async Task Run()
        {
            await Version40();
            await Version41();
            await Version42();
        }

        /// <summary>
        /// Creates a TTL index on OrigoAccessTokens.ExpiresOn. UpdateToBuild(43) sits inside the
        /// try, so it is reached only when CreateOneAsync returns without throwing. If the index
        /// call throws, UpdateToBuild is skipped and the error is only logged. An exception from
        /// UpdateToBuild itself is caught by the same handler and logged under the "Skipping index"
        /// message.
        /// </summary>
        public static async Task Version42()
        {
            Log.Information("Running SetupStaticData Version 42");

            try
            {
                Log.Information("Building index {'idx__AccessTokenExpiration':1}");

                // The lambda resolves to whatever element name ExpiresOn is mapped to, so this key
                // follows the class's BSON mapping. Version41 instead uses string keys that must
                // match stored element names exactly.
                var keyIdx__AccessTokenExpiration = Builders<OrigoAccessToken>.IndexKeys.Ascending(x => x.ExpiresOn);
                // An ExpireAfter of zero seconds makes each document eligible for deletion as soon
                // as the time in its ExpiresOn has passed. For example, a token with ExpiresOn at
                // 10:00 is removed on the server's first TTL sweep after 10:00. MongoDB expires a
                // document only when the indexed field holds a BSON date or an array of dates.
                var indexOptionsIdx__AccessTokenExpiration = new CreateIndexOptions<OrigoAccessToken> { Name = "idx__AccessTokenExpiration", Unique = false, Background = true, ExpireAfter = TimeSpan.FromSeconds(0) };
                var createIndexModelIdx__AccessTokenExpiration = new CreateIndexModel<OrigoAccessToken>(keyIdx__AccessTokenExpiration, indexOptionsIdx__AccessTokenExpiration);
                // CreateOneAsync returns the index name. MongoDB rejects the request if an index
                // with this name exists with different options, or if these keys are already
                // indexed under another name, and control then moves to the catch below.
                var resultIdx__AccessTokenExpiration = await Repository.OrigoAccessTokens.Indexes.CreateOneAsync(createIndexModelIdx__AccessTokenExpiration);
                // The @ in {@result} makes Serilog capture the returned value as a structured
                // property rather than a plain string.
                Log.Information("Index idx__AccessTokenExpiration created {@result}", resultIdx__AccessTokenExpiration);
             
                await UpdateToBuild(43);
            }
            catch (Exception e)
            {
                // The exception is logged at Information level with its type name and message and
                // then swallowed, so Run still completes normally.
                Log.Information("Skipping index idx__AccessTokenExpiration {error} {message}", e.GetType().Name, e.Message);
            }
        }

        /// <summary>
        /// Creates fifteen indexes on KeepObjects, each in its own try/catch, so one failed request
        /// is logged and skipped without stopping the rest. UpdateToBuild(42) runs after all blocks
        /// and outside any try. It is therefore reached whether or not the individual indexes were
        /// created, and an exception it throws propagates to Run and prevents Version42.
        /// </summary>
        public static async Task Version41()
        {
            Log.Information("Running SetupStaticData Version 41");

            try
            {
                Log.Information("Building index {'idx__t':1}");

                // _t is the discriminator element the C# driver writes for polymorphic documents,
                // so this index serves queries that filter KeepObjects by concrete type.
                var keyIdx__t = Builders<KeepObject>.IndexKeys.Ascending("_t");
                var indexOptionsIdx__t = new CreateIndexOptions<KeepObject> { Name = "idx__t", Unique = false, Background = true };
                var createIndexModelIdx__t = new CreateIndexModel<KeepObject>(keyIdx__t, indexOptionsIdx__t);
                var resultIdx__t = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelIdx__t);
                Log.Information("Index idx__t created {@result}", resultIdx__t);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx__t {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_InstanceScopeId__t':1}");

                // The compound key leads with InstanceScopeId. By the prefix rule it serves
                // filters on InstanceScopeId alone or on InstanceScopeId plus _t. A filter on _t
                // alone relies on idx__t instead.
                var keyIdx_InstanceScopeId__t = Builders<KeepObject>.IndexKeys.Ascending("InstanceScopeId").Ascending("_t");
                var indexOptionsIdx_InstanceScopeId__t = new CreateIndexOptions<KeepObject> { Name = "idx_InstanceScopeId__t", Unique = false, Background = true };
                var createIndexModelIdx_InstanceScopeId__t = new CreateIndexModel<KeepObject>(keyIdx_InstanceScopeId__t, indexOptionsIdx_InstanceScopeId__t);
                var resultIdx_InstanceScopeId__t = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelIdx_InstanceScopeId__t);
                Log.Information("Index idx_InstanceScopeId__t created {@result}", resultIdx_InstanceScopeId__t);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_InstanceScopeId__t {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_InFolderId':1}");

                var keyidx_InFolderId = Builders<KeepObject>.IndexKeys.Ascending("InFolderId");
                var indexOptionsidx_InFolderId = new CreateIndexOptions<KeepObject> { Name = "idx_InFolderId", Unique = false, Background = true };
                var createIndexModelidx_InFolderId = new CreateIndexModel<KeepObject>(keyidx_InFolderId, indexOptionsidx_InFolderId);
                var resultidx_InFolderId = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_InFolderId);
                Log.Information("Index idx_InFolderId created {@result}", resultidx_InFolderId);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_InFolderId {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_ParentFolderIds':1}");

                // If ParentFolderIds holds an array, MongoDB makes this a multikey index with one
                // entry per element. A query for a single folder id then matches every document
                // that lists that id anywhere in the array.
                var keyidx_ParentFolderIds = Builders<KeepObject>.IndexKeys.Ascending("ParentFolderIds");
                var indexOptionsidx_ParentFolderIds = new CreateIndexOptions<KeepObject> { Name = "idx_ParentFolderIds", Unique = false, Background = true };
                var createIndexModelidx_ParentFolderIds = new CreateIndexModel<KeepObject>(keyidx_ParentFolderIds, indexOptionsidx_ParentFolderIds);
                var resultidx_ParentFolderIds = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_ParentFolderIds);
                Log.Information("Index idx_ParentFolderIds created {@result}", resultidx_ParentFolderIds);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_ParentFolderIds {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_InstanceScopeId_CardAssignments_EncodedCardNumber':1}");

                // The key leads with InstanceScopeId, and the dotted path indexes
                // EncodedCardNumber inside each CardAssignments entry. The name actually stored on
                // the server is the one set in the options below,
                // idx_CardAssignments_EncodedCardNumber, not the longer name used by the variables
                // and the first log line.
                var keyIdx_InstanceScopeId_CardAssignments_EncodedCardNumber = Builders<KeepObject>.IndexKeys.Ascending("InstanceScopeId").Ascending("CardAssignments.EncodedCardNumber");
                var indexOptionsIdx_InstanceScopeId_CardAssignments_EncodedCardNumber = new CreateIndexOptions<KeepObject> { Name = "idx_CardAssignments_EncodedCardNumber", Unique = false, Background = true };
                var createIndexModelIdx_InstanceScopeId_CardAssignments_EncodedCardNumber = new CreateIndexModel<KeepObject>(keyIdx_InstanceScopeId_CardAssignments_EncodedCardNumber, indexOptionsIdx_InstanceScopeId_CardAssignments_EncodedCardNumber);
                var resultIdx_InstanceScopeId_CardAssignments_EncodedCardNumber = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelIdx_InstanceScopeId_CardAssignments_EncodedCardNumber);
                Log.Information("Index idx_CardAssignments_EncodedCardNumber created {@result}", resultIdx_InstanceScopeId_CardAssignments_EncodedCardNumber);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_CardAssignments_EncodedCardNumber {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_MacAddress':1}");

                // A plain single-field index with no partial filter, so every KeepObjects document
                // gets an entry, including those without a MacAddress, which are indexed as null.
                var keyMacAddress = Builders<KeepObject>.IndexKeys.Ascending("MacAddress");
                var indexOptionsMacAddress = new CreateIndexOptions<KeepObject> { Name = "idx_MacAddress", Unique = false, Background = true };
                var createIndexModelMacAddress = new CreateIndexModel<KeepObject>(keyMacAddress, indexOptionsMacAddress);
                var resultMacAddress = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelMacAddress);
                Log.Information("Index idx_MacAddress created {@result}", resultMacAddress);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_MacAddress {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_Tags':1}");

                // Despite the name idx_Tags, the key is InstanceScopeId followed by Tags. A query
                // that filters on Tags alone cannot use this index through its prefix.
                var keyIdx_Tags = Builders<KeepObject>.IndexKeys.Ascending("InstanceScopeId").Ascending("Tags");
                var indexOptionsIdx_Tags = new CreateIndexOptions<KeepObject> { Name = "idx_Tags", Unique = false, Background = true };
                var createIndexModelIdx_Tags = new CreateIndexModel<KeepObject>(keyIdx_Tags, indexOptionsIdx_Tags);
                var resultIdx_Tags = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelIdx_Tags);
                Log.Information("Index idx_Tags created {@result}", resultIdx_Tags);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_Tags {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_ObjectLinks_Relation_LinkedObjectId':1}");

                // This index and the next cover the same two ObjectLinks fields in opposite
                // orders. That lets either field act as the leading key: this one for lookups that
                // start from Relation, the next for lookups that start from LinkedObjectId. Both
                // paths come from the same embedded array, which a compound multikey index
                // permits.
                var keyIdx_ObjectLinks_Relation_LinkedObjectId = Builders<KeepObject>.IndexKeys.Ascending("ObjectLinks.Relation").Ascending("ObjectLinks.LinkedObjectId");
                var indexOptionsIdx_ObjectLinks_Relation_LinkedObjectId = new CreateIndexOptions<KeepObject> { Name = "idx_ObjectLinks_Relation_LinkedObjectId", Unique = false, Background = true };
                var createIndexModelIdx_ObjectLinks_Relation_LinkedObjectId = new CreateIndexModel<KeepObject>(keyIdx_ObjectLinks_Relation_LinkedObjectId, indexOptionsIdx_ObjectLinks_Relation_LinkedObjectId);
                var resultIdx_ObjectLinks_Relation_LinkedObjectId = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelIdx_ObjectLinks_Relation_LinkedObjectId);
                Log.Information("Index idx_ObjectLinks_Relation_LinkedObjectId created {@result}", resultIdx_ObjectLinks_Relation_LinkedObjectId);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_ObjectLinks_Relation_LinkedObjectId {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_ObjectLinks_LinkedObjectId_Relation':1}");

                var keyIdx_ObjectLinks_LinkedObjectId_Relation = Builders<KeepObject>.IndexKeys.Ascending("ObjectLinks.LinkedObjectId").Ascending("ObjectLinks.Relation");
                var indexOptionsIdx_ObjectLinks_LinkedObjectId_Relation = new CreateIndexOptions<KeepObject> { Name = "idx_ObjectLinks_LinkedObjectId_Relation", Unique = false, Background = true };
                var createIndexModelIdx_ObjectLinks_LinkedObjectId_Relation = new CreateIndexModel<KeepObject>(keyIdx_ObjectLinks_LinkedObjectId_Relation, indexOptionsIdx_ObjectLinks_LinkedObjectId_Relation);
                var resultIdx_ObjectLinks_LinkedObjectId_Relation = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelIdx_ObjectLinks_LinkedObjectId_Relation);
                Log.Information("Index idx_ObjectLinks_LinkedObjectId_Relation created {@result}", resultIdx_ObjectLinks_LinkedObjectId_Relation);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_ObjectLinks_LinkedObjectId_Relation {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_Surname':1}");

                // The key runs InstanceScopeId, then ResourceInstanceId, then Surname. Equality
                // filters on the first two let a Surname match or sort be answered from the index.
                var keyidx_Surname = Builders<KeepObject>.IndexKeys.Ascending("InstanceScopeId").Ascending("ResourceInstanceId").Ascending("Surname");
                // The JSON string converts implicitly to a filter, so only documents whose _t
                // equals Person are indexed. A query must include a condition that implies _t is
                // Person for MongoDB to consider this partial index at all.
                var indexOptionsidx_Surname = new CreateIndexOptions<KeepObject> { Name = "idx_Surname", Unique = false, Background = true, PartialFilterExpression = "{\"_t\":\"Person\"}" };
                var createIndexModelidx_Surname = new CreateIndexModel<KeepObject>(keyidx_Surname, indexOptionsidx_Surname);
                var resultidx_Surname = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_Surname);
                Log.Information("Index idx_Surname created {@result}", resultidx_Surname);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_Surname {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_MailTo':1}");

                // Same leading pair and Person-only filter as idx_Surname. Addresses.MailTo
                // reaches into the Addresses entries, so when Addresses is an array each address's
                // MailTo gets its own entry.
                var keyidx_MailTo = Builders<KeepObject>.IndexKeys.Ascending("InstanceScopeId").Ascending("ResourceInstanceId").Ascending("Addresses.MailTo");
                var indexOptionsidx_MailTo = new CreateIndexOptions<KeepObject> { Name = "idx_MailTo", Unique = false, Background = true, PartialFilterExpression = "{\"_t\":\"Person\"}" };
                var createIndexModelidx_MailTo = new CreateIndexModel<KeepObject>(keyidx_MailTo, indexOptionsidx_MailTo);
                var resultidx_MailTo = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_MailTo);
                Log.Information("Index idx_MailTo created {@result}", resultidx_MailTo);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_MailTo {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_InstanceScopeId':1}");

                var keyidx_InstanceScopeId = Builders<KeepObject>.IndexKeys.Ascending("InstanceScopeId");
                var indexOptionsidx_InstanceScopeId = new CreateIndexOptions<KeepObject> { Name = "idx_InstanceScopeId", Unique = false, Background = true };
                var createIndexModelidx_InstanceScopeId = new CreateIndexModel<KeepObject>(keyidx_InstanceScopeId, indexOptionsidx_InstanceScopeId);
                var resultidx_InstanceScopeId = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_InstanceScopeId);
                Log.Information("Index idx_InstanceScopeId created {@result}", resultidx_InstanceScopeId);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_InstanceScopeId {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_ResourceInstanceId':1}");

                var keyidx_ResourceInstanceId = Builders<KeepObject>.IndexKeys.Ascending("ResourceInstanceId");
                var indexOptionsidx_ResourceInstanceId = new CreateIndexOptions<KeepObject> { Name = "idx_ResourceInstanceId", Unique = false, Background = true };
                var createIndexModelidx_ResourceInstanceId = new CreateIndexModel<KeepObject>(keyidx_ResourceInstanceId, indexOptionsidx_ResourceInstanceId);
                var resultidx_ResourceInstanceId = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_ResourceInstanceId);
                Log.Information("Index idx_ResourceInstanceId created {@result}", resultidx_ResourceInstanceId);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_ResourceInstanceId {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_InstanceScopeId_ResourceInstanceId':1}");

                // This pair is also the leading part of idx_Surname and idx_MailTo. Unlike those
                // two, it has no partial filter, so it covers documents of every _t.
                var keyidx_InstanceScopeId_ResourceInstanceId = Builders<KeepObject>.IndexKeys.Ascending("InstanceScopeId").Ascending("ResourceInstanceId");
                var indexOptionsidx_InstanceScopeId_ResourceInstanceId = new CreateIndexOptions<KeepObject> { Name = "idx_InstanceScopeId_ResourceInstanceId", Unique = false, Background = true };
                var createIndexModelidx_InstanceScopeId_ResourceInstanceId = new CreateIndexModel<KeepObject>(keyidx_InstanceScopeId_ResourceInstanceId, indexOptionsidx_InstanceScopeId_ResourceInstanceId);
                var resultidx_InstanceScopeId_ResourceInstanceId = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_InstanceScopeId_ResourceInstanceId);
                Log.Information("Index idx_InstanceScopeId_ResourceInstanceId created {@result}", resultidx_InstanceScopeId_ResourceInstanceId);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_InstanceScopeId_ResourceInstanceId {error} {message}", e.GetType().Name, e.Message);
            }

            try
            {
                Log.Information("Building index {'idx_FullyQualifiedDomainName':1}");

                var keyidx_FullyQualifiedDomainName = Builders<KeepObject>.IndexKeys.Ascending("FullyQualifiedDomainName");
                // Restricts the index to documents whose discriminator _t is Instance. Lookups by
                // FullyQualifiedDomainName must include that _t condition for this index to be
                // usable.
                var indexOptionsidx_FullyQualifiedDomainName = new CreateIndexOptions<KeepObject>
                {
                    Name = "idx_FullyQualifiedDomainName",
                    Unique = false,
                    Background = true,
                    PartialFilterExpression = "{\"_t\":\"Instance\"}"
                }; 

                var createIndexModelidx_FullyQualifiedDomainName = new CreateIndexModel<KeepObject>(keyidx_FullyQualifiedDomainName, indexOptionsidx_FullyQualifiedDomainName);
                var resultidx_FullyQualifiedDomainName = await Repository.KeepObjects.Indexes.CreateOneAsync(createIndexModelidx_FullyQualifiedDomainName);
                Log.Information("Index idx_FullyQualifiedDomainName created {@result}", resultidx_FullyQualifiedDomainName);
            }
            catch (Exception e)
            {
                Log.Information("Skipping index idx_FullyQualifiedDomainName {error} {message}", e.GetType().Name, e.Message);
            }

            // Passes 42, one above this method's number, matching the pattern where each step
            // hands the next number to UpdateToBuild.
            await UpdateToBuild(42);
        }
        /// <summary>
        /// Builds a unique compound index on Configurations over InstanceId then System. Once it
        /// exists, MongoDB refuses any write that would give two documents the same pair. A
        /// document missing a field is indexed with null for it, so two documents with InstanceId 7
        /// and no System also collide.
        /// </summary>
        public static async Task Version40()
        {
            Log.Information("Creating new unique index on Configurations");

            var key = Builders<Configuration>.IndexKeys.Ascending("InstanceId").Ascending("System");
            // The name InstanceConfiguarions_Unique must stay exactly as written. Repeating the
            // same name, keys and options is accepted without change, but the same keys under a
            // different name, or the same name with different options, make CreateOneAsync throw.
            var indexOptions = new CreateIndexOptions<Configuration> {Name = "InstanceConfiguarions_Unique", Unique = true, Background = true};
            var createIndexModel = new CreateIndexModel<Configuration>(key, indexOptions);
            // There is no try/catch here. Duplicate pairs in existing data or an options conflict
            // throw out of Version40, which skips UpdateToBuild(41) and ends Run.
            var result = await Repository.Configurations.Indexes.CreateOneAsync(createIndexModel);
            Log.Information("Index created {@result}", result);

            await UpdateToBuild(41);
        }
    }
}
