/*
 * Edits links and monikers on objects held in the shared KeepObjects collection. One method
 * removes a local area's InArea links from persons in the area's instance scope and reports how
 * many persons changed. Two methods work on holiday days that link to a master holiday: one
 * detaches them, and the other copies the master's name, day and duration onto them and publishes
 * a modification event for each. The last method adds a namespace and nickname moniker to an
 * object and rejects duplicates twice, once before the write and again from the database's
 * duplicate-key error.
 */
using System;
using System.IdentityModel.Tokens;
using System.Security.Claims;
using System.Configuration;
using System.Linq;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using Serilog;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi;
using FastMember;
using System.IO;
using Nito.AsyncEx;
using Microsoft.AspNet.SignalR;
using Flurl.Http;
using MimeKit;

using static System.DateTime;
using static System.DateTimeKind;
using static System.Environment;
using static System.Environment.SpecialFolder;
using static System.Guid;
using static System.IO.Path;
using static System.StringComparison;
using static System.Int32;
using static Lanmerel.Keep.DomainModel.ExtensionMethods;
using static Lanmerel.Keep.DomainModel.KeepExceptionMessages;
using static Newtonsoft.Json.JsonConvert;
using static Newtonsoft.Json.Formatting;
using static Newtonsoft.Json.DateTimeZoneHandling;
using static Serilog.Log;
using static MongoDB.Bson.BsonValue;
using static MongoDB.Driver.Builders<Lanmerel.Keep.DomainModel.KeepObject>;
using static MongoDB.Driver.Builders<Lanmerel.Keep.DomainModel.Person>;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        public async Task<Tuple<LocalArea, long>> ChangeLocationOfAreaAsync(string id, string newLocationFolderId)
        {
            // The loaded area's InstanceScopeId and Id are the only values the filter and the pull
            // below take from it.
            var area = await this.SingleByIdAsync<LocalArea>(id, "Update").ConfigureAwait(false);
            // ElemMatch requires the relation and the linked id to match on the same link element,
            // so a person with an InArea link elsewhere and a different link to this area is not
            // selected.
            var filter = Builders<Person>.Filter.And(
                Builders<Person>.Filter.Eq(x => x.InstanceScopeId, area.InstanceScopeId),
                Builders<Person>.Filter.ElemMatch(x => x.ObjectLinks,
                    Builders<ObjectLink>.Filter.And(
                        Builders<ObjectLink>.Filter.Eq(l => l.Relation, "InArea"),
                        Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, area.Id))));

            // PullFilter removes every matching link from each selected person's array and leaves
            // all other links in place.
            var result = await Repository.KeepObjects.OfType<Person>().UpdateManyAsync(
                filter,
                Builders<Person>.Update.PullFilter(
                    x => x.ObjectLinks,
                    l => l.LinkedObjectId == area.Id && l.Relation == "InArea")).ConfigureAwait(false);

            // ModifiedCount is only available for acknowledged writes, so the count falls back to
            // 0 otherwise; for example, three persons stripped of the link gives (area, 3).
            return Tuple.Create(area, result.IsModifiedCountAvailable ? result.ModifiedCount : 0);
        }

        public async Task SetMasterHolidayAsync(HolidayDay masterHoliday)
        {
            // Every holiday day whose _t discriminator is HolidayDay and that links to the master
            // gets IsMaster set to false and loses that link. Afterwards no such day points at
            // this master.
            await Repository.KeepObjects.OfType<HolidayDay>().UpdateManyAsync(
                Builders<HolidayDay>.Filter.And(
                    Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                    Builders<HolidayDay>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                        Builders<ObjectLink>.Filter.Eq(x => x.Relation, "MasterHolidayDay"),
                        Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, masterHoliday.Id)))),

                    Builders<HolidayDay>.Update.Set(x => x.IsMaster, false).
                        PullFilter(x => x.ObjectLinks, l =>
                            l.LinkedObjectId == masterHoliday.Id && l.Relation == "MasterHolidayDay"))
                            .ConfigureAwait(false);
        }

        public async Task UpdateSuccessorHolidaysAsync(HolidayDay masterHoliday)
        {
            // This filter is the same one used in SetMasterHolidayAsync, so it selects the days
            // that still link to the master.
            var cursor = await KeepObjects.OfType<HolidayDay>().Find(
                Builders<HolidayDay>.Filter.And(
                    Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                    Builders<HolidayDay>.Filter.ElemMatch(
                        x => x.ObjectLinks,
                        Builders<ObjectLink>.Filter.And(
                            Builders<ObjectLink>.Filter.Eq(x => x.Relation, "MasterHolidayDay"),
                            Builders<ObjectLink>.Filter.Eq(x => x.LinkedObjectId, masterHoliday.Id))))).ToCursorAsync().ConfigureAwait(false);

            // ToEnumerable walks the cursor synchronously, and each day is updated, reread and
            // published before the next one.
            foreach (var item in cursor.ToEnumerable())
            {
                // The before snapshot comes from the document as read, before the update runs, so
                // it holds the old values. When MapTo is null, the raw entity is used.
                var toUpdate = MapTo == null ? item : MapTo(item);
                // Only the name, day and duration are copied; every other field of the successor
                // day keeps its value.
                await KeepObjects.OfType<HolidayDay>().UpdateOneAsync(
                    x => x.Id == item.Id,
                    Builders<HolidayDay>.Update.
                        Set(x => x.CommonName, masterHoliday.CommonName).
                        Set(x => x.DayOfHoliday, masterHoliday.DayOfHoliday).
                        Set(x => x.ForDays, masterHoliday.ForDays)
                    ).ConfigureAwait(false);

                // Rereading the day makes the After snapshot reflect what was actually stored, not
                // the values that were sent.
                var updated = await KeepObjects.OfType<HolidayDay>().Find(x => x.Id == item.Id).SingleOrDefaultAsync().ConfigureAwait(false);
                var updatedMapToType = MapTo == null ? updated : MapTo(updated);

                // The event goes to the day's own folder as an ObjectMod PUT by the current user,
                // and its links tie it to both the day and that user.
                await PublishEventAsync(
                    item.InFolderId.ToString(),
                    "KeepApi",
                    new Moniker() { Nickname = "ObjectMod", Namespace = "KeepApiEvents" },
                    UtcNow,
                    clientDeviceId: null,
                    eventData: new
                    {
                        Uri = string.Empty,
                        ObjectName = item.CommonName,
                        Method = "PUT",
                        RemoteAddr = string.Empty,
                        ObjectId = item.Id.ToString(),
                        Monikers = new string[] { item.GetType().Name },
                        Actor = new
                        {
                            Name = CurrentUser.CommonName,
                            Id = CurrentUser.Id.ToString(),
                            Type = "User"
                        },
                        Before = toUpdate,
                        After = updatedMapToType
                    }.ToBsonDocument(),
                    bypassPermissions: true,
                    bypassPush: false,
                    objectLinks: new[]
                    {
                        item.AsObjectLink(item.GetType().Name),
                        CurrentUser.AsObjectLink("User")
                    }).ConfigureAwait(false);
            }
        }
        public async Task AddMonikerAsync(Moniker moniker, string id)
        {
            // Empty strings are rejected the same way as null, so both parts must hold text.
            if (string.IsNullOrEmpty(moniker.Namespace) || string.IsNullOrEmpty(moniker.Nickname))
            {
                throw new KeepException(ValueCannotBeNull, @"Must supply both namespace and nickname when adding a moniker");
            }

            var item = await SingleByIdAsync<KeepObject>(id, "Update").ConfigureAwait(false);

            // String equality here is ordinal and case-sensitive, so "Ns.Nick" and "ns.Nick" count
            // as different monikers.
            if (item.Monikers.Any(m => m.Namespace == moniker.Namespace && m.Nickname == moniker.Nickname))
            {
                throw new KeepException(CannotInsertDuplicateMoniker);
            }

            // AddToSet alone would silently skip an equal moniker; the check above is what turns
            // that case into an exception.
            var update = Builders<KeepObject>.Update.AddToSet(x => x.Monikers, moniker);
            var filter = Builders<KeepObject>.Filter.Eq(x => x.Id, item.Id);

            try
            {
                await KeepObjects.UpdateOneAsync(filter, update).ConfigureAwait(false);
            }
            catch (MongoWriteException ex)
            {
                // A duplicate-key write error is reported as an in-use moniker; for example,
                // namespace Ns and nickname Nick gives the message "Ns.Nick is in use".
                if (ex.WriteError?.Category == ServerErrorCategory.DuplicateKey)
                {
                    throw new KeepException(CannotInsertDuplicateMoniker, $"{moniker.Namespace}.{moniker.Nickname} is in use");
                }

                // Any other write error is rethrown unchanged, keeping its original stack trace.
                throw;
            }
        }
    }
}
