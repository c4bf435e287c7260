/*
 * Builds one anonymous row per schedule item for a work-week report, using MongoDB lookups. Items
 * are grouped by their Number field into days of the week, and each item's first Controller link
 * is resolved to an access group in the AccessGroups collection. That group's inbound and outbound
 * readers select matching UnlockSchedules documents. These feed the shared helpers that format the
 * schedule text and day labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;

namespace Reports.ReportLogic
{
    public partial class WorkWeekReportLogic : BaseReportLogic
    {
        public async Task<List<object>> CreateDayWorkWeekDataObjects(List<BsonDocument> items)
        {
            // Only the first seven Number groups are kept, each keyed by the number cast to
            // DayOfWeek and holding every item's first Controller LinkedObjectId.
            var weekSchedule = items?.GroupBy((z) => z["Number"]).Take(7).Select((x) => new { number = (DayOfWeek)(int)x.Key, ids = x.Select((w) => ((BsonDocument)w)["Controller"][0]["LinkedObjectId"]).ToList() }).ToDictionary((z) => z.number, (z) => z.ids.ToList());

            // Null ids are dropped before the Mongo query; each remaining id must parse as an
            // ObjectId at the next step.
            var allIds = weekSchedule.Values.SelectMany((z) => z).Where((z) => z != null).Select((z) => z.ToString()).ToList();

            var accessGroupsCollection = Mongo.Client.GetDatabase(AcsDatabase).GetCollection<BsonDocument>("AccessGroups");
            var accessGroupsWhere = new BsonDocument("_id", new BsonDocument("$in", new BsonArray(allIds.Select((x) => new ObjectId(x)))));
            var accessGroups = (await accessGroupsCollection.FindAsync<BsonDocument>(accessGroupsWhere)).ToList();

            // This projection is deferred, so GetItemsConnectedToReaders reruns each time the
            // inner loop enumerates it.
            var readerDoors = accessGroups.Select((x) => new { ID = (ObjectId)x["_id"], Inbound = GetItemsConnectedToReaders((x["Inbound"] as BsonArray).Select((z) => z["LinkedObjectId"].ToString()).ToList()), Outbound = GetItemsConnectedToReaders((x["Outbound"] as BsonArray).Select((z) => z["LinkedObjectId"].ToString()).ToList()) });

            List<object> days = new List<object>();
            foreach (var key in weekSchedule.Keys)
            {
                foreach (var item in items.Where((z) => (int)(z["Number"]) == (int)(key)))
                {
                    List<string> inReaders = new List<string>();
                    List<string> outReaders = new List<string>();
                    // Keeps only the access group whose _id equals this item's controller link, so
                    // readers come from that one group.
                    foreach (var subItem in readerDoors.Where((z) => (allIds.Contains(item["Controller"][0]["LinkedObjectId"].ToString()) && item["Controller"][0]["LinkedObjectId"].ToString() == z.ID.ToString())))
                    {
                        inReaders.AddRange(subItem.Inbound);
                        outReaders.AddRange(subItem.Outbound);
                    }

                    var doorSchedulesWhere = new BsonDocument("OLinks.LinkedObjectId", new BsonDocument("$in", new BsonArray(inReaders.Concat(outReaders).Select((x) => new ObjectId(x)))));
                    // The query matches on OLinks.LinkedObjectId, then the results are filtered
                    // again in memory against the reader ids.
                    var doorSchedules = (await Mongo.Client.GetDatabase(AcsDatabase).GetCollection<BsonDocument>("UnlockSchedules").FindAsync(doorSchedulesWhere)).ToList().Where((w) => inReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString()) || outReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString()));

                    // The day key is formatted and split on 'v', with empty pieces removed; for
                    // example, Monday gives "Mondayv" and then ["Monday"].
                    var days_ = $"{key}v".Split('v').Where((x) => !string.IsNullOrEmpty(x)).ToList();
                    // Week times are computed on a separate task and combined with the item's
                    // Schedule and the door schedules; the grouped text is split on 'v' into
                    // separate schedule strings.
                    var schedules = $"{GroupCreator(SchedulesString(item["Schedule"].ToString(), doorSchedules, await Task.Factory.StartNew(()=>CreateWeekTimes(Mongo, days_, digital: (bool)item["Digital"], seperator: ", "))), SyntaxEngine.CreateAndKeyword)}".Split('v').Where((x) => !string.IsNullOrEmpty(x)).ToList();

                    // When there is exactly one day, the Day fields are filled and the Days fields
                    // stay empty; with several days, the reverse holds.
                    days.Add(new
                    {
                        Day = days_.Count == 1 ? GetDayAbbreviation((DayOfWeek)(int)key) : "",
                        AbbreviatedDay = days_.Count == 1 ? GetDayAbbreviation((DayOfWeek)(int)key, 3, true) : "",
                        SchedulesCount = schedules.Count,
                        Schedule = schedules.FirstOrDefault(),
                        Days = days_.Count == 1 ? "" : string.Join(",", days_.Select((x) => GetDayAbbreviation((DayOfWeek)int.Parse(x)))),
                        AbbreviatedDays = days_.Count == 1 ? "" : string.Join(",", days_.Select((x) => GetDayAbbreviation((DayOfWeek)int.Parse(x), 3)))
                    });
                }
            }

            return days;
        }
    }
}
