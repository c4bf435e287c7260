/*
 * Totals, for each day of the week, the time one linked object spent between paired in-reader and
 * out-reader events, and loads controller time zones into the shared ControllerTimeZones
 * collection. GetTimeSpans filters each day's events to the given id, sorts them by MessageTime
 * and pairs each start with a later end. StartOfWeek rolls a date back to a chosen first weekday.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MongoDB.Bson;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Dynamic;

namespace Reports.ReportLogic

{
    public partial class WorkWeekReportSummaryLogic : BaseReportLogic
    {
        /// <summary>
        /// The result always holds all seven days; a day stays at zero when it is absent from items
        /// or has no completed in/out pair.
        /// </summary>
        private Dictionary<DayOfWeek, TimeSpan> GetTimeSpans(Dictionary<DayOfWeek, List<BsonDocument>> items, BsonValue id)
        {
            // Create Dictionary For Days of Week
            // TimeSpan Defualts to Zero
            Dictionary<DayOfWeek, TimeSpan> NewTimeSpans = Enum
            .GetValues(typeof(DayOfWeek))
            .Cast<DayOfWeek>()
            .ToDictionary(x => x, y => new TimeSpan(0, 0, 0));

            // For All Days
            foreach (DayOfWeek dayOfWeek in
                    (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek)))
            {
                // If Day Of Week is Present
                if (items.ContainsKey(dayOfWeek))
                {
                    // Sorting by MessageTime makes the queue yield events in time order, so each
                    // out event is paired with the earliest open in event before it.
                    Queue<BsonDocument> Filtered =
                        new Queue<BsonDocument>(items[dayOfWeek].Where(x => x["ObjectLinks"]["LinkedObjectId"] == id).OrderBy(t => (DateTime)t["EventData"]["MessageTime"]));


                    if (Filtered != null && Filtered.Any())
                    {
                        // Day Assemble Time
                        BsonDocument Out = new BsonDocument();
                        TimeSpan? TimeSpan = new TimeSpan(0, 0, 0);
                        DateTime? Time = null;

                        // For Each Record in Filtered
                        while (Filtered.Any())
                        {
                            try
                            {
                                BsonDocument EventRecord = Filtered.Dequeue();
                                var readerKey = EventRecord["OLinks"]["LinkedObjectId"];

                                // Start Time
                                if ((Time == null) && (readerKey != null) && ((string[])ReportPerams.InReaders).Any(x => x == readerKey.ToString()))
                                {
                                    Time = (DateTime)EventRecord["EventData"]["MessageTime"];
                                }
                                // End Time
                                else if ((Time != null) && (readerKey != null) && ((string[])ReportPerams.OutReaders).Any(x => x == readerKey.ToString()))
                                {
                                    DateTime EndTime = (DateTime)EventRecord["EventData"]["MessageTime"];

                                    // Time is non-null in this branch, so the subtraction yields a
                                    // value and the zero fallback below is not used.
                                    TimeSpan = EndTime - Time;

                                    // Add Time Span to Day of Week
                                    NewTimeSpans[dayOfWeek] = NewTimeSpans[dayOfWeek] + (TimeSpan ?? new TimeSpan(0, 0, 0));

                                    // Clearing the start lets the next in-reader event open a new
                                    // pair.
                                    Time = null;
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception, such as a missing field or failed cast, stops the
                                // rest of this day's records while keeping the totals already
                                // added; other days still run.
                                break;
                            }
                        }
                    }
                }
            }
            return NewTimeSpans;


        }

        	/// <summary>
        	/// Example: a Wednesday with startOfWeek Monday gives diff 3 - 1 = 2, two days back; a
        	/// Sunday gives 0 - 1 = -1, plus 7 = 6, back to the previous Monday.
        	/// </summary>
        	public DateTime StartOfWeek(DateTime dateTime, DayOfWeek startOfWeek)
		{
			int diff = dateTime.DayOfWeek - startOfWeek;
			if(diff < 0)
			{
				diff += 7;
			}

			// Taking Date drops the time of day, so the result is midnight of the week's first
			// day.
			return dateTime.AddDays(-1 * diff).Date;
		}

        protected override async Task LoadControllerTimeZones()
        {
            // The pipeline keeps documents whose _t is Controller and returns only their _id and
            // TimeZone.
            List<BsonDocument> query =
                                    new List<BsonDocument>()
                                    {
                                    new BsonDocument
                                    {
                                    { "$match", new BsonDocument
                                    {
                                        { "_t", "Controller" }
                                    }
                                    }
                                },
                                    new BsonDocument
                                    {
                                    { "$project", new BsonDocument
                                    {
                                        { "_id", 1 },
                                        { "TimeZone", 1 }
                                    }
                                    }
                                }
                                    };

            AggregateStream aggStream = await AggregateStream.Create(
                StreamingClient,
                Folder,
                "KeepObjects",
                query.ToArray(),
                QueryTimeout(600),
                false);

            while(await aggStream.ReadAsync())
            {
                BsonDocument doc = aggStream.Document;
                dynamic item = new ExpandoObject();
                item.ControllerID = doc["_id"].ToString();
                item.TimeZone = GetStringOrNull(doc, "TimeZone");
                // Controllers without a time zone are left out of ControllerTimeZones.
                if(item.TimeZone != null)
                {
                    ControllerTimeZones.Add(item.ControllerID, item.TimeZone);
                }
            }
        }
    }
}
