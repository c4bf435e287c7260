/*
 * Updates Engage gateway and reader documents in the KeepObjects collection: it stamps a gateway's
 * last ping with the current UTC time, and replaces one reader schedule-duration slot while
 * returning the reader before and after.
 */
using System;
using System.Threading.Tasks;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel {

    public partial class Repository : IRepository
    {
        public async Task<bool> UpdateEngageIpGatewayLastCommunicationAsync(string id)
        {
            var x = await SingleByIdAsync<EngageIpGateway>(id, "Update");

            var res = await KeepObjects
                .OfType<EngageIpGateway>()
                .UpdateOneAsync(z => z.Id == x.Id, Builders<EngageIpGateway>.Update.Set(y => y.LastPing, DateTime.UtcNow));

            // True only when the write was acknowledged and exactly one document changed.
            return res.IsModifiedCountAvailable && res.ModifiedCount == 1;
        }

        public async Task<Tuple<EngageReader, EngageReader>> UpdateReaderScheduleDurationByIndexAsync(string id, int index, EngageScheduleDuration duration)
        {
            // Allows the 16 slots 0 through 15, so index 16 throws before any database call.
            if (index < 0 || index > 15)
            {
                throw new ArgumentOutOfRangeException("index", "Value must be between 0 and 15");
            }

            var previous = await SingleByIdAsync<EngageReader>(id, "Update");

            var filter = Builders<EngageReader>.Filter.Eq(x => x.Id, previous.Id);

            var updateDefinition = Builders<EngageReader>.Update.Set(x => x.ScheduleDurations[index], duration);

            await KeepObjects.OfType<EngageReader>().UpdateOneAsync(filter, updateDefinition);

            // The second item comes from a separate re-read of the stored reader.
            return Tuple.Create(previous, await KeepObjects.OfType<EngageReader>().Find(filter).SingleAsync());
        }
    }
}
