/*
 * Runs MongoDB aggregation pipelines through a Client and turns each result document into report
 * rows, either as an in-memory list or as CSV records. Subclasses build the pipelines in GetQuery,
 * map documents in ConsumeData and drop rows through FilterItem or FilterExport. Bucketed runs
 * first count the entries and fetch bucket boundaries, then rerun the normal query once per bucket
 * after writing that bucket's min and max into ReportPerams as Start and End. ReportPerams,
 * Buckets and Entries are instance state shared by these steps, so a bucket's query must be built
 * only after its range has been set.
 */
using CsvHelper;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using Lanmerel.Keep.WebApi.Model;
using System.Text.RegularExpressions;

namespace Reports.ReportLogic
{
    /// <summary>
    /// GlobalTimeZones is static and settable, so every report instance shares the same table and a
    /// replacement affects all of them; its keys are display labels and its values are the rule
    /// strings that GetControllerTimeZoneAsync matches against.
    /// </summary>
    public abstract class BaseReportLogic
    {
        //a collection for global tz
        public static Dictionary<string, string> GlobalTimeZones { get; set; } = new Dictionary<string, string>
        {
            { "(UTC-12:00) Baker Island, Intl Date Line West","UTC12"},
            { "(UTC-11:00) Midway Islands, Samoa, Niue","UTC11"},
            { "(UTC-10:00) Cook Islands","UTC10"},
            { "(UTC-10:00) Hawaii","HST10"},
            { "(UTC-10:00) Hawaii-Aleutian","HAST10HADT,M3.2.0/2,M11.1.0/2"},
            { "(UTC-09:30) Marquesas Islands","UTC9:30"},
            { "(UTC-09:00) Gambier Islands","UTC9"},
            { "(UTC-09:00) Alaska","AKST9AKDT,M3.2.0/2,M11.1.0/2"},
            { "(UTC-08:00) Pitcairn Islands","UTC8"},
            { "(UTC-08:00) Pacific Time","PST8PDT,M3.2.0/2,M11.1.0/2"},
            { "(UTC-07:00) Arizona","UTC7"},
            { "(UTC-07:00) Mountain Time","MST7MDT,M3.2.0/2,M11.1.0/2"},
            { "(UTC-06:00) Belize, Costa Rica, Easter Island","UTC6"},
            { "(UTC-06:00) Mexico","CST6CDT,M4.1.0/2,M10.5.0/2"},
            { "(UTC-06:00) Central Time","CST6CDT,M3.2.0/2,M11.1.0/2"},
            { "(UTC-06:00) Saskatchewan","CST6"},
            { "(UTC-05:00) Colombia, Panama","UTC5"},
            { "(UTC-05:00) Eastern Time","EST5EDT,M3.2.0/2,M11.1.0/2"},
            { "(UTC-04:30) Venezuela","VET4:30"},
            { "(UTC-04:00) Aruba, Bermuda, Guyana, Puerto Rico","UTC4"},
            { "(UTC-04:00) Bolivia","BOT4"},
            { "(UTC-04:00) Atlantic Time","AST4ADT,M3.2.0/2,M11.1.0/2"},
            { "(UTC-04:00) Brazil West - Amazonas","AMT4"},
            { "(UTC-04:00) Brazil West - Cuiaba","AMT4AMST,M10.3.0/0,M2.3.0/0"},
            { "(UTC-03:30) Newfoundland","NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01"},
            { "(UTC-03:00) French Guiana, Suriname","UTC3"},
            { "(UTC-03:00) Greenland Central - Godthab","WGT3WGST,M3.5.6/22,M10.5.6/23"},
            { "(UTC-03:00) Brazil East - Bahia","BRT3"},
            { "(UTC-03:00) Brazil East - Rio de Janeiro","BRT3BRST,M10.3.0/0,M2.3.0/0"},
            { "(UTC-02:00) Mid-Atlantic","UTC2"},
            { "(UTC-02:00) Brazil - Fernando de Noronha","FNT2"},
            { "(UTC-01:00) Cape Verde","UTC1"},
            { "(UTC-01:00) Azores","AZOT1AZOST,M3.5.0/0,M10.5.0/1"},
            { "(UTC-01:00) Greenland East - Scoresbysund","EGT1EGST,M3.5.0/0,M10.5.0/1"},
            { "(UTC) Coordinated Universal Time","UTC0"},
            { "(UTC) England","GMT0BST,M3.5.0/1,M10.5.0/2"},
            { "(UTC+01:00) Algeria, Angola, Nigeria","UTC-1"},
            { "(UTC+01:00) France, Germany, Italy, Poland, Sweden","CET-1CEST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+02:00) Congo, South Africa","UTC-2"},
            { "(UTC+02:00) Finland, Greece, Latvia, Turkey, Ukraine","EET-2EEST,M3.5.0/3,M10.5.0/4"},
            { "(UTC+02:00) Russia Zone 1 - Kaliningrad","EET-2EEST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+03:00) Iraq, Kuwait","UTC-3"},
            { "(UTC+03:00) Jordan","EET-3EEST,M3.5.5/0,M10.5.5/1"},
            { "(UTC+03:00) Russia Zone 2 - Moscow","MSK-3MSD,M3.5.0/2,M10.5.0/3"},
            { "(UTC+03:30) Iran","IRST-3:30"},
            { "(UTC+04:00) Gulf States, UAE","UTC-4"},
            { "(UTC+04:00) Armenia","AMT-4AMST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+04:00) Russia Zone 3 - Samara","SAMT-4SAMST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+04:30) Afghanistan","AFT-4:30"},
            { "(UTC+05:00) Maldives, Pakistan","UTC-5"},
            { "(UTC+05:00) Russia Zone 4 - Yekaterinburg","YEKT-5YEKST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+05:30) Bombay, Calcutta, Madras, New Delhi, Sri Lanka","UTC-5:30"},
            { "(UTC+05:45) Nepal","NPT-5:45"},
            { "(UTC+06:00) Bangladesh, Bhutan","UTC-6"},
            { "(UTC+06:00) Russia Zone 5 Novosibirsk","NOVT-6NOVST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+06:30) Cocos Islands, Myanmar","UTC-6:30"},
            { "(UTC+07:00) Indonesia West Sumatra, Thailand, Vietnam","UTC-7"},
            { "(UTC+07:00) Russia Zone 6 Krasnoyarsk","KRAT-7KRAST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+08:00) Indonesia Central - Bali, Malaysia, Singapore","UTC-8"},
            { "(UTC+08:00) China, Hong Kong, Mongolia, Taiwan","CST-8"},
            { "(UTC+08:00) Australia Western Western Australia","AWST-8"},
            { "(UTC+08:00) Russia Zone 7 - Irkutsk","IRKT-8IRKST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+09:00) Indonesia East Papua, Japan, Korea","UTC-9"},
            { "(UTC+09:00) Russia Zone 8 - Yakutsk","YAKT-9YAKST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+09:30) Australia Central - Northern Territory","ACST-9:30"},
            { "(UTC+09:30) Australia Central - South Australia","ACST-9:30ACDT,M10.1.0/2,M4.1.0/3"},
            { "(UTC+10:00) Guam, Micronesia - West, Papua New Guinea","UTC-10"},
            { "(UTC+10:00) Russia Zone 9 - Vladivostok","VLAT-10VLAST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+10:00) Australia Eastern - New South Wales","AEST-10AEDT,M10.1.0/2,M4.1.0/3"},
            { "(UTC+10:00) Australia Eastern - Queensland","AEST-10"},
            { "(UTC+10:30) Lord Howe Island","LHST-10:30LHDT-11,M10.1.0/2,M4.1.0/2"},
            { "(UTC+11:00) Micronesia West, Solomon Islands, Vanuatu","UTC-11"},
            { "(UTC+11:00) Russia Zone 10 - Magadan","MAGT-11MAGST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+11:30) Norfolk Island","NFT-11:30"},
            { "(UTC+12:00) Fiji, Marshall Islands, Intl Date Line East","UTC-12"},
            { "(UTC+12:00) Russia Zone 11 - Kamchatka","PETT-12PETST,M3.5.0/2,M10.5.0/3"},
            { "(UTC+12:00) New Zealand","NZST-12NZDT,M9.5.0/2,M4.1.0/3"},
            { "(UTC+12:45) Chatham Island","CHAST-12:45CHADT,M9.5.0/2,M4.1.0/3"},
            { "(UTC+13:00) Tonga, Phoenix Islands","UTC-13"},
            { "(UTC+14:00) Christmas Island","UTC-14"}
        };

