using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository
    {
        /// <summary>
        /// Sets one of the sixteen auto-unlock schedule slots on a reader and returns the reader as
        /// it was before and after the write.
        /// </summary>
        public async Task<Tuple<EngageReader, EngageReader>> UpdateAutoUnlockScheduleAsync(string id, int index, AutoUnlockSchedule schedule)
        {
            // Slots are zero-based, so sixteen schedules means indices 0 to 15; anything else
            // would address a position outside the schedule array.
            if (index < 0 || index > 15)
            {
                throw new ArgumentOutOfRangeException("index", "Value must be between 0 and 15");
            }

            // Loading first checks that the reader exists and the caller may update it, and keeps
            // the prior state for the returned pair.
            var previousReader = await SingleByIdAsync<EngageReader>(id, "Update");

            var filter = Builders<EngageReader>.Filter.Eq(x => x.Id, previousReader.Id);
            // The stored schedules padded to 16 slots (a reader with none starts from 16 empty
            // ones), with the one slot replaced; the other fifteen keep their stored values.
            var schedules = (previousReader.AutoUnlockSchedules ?? new AutoUnlockSchedule[16]).Concat(new AutoUnlockSchedule[16]).Take(16).ToArray();
            schedules[index] = schedule;
            var update = Builders<EngageReader>.Update.Set(x => x.AutoUnlockSchedules, schedules);

            await KeepObjects.OfType<EngageReader>().UpdateOneAsync(filter, update);

            // Reads back after the write so the second item reflects what the database now holds.
            var updatedReader = await KeepObjects.OfType<EngageReader>().Find(filter).SingleAsync();

            return Tuple.Create(previousReader, updatedReader);
        }

        /// <summary>
        /// Updates the EngageIpGateway status.
        /// </summary>
        /// <param name="id"> The gateway's id. </param>
        /// <param name="status"> New status of gateway.</param>
        /// <returns> Whether or not the update was applied. </returns>
        public async Task<bool> UpdateEngageIpGatewayStatus(string id, EngageIpGatewayStatus status)
        {
            var gateway = await SingleByIdAsync<EngageIpGateway>(id, "Update");

            var update = Builders<EngageIpGateway>.Update.Set(x => x.Status, status);
            var result = await KeepObjects.OfType<EngageIpGateway>().UpdateOneAsync(x => x.Id == gateway.Id, update);

            // False when the value already matched, because an update that changes nothing reports
            // a modified count of zero.
            return result.IsModifiedCountAvailable && result.ModifiedCount == 1;
        }

        /// <summary>
        /// Updates the EngageReader+ linkId.
        /// </summary>
        /// <param name="id"> The reader's id. </param>
        /// <param name="linkId">The reader's linkId.</param>
        /// <returns> Whether or not the update was applied. </returns>
        public async Task<bool> UpdateEngageReaderLinkId(string id, string linkId)
        {
            var reader = await SingleByIdAsync<EngageReader>(id, "Update");

            var update = Builders<EngageReader>.Update.Set(x => x.LinkId, linkId);
            var result = await KeepObjects.OfType<EngageReader>().UpdateOneAsync(x => x.Id == reader.Id, update);

            return result.IsModifiedCountAvailable && result.ModifiedCount == 1;
        }

        /// <summary>
        /// Updates the EngageReader+ status.
        /// </summary>
        /// <param name="id"> The reader's id. </param>
        /// <param name="status">The reader's new status.</param>
        /// <returns> Whether or not the update was applied. </returns>
        public async Task<bool> UpdateEngageReaderStatus(string id, EngageReaderStatus status)
        {
            var reader = await SingleByIdAsync<EngageReader>(id, "Update");

            var update = Builders<EngageReader>.Update.Set(x => x.Status, status);
            var result = await KeepObjects.OfType<EngageReader>().UpdateOneAsync(x => x.Id == reader.Id, update);

            return result.IsModifiedCountAvailable && result.ModifiedCount == 1;
        }
    }
}
