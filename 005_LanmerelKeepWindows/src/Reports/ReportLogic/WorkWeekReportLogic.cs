/*
 * Builds the parameters for a work-week report. The constructor records the collection and folder,
 * and CreateWorkWeekReportPerams packs the caller's filters and a one-week date window into a
 * dynamic object.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Reports.ReportLogic
{
    public partial class WorkWeekReportLogic : BaseReportLogic
    {
        private Dictionary<string, string> ControllerTimeZones = new Dictionary<string, string>();
        
        public WorkWeekReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        public object CreateWorkWeekReportPerams(bool hidePersonDetails, bool spanscope, string[] forPeople, string[] inReaders, string[] outReaders, string[] eventKeys, Tuple<DateTime, DateTime> forRange, int adjusted, int unpaidLunch, string start = null, string end =  null)
        {
            // SpecifyKind only marks the window bounds as UTC and leaves their clock values
            // unchanged.
            var kind = DateTimeKind.Utc;

            // The names assigned below become the members of the returned object.
            dynamic expando = new ExpandoObject();
            expando.SpanScope        = spanscope;
            expando.ForPeople        = forPeople;
            expando.InReaders        = inReaders;
            expando.OutReaders       = outReaders;
            expando.EventKey         = eventKeys;
            // The window starts at the result of StartOfWeek with Sunday, applied to the range's
            // first date.
            expando.EventStart       = DateTime.SpecifyKind(StartOfWeek(forRange.Item1, DayOfWeek.Sunday), kind);
            // Takes six days after the week start, drops the time to midnight, then adds one day
            // less one second. A week start on Sunday therefore ends the window on Saturday at
            // 23:59:59.
            expando.EventEnd         = DateTime.SpecifyKind(StartOfWeek(forRange.Item1, DayOfWeek.Sunday).AddDays(6).Date.AddDays(1).AddSeconds(-1), kind);
            expando.Unpaid           = unpaidLunch;
            expando.Adjusted         = adjusted;
            expando.Start            = start;
            expando.End              = end;
            expando.HidePersonDetails = hidePersonDetails;

            return expando;
        }
    }
}