        /// <summary>
        /// Selects which pipeline GetQuery builds: Bucket returns documents with _id.min and
        /// _id.max, count returns a document with a Count field, and normal returns the report rows
        /// themselves.
        /// </summary>
        public enum BucketEnum
        {
            Bucket = 0,
            count = 1,
            normal = 2,
        }

        public class CustomFormModel
        {
            public int Editor { get; set; }
            public string ApplicationName { get; set; }
            public int NamingConvention { get; set; }
            public string XmlLayout { get; set; }
        }

        /// <summary>
        /// buckets is used only in Bucket mode; GetBuckets passes the number of buckets it wants
        /// the pipeline to produce.
        /// </summary>
        protected abstract BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool Bucket = false);
        /// <summary>
        /// A true result drops the item, and a false result keeps it in the report list.
        /// </summary>
        protected abstract bool FilterItem(object item);
        /// <summary>
        /// Receives null when ConsumeData returned null, otherwise the item itself if it is a
        /// BsonDocument array, or else the raw source document wrapped in a one-element array.
        /// </summary>
        protected abstract bool FilterExport(BsonDocument[] item);

        /// <summary>
        /// In ExportData the result goes straight to WriteRecord of the export type, so it must be
        /// readable as that type.
        /// </summary>
        protected abstract object ConsumeData(BsonDocument item);

