using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;

using System.Linq;
using System.Runtime.CompilerServices;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Get all of the attendees that would have access to a specific controller.
        /// </summary>
        /// <param name="id">The controller id.</param>
        /// <returns>An async task with an enumerable of attendees.</returns>
        public async Task<IEnumerable<Attendee>> GetAttendeesWithControllerAccessAsync(string id)
        {
            // Every step passes "Read", so the result only reflects records the caller is
            // permitted to read.
            var controller = await SingleByIdAsync<Controller>(id, "Read");
            // Reader ids are collected first because the access-level query can only match on
            // ReaderId; a reader counts only when its link to this controller carries the
            // "Controller" relation.
            var readers = (await SecureQueryFor<DorveviaReader>(x => x.ObjectLinks.Any(link => link.LinkedObjectId == controller.Id && link.Relation == "Controller"), "Read")).Select(x => x.Id).ToList();
            // An access level qualifies if any reader appears in either its door entries or its
            // elevator entries.
            var accessLevels = (await SecureQueryFor<AccessLevel>(x => x.AccessLevelEntries.Any(entry => readers.Contains(entry.ReaderId)) || x.ElevatorAccessLevelEntries.Any(entry => readers.Contains(entry.ReaderId)), "Read")).Select(x => x.Id).ToList();
            // Only attendees whose card expiry lies after the current UTC time are returned;
            // people in the next method get no card check. An empty access-level list matches no
            // attendee.
            var attendees = (await SecureQueryFor<Attendee>(x => x.Card.ExpiresOn > DateTime.UtcNow && x.ObjectLinks.Any(link => accessLevels.Contains(link.LinkedObjectId) && link.Relation == "AccessLevel"), "Read")).ToList();

            return attendees;
        }

        /// <summary>
        /// Get all of the people that would have access to a specific controller.
        /// </summary>
        /// <param name="id">The controller id.</param>
        /// <returns>An async task with an enumerable of people.</returns>
        public async Task<IEnumerable<Person>> GetPeopleWithControllerAccessAsync(string id)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Read");
            var readers = (await SecureQueryFor<DorveviaReader>(x => x.ObjectLinks.Any(link => link.LinkedObjectId == controller.Id && link.Relation == "Controller"), "Read")).Select(x => x.Id).ToList();
            var accessLevels = (await SecureQueryFor<AccessLevel>(x => x.AccessLevelEntries.Any(entry => readers.Contains(entry.ReaderId)) || x.ElevatorAccessLevelEntries.Any(entry => readers.Contains(entry.ReaderId)), "Read")).Select(x => x.Id).ToList();
            // Holding a linked access level is enough here, with no expiry filter.
            var people = (await SecureQueryFor<Person>(x => x.ObjectLinks.Any(link => accessLevels.Contains(link.LinkedObjectId) && link.Relation == "AccessLevel"), "Read")).ToList();

            return people;
        }
    }
}
