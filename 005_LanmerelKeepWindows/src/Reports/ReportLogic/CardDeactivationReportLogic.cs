/*
 * Finds card-assignment update events in which a card went from enabled to disabled, within one
 * instance scope or resource instance taken from the folder's links, and turns each match into a
 * flat report row. CreateCardDeactivationReportParams packs the options into an ExpandoObject
 * whose fields match the ones GetQuery and ConsumeData read from ReportPerams. GetQuery builds the
 * aggregation stages, and the mode picks whether they end in projected rows, date buckets or a
 * count. ConsumeData maps each result document and returns null when mapping fails, which
 * FilterItem reports.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Reports.ReportLogic {
    public class CardDeactivationReportLogic : BaseReportLogic {
        public CardDeactivationReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000) {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Both range ends are converted to UTC, so a DateTime of Unspecified kind is treated as
        /// local time. The time zone is kept so ConsumeData can turn stored UTC times back into
        /// local times.
        /// </summary>
        public dynamic CreateCardDeactivationReportParams(bool hidePersonDetails, bool spanscope, string[] forKeys, Tuple<DateTime, DateTime> forRange, TimeZoneInfo time, string start = null, string end = null, bool useLocalTime = false) {

            dynamic obj = new ExpandoObject();

            obj.SpanScope = spanscope;

            obj.ForKeys = forKeys;

            obj.EventStart = forRange.Item1.ToUniversalTime();

            obj.EventEnd = forRange.Item2.ToUniversalTime();

            obj.TimeZone = time;

            obj.UseLocal = useLocalTime;

            obj.Start = start;

            obj.End = end;

            obj.HidePersonDetails = hidePersonDetails;

            return obj;
        }

        /// <summary>
        /// Stage order matters: event match, scope match, unwind, Person filter, lookup, optional
        /// key filter, then the mode-specific tail.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false) {
            var baseDataMatch = new List<BsonDocument>
            {
                new BsonDocument
                {
                    {"$match", new BsonDocument
                        {
                            { "EventData.Action", "PUT" },
                            { "EventData.Types", "CardAssignment" },
                            { "EventData.AfterData.IsDisabled", true },
                            { "EventData.BeforeData.IsDisabled", false }
                        }
                    }
                }
            };

            // SingleOrDefault throws if the folder has two links with this relation. If it has
            // none, reading LinkedObjectKey throws. The key must be a 24-digit hex string or the
            // ObjectId constructor throws.
            if (ReportPerams.SpanScope) {
                baseDataMatch.Add(
                    new BsonDocument { { 
                        "$match", new BsonDocument { { 
                            "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } } } });
            } else {
                baseDataMatch.Add(
                    new BsonDocument { { 
                        "$match", new BsonDocument { { 
                            "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) } } } });
            }

            // Unwinding yields one document per link, so an event with two Person links gives two
            // report rows.
            baseDataMatch.Add(new BsonDocument { { "$unwind", "$ObjectLinks" } });
            baseDataMatch.Add(new BsonDocument { { "$match", new BsonDocument { { "ObjectLinks.Relation", "Person" } } } });

            // Later stages and ConsumeData read the Person fields from this stage's output.
            baseDataMatch.Add(new BsonDocument { { "$keepLookup", new BsonDocument { { "as", "Person" }, { "localField", "ObjectLinks.LinkedObjectId" } } } });
            
            // An empty key list adds no filter and keeps every person. Each key must parse as an
            // ObjectId.
            if (((IEnumerable<string>)ReportPerams.ForKeys).Any()) {
                baseDataMatch.Add(new BsonDocument { { "$match", 
                    new BsonDocument { { "ObjectLinks.LinkedObjectId", new BsonDocument { { "$in", new BsonArray(((IEnumerable<string>)ReportPerams.ForKeys).Select(x => new BsonObjectId(new ObjectId(x)))) } } } } } });
            }

            var projector = new BsonDocument {{ "$project",
                new BsonDocument {
                    { "Person._id", 1 },
                    { "Person.CommonName", 1 },
                    { "Person.ObjectLinks", 1 },
                    { "Person.Addresses", 1 },
                    { "Person.Tags", 1 },
                    { "EventData", 1 },
                    { "OccurredOn", 1 }
                }
            }};

            // Built on every call but added only in Bucket mode. It groups by event date into the
            // requested number of buckets, with a document count for each.
            var bucketAuto = new BsonDocument
            {{
                    "$bucketAuto", new BsonDocument
                    {
                        { "groupBy", "$OccurredOn.Date" },
                        { "buckets", buckets},
                        { "output", new BsonDocument
                            {
                                { "count", new BsonDocument
                                    {
                                        { "$sum", 1 }
                                    }
                                }
                            }
                        }
                    }
            }};

            switch (mode) {
                case BucketEnum.Bucket:
                    baseDataMatch.Add(projector);
                    baseDataMatch.Add(bucketAuto);
                    return baseDataMatch.ToArray();
                case BucketEnum.normal:
                    baseDataMatch.Add(projector);
                    return baseDataMatch.ToArray();
                // The projection is skipped here. The result is a single document such as { Count:
                // 12 }, or no document when nothing matches.
                case BucketEnum.count:
                    baseDataMatch.Add(new BsonDocument {
                        { "$count", "Count" }
                    }); return baseDataMatch.ToArray();
                // Any other mode gives no pipeline.
                default: return null;
            }
        }

        /// <summary>
        /// Null items are the rows that ConsumeData could not map.
        /// </summary>
        protected override bool FilterItem(dynamic item) => item == null;

        protected override bool FilterExport(BsonDocument[] item) => item == null;

        protected override dynamic ConsumeData(BsonDocument item) {
            try {
                // When the flag is true, the person and user are shown by key, and the work email
                // and phone are left blank.
                bool showEverything = ReportPerams.HidePersonDetails;
                dynamic ret = new ExpandoObject();
                // A null id gives an empty key rather than the text of BsonNull.
                string personKey = item["Person"]["_id"] is BsonNull ? string.Empty : item["Person"]["_id"].ToString();
                ret.Person = showEverything ? personKey : item["Person"]["CommonName"] is BsonNull ? string.Empty : item["Person"]["CommonName"].ToString();
                // Takes the first address whose _t list contains EmailAddress and whose Type is
                // Work. If there is none, the result is null.
                ret.WorkEmail = showEverything ? string.Empty
                            : (item["Person"]["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")
                            .Select(z => z["MailTo"]).FirstOrDefault())?.ToString();
                ret.WorkPhone = showEverything ? string.Empty
                            : (item["Person"]["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work")
                            .Select(z => z["Number"]).FirstOrDefault())?.ToString();
                ret.DisplayCardNumber = ((item["EventData"]["AfterData"]["DisplayCardNumber"]).ToString());
                ret.EncodedCardNumber = ((item["EventData"]["AfterData"]["EncodedCardNumber"]).ToString());
                // The activation date comes from the card's state after the update, and the
                // deactivation date is the event time. Both are converted with the report's time
                // zone.
                ret.ActiveOn = ConvertToLocal((item["EventData"]["AfterData"]["ActiveOn"]).ToUniversalTime(), ReportPerams.TimeZone);
                ret.DeactivatedOn = ConvertToLocal((item["OccurredOn"]["Date"].ToUniversalTime()), ReportPerams.TimeZone);

                ret.User = showEverything ? item["EventData"]["User"]["LinkedObjectKey"] is BsonNull ? "" : item["EventData"]["User"]["LinkedObjectKey"].ToString()
                    : item["EventData"]["User"]["CommonName"].ToString();
                ret.Note = item["EventData"]["AfterData"]["Note"] is BsonNull ? "" : item["EventData"]["AfterData"]["Note"].ToString();
                // This is null when the person has no BadgeType link.
                ret.BadgeType = item["Person"]["ObjectLinks"].AsBsonArray.FirstOrDefault(z => z["Relation"].ToString() == "BadgeType")?["CommonName"].ToString();
                // A link stored without a name adds nothing to the list.
                ret.AccessLevels = string.Join(", ", item["Person"]["ObjectLinks"].AsBsonArray.Where(a => a["Relation"] == "AccessLevel" && a["CommonName"] != BsonNull.Value).Select(x => x.AsBsonDocument).Select(c => c["CommonName"].AsString));
                // Every tag is followed by a space, so ["A","B"] gives "A B ". The inner catch
                // blanks the tags on a bad shape instead of losing the whole row.
                try { ret.Tags = (item["Person"]["Tags"]) is BsonNull ? "" :
                        string.Concat(item["Person"]["Tags"].AsBsonArray.Select(y => string.Format("{0} ", y))); }
                catch (Exception) { ret.Tags = ""; }

                return ret;
            } catch (Exception) {
                // A missing field anywhere above makes the BsonDocument indexer throw, so the row
                // becomes null.
                return null;
            }
        }
    }
}
