using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Query for People that are linked to an access level containing a reader of the Controller with the given Id
        /// and that hold at least one card that has not expired.
        /// </summary>
        /// <param name="id">Maps to ControllerId</param>
        /// <returns></returns>
        public async Task<IEnumerable<Person>> FindByControllerId(string id)
        {
            var personController = await SingleByIdAsync<Controller>(id, "Read");

            // Readers are matched by a link to the controller whose relation is named after the
            // Controller type.
            IEnumerable<DorveviaReader> readers = await SecureQueryFor<DorveviaReader>(x =>
                               x.ObjectLinks.Any(
                                           link =>
                                               link.LinkedObjectId == personController.Id &&
                                               link.Relation == nameof(Controller)), "Read");
            // Only the ids are kept so the next query can test entry reader ids against a plain
            // list; if the controller has no readers, this list is empty and the queries below
            // find no one.
            var readerList = readers.Select(x => x.Id).ToList();

            //NOTE must have the list of accessLevels
            //NOTE this only tells me of readers linked to an access level
            IEnumerable<AccessLevel> accessLevels = await SecureQueryFor<AccessLevel>(
                                                            x => 
                                                            x.AccessLevelEntries.Any(entry => readerList.Contains(entry.ReaderId))
                                                            || x.ElevatorAccessLevelEntries.Any(entry => readerList.Contains(entry.ReaderId)), "Read");

            var accessLevelList = accessLevels.Select(x => x.Id).ToList();

            // A person qualifies only with a link to one of the access levels found above and at
            // least one card whose ExpiresOn is still later than the current UTC time; a card
            // expiring exactly now does not count.
            return await SecureQueryFor<Person>(
                x => x.ObjectLinks.Any(
                            //NOTE must check for people's links to access levels
                            link =>
                                accessLevelList.Contains(link.LinkedObjectId) 
                                && link.Relation == nameof(AccessLevel))
                            //NOTE I'm verifying that the person holds a card that isn't expired
                            && x.CardAssignments.Any(card => DateTime.UtcNow < card.ExpiresOn)
                    ,"Read");
        }

        public async Task<Schedule> DeleteSchedule(string folderId, string id)
        {
            var schedule = await SetDeletedFlagAsync<Schedule>(folderId, id, true);

            //remove from all access levels
            await this.RemoveAllLinkedObjectAsync(schedule.Id);

            // Delete flagging and link removal do not touch the embedded entries, so every access
            // level that still has an entry for this schedule has its matching entries pulled
            // here; the ElemMatch filter limits the write to access levels that reference it.
            await Repository.Database.GetCollection<AccessLevel>(KeepObjectsCollectionName)
                .UpdateManyAsync(Builders<AccessLevel>.Filter.ElemMatch(x => x.AccessLevelEntries,
                                     Builders<AccessLevelEntry>.Filter.Eq(l => l.ScheduleId, id.AsObjectId())),
                                 Builders<AccessLevel>.Update.PullFilter(x => x.AccessLevelEntries, l => l.ScheduleId == id.AsObjectId()));
            return schedule;
        }

        /// <summary>
        /// Replaces the schedule and updates its schedule durations.
        /// </summary>
        /// <param name="newSchedule"></param>
        /// <returns></returns>
        public async Task<Tuple<Schedule, Schedule>> Replace(Schedule newSchedule)
        {
            var tup = await ReplaceOneAsync(newSchedule, true);
            // ReplaceOneAsync is followed by an explicit Set of the durations, and the returned
            // Item2 is given the same durations so the caller sees what was written.
            await Repository.KeepObjects.OfType<Schedule>()
                .UpdateOneAsync(x => x.Id == newSchedule.Id, Builders<Schedule>.Update.Set(x => x.ScheduleDurations, newSchedule.ScheduleDurations));
            tup.Item2.ScheduleDurations = newSchedule.ScheduleDurations;
            return tup;
        }

        public async Task<Tuple<Holiday, Holiday>> Replace(Holiday newHoliday)
        {
            var tup = await ReplaceOneAsync(newHoliday);
            // The holiday days are written and copied onto Item2 in the same way as the schedule
            // durations.
            await Repository.KeepObjects.OfType<Holiday>()
                .UpdateOneAsync(x => x.Id == newHoliday.Id, Builders<Holiday>.Update.Set(x => x.HolidayDurations, newHoliday.HolidayDurations));
            tup.Item2.HolidayDurations = newHoliday.HolidayDurations;
            return tup;
        }
    }
}
