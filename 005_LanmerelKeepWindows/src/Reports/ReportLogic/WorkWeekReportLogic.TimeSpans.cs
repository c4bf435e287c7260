/*
 * Supplies the work-week report's base-class hooks and time helpers. GetTimeSpans finds one
 * object's first entry and last exit time for a day from that day's events, RoundToNearestN snaps
 * times to a minute step, and StartOfWeek finds the week's first day. LoadControllerTimeZones
 * fills ControllerTimeZones from controller documents in KeepObjects.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using Flurl.Http;
using Lanmerel.Keep.WebApi.Model;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing.Printing;

namespace Reports.ReportLogic
{
    public partial class WorkWeekReportLogic : BaseReportLogic
    {
        #region Base Overrides
        /// <summary>
        /// Both filters match only null input, and ConsumeData passes each document through
        /// unchanged.
        /// </summary>
        protected override bool FilterItem(dynamic item) => item == null;
        protected override bool FilterExport(BsonDocument[] item) => item == null;
        protected override object ConsumeData(BsonDocument item) => item;

        /// <summary>
        /// Returns null when the day has no list or no event is linked to id; otherwise either
        /// tuple part is null when no event came from a reader in that direction.
        /// </summary>
        private Tuple<DateTime?, DateTime?> GetTimeSpans(DayOfWeek day, Dictionary<DayOfWeek, List<BsonDocument>> items, BsonValue id)
        {
            if (items.ContainsKey(day))
            {
                var linkedEvents = items[day].Where(x => x["ObjectLinks"]["LinkedObjectId"] == id);
                var ordered = linkedEvents?.OrderBy(t => t["EventData"]["MessageTime"]);

                if (ordered != null && ordered.Any())
                {
                    // The in time is the earliest event from a reader listed in InReaders, and the
                    // out time is the latest event from an OutReaders reader.
                    var credentialInTime = ordered.FirstOrDefault(x => ((string[])ReportPerams.InReaders).Any(y => y == x["OLinks"]["LinkedObjectId"].ToString()))?["EventData"]["MessageTime"];
                    var credentialOutTime = ordered.LastOrDefault(x => ((string[])ReportPerams.OutReaders).Any(y => y == x["OLinks"]["LinkedObjectId"].ToString()))?["EventData"]["MessageTime"];

                    return new Tuple<DateTime?, DateTime?>(credentialInTime == null ? (DateTime?)null : (DateTime)credentialInTime,
                        credentialOutTime == null ? (DateTime?)null : (DateTime)credentialOutTime);
                }
            }

            return null;
        }

        /// <summary>
        /// A step of zero returns the date unchanged, and DateTime.MinValue yields null.
        /// </summary>
        public static DateTime? RoundToNearestN(DateTime date, int n)
        {
            if (n == 0 && date != DateTime.MinValue)
            {
                return date;
            }
            else if (date == DateTime.MinValue)
            {
                return null;
            }
            int minute = date.Minute;

            if (minute % n == 0)
                return date;

            // With n=15 and minute 52, waysDown is 45 and waysUp is 60; 52 is 7 below 60's 8, so
            // the result is :45, while minute 53 rounds up to the next hour at :00.
            int waysUp = ((int)(minute / n) * n) + n;
            int waysDown = ((int)(minute / n) * n);

            // A tie, such as minute 5 with n=10, rounds up to 10.
            bool downwards = (waysUp - minute) > (minute - waysDown);

            // Rounding 23:53 up would give hour 24, so the result is clamped to 23:59:59 on the
            // same day.
            if (date.Hour + (downwards || waysUp < 60 ? 0 : 1) == 24)
            {
                return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59, date.Kind);
            }

            return new DateTime(date.Year, date.Month, date.Day, date.Hour + (downwards || waysUp < 60 ? 0 : 1),
                downwards ? waysDown : waysUp >= 60 ? 0 : waysUp, 0, date.Kind);
        }

        public DateTime StartOfWeek(DateTime dateTime, DayOfWeek startOfWeek)
        {
            // For a Wednesday with a Monday start the diff is 2; a Sunday gives -1, which becomes
            // 6.
            int diff = dateTime.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dateTime.AddDays(-1 * diff).Date;
        }

        protected override async Task LoadControllerTimeZones()
        {
            List<BsonDocument> aggregratePipeline = new List<BsonDocument>
            {
                new BsonDocument { { "$match", new BsonDocument { { "_t", "Controller" } } } },
                new BsonDocument { { "$project", new BsonDocument { { "_id", 1 }, { "TimeZone", 1} } } }
            };


            // Open the aggregate stream
            AggregateStream aggStream = await AggregateStream.Create(StreamingClient, this.Folder, "KeepObjects", aggregratePipeline.ToArray(), QueryTimeout(600), false);

            // Read the documents
            while (await aggStream.ReadAsync())
            {
                BsonDocument item = aggStream.Document;

                dynamic keyvalue = new ExpandoObject();

                keyvalue.ControllerID = ((BsonValue)item["_id"]).ToString();
                keyvalue.TimeZone = GetStringOrNull(item, "TimeZone");

                // Controllers without a time zone are left out of the map.
                if (keyvalue.TimeZone != null)
                        ControllerTimeZones.Add((string)keyvalue.ControllerID, (string)keyvalue.TimeZone);
            }
        }
        #endregion
    }
}