        /// <summary>
        /// The defaults turn bucketing off and aim for about 5000 entries per bucket.
        /// </summary>
        public BaseReportLogic(Client client, bool useBucketing = false, int bucketSize = 5000)
        {
            StreamingClient = client;
            UseBucketing = useBucketing;
            BucketSize = bucketSize;
        }

        public Client StreamingClient { get; set; }
        public bool UseBucketing { get; set; }
        /// <summary>
        /// Filled by GetBuckets and left in place, so ExportData reuses the buckets from an earlier
        /// LoadBucketData run instead of querying again.
        /// </summary>
        public IEnumerable<BsonDocument> Buckets { get; set; }

        /// <summary>
        /// The server allows aggregations longer than 30 s only to the root instance (not in a folder).
        /// </summary>
        protected int QueryTimeout(int seconds) => Folder?.InFolderKey == null ? seconds : Math.Min(seconds, 30);

        /// <summary>
        /// A double so that Entries / BucketSize in GetBuckets is floating-point division before
        /// Math.Ceiling.
        /// </summary>
        public double Entries { get; set; }
        public string Collection { get; set; }
        /// <summary>
        /// A folder with an InFolderKey caps every query timeout at 30 seconds through
        /// QueryTimeout.
        /// </summary>
        public FolderInfo Folder { get; set; }

        public FolderInfo ChildFolder { get; set; }
        public double BucketSize { get; set; }
        /// <summary>
        /// dynamic because BucketData writes Start and End into it by key, so the object passed in
        /// must support string indexer assignment.
        /// </summary>
        public dynamic ReportPerams { get; set; }

        /// <summary>
        /// Streams the whole normal query once, with no bucketing. combinedwithAsync is checked
        /// first and maps each document through ConsumeDataWithAsync; otherwise CombinedData
        /// decides between per-document ConsumeData and collecting raw documents for
        /// ConsumeDataCombined.
        /// </summary>
        public virtual async Task<List<object>> LoadData(object reportPerams, bool CombinedData = false, bool combinedwithAsync = false)
        {
            List<object> reportData = new List<object>();

            // The parameters and the three load hooks are set before GetQuery, so the pipeline and
            // the consume methods can see them.
            ReportPerams = reportPerams;
            await LoadCustomForms();
            await LoadPeopleData();
            await LoadControllerTimeZones();

            var q1 = GetQuery(BucketEnum.normal);
            // Asks for 600 seconds, which QueryTimeout cuts to 30 inside a folder.
            var aggStream = await AggregateStream.Create(StreamingClient, Folder, Collection, q1, QueryTimeout(600));
            List<BsonDocument> CombinedDataObjects = new List<BsonDocument>();
            while (await aggStream.ReadAsync())
            {
                if(combinedwithAsync)
                {
                    dynamic consumedData = await ConsumeDataWithAsync(aggStream.Document);
                    if (!FilterItem(consumedData))
                    {
                        reportData.Add(consumedData);
                    }
                }
                else
                {
                    if (!CombinedData)
                    {
                        dynamic consumedData = ConsumeData(aggStream.Document);
                        if (!FilterItem(consumedData))
                        {
                            reportData.Add(consumedData);
                        }
                    }
                    else
                    {
                        // A combined report will need all data at once
                        CombinedDataObjects.Add(aggStream.Document);
                    }
                }
            }

            // In combined mode the list built in the loop is replaced by whatever
            // ConsumeDataCombined returns; the base version returns an empty list.
            if(CombinedData)
            {
                reportData = await ConsumeDataCombined(CombinedDataObjects);
            }

            aggStream.Dispose();

            return reportData;
        }

