/*
 * Totals, for each weekday, the time one linked object spent between paired in-reader and
 * out-reader events, and loads each controller's time zone into a shared map. GetTimeSpans walks
 * each day's events in time order, opening a span at an in-reader event and closing it at the next
 * out-reader event. LoadControllerTimeZones streams controller ids and time zones from the
 * KeepObjects collection.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using MongoDB.Bson;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Threading.Tasks;

namespace Reports.ReportLogic
{
    public partial class TimeAttendenceReportLogic : BaseReportLogic
    {
        private Dictionary<DayOfWeek,TimeSpan> GetTimeSpans(Dictionary<DayOfWeek,List<BsonDocument>> items, BsonValue id)
        {
            Dictionary<DayOfWeek,TimeSpan> results = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToDictionary(x => x, y => new TimeSpan(0,0,0)); //Default to empty TimeSpan(Seconds) each day of the week

            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                if (items.ContainsKey(day))
                {
                    // Keeps only events linked to id and orders them by message time, so in and
                    // out events pair up in time order.
                    Queue<BsonDocument> list = new Queue<BsonDocument>(items[day].Where(x=>x["ObjectLinks"]["LinkedObjectId"] == id).OrderBy(t => (DateTime)t["EventData"]["MessageTime"]));

                    if (list != null && list.Any())
                    {
                        BsonDocument entryevent = new BsonDocument();
                        TimeSpan? interval = new TimeSpan(0);
                        DateTime? start = null;
                        while (list.Any())
                        {
                            try
                            {
                                var current = list.Dequeue();
                                var readerKey = current["OLinks"]["LinkedObjectId"];
                                // An in event opens a span only when none is open, so a second in
                                // event before any out keeps the earlier start; events from
                                // readers in neither list are passed over.
                                if (!start.HasValue && readerKey != null && ((string[])ReportPerams.InReaders).Any(x => x == readerKey.ToString()))
                                {
                                    start = (DateTime)current["EventData"]["MessageTime"];
                                }
                                else if (start.HasValue && readerKey != null && ((string[])ReportPerams.OutReaders).Any(x => x == readerKey.ToString()))
                                {
                                    // Example: in at 08:00 and out at 12:30 add 4h30m to that day,
                                    // and clearing start lets the next in event open a new span;
                                    // an in event with no later out adds nothing.
                                    var exit = (DateTime)current["EventData"]["MessageTime"];
                                    interval = exit - (start ?? new DateTime());
                                    results[day] += (interval ?? new TimeSpan(0));
                                    start = null;
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure, such as a missing field or failed cast, drops the
                                // rest of that day's events but keeps the time already added.
                                break;
                            }
                        }
                    }
                }
            }

            return results;
        }

        protected override async Task LoadControllerTimeZones()
        {
            BsonDocument[] pipeline =
            {
                new BsonDocument{{ "$match", new BsonDocument{{ "_t", "Controller" } } } },
                new BsonDocument{{ "$project", new BsonDocument{ { "_id", 1}, { "TimeZone", 1 } } } }
            };

            var aggStream = await AggregateStream.Create(StreamingClient, Folder, "KeepObjects", pipeline, QueryTimeout(600), false);

            while (await aggStream.ReadAsync())
            {
                var item = aggStream.Document;

                dynamic record = new ExpandoObject();

                record.ControllerID = item["_id"].ToString();
                record.TimeZone = GetStringOrNull(item, "TimeZone");

                // Controllers without a TimeZone value are left out of the map.
                if(record.TimeZone != null)
                {
                    ControllerTimeZones.Add(record.ControllerID, record.TimeZone);
                }

            }
        }
    }
}
