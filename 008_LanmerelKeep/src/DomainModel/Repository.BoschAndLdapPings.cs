/*
 * Each method sets one field on a single stored Bosch point, Bosch panel, Bosch service, LDAP
 * agent or LDAP query in KeepObjects, and reports whether the database changed it. Each method
 * first loads the object with SingleByIdAsync, then runs UpdateOneAsync on the collection narrowed
 * with OfType, filtered by the loaded object's Id. The ping methods stamp the current UTC time,
 * and the LDAP query methods store a value the caller passes in. The methods share no state and
 * can be called in any order.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using FastMember;
using MongoDB.Driver.GeoJsonObjectModel;
using Lanmerel.Keep.AwsClient;

namespace Lanmerel.Keep.DomainModel
{
    // ReSharper disable once InconsistentNaming
    public partial class Repository : IRepository
    {
        public async Task<bool> UpdatePointStatusEvenWhenNotLocked(string id, PointStatus status)
        {
            // The loaded point is used only for its Id, so the update targets the stored id rather
            // than the raw argument.
            var point = await this.SingleByIdAsync<BoschPoint>(id, "Update");

            var update = Builders<BoschPoint>.Update
                .Set(x => x.Status, status);

            // Only Status is set, so every other field of the stored point stays as it is.
            var updateResult = await KeepObjects.OfType<BoschPoint>().UpdateOneAsync(x => x.Id == point.Id,
                update);

            // MongoDB counts a write that leaves the value unchanged as not modified, so setting
            // the same status again returns false. An unacknowledged write also returns false,
            // because its count is unavailable.
            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }
        
        public async Task<bool> UpdateBoschPanelLastPingAsync(string id)
        {
            var panel = await this.SingleByIdAsync<BoschPanel>(id, "Update");

            var update = Builders<BoschPanel>.Update
                .Set(x => x.LastPing, DateTime.UtcNow);

            var updateResult = await KeepObjects.OfType<BoschPanel>().UpdateOneAsync(x => x.Id == panel.Id,
                update);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<bool> UpdateBoschServiceLastPingAsync(string id)
        {
            var service = await this.SingleByIdAsync<BoschService>(id, "Update");

            var update = Builders<BoschService>.Update
                .Set(x => x.LastPing, DateTime.UtcNow);

            var updateResult = await KeepObjects.OfType<BoschService>().UpdateOneAsync(x => x.Id == service.Id,
                update);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<bool> UpdateLdapAgentPingAsync(string id)
        {
            var service = await this.SingleByIdAsync<LdapAgent>(id, "Update");

            var update = Builders<LdapAgent>.Update
                .Set(x => x.LastPing, DateTime.UtcNow);

            var updateResult = await KeepObjects.OfType<LdapAgent>().UpdateOneAsync(x => x.Id == service.Id,
                update);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        /// <summary>
        /// Unlike the ping methods, the caller supplies the time, so a rerun with the same dateTime
        /// returns false.
        /// </summary>
        public async Task<bool> UpdateLdapQueryLastSyncTimeAsync(string id, DateTime dateTime)
        {
            var service = await this.SingleByIdAsync<LdapQuery>(id, "Update");

            var update = Builders<LdapQuery>.Update
                .Set(x => x.LastSyncTime, dateTime);

            var updateResult = await KeepObjects.OfType<LdapQuery>().UpdateOneAsync(x => x.Id == service.Id,
                update);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        /// <summary>
        /// Stored as long, as directory servers count the change marker in 64 bits.
        /// </summary>
        public async Task<bool> UpdateLdapQueryUsnChangedAsync(string id, long usnChanged)
        {
            var service = await this.SingleByIdAsync<LdapQuery>(id, "Update");

            // Passing the value already stored gives ModifiedCount 0 and so returns false. That
            // result does not mean the query is missing.
            var update = Builders<LdapQuery>.Update
                .Set(x => x.LastUsnChanged, usnChanged);

            var updateResult = await KeepObjects.OfType<LdapQuery>().UpdateOneAsync(x => x.Id == service.Id,
                update);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }
    }
}
