/*
 * Builds a dynamic parameter object for a time-and-attendance report, packing people, in and out
 * readers, event keys and a date range into an ExpandoObject. The constructor passes a fixed false
 * flag and 5000 to the base class, then stores the collection and folder.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using KeepModel = Lanmerel.Keep.WebApi.Model;

namespace Reports.ReportLogic
{
    public partial class TimeAttendenceReportLogic : BaseReportLogic
    {
        private Dictionary<string, string> ControllerTimeZones = new Dictionary<string, string>();
        public TimeAttendenceReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }


        /// <summary>
        /// forRange must not be null, since both items are read; the optional start and end strings
        /// are copied across unchanged.
        /// </summary>
        public dynamic CreateTimeAndAttendanceReportPerams(bool hidePersonDetails, bool spanscope, string[] forPeople, string[] inReaders, string[] outReaders, string[] eventKeys, Tuple<DateTime, DateTime> forRange, string start = null, string end = null)
        {
            dynamic input = new ExpandoObject();
            input.SpanScope = spanscope;
            input.ForPeople = forPeople;
            input.InReaders = inReaders;
            input.OutReaders = outReaders;
            input.EventKey = eventKeys;
            // SpecifyKind only relabels the value as UTC without shifting the clock, and the start
            // keeps its time of day.
            input.EventStart = DateTime.SpecifyKind(forRange.Item1, DateTimeKind.Utc);
            // The end is widened to the last second of its day, so an end of 14:00 becomes
            // 23:59:59 on that same day.
            input.EventEnd = DateTime.SpecifyKind(forRange.Item2.Date.AddDays(1).AddSeconds(-1), DateTimeKind.Utc);
            input.Start = start;
            input.End = end;
            input.HidePersonDetails = hidePersonDetails;
            return input;
        }
    }
}