        /// <summary>
        /// Loads rows bucket by bucket into one list. It needs UseBucketing and gives null instead
        /// of data when the count query reports more than 20000 entries.
        /// </summary>
        public virtual async Task<List<object>> LoadBucketData(object reportPerams)
        {
            List<object> reportData = new List<object>();

            ReportPerams = reportPerams;
            await LoadCustomForms();
            await LoadPeopleData();
            await LoadControllerTimeZones();

            if (UseBucketing)
            {
                // Sets Entries and Buckets; Entries then decides whether any data is loaded at
                // all.
                await GetBuckets();
                if (Entries <= 20000)
                {
                    for (int i = 0; i < Buckets.Count(); i++)
                    {
                        // With export false, BucketData has already read the stream to its end and
                        // appended the kept rows to reportData, so only disposal remains.
                        var stream = await BucketData(i, reportData, false);
                        stream.Dispose();
                    }
                }
                else
                {
                    reportData = null;
                }
            }
            else
            {

                // LoadBucketData is unusable unless the constructor was given useBucketing true.
                throw new Exception("Bucketing Is not enabled to this report");
            }

            return reportData;
        }
        /// <summary>
        /// Writes a header for type, then streams every bucket and writes one CSV row per kept
        /// document. Cancellation is checked after each document, and the writer is returned with
        /// whatever rows were written so far. This path does not call the load hooks.
        /// </summary>
        public async Task<CsvHelper.CsvWriter> ExportData<type>(CancellationToken token, CsvWriter csv, object reportPerams, Action<long> progress = null)
        {
            List<object> reportData = new List<object>();
            ReportPerams = reportPerams;
            long progressIndex = 0;

            if (Buckets == null || !Buckets.Any())
            {
                await GetBuckets();
            }

            // The header is written once, before any bucket, so all buckets share one column
            // layout taken from type.
            csv.WriteHeader<type>();
            csv.NextRecord();

            for (int i = 0; i < Buckets.Count(); i++)
            {
                // With export true the stream comes back unread, and this loop reads it and
                // disposes it.
                var stream = await BucketData(i, reportData, true);
                while (await stream.ReadAsync())
                {
                    dynamic item = ConsumeData(stream.Document);
                    if (!FilterExport(item == null ? null : item as BsonDocument[] ?? new BsonDocument[] { stream.Document }))
                    {
                        csv.WriteRecord<type>(item);
                        csv.NextRecord();
                        // progressIndex++ passes the value before the increment, so the first
                        // document reports 0; filtered and written documents both advance the
                        // count.
                        progress?.Invoke(progressIndex++);
                        if (token.IsCancellationRequested)
                        {
                            stream.Dispose();
                            return csv;
                        }
                    }
                    else
                    {
                        progress?.Invoke(progressIndex++);
                        if (token.IsCancellationRequested)
                        {
                            stream.Dispose();
                            return csv;
                        }
                    }
                }
                stream.Dispose();
            }



            return csv;
        }


        void CreateCSV(CsvWriter writer)
        {
        }

        /// <summary>
        /// Runs a pipeline to completion in one call with a 60-second timeout request, which
        /// QueryTimeout can shorten to 30, and is used for the small count and bucket queries.
        /// </summary>
        private async Task<IEnumerable<BsonDocument>> Connect(BsonDocument[] query)
        {
            return await StreamingClient.AggregateAsync(Folder, Collection, query, QueryTimeout(60));
        }

        private async Task<int> GetEntries(BsonDocument[] query)
        {
            var results = await Connect(query);
            // No result gives 0. Otherwise the value is read from the first document's Count
            // field.
            return results.FirstOrDefault()?["Count"]?.AsInt32 ?? default(int);
        }

        private async Task GetBuckets()
        {
            Entries = await GetEntries(GetQuery(BucketEnum.count));

            // Example: Entries 12001 and BucketSize 5000 give Math.Ceiling(2.4002) = 3 buckets;
            // Entries 0 asks for 0 buckets.
            Buckets = await Connect(GetQuery(BucketEnum.Bucket, (int)Math.Ceiling(Entries / BucketSize)));
        }

