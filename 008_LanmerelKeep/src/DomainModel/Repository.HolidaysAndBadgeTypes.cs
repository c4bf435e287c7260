/*
 * Deletes and queries holiday, access-level and badge-type records in the shared object store.
 * Replacing a holiday is a generic replace followed by a separate write of its durations. Deleting
 * a badge type first removes its linked fields, and the images of any image fields, then removes
 * the badge type.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Database interface.
    /// </summary>
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Replaces (or inserts) the holiday, then stores its holiday durations as given and
        /// puts them on the returned current holiday.
        /// </summary>
        public async Task<Tuple<Holiday, Holiday>> ReplaceOneAsync(Holiday newHoliday)
        {
            // Item2 of the returned tuple is treated as the current holiday and is what gets the
            // durations below.
            var result = await this.ReplaceOneAsync<Holiday>(newHoliday, true);

            // Durations are written in a second update matched on the holiday's Id, so it must run
            // after the replace above.
            await KeepObjects.OfType<Holiday>().UpdateOneAsync(x => x.Id == newHoliday.Id, Builders<Holiday>.Update.Set<HolidayDuration[]>(x => x.HolidayDurations, newHoliday.HolidayDurations));
            // The returned holiday is given the same durations in memory, so the caller sees what
            // was just stored.
            result.Item2.HolidayDurations = newHoliday.HolidayDurations;

            return result;
        }

        public async Task<IEnumerable<Person>> SecureQueryForAsync(string id)
        {
            // The access level is read with "Read" permission, and its instance scope then limits
            // which people match.
            var accessLevel = await this.SingleByIdAsync<AccessLevel>(id, "Read");
            var scope = accessLevel.InstanceScopeId;

            // Matches people in that scope who carry an "AccessLevel" link to this access level,
            // again filtered for "Read".
            return await this.SecureQueryFor<Person>(x =>
                x.InstanceScopeId == scope &&
                x.ObjectLinks.Any(l => l.LinkedObjectId == accessLevel.Id
                                                && l.Relation == "AccessLevel"), "Read");
        }

        public async Task<BadgeType> DeleteAsync(string folderId, string id)
        {
            // Fetching the badge type with "Delete" permission comes before any field is removed.
            var badgeType = await this.SingleByIdAsync<BadgeType>(id, "Delete");

            //delete badge type fields
            var assemblies = await QueryFor<BadgeTypeField>().Where(x => x.ObjectLinks.Any(l => l.Relation == "BadgeType" && l.LinkedObjectId == badgeType.Id)).ToListAsync();
            foreach (var field in assemblies)
            {
                // images need further munging
                if (field is BadgeTypeImageField)
                {
                    // Image pointers of an image field are deleted before the field itself.
                    foreach (var imagePointer in (await GetImagePointersForObjectAsync(field.InFolderId.ToString(), field.Id.ToString())))
                        await DeleteImageAsync(imagePointer.InFolderId.ToString(), imagePointer.Id.ToString());
                }
                await DeleteAsync<BadgeTypeField>(field.InFolderId.ToString(), field.Id.ToString(), true);
            }
            // The badge type is deleted last, after every linked field.
            return await DeleteAsync<BadgeType>(folderId, id, false);
        }
    }
}
