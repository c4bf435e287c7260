/*
 * Deletes old events one calendar month at a time, logs event volume before and after, then
 * records build 38. QueryLogVolume reports the earliest and latest events by PublishedOn, plus the
 * collection's count and size from collstats.
 */
namespace Lanmerel.Keep.DomainModel
{
    using MongoDB.Driver;
    using Serilog;
    using System;
    using System.Threading.Tasks;

    public partial class SetupStaticData
    {
        public static async Task Version38()
        {
            await QueryLogVolume();

            // Prune Events
            var start = new DateTime(2015, 1, 1);
            DateTime curDate = DateTime.UtcNow;
            //clear events up till a month before the current month
            var end = new DateTime(curDate.Year, curDate.Month, 1).AddMonths(-1);
            var date = start;
            while (date < end)
            {
                date = date.AddMonths(1);

                // Each pass deletes the half-open window from start up to date, one month long.
                // Events published before the loop's fixed start are never matched.
                var pruneResult = await Repository.Events.DeleteManyAsync(x => x.PublishedOn >= start && x.PublishedOn < date);
                Log.Information("Pruned for month {date}. Removed {eventsRemoved}", date.ToShortDateString(), pruneResult.DeletedCount);

                start = date;
            }
            
            await QueryLogVolume();
            await UpdateToBuild(38);
        }

        private static async Task QueryLogVolume()
        {
            //log the event size volume by pulling all the first and last events stats out of the system.
            var firstEvent = await Repository.Events.Find(w => true).SortBy(x => x.PublishedOn).Project(x => new { x.Id, x.PublishedOn }).FirstOrDefaultAsync();
            var lastEvent = await Repository.Events.Find(w => true).SortByDescending(x => x.PublishedOn).Project(x => new { x.Id, x.PublishedOn }).FirstOrDefaultAsync();
            Log.Information("First Event {description}, Last Event {last}.", firstEvent, lastEvent);

            var stats = await Repository.Database.RunCommandAsync(new JsonCommand<MongoDB.Bson.BsonDocument>(@"{collstats: 'events'}"));
            var eventSize = stats["size"].ToDouble();
            var scaleSize = "B";
            // Each step divides by 1024 only while the value exceeds 1024, so 3,221,225,472 bytes
            // becomes 3.0GB. GB is the largest unit, so larger sizes stay in GB.
            if (eventSize > 1024) { eventSize = eventSize / 1024; scaleSize = "KB"; }
            if (eventSize > 1024) { eventSize = eventSize / 1024; scaleSize = "MB"; }
            if (eventSize > 1024) { eventSize = eventSize / 1024; scaleSize = "GB"; }
            Log.Information("Events count {totalEvents}, Events Size {@eventsSize}", stats["count"].AsInt32, string.Concat(eventSize.ToString("F1"), scaleSize));
        }
    }
}
