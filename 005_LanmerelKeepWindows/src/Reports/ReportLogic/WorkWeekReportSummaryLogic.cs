/*
 * Packs a work-week summary report's filters into a dynamic ExpandoObject. The person, reader and
 * event-key filters pass through unchanged, while the event window is derived from the first date
 * of the given range.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Reports.ReportLogic
{
    public partial class WorkWeekReportSummaryLogic: BaseReportLogic
    {
        private Dictionary<string, string> ControllerTimeZones = new Dictionary<string, string>();
        public WorkWeekReportSummaryLogic(Client streamingClient, string collection, FolderInfo folder) : base (streamingClient,false,5000)
        {
            Collection = collection;
            Folder = folder;
        }

        public dynamic CreateWorkWeekSummaryReportPerams(bool hidePersonDetails, bool spanscope, string[] forPeople, string[] inReaders, string[] outReaders, string[] eventKeys, Tuple<DateTime, DateTime> forRange, string start = null, string end = null)
        {
            // SpecifyKind only relabels the Kind as UTC; it does not convert the clock value.
            DateTimeKind temp = DateTimeKind.Utc;
            dynamic test = new ExpandoObject();

            test.SpanScope = spanscope;
            test.ForPeople = forPeople;
            test.InReaders = inReaders;
            test.OutReaders = outReaders;
            test.EventKey = eventKeys;
            test.EventStart = StartOfWeek( DateTime.SpecifyKind(forRange.Item1, temp),DayOfWeek.Sunday);
            // The window ends one second before the day after the sixth day from the week start.
            // If StartOfWeek gives Sunday 00:00, this ends on the following Saturday at 23:59:59.
            test.EventEnd = StartOfWeek(DateTime.SpecifyKind(forRange.Item1, temp), DayOfWeek.Sunday).AddDays(6).Date.AddDays(1).AddSeconds(-1);
            // Start and End stay null unless the caller passes them, and they are kept apart from
            // the computed event window.
            test.Start = start;
            test.End = end;
            test.HidePersonDetails = hidePersonDetails;
            return test;
        }
    }
}
