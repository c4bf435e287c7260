/*
 * Builds a week-at-a-glance access report with one row per person. Reader events are first kept
 * only if their reader is in the configured in or out list, then grouped by the weekday of their
 * message time. Person documents are fetched from KeepObjects, either the selected people or all
 * Person documents. Each row gets contact fields, one cell per weekday listing that person's reads
 * in time order, per-day totals from GetTimeSpans, and a time zone taken from the controller of
 * the person's first matching event.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Reports.ReportLogic
{
    public partial class WorkWeekReportSummaryLogic : BaseReportLogic
    {
        /// <summary>
        /// Both branches build rows the same way and differ only in which Person documents the
        /// aggregation matches. Every returned row is an ExpandoObject, so its column names come
        /// from the member names assigned below.
        /// </summary>
        protected override async Task<List<object>> ConsumeDataCombined(List<BsonDocument> items)
        {
            // When set, the name column shows the person's object id and both contact columns are
            // empty strings.
            var hidePersonDetails = ReportPerams.HidePersonDetails;
            var reportData = new List<object>();
            // The two reader lists decide which events are kept, and later which label an event
            // gets. The casts assume ReportPerams holds string arrays.
            var inReaders = ((string[])ReportPerams.InReaders).ToList();
            var outReaders = ((string[])ReportPerams.OutReaders).ToList();
            // An event stays only if its OLinks id, which is the reader, is in either list. Events
            // from readers in neither list never reach any day cell or total.
            items = items.Where(w => inReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString())
            || outReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString()))
                .Select(y => y).ToList();

            // A non-empty ForPeople array limits the report to those people. An empty array falls
            // through to the branch that reports on every Person document.
            if (((string[])ReportPerams.ForPeople).Any())
            {
                // Grouping uses only DayOfWeek, so events from different weeks that fall on the
                // same weekday share one group. A weekday with no events has no key, which is why
                // each day cell below checks ContainsKey.
                var dailyResults = items.GroupBy(x => x["EventData"]["MessageTime"].AsBsonDateTime.AsDateTime.DayOfWeek).ToDictionary(y => y.Key, l => l.ToList());
                // Each ForPeople entry is parsed into an ObjectId for the $in match, so an entry
                // that is not a valid ObjectId string makes the ObjectId constructor throw before
                // any query runs. The projection keeps only the fields the row needs: id, name and
                // addresses.
                var pipeline = new[]
                {
                    new BsonDocument
                    {
                        { "$match", new BsonDocument{{"_t","Person" }, { "_id", new BsonDocument
                    {
                        { "$in", new BsonArray(((string[])ReportPerams.ForPeople).Select(x=>new BsonObjectId(new ObjectId(x)))) }
                    } }
                    } } },
                    new BsonDocument
                    {
                        { "$project",new BsonDocument { { "_id", 1 }, { "CommonName", 1 }, {"Addresses", 1 } } },
                    }
                };

                // The 60 given to QueryTimeout applies to this aggregation. The rows follow the
                // order of the documents it returns.
                var query = await this.StreamingClient.AggregateAsync(Folder, "KeepObjects", pipeline, QueryTimeout(60), false);
                foreach (var item in query)
                {
                    // A new expando per person keeps rows independent. Members are added in the
                    // order they are assigned, and that order is the column order a consumer sees
                    // when it enumerates the expando.
                    dynamic report = new ExpandoObject();

                    var objectId = item["_id"].ToString();
                    // With details hidden, the object id takes the place of the name.
                    report.CommonName = !hidePersonDetails ? item["CommonName"]?.ToString() : objectId;
                    // Takes the first address whose _t array contains "EmailAddress" and whose
                    // Type is "Work", and uses its MailTo. If no address matches, FirstOrDefault
                    // yields null and the column is null, not an empty string. Each address must
                    // have _t as an array, or AsBsonArray throws.
                    report.WorkEmail = hidePersonDetails ? string.Empty : objectId != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")
                        .Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;
                    // Same selection as the email, but for addresses tagged "Phone", reading
                    // Number.
                    report.WorkPhone = hidePersonDetails ? string.Empty : objectId != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work")
     .Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;
                    // The person filter compares the ObjectLinks id and the _id as BSON values, so
                    // the types must match as well as the contents. Matching events are sorted by
                    // time and joined with newlines, giving one line per read in the cell.
                    report.Sunday = dailyResults.ContainsKey(DayOfWeek.Sunday) ? string.Join("\n", dailyResults[DayOfWeek.Sunday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        // For example, a read at 08:15 on a reader named Front Door that appears
                        // in InReaders renders as "8:15 AM:Front Door: IN Reader" under an en-US
                        // culture. The time format depends on the current culture. A reader id
                        // found in both lists is labelled IN, because only InReaders is checked.
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Monday = dailyResults.ContainsKey(DayOfWeek.Monday) ? string.Join("\n", dailyResults[DayOfWeek.Monday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";
                    report.Tuesday = dailyResults.ContainsKey(DayOfWeek.Tuesday) ? string.Join("\n", dailyResults[DayOfWeek.Tuesday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        // Unlike the other days, this line goes through a nullable cast with a
                        // null-conditional call when it formats the time. The resulting text is
                        // the same form as on the other days.
                        return $"{((DateTime?)x["EventData"]["MessageTime"])?.ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Wednesday = dailyResults.ContainsKey(DayOfWeek.Wednesday) ? string.Join("\n", dailyResults[DayOfWeek.Wednesday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Thursday = dailyResults.ContainsKey(DayOfWeek.Thursday) ? string.Join("\n", dailyResults[DayOfWeek.Thursday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Friday = dailyResults.ContainsKey(DayOfWeek.Friday) ? string.Join("\n", dailyResults[DayOfWeek.Friday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Saturday = dailyResults.ContainsKey(DayOfWeek.Saturday) ? string.Join("\n", dailyResults[DayOfWeek.Saturday].Where(x =>
                        x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                        .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                        .Select(x =>
                        {
                            return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                        })) : "";

                    // GetTimeSpans receives the whole weekday grouping and the person's _id. Its
                    // result is indexed here for every weekday, so it must contain all seven keys
                    // or the indexer throws.
                    var timeSpans = GetTimeSpans(dailyResults, item["_id"]);
                    report.SundayTotal = timeSpans[DayOfWeek.Sunday].ToString();
                    report.MondayTotal = timeSpans[DayOfWeek.Monday].ToString();
                    report.TuesdayTotal = timeSpans[DayOfWeek.Tuesday].ToString();
                    report.WednesdayTotal = timeSpans[DayOfWeek.Wednesday].ToString();
                    report.ThursdayTotal = timeSpans[DayOfWeek.Thursday].ToString();
                    report.FridayTotal = timeSpans[DayOfWeek.Friday].ToString();
                    report.SaturdayTotal = timeSpans[DayOfWeek.Saturday].ToString();

                    // The controller is looked up across all weekday groups. A person with no hit
                    // on any day gets an empty linked id, and so an empty time zone.
                    var controllerEvent = dailyResults.Values.SelectMany(v => v).FirstOrDefault(x => x["ObjectLinks"]["LinkedObjectId"].ToString() == item["_id"].ToString());
                    // Uses the first entry of the event's Controller array. Unlike the day cells,
                    // this lookup compares the string forms of the ids.
                    var linkedId = (controllerEvent != null) ? controllerEvent["Controller"][0]["LinkedObjectId"].ToString() : "";

                    // ControllerTimeZones is keyed by the controller id string. When the id is not
                    // a key, the zone string passed on is empty.
                    var controllerTimeZone = (ControllerTimeZones.TryGetValue(linkedId, out var timeZone)) ? timeZone.ToString() : "";

                    report.ControllerTimeZone = GetControllerTimeZoneAsync(controllerTimeZone);

                    // Each person returned by the query gets a row, even with no events, in which
                    // case all seven day cells are empty strings.
                    reportData.Add(report);
                }
                // Returning here means the else branch never runs for a filtered report.
                return reportData;
            }
            else
            {
                // Same weekday grouping as the filtered branch, built from the same
                // reader-filtered items.
                var dailyResults = items.GroupBy(x => x["EventData"]["MessageTime"].AsBsonDateTime.AsDateTime.DayOfWeek).ToDictionary(y => y.Key, l => l.ToList());
                
                // With no people selected, the match keeps only the type test, so every Person
                // document in KeepObjects gets a row. The size of the report grows with the number
                // of people, not with the number of events.
                var pipeline = new[]
                {
                    new BsonDocument
                    {
                        { "$match", new BsonDocument{{"_t","Person" } } },
                    },

                    new BsonDocument
                    {
                        { "$project",new BsonDocument { { "_id", 1 }, { "CommonName", 1 }, {"Addresses", 1 } } },
                    }
                };

                // Same collection, timeout and projection as the filtered branch. Only the match
                // stage differs.
                var query = await this.StreamingClient.AggregateAsync(Folder, "KeepObjects", pipeline, QueryTimeout(60), false);

                foreach (var item in query)
                {
                    dynamic report = new ExpandoObject();

                    var objectId = item["_id"].ToString();
                    // Name and contact columns follow the same rules as in the filtered branch,
                    // including the null result when no work email or phone exists.
                    report.CommonName = !hidePersonDetails ? item["CommonName"]?.ToString() : objectId;
                    report.WorkEmail = hidePersonDetails ? string.Empty : objectId != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")
                        .Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;
                    report.WorkPhone = hidePersonDetails ? string.Empty : objectId != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work")
     .Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;
                    // Each weekday cell is built exactly as in the filtered branch: the person's
                    // events for that day, sorted by time, one labelled line per read.
                    report.Sunday = dailyResults.ContainsKey(DayOfWeek.Sunday) ? string.Join("\n", dailyResults[DayOfWeek.Sunday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Monday = dailyResults.ContainsKey(DayOfWeek.Monday) ? string.Join("\n", dailyResults[DayOfWeek.Monday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Tuesday = dailyResults.ContainsKey(DayOfWeek.Tuesday) ? string.Join("\n", dailyResults[DayOfWeek.Tuesday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        // This line also uses the nullable time cast that the filtered branch's
                        // Tuesday cell uses.
                        return $"{((DateTime?)x["EventData"]["MessageTime"])?.ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Wednesday = dailyResults.ContainsKey(DayOfWeek.Wednesday) ? string.Join("\n", dailyResults[DayOfWeek.Wednesday].Where(x =>
                   x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                   .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                   .Select(x =>
                   {
                       return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                   })) : "";

                    report.Thursday = dailyResults.ContainsKey(DayOfWeek.Thursday) ? string.Join("\n", dailyResults[DayOfWeek.Thursday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Friday = dailyResults.ContainsKey(DayOfWeek.Friday) ? string.Join("\n", dailyResults[DayOfWeek.Friday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    report.Saturday = dailyResults.ContainsKey(DayOfWeek.Saturday) ? string.Join("\n", dailyResults[DayOfWeek.Saturday].Where(x =>
                    x["ObjectLinks"]["LinkedObjectId"] == item["_id"])
                    .OrderBy(z => (DateTime)z["EventData"]["MessageTime"])
                    .Select(x =>
                    {
                        return $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader")}";
                    })) : "";

                    // The totals rely on GetTimeSpans returning a value for every weekday, as in
                    // the filtered branch.
                    var timeSpans = GetTimeSpans(dailyResults, item["_id"]);
                    report.SundayTotal = timeSpans[DayOfWeek.Sunday].ToString();
                    report.MondayTotal = timeSpans[DayOfWeek.Monday].ToString();
                    report.TuesdayTotal = timeSpans[DayOfWeek.Tuesday].ToString();
                    report.WednesdayTotal = timeSpans[DayOfWeek.Wednesday].ToString();
                    report.ThursdayTotal = timeSpans[DayOfWeek.Thursday].ToString();
                    report.FridayTotal = timeSpans[DayOfWeek.Friday].ToString();
                    report.SaturdayTotal = timeSpans[DayOfWeek.Saturday].ToString();

                    // As in the filtered branch, a person with no matching event on any day gets
                    // an empty controller id.
                    var controllerEvent = dailyResults.Values.SelectMany(v => v).FirstOrDefault(x => x["ObjectLinks"]["LinkedObjectId"].ToString() == item["_id"].ToString());
                    var linkedId = (controllerEvent != null) ? controllerEvent["Controller"][0]["LinkedObjectId"].ToString() : "";

                    // The same ControllerTimeZones lookup as in the filtered branch, so a missing
                    // key yields an empty zone string.
                    var controllerTimeZone = (ControllerTimeZones.TryGetValue(linkedId, out var timeZone)) ? timeZone.ToString() : "";

                    report.ControllerTimeZone = GetControllerTimeZoneAsync(controllerTimeZone);

                    reportData.Add(report);
                }
                // The list holds one expando per Person document, in query order.
                return reportData;
            }
            
        }
    }
}