        /// <summary>
        /// Narrows ReportPerams to one bucket's range and opens the normal query for it. When
        /// export is true the caller reads the stream; otherwise the kept rows are appended to
        /// reportData and the drained stream is returned for the caller to dispose.
        /// </summary>
        private async Task<AggregateStream> BucketData(int index, List<object> reportData, bool export)
        {
            List<object> items = new List<object>();

            // Start and End are overwritten on every call, so the GetQuery below sees only the
            // current bucket's bounds.
            ReportPerams["Start"] = Buckets.ElementAt(index)["_id"]["min"];
            ReportPerams["End"] = Buckets.ElementAt(index)["_id"]["max"];

            var q1 = GetQuery(BucketEnum.normal);

            var aggStream = await AggregateStream.Create(StreamingClient, Folder, Collection, q1, QueryTimeout(600));

            if (export)
            {
                return aggStream;
            }

            while (await aggStream.ReadAsync())
            {
                dynamic item = ConsumeData(aggStream.Document);
                if (!FilterItem(item))
                {
                    items.Add(item);
                }
            }

            // Rows are gathered in a local list first and added to the shared list in one step
            // after the stream ends.
            reportData.AddRange(items);
            return aggStream;
        }

        /// <summary>
        /// The three hooks do nothing by default; overrides load lookup data that ConsumeData can
        /// then use, and LoadData and LoadBucketData await them in this order before querying.
        /// </summary>
        protected virtual async Task LoadCustomForms()
        {
            await Task.CompletedTask;
        }

        protected virtual async Task LoadPeopleData()
        {
            await Task.CompletedTask;
        }

        protected virtual async Task LoadControllerTimeZones()
        {
            await Task.CompletedTask;
        }
        /// <summary>
        /// The named field's string, or null when the field is missing or BSON null. The
        /// LoadControllerTimeZones overrides read a controller's TimeZone with it.
        /// </summary>
        protected static string GetStringOrNull(BsonDocument document, string name)
        {
            BsonValue value = document.GetValue(name, BsonNull.Value);
            // A non-string value is returned as its ToString text rather than causing an error.
            return value.IsBsonNull ? null : value.ToString();
        }
        /// <summary>
        /// Called only by LoadData in combined mode, with every streamed document in arrival order.
        /// </summary>
        protected virtual async Task<List<object>> ConsumeDataCombined(List<BsonDocument> items)
        {
            await Task.CompletedTask;
            return new List<object>();
        }
        protected virtual async Task<object> ConsumeDataWithAsync(BsonDocument item)
        {
            await Task.CompletedTask;
            // The default hands back the document's first element, or a default element when the
            // document is empty.
            return item.Elements.FirstOrDefault();
        }

        /// <summary>
        /// Zero gives run-together title case, as in "first name" to "FirstName"; any other value
        /// also lowers the first letter, giving "firstName". ToTitleCase leaves all-capital words
        /// alone, so "ID number" becomes "IDNumber".
        /// </summary>
        public string ConvertToNamingConvention(string phrase, int namingConvention)
        {
            if (namingConvention == 0)
            {
                phrase = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(phrase);
                phrase = Regex.Replace(phrase, @"\s+", "");
            }
            else
            {
                phrase = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(phrase);
                phrase = Regex.Replace(phrase, @"\s+", "");
                phrase = char.ToLowerInvariant(phrase[0]) + phrase.Substring(1);
            }
            return phrase;
        }

        /// <summary>
        /// Shifts a time by the zone's UTC offset at that instant, so the daylight-saving offset
        /// depends on d's own date; for example 10:00 with a zone at -5 hours becomes 05:00.
        /// </summary>
        public DateTime? ConvertToLocal(DateTime? d, TimeZoneInfo t)
        {
            // The two extreme values are returned unchanged because adding an offset to them could
            // go outside the DateTime range.
            if (d == DateTime.MaxValue || d == DateTime.MinValue)
            {
                return d;
            }
            if (d != null)
            {
                TimeSpan utcOffset = t.GetUtcOffset(d.Value);
                return d.Value + utcOffset;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Maps a controller's rule string back to its display label by searching the values of
        /// GlobalTimeZones; for example "UTC0" gives "(UTC) Coordinated Universal Time".
        /// </summary>
        public string GetControllerTimeZoneAsync(string controllerTimeZone)
        {

            try
            {
                if (!string.IsNullOrEmpty(controllerTimeZone) && GlobalTimeZones != null)
                {
                    // A rule string with no entry gives null here, while empty input or a missing
                    // table gives "".
                    return GlobalTimeZones.Where(x => x.Value == controllerTimeZone).Select(y => y.Key).FirstOrDefault();
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                // Any exception is written to the console and treated the same as empty input.
                Console.WriteLine(e.ToString());
                return "";
            }
        }

    }
}
