/*
 * Builds MongoDB aggregation pipelines over audit-log documents and turns each returned document
 * into a flat report row. CreateAuditLogsReportParams packs the scope flag, UTC date range and
 * time zone into a dynamic object, and GetQuery and ConsumeData read those values back through
 * ReportPerams, so the parameters must be in place before a query is built or a row is converted.
 * Every pipeline starts with a date-range match and a scope match taken from the folder's object
 * links. It then ends with a projection, a projection plus automatic bucketing, or a count,
 * depending on the mode.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Reports.ReportLogic
{
    public class AuditLogsReportLogic : BaseReportLogic
    {
        #region Public Constructors

        /// <summary>
        /// The folder's ObjectLinks supply the instance keys that GetQuery matches on.
        /// </summary>
        public AuditLogsReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient,false,5000)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Both range ends go through ToUniversalTime, so Local or Unspecified values are shifted
        /// by the machine's offset. Start and End are stored as given and default to null.
        /// </summary>
        public dynamic CreateAuditLogsReportParams(bool spanscope,Tuple<DateTime, DateTime> forRange, TimeZoneInfo time, string start = null, string end = null)
        {
            dynamic report_params = new ExpandoObject();
            report_params.SpanScope = spanscope;
            report_params.EventStart = forRange.Item1.ToUniversalTime();
            report_params.EventEnd = forRange.Item2.ToUniversalTime();
            report_params.TimeZone = time;
            report_params.Start = start;
            report_params.End = end;     

            return report_params;
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            List<BsonDocument> array = new List<BsonDocument>();
            // Keeps only the four fields that ConsumeData reads.
            BsonDocument b = new BsonDocument()
                {
                       { "$project", new BsonDocument()
                           {
                           { "OccurredOn", 1 },
                           { "EventData",1 }, 
                           { "ObjectLinks",1},
                           { "MessageShort",1}
                           }
                       }
                    };

            // Splits the matched documents into the requested number of roughly equal groups by
            // OccurredOn.Date and counts each group; for example, 100 documents with buckets = 4
            // gives about 25 per bucket. This stage is built on every call but added only in
            // Bucket mode.
            BsonDocument r = new BsonDocument()
            {
                    { "$bucketAuto", new BsonDocument()
                     {
                           { "groupBy", "$OccurredOn.Date" },
                           { "buckets", buckets },
                           { "output", new BsonDocument()
                                {
                                    { "count", new BsonDocument()
                                        {
                                            { "$sum",1 }
                                        }
                                    }
                                }
                            }
                        }
                    }
            };


            
            // Both bounds are inclusive, and this match always runs before the scope match.
            array.Add(new BsonDocument()
            {
                { "$match", new BsonDocument()
                    {
                        {
                          "OccurredOn.Date", new BsonDocument()

                           {
                            {"$gte", ReportPerams.EventStart },
                            {"$lte", ReportPerams.EventEnd }
                           }

                        }
                    }
                }
            });

            
            // When SpanScope is false, the query matches ResourceInstanceId using the key of the
            // "InInstance" link. When it is true, it matches InstanceScopeId using the key of the
            // "InstanceScope" link. In both cases the key string must parse as an ObjectId.
            if (!ReportPerams.SpanScope)
                array.Add( new BsonDocument { { "$match", new BsonDocument { { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.Where(x => x.Relation == "InInstance").SingleOrDefault().LinkedObjectKey)) } } } });
            else
                array.Add(new BsonDocument { { "$match", new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.Where(x => x.Relation == "InstanceScope").SingleOrDefault().LinkedObjectKey)) } } } });

            var arr = array;
            var project = b;
            var stage = r;
            // Count mode skips the projection and puts the total in a field named Count. Any other
            // mode value returns null.
            switch (mode)
            {
                case BucketEnum.Bucket:
                    arr.Add(project);
                    arr.Add(stage);
                    return array.ToArray();

                case BucketEnum.normal:
                    arr.Add(project);
                    return array.ToArray();

                case BucketEnum.count:

                    arr.Add(new BsonDocument() { { "$count", "Count" } });
                    return array.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Returns true only for a null item, which is what ConsumeData produces when a document
        /// fails to convert.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {
                dynamic d = new ExpandoObject();

                // The stored date is normalised to UTC and then converted into the report's time
                // zone.
                d.OccurredOn = ConvertToLocal(item["OccurredOn"]["Date"].ToUniversalTime(), ReportPerams.TimeZone);
                d.Action = item["EventData"].AsBsonDocument.Contains("Action") ? ((dynamic)item["EventData"]["Action"]).ToString() : "";
                // A missing Action or Types gives an empty string; Types ["Read","Write"] becomes
                // "Read, Write".
                d.Types = item["EventData"].AsBsonDocument.Contains("Types") ? string.Join(", ", item["EventData"]["Types"].AsBsonArray.Select(y => ((dynamic)y).ToString())) : "" ;
                // Uses the CommonName of the first link whose Relation is "User", or an empty
                // string if there is none.
                d.User = item["ObjectLinks"].AsBsonArray.Where(y => y["Relation"] == "User").Select(c => c["CommonName"].AsString).FirstOrDefault() ?? "";
                d.MessageShort = ((dynamic)item["MessageShort"]).ToString();

                return d;
            }
            catch (Exception ex)
            {
                // Any conversion error, such as a missing MessageShort, is written to the console,
                // and the row becomes null.
                Console.WriteLine(ex);
                return null;
            }
        }


        #endregion Protected Methods
    }
}
