/*
 * Builds the combined work-week report rows from access events. It keeps only events whose
 * OLinks.LinkedObjectId is one of the configured in or out readers, then groups them by weekday.
 * It reads Person objects from KeepObjects: only the ForPeople ids when that list is non-empty,
 * otherwise every person. It emits seven rows per person, one for each day from EventStart, with
 * contact details, first and last punch times, adjusted times, a paid total and the controller
 * time zone. Any exception is written to the console and the rows built so far are returned.
 */
using DevExpress.Xpf.Core;
using FastMember;
using Microsoft.CSharp.RuntimeBinder;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.LayoutControl;

namespace Reports.ReportLogic;

public partial class WorkWeekReportLogic : BaseReportLogic
{
    /// <summary>
    /// Returns a list of ExpandoObject rows whose members become the report columns; the incoming
    /// items list is replaced by its reader-filtered copy before any grouping.
    /// </summary>
    protected override async Task<List<object>> ConsumeDataCombined(List<BsonDocument> items)
    {
        // When set, each row shows the person's id in place of CommonName and leaves email and
        // phone empty.
        var peep = ReportPerams.HidePersonDetails;
        var data = new List<object>();

        var inReaders = ((string[])ReportPerams.InReaders).ToList();
        var outReaders = ((string[])ReportPerams.OutReaders).ToList();
        // An event is kept if its linked reader is in either list, so in and out readers are not
        // told apart at this step.
        var filter = items.Where(w => inReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString()) ||
                                      outReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString())); 
            
        // Materializes the filtered query once so the grouping below does not re-run the Contains
        // checks.
        items = filter.Select(y => y).ToList();

        try
        {
            // A non-empty ForPeople limits the Person query to those ids; otherwise the code after
            // this block reads all persons.
            if (((string[])ReportPerams.ForPeople).Any())
            {
                // Keys are the weekday only, so events on the same weekday but different dates
                // fall into one group.
                var events = items.GroupBy(x => ((DateTime)x["EventData"]["MessageTime"].AsBsonDateTime).DayOfWeek).ToDictionary(y => y.Key,
                    l => l.ToList());
                // The $match stage turns each ForPeople string into an ObjectId and matches Person
                // documents by _id; the $project stage keeps only the fields read below.
                var pipeline = new[]
                {
                    new BsonDocument
                        { { "$match", new BsonDocument { { "_t", "Person" }, { "_id", new BsonDocument { { "$in", new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x)))) } } } } } },
                    new BsonDocument
                        { { "$project", new BsonDocument { { "_id", 1 }, { "CommonName", 1 }, { "Addresses", 1 } } } }
                };
        
        
                var cursor = await StreamingClient.AggregateAsync(Folder, "KeepObjects", pipeline, QueryTimeout(60), false);

                // Each person gets a fixed block of rows whether or not they have any events.
                foreach (var item in cursor)
                {
        
                    // Produces seven rows per person, for EventStart plus 0 to 6 days; a Monday
                    // start covers Monday through Sunday.
                    for (int i = 0; i <= 6; i++)
                    {
                        dynamic exObject = new ExpandoObject();
                        var id = item["_id"].ToString();
                        exObject.CommonName = (peep ? id : item["CommonName"]?.ToString());
                        // Takes the MailTo of the first address whose _t array contains
                        // EmailAddress and whose Type is Work; null when there is none.
                        exObject.WorkEmail = (peep ? string.Empty : id != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray
                                                           .Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")
                            .Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty);
                        exObject.WorkPhone = (peep ? string.Empty : id != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray
                            .Any(t => t.ToString() == "Phone") && y["Type"] == "Work")
                            .Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty);
                        DateTime day = ReportPerams.EventStart;
                        day = day.AddDays(i);
                        var date = day.DayOfWeek;
                        // GetTimeSpans gets the weekday, the grouped events and this person's id,
                        // and returns the in time as Item1 and the out time as Item2; either may
                        // be null.
                        var times = GetTimeSpans(date, events, item["_id"]);
                        exObject.date = ReportPerams.EventStart.AddDays(i);
                        exObject.InTime = times?.Item1?.ToShortTimeString() ?? "";
                        exObject.OutTime = times?.Item2?.ToShortTimeString() ?? "";
                   
                        // Only the time of day of the RoundToNearestN result is kept, using the
                        // Adjusted parameter; it is zero when the out punch is missing or the
                        // rounding yields null.
                        exObject.OutTimeAdjusted = times?.Item2 != null
                            ? RoundToNearestN(times.Item2 ?? DateTime.MinValue, (int)ReportPerams.Adjusted)?.TimeOfDay ?? TimeSpan.Zero
                            : TimeSpan.Zero;
                   
                        exObject.InTimeAdjusted = times?.Item1 != null
                            ? RoundToNearestN(times.Item1 ?? DateTime.MinValue, (int)ReportPerams.Adjusted)?.TimeOfDay ?? TimeSpan.Zero
                            : TimeSpan.Zero;
                   
                        exObject.unpaid = (int)ReportPerams.Unpaid;

                        TimeSpan total = TimeSpan.Zero;
                        if (times?.Item2 != null && times?.Item1 != null)
                        {
                            // The difference uses time of day only, so out 01:00 after in 22:00
                            // gives minus 21 hours, which the clamp below turns into zero.
                            total = (TimeSpan)exObject.OutTimeAdjusted - (TimeSpan)exObject.InTimeAdjusted;
                            // Unpaid is read as minutes: adjusted 08:00 to 16:30 with Unpaid 30
                            // gives 8:30 minus 0:30, so 8:00.
                            TimeSpan unpaid = new TimeSpan(0, (int)ReportPerams.Unpaid, 0);
                            total = total.Add(-unpaid);
                        }

                        // The total never goes below zero, including when the unpaid break exceeds
                        // the time worked.
                        if (total < TimeSpan.Zero)
                        {
                            total = TimeSpan.Zero;
                        }

                        exObject.Total = total;
          
                        // Reads the weekday group for this row's day, or nothing if that day has
                        // no events.
                        var result = from z in (events.TryGetValue(date, out var dayEvents) ? dayEvents : new List<BsonDocument>())
                            where z["ObjectLinks"]["LinkedObjectId"].ToString() == item["_id"].ToString()
                            select z;
                        // A controller id is taken only when this person has events on that
                        // weekday and an in time; it comes from the first matching event's first
                        // Controller link.
                        string id1 = ((result.Count() > 0 && exObject.InTime != "") ? result.AsEnumerable().Select(z => z["Controller"][0]["LinkedObjectId"]).FirstOrDefault()?.ToString(): "" );
                
                        // With no controller id or no known zone for it, an empty zone id is
                        // passed on.
                        var zoneId = ControllerTimeZones.TryGetValue(id1, out var zone) ? zone.ToString() : "";
               
                        exObject.ControllerTimeZone = GetControllerTimeZoneAsync(zoneId);
                
                        data.Add(exObject);
                    }
        
                }
        
                return data;
            }

            // The all-persons branch below uses the same per-day row layout as the ForPeople
            // branch above.
            var events3 = items.GroupBy(x => ((DateTime)x["EventData"]["MessageTime"].AsBsonDateTime).DayOfWeek).ToDictionary(y => y.Key,
                l => l.ToList());
            var pipeline3 = new[]
            {
                new BsonDocument { { "$match", new BsonDocument { { "_t", "Person" } } } },
                new BsonDocument { { "$project", new BsonDocument { { "_id", 1 }, { "CommonName", 1 }, { "Addresses", 1 } } } }
            };
            var cursor3 = await StreamingClient.AggregateAsync(Folder, "KeepObjects", pipeline3, QueryTimeout(60), false);
            foreach (var item2 in cursor3)
            {
                for (int i = 0; i <= 6; i++)
                {
                    dynamic exObject2 = new ExpandoObject();

                    var id2 = item2["_id"].ToString();

                    exObject2.CommonName = (peep ? id2 : item2["CommonName"]?.ToString());

                    exObject2.WorkEmail = (peep ? string.Empty : id2 != null ? item2["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray
                                        .Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")
                        .Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty);
                    exObject2.WorkPhone = (peep ? string.Empty : id2 != null ? item2["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray
                        .Any(t => t.ToString() == "Phone") && y["Type"] == "Work")
                        .Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty);

                    DateTime day2 = ReportPerams.EventStart;
                    day2 = day2.AddDays(i);

                    var date2 = day2.DayOfWeek;
                    var times2 = GetTimeSpans(date2, events3, item2["_id"]);
                    exObject2.date = ReportPerams.EventStart.AddDays(i);
                    exObject2.InTime = times2?.Item1?.ToShortTimeString() ?? "";
                    exObject2.OutTime = times2?.Item2?.ToShortTimeString() ?? "";

                    exObject2.OutTimeAdjusted = times2?.Item2 != null
                        ? RoundToNearestN(times2.Item2 ?? DateTime.MinValue, (int)ReportPerams.Adjusted)?.TimeOfDay ?? TimeSpan.Zero
                        : TimeSpan.Zero;

                    exObject2.InTimeAdjusted = times2?.Item1 != null
                        ? RoundToNearestN(times2.Item1 ?? DateTime.MinValue, (int)ReportPerams.Adjusted)?.TimeOfDay ?? TimeSpan.Zero
                        : TimeSpan.Zero;

                    exObject2.unpaid = (int)ReportPerams.Unpaid;

                    TimeSpan total2 = TimeSpan.Zero;
                    if (times2?.Item2 != null && times2?.Item1 != null)
                    {
                        // Works in double minutes and then casts to int, so fractions are
                        // truncated: 510.5 minus 30 gives 480 minutes.
                        double minutes2 = ((TimeSpan)exObject2.OutTimeAdjusted).TotalMinutes - ((TimeSpan)exObject2.InTimeAdjusted).TotalMinutes;
                        total2 = new TimeSpan(0, (int)(minutes2 - ReportPerams.Unpaid), 0);
                    }

                    if (total2 < TimeSpan.Zero)
                    {
                        total2 = TimeSpan.Zero;
                    }

                    exObject2.Total = total2;

                    // As above, this reads only the weekday group for this row's day.
                    var result2 = from z in (events3.TryGetValue(date2, out var dayEvents2) ? dayEvents2 : new List<BsonDocument>())
                        where z["ObjectLinks"]["LinkedObjectId"].ToString() == item2["_id"].ToString()
                        select z;

                    // Chooses a controller the same way as the ForPeople branch, or an empty
                    // string when there is no in time or no event.
                    string number2 = result2.Count() > 0 && exObject2.InTime != ""
                        ? result2.AsEnumerable().Select(z => z["Controller"][0]["LinkedObjectId"]).FirstOrDefault()?.ToString()
                        : "";

                    var zId = ControllerTimeZones.TryGetValue(number2, out var zone2) ? zone2.ToString() : "";

                    exObject2.ControllerTimeZone = GetControllerTimeZoneAsync(zId);

                    data.Add(exObject2);
                }
            }
            return data;
        }
        catch (Exception e)
        {
            // Errors are not rethrown; the caller gets the rows added before the failure, or an
            // empty list if it failed early.
            Console.WriteLine(e);
            return data;
        }
    }
}
