/*
 * Builds time-attendance report rows by pairing each person record with each week of the requested
 * period. Person documents are streamed from an aggregation over KeepObjects, limited to the
 * listed ids when ForPeople has any. For each person and week, the already-loaded event items are
 * filtered to that week, grouped by weekday and passed to GetTimeSpans, whose per-day results fill
 * the row's day columns. Each row is an ExpandoObject that also holds the name, work email and
 * phone, a week label and a controller time zone looked up through ControllerTimeZones. Only the
 * all-people path caps the result, at 10000 rows.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;

namespace Reports.ReportLogic
{
    public partial class TimeAttendenceReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Returns one row per person per week, in cursor order and then week order, so 4 people
        /// over a 3-week period give 12 rows. The items list is scanned in memory for every
        /// person-week pair, and the person id goes to GetTimeSpans rather than being used to
        /// narrow items here.
        /// </summary>
        protected override async Task<List<object>> ConsumeDataCombined(List<BsonDocument> items)
        {
            //Find period definitions
            var hidePersonDetails = ReportPerams.HidePersonDetails;
            var inReaders = ((string[])ReportPerams.InReaders).ToList();
            var outReaders = ((string[])ReportPerams.OutReaders).ToList();
            // EventStart anchors every week: week x starts exactly 7x days after it and keeps its
            // time of day.
            var day = (DateTime)ReportPerams.EventStart;
            var end = (DateTime)ReportPerams.EventEnd;

            var diff = end - day;
            // The chosen period holds one week for every 7 days it spans, a part week counting as
            // one: EventEnd is the last second of the last day, so Sun 25 Oct - Sat 12 Dec gives
            // 7 weeks. Abs keeps the count positive when EventEnd is before EventStart.
            var weeky = (int)Math.Ceiling(Math.Abs(diff.TotalDays) / 7);
            // This is a deferred query, so it is enumerated again for each person and yields the
            // same weeks each time. WeekEnd only feeds the label, while event filtering uses
            // WeekStart plus 7 days as an exclusive end. For a start at 00:00 on day 1 and weeky
            // 2, events fall into day 1 to 7 and day 8 to 14.
            var weeks = Enumerable.Range(0, weeky).Select(x => new { WeekStart = day.AddDays(x * 7), WeekEnd = day.AddDays(x * 7 + 6) });

            List<object> reportData = new();

            // An empty ForPeople array selects the all-people path below.
            if (((string[])ReportPerams.ForPeople).Any())
            {
                #region A list of people was supplied

                // The pipeline has two stages: match Person documents whose _id is among the
                // requested ids, then keep only the three fields a row needs. Each requested id
                // string must parse as an ObjectId, or building the pipeline throws.
                var people = new BsonDocument[]
                    {
                        new ()
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    { "_t", "Person" },
                                    {
                                        "_id", new BsonDocument
                                        {
                                            {
                                                "$in", new BsonArray(
                                                    ((string[])ReportPerams.ForPeople).Select(x =>
                                                        new BsonObjectId(new ObjectId(x))))
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new ()
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    { "_id", 1 },
                                    { "CommonName", 1 },
                                    { "Addresses", 1 }
                                }
                            }
                        }
                    };


                // The enumerator is disposed when this branch ends, and people are read one at a
                // time as MoveNext advances it.
                using var cursorPeople = (await StreamingClient.AggregateAsync(Folder, "KeepObjects", people, QueryTimeout(60), false)).GetEnumerator();
                while (cursorPeople.MoveNext())
                {
                    var item = cursorPeople.Current;

                    foreach (var week in weeks)
                    {
                        // Groups the week's own events by the weekday of their MessageTime. Events on
                        // Sunday are left out, so Sunday never becomes a key here.
                        var groupByWeekday = items.Where(x => ((DateTime)x["EventData"]["MessageTime"].AsBsonDateTime).DayOfWeek != DayOfWeek.Sunday && (DateTime)x["EventData"]["MessageTime"].AsBsonDateTime >= week.WeekStart && (DateTime)x["EventData"]["MessageTime"].AsBsonDateTime < week.WeekStart.AddDays(7)).GroupBy(x => ((DateTime)x["EventData"]["MessageTime"].AsBsonDateTime).DayOfWeek).ToDictionary(y => y.Key, l => l.ToList());

                        dynamic expandoObj = new ExpandoObject();
                        // This _id text is shown in place of the name when person details are
                        // hidden.
                        var personId = item["_id"].ToString();

                        expandoObj.CommonName = hidePersonDetails ? personId : item["CommonName"]?.ToString();
                        //Additional data if not hiding person details
                        expandoObj.WorkEmail = hidePersonDetails ? string.Empty : personId != null ? item["Addresses"].AsBsonArray.Where(y => (y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")).Select(z => z["MailTo"])?.FirstOrDefault()?.ToString() : string.Empty;
                        // Uses the same selection as the email, but with the Phone type and its
                        // Number field.
                        expandoObj.WorkPhone = hidePersonDetails ? string.Empty : personId != null ? item["Addresses"].AsBsonArray.Where(y => (y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work")).Select(z => z["Number"])?.FirstOrDefault()?.ToString() : string.Empty;
                        // The label joins both dates' default string forms, so it includes the
                        // midnight time part and follows the current culture's date format.
                        expandoObj.Week = $"{week.WeekStart.Date}-{week.WeekEnd.Date}";

                        // Every weekday is read from the result below, so GetTimeSpans must return
                        // an entry for all seven days. The id is passed as the ObjectId the events'
                        // person links hold; its text would match none of them.
                        var timeSpans = GetTimeSpans(groupByWeekday, item["_id"]);

                        expandoObj.Sunday = timeSpans[DayOfWeek.Sunday].ToString();
                        expandoObj.Monday = timeSpans[DayOfWeek.Monday].ToString();
                        expandoObj.Tuesday = timeSpans[DayOfWeek.Tuesday].ToString();
                        expandoObj.Wednesday = timeSpans[DayOfWeek.Wednesday].ToString();
                        expandoObj.Thursday = timeSpans[DayOfWeek.Thursday].ToString();
                        expandoObj.Friday = timeSpans[DayOfWeek.Friday].ToString();
                        expandoObj.Saturday = timeSpans[DayOfWeek.Saturday].ToString();

                        // The time zone comes from the first weekday group's events, none when no
                        // events were grouped.
                        var firstDayOfWeek = groupByWeekday.Values.FirstOrDefault() ?? new List<BsonDocument>();
                        // Every event grouped here is expected to carry a Controller array. Only
                        // events whose array is non-empty are candidates for the time zone lookup.
                        var controllers = firstDayOfWeek.Where(x => x["Controller"].AsBsonArray.Any());
                        // Uses the LinkedObjectId of the first Controller entry on the first event
                        // that has a Controller link. It is empty when no event has one.
                        var mainControllerId = controllers.Count() > 0 ? controllers.AsEnumerable().Select(z => z["Controller"][0]["LinkedObjectId"])?.FirstOrDefault().ToString() : "";
                        // Maps a controller id to its time zone string. An empty or unknown id
                        // gives an empty string, which is still passed on to
                        // GetControllerTimeZoneAsync.
                        var mainController = ControllerTimeZones.TryGetValue(mainControllerId, out string foundController) ? foundController.ToString() : "";
                        expandoObj.ControllerTimeZone = GetControllerTimeZoneAsync(mainController);

                        reportData.Add(expandoObj);
                    }
                }

                #endregion
            }
            else
            {
                #region All people included

                // Uses the same projection as the listed-people path but has no _id filter, so
                // every document with _t Person is streamed.
                var people = new BsonDocument[]
                    {
                        new ()
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    { "_t", "Person"}
                                }
                            }
                        },
                        new ()
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    { "_id", 1 },
                                    { "CommonName", 1 },
                                    { "Addresses", 1 }
                                }
                            }
                        }
                    };


                using var cursorPeople = (await StreamingClient.AggregateAsync(Folder, "KeepObjects", people, QueryTimeout(60), false)).GetEnumerator();
                while (cursorPeople.MoveNext())
                {
                    var item = cursorPeople.Current;

                    foreach (var week in weeks)
                    {
                        // Applies the same week window and weekday grouping as the listed-people
                        // path, including the Sunday exclusion.
                        var groupByWeekday = items.Where(x => ((DateTime)x["EventData"]["MessageTime"].AsBsonDateTime).DayOfWeek != DayOfWeek.Sunday && (DateTime)x["EventData"]["MessageTime"].AsBsonDateTime >= week.WeekStart && (DateTime)x["EventData"]["MessageTime"].AsBsonDateTime < week.WeekStart.AddDays(7)).GroupBy(x => ((DateTime)x["EventData"]["MessageTime"].AsBsonDateTime).DayOfWeek).ToDictionary(y => y.Key, l => l.ToList());

                        dynamic expandoObj = new ExpandoObject();
                        var personId = item["_id"].ToString();

                        expandoObj.CommonName = hidePersonDetails ? personId : item["CommonName"].ToString();
                        //Additional data if not hiding person details
                        expandoObj.WorkEmail = hidePersonDetails ? string.Empty : personId != null ? item["Addresses"].AsBsonArray.Where(y => (y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")).Select(z => z["MailTo"])?.FirstOrDefault()?.ToString() : string.Empty;
                        expandoObj.WorkPhone = hidePersonDetails ? string.Empty : personId != null ? item["Addresses"].AsBsonArray.Where(y => (y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work")).Select(z => z["Number"])?.FirstOrDefault()?.ToString() : string.Empty;
                        expandoObj.Week = $"{week.WeekStart.Date}-{week.WeekEnd.Date}";

                        var timeSpans = GetTimeSpans(groupByWeekday, item["_id"]);

                        expandoObj.Sunday = timeSpans[DayOfWeek.Sunday].ToString();
                        expandoObj.Monday = timeSpans[DayOfWeek.Monday].ToString();
                        expandoObj.Tuesday = timeSpans[DayOfWeek.Tuesday].ToString();
                        expandoObj.Wednesday = timeSpans[DayOfWeek.Wednesday].ToString();
                        expandoObj.Thursday = timeSpans[DayOfWeek.Thursday].ToString();
                        expandoObj.Friday = timeSpans[DayOfWeek.Friday].ToString();
                        expandoObj.Saturday = timeSpans[DayOfWeek.Saturday].ToString();

                        var firstDayOfWeek = groupByWeekday.Values.FirstOrDefault() ?? new List<BsonDocument>();
                        var controllers = firstDayOfWeek.Where(x => x["Controller"].AsBsonArray.Any());
                        var mainControllerId = controllers.Count() > 0 ? controllers.AsEnumerable().Select(z => z["Controller"][0]["LinkedObjectId"])?.FirstOrDefault().ToString() : "";
                        var mainController = ControllerTimeZones.TryGetValue(mainControllerId, out string foundController) ? foundController.ToString() : "";
                        expandoObj.ControllerTimeZone = GetControllerTimeZoneAsync(mainController);

                        reportData.Add(expandoObj);

                        // The check runs after each added row, so the list stops at exactly 10000
                        // rows, possibly partway through one person's weeks. The listed-people
                        // path has no such limit.
                        if (reportData.Count() == 10000) return reportData;
                    }
                }

                #endregion
            }

            // Reached when the cursor is exhausted. With no matching people, or with EventStart
            // equal to EventEnd (weeky is then 0 and there are no weeks), the list is empty.
            return reportData;
        }
    }
}
