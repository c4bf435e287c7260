/*
 * Reads licensing limits and maintains per-instance counters for the repository.
 * CheckInstanceFeatureLimits takes the newest license for an instance, parses its certificate XML
 * and passes one feature's current value to a caller-supplied test. FindAndUpdateInstanceCounter
 * confirms the instance exists, then atomically increments its IdentityCounter in MongoDB and
 * returns the new value.
 */
using Lanmerel.Keep.WebApi.Helpers;
using Flurl;
using Flurl.Http;
using Microsoft.IdentityModel.Protocols;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MongoDB.Bson.Serialization;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        public async Task<bool> CheckInstanceFeatureLimits(string instanceId, Func<long, bool> test, string feature)
        {
            var instance = await GetLicensesForInstance(instanceId);
            // The newest license is chosen by the creation time embedded in its ObjectId, so only
            // one certificate is ever consulted.
            var license = instance.Item2
                .OrderByDescending(x => x.Id.CreationTime)
                .FirstOrDefault();

            if (license == null)
                return false;

            // Each Feature element's text is JSON; if ProductFeatures is absent the sequence is
            // null and the method returns false.
            var featureObjects = XDocument.Parse(license.Certificate)
                .Root?.Element("ProductFeatures")
                ?.Elements("Feature")
                .Select(x => new { name = x?.Attribute("name")?.Value, Limits = JsonConvert.DeserializeAnonymousType(x?.Value, new {ExpirationDate = DateTime.MaxValue, CompanyName = string.Empty, CustomData = string.Empty, MinValue = 0, MaxValue = 0, CurrentValue = 0}) });

            // Names compare case-insensitively, and expired features are skipped before the first
            // match is taken.
            var match = featureObjects?.FirstOrDefault(x => x.name.ToLowerInvariant() == feature.ToLowerInvariant() && x.Limits.ExpirationDate > DateTime.UtcNow);

            if (match == null)
                return false;
            
            // Only CurrentValue reaches the test: with v => v < 10 and CurrentValue 7, this
            // returns true.
            return test(match.Limits.CurrentValue);
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public async Task<int> FindAndUpdateInstanceCounter(ObjectId instanceId)
        {
            // The existence check runs first so a missing instance gives ObjectNotFound instead of
            // a failed update.
            var instance = await QueryFor<Instance>()
                .SingleOrDefaultAsync(x => x.Id == instanceId);

            if (instance == null)
            {
                throw new KeepException(
                    KeepExceptionMessages.ObjectNotFound,
                    $"Unable to find instance with key {instanceId.ToString()}");
            }

            var filter = Builders<Instance>.Filter.Eq(x => x.Id, instance.Id);
            var updated = Builders<Instance>.Update.Inc(x => x.IdentityCounter, 1);

            // The server applies $inc and returns the post-update document, so a counter at 4
            // yields 5 and concurrent callers get distinct values.
            var updatedDocument = await KeepObjects.OfType<Instance>().FindOneAndUpdateAsync(
                filter, updated, new FindOneAndUpdateOptions<Instance>
                {
                    ReturnDocument = ReturnDocument.After
                });

            // Covers the instance vanishing between lookup and update, or a counter still null
            // after it.
            if (updatedDocument == null || updatedDocument.IdentityCounter == null)
            {
                throw new KeepException(
                    KeepExceptionMessages.UnableToFindAndUpdateIdentityCounter);
            }

            return updatedDocument.IdentityCounter.Value;
        }
    }
}
