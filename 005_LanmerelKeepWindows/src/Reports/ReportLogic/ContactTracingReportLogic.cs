/*
 * Builds a contact-tracing report from event documents by finding the events of one chosen person
 * and listing other events at the same reader within a set number of seconds.
 * CreateContactTracingReportParams packs the user's choices into a dynamic object whose field
 * names match those that GetQuery and ConsumeDataCombined read from ReportPerams. GetQuery turns
 * them into a MongoDB aggregation pipeline filtered by event type, date range and folder scope,
 * and ConsumeDataCombined pairs the returned events in memory. Before pairing, ConsumeDataCombined
 * loads the folder's Person documents into peopleInInstance, which GetEmail, GetPhone and
 * GetBadgeType search for each row, so those helpers only work after that load.
 */
using DevExpress.Xpf.Core;

using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

using MongoDB.Bson;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Reports.ReportLogic
{
    public class ContactTracingReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Person documents of the folder, each with _id, CommonName, Addresses, Metadata and
        /// ObjectLinks; set by ConsumeDataCombined and read by the Get helpers.
        /// </summary>
        IEnumerable<MongoDB.Bson.BsonDocument> peopleInInstance { get; set; }
        /// <summary>
        /// Folder is used in two places: its object links choose the scope that GetQuery matches
        /// on, and the people lookup in ConsumeDataCombined runs against it.
        /// </summary>
        public ContactTracingReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;

        }
        /// <summary>
        /// forRange gives inclusive bounds on OccurredOn.Date, and contactWindow is in seconds.
        /// Each entry of eventKeys must parse as an ObjectId, because GetQuery converts every key
        /// with new ObjectId.
        /// </summary>
        public dynamic CreateContactTracingReportParams(bool hidePersonDetails,bool spanscope, string[] eventKeys, string personKey, int contactWindow, Tuple<DateTime, DateTime> forRange, string start = null, string end = null)
        {
            dynamic expandoObject = new ExpandoObject();
            expandoObject.SpanScope = spanscope;
            expandoObject.EventStart = forRange.Item1;
            expandoObject.EventEnd = forRange.Item2;
            expandoObject.EventKeys = eventKeys;
            expandoObject.PersonKey = personKey;
            expandoObject.ContactWindow = contactWindow;
            expandoObject.Start = start;
            expandoObject.End = end;
            expandoObject.HidePersonDetails = hidePersonDetails;
            return expandoObject;
        }
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            List<BsonDocument> query = new List<BsonDocument>();
            // First stage keeps events whose EventTypeId is one of the chosen keys and whose date
            // lies in the range, both ends included.
            query.Add(new BsonDocument {
                    {"$match",new BsonDocument {
                        {"EventTypeId",new BsonDocument { { "$in",new BsonArray(((string[]) ReportPerams.EventKeys).Select(x=> new BsonObjectId(new ObjectId(x))))} } }
                        ,{ "OccurredOn.Date",new BsonDocument{ { "$gte",ReportPerams.EventStart },{ "$lte",ReportPerams.EventEnd} } }}}});

            // SpanScope chooses between matching on InstanceScopeId and on ResourceInstanceId. The
            // folder is expected to have exactly one link with the matching relation:
            // SingleOrDefault throws on two, and a missing link leaves nothing to read
            // LinkedObjectKey from.
            query.Add(ReportPerams.SpanScope ?
                  new BsonDocument {
                        {"$match",new BsonDocument{
                            {
                                "InstanceScopeId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InstanceScope").LinkedObjectKey))
                            }
                        }}
                    } :
                    new BsonDocument
                    {
                {"$match", new BsonDocument{
                    {

                        "ResourceInstanceId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InInstance").LinkedObjectKey))}
                    }
                }
            });

            // PersonLink holds only the ObjectLinks entries whose Relation is Person, as an array
            // that can be empty.
            query.Add(
            new BsonDocument
            {
                {
                    "$addFields", new BsonDocument
                        {
                            { "PersonLink", new BsonDocument
                                {
                                    {
                                        "$filter", new BsonDocument
                                        {

                                            new BsonElement("input", "$ObjectLinks"),
                                            new BsonElement("as", "person" ) ,
                                            new BsonElement("cond",  new BsonDocument("$eq", new BsonArray{"$$person.Relation", "Person"}))
                                        }
                                    }
                                }
                            }
                        }
                    }
            });

            // Removes only _id, so ObjectLinks, EventData and OccurredOn stay for
            // ConsumeDataCombined to read.
            var createFields = new BsonDocument {
                        {"$project",new BsonDocument{
                            { "_id",0 },
                           }
                }
            };
            // Spreads the matched events over the requested number of date ranges, each with a
            // count of its events.
            var bucketPipeline = new BsonDocument {
                { "$bucketAuto", new BsonDocument {
                    { "groupBy", "$OccurredOn.Date" },
                    { "buckets", buckets},
                    { "output", new BsonDocument{
                            { "count", new BsonDocument{ { "$sum", 1 } } },
                        } }
                } }
            };
            switch(mode)
            {
                case BucketEnum.Bucket:
                    query.Add(createFields);
                    query.Add(bucketPipeline);
                    return query.ToArray();
                case BucketEnum.normal:
                    query.Add(createFields);
                    return query.ToArray();
                // Count mode returns a single document whose Count field is the number of matching
                // events; no projection is needed first.
                case BucketEnum.count:
                    query.Add(new BsonDocument {
                        {
                            "$count","Count"
                            }
                    });
                    return query.ToArray();
                // Any other mode yields a null pipeline rather than an empty one.
                default:
                    return null;
            }
        }


        /// <summary>
        /// True only for a null item; every non-null item gives false.
        /// </summary>
        protected override bool FilterItem(object item)
        {
            return item == null;
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Produces nothing per document, because each contact row needs two events from the same
        /// batch; rows come from ConsumeDataCombined.
        /// </summary>
        protected override object ConsumeData(BsonDocument item)
        {
            return null;
        }

        protected async override Task<List<object>> ConsumeDataCombined(List<BsonDocument> items)
        {

            try
            {
                bool hidePersonDetails = ReportPerams.HidePersonDetails;
                List<object> reportData = new List<object>();
                // Any link whose LinkedObjectId equals PersonKey counts here, whatever its
                // Relation.
                var targetPersonEvents = items.Where(x => x["ObjectLinks"].AsBsonArray.Any(y => y["LinkedObjectId"].ToString() == ReportPerams.PersonKey));
                var personQuery = new List<BsonDocument>
                {
                    new BsonDocument{
                        {"$match",new BsonDocument{
                            {"_t","Person"}
                            }
                        }
                    },
                    new BsonDocument{
                        {"$project",new BsonDocument{
                            { "_id",1 },
                            { "CommonName",1 },
                            { "Addresses",1},
                            { "Metadata",1 },
                            { "ObjectLinks",1 }}
                        }
                    }
                };
                // Must complete before the loop, because AddRange enumerates the Select right away
                // and the Get helpers read peopleInInstance while each row is built.
                peopleInInstance = await StreamingClient.AggregateAsync(Folder, "KeepObjects", personQuery.ToArray(), QueryTimeout(60), false);
                foreach (var targetPersonEvent in targetPersonEvents)
                {
                    // More than one Person link makes SingleOrDefault throw here, outside the
                    // inner try, so the outer catch ends the whole report with null.
                    var personKey = targetPersonEvent["ObjectLinks"].AsBsonArray.SingleOrDefault(y => y["Relation"].ToString() == "Person")?["LinkedObjectId"].ToString();
                    try
                    {
                        // An event is a contact when it shares the target event's Reader link, its
                        // Person link is not the chosen person, and the gap is within
                        // ContactWindow seconds. For example, with a target at 10:00:00 and
                        // ContactWindow 300, an event at 10:04:30 is 270 seconds away and is kept,
                        // while one at 10:05:01 is 301 seconds away and is dropped. Events with no
                        // Person link pass the person test. A contact event near several target
                        // events gives one row per pairing.
                        reportData.AddRange(items.Where(x => x["ObjectLinks"].AsBsonArray.Any(y => y["Relation"].ToString() == "Reader" && y["LinkedObjectId"] == targetPersonEvent["ObjectLinks"].AsBsonArray.SingleOrDefault(z => z["Relation"].ToString() == "Reader")?["LinkedObjectId"]) && x["ObjectLinks"].AsBsonArray.SingleOrDefault(y => y["Relation"].ToString() == "Person")?["LinkedObjectId"]?.ToString() != ReportPerams.PersonKey && Math.Abs(targetPersonEvent["OccurredOn"]["Date"].AsBsonDateTime.ToLocalTime().Subtract(x["OccurredOn"]["Date"].AsBsonDateTime.ToLocalTime()).TotalSeconds) <= ReportPerams.ContactWindow)
                                     .Select(x => new
                                     {
                                         PersonKey = hidePersonDetails ? personKey : (targetPersonEvent["EventData"]["Person"] is BsonNull ? "" : targetPersonEvent["EventData"]["Person"]?.ToString()),
                                         Person = !hidePersonDetails ? (x["EventData"]["Person"] is BsonNull ? "" : x["EventData"]["Person"]?.ToString()) : (x["ObjectLinks"].AsBsonArray.SingleOrDefault(y => y["Relation"].ToString() == "Person")?["LinkedObjectId"] is BsonNull ? "" : x["ObjectLinks"].AsBsonArray.SingleOrDefault(y => y["Relation"].ToString() == "Person")?["LinkedObjectId"]?.ToString()),
                                         Email = !hidePersonDetails ?  GetEmail(x["ObjectLinks"].AsBsonArray.SingleOrDefault(y => y["Relation"].ToString() == "Person")?["LinkedObjectId"]?.ToString()):"",
                                         Phone = !hidePersonDetails ? GetPhone(x["ObjectLinks"].AsBsonArray.SingleOrDefault(y => y["Relation"].ToString() == "Person")?["LinkedObjectId"]?.ToString()):"",
                                         BadgeType = GetBadgeType(x["ObjectLinks"].AsBsonArray.SingleOrDefault(y => y["Relation"].ToString() == "Person")?["LinkedObjectId"]?.ToString()),
                                         Reader = x["EventData"]["Reader"] is BsonNull ? "" : x["EventData"]["Reader"]?.ToString(),
                                         EventA = targetPersonEvent["OccurredOn"]["Date"].AsBsonDateTime.ToLocalTime(),
                                         EventB = x["OccurredOn"]["Date"].AsBsonDateTime.ToLocalTime(),
                                         TimeDifference = (targetPersonEvent["OccurredOn"]["Date"].AsBsonDateTime.ToLocalTime().Subtract(x["OccurredOn"]["Date"].AsBsonDateTime.ToLocalTime())).Duration().ToString()
                                     }));
                    }
                    catch (Exception ex)
                    {
                        // A failure while building rows for one target event is logged, and the
                        // loop goes on to the next target event.
                        Console.WriteLine(ex);
                    }
                }
                await Task.CompletedTask;
                return reportData;
            }
            catch (Exception ex)
            {
                // Any failure outside the per-event try returns null instead of a partial list.
                Console.WriteLine(ex); return null;
            }
        }

        /// <summary>
        /// Returns an empty string when v is null or matches no loaded person, and null when the
        /// person has no work email address.
        /// </summary>
        private string GetEmail(string v)
        {
            try
            {
                // Of the people whose _id string equals v, the one that sorts first by CommonName
                // is taken. The default pair has a null Key, which marks "not found".
                var personEntry = peopleInInstance.Where(a => a["_id"].ToString() == v).GroupBy(x => x["_id"].ToString()).ToDictionary(y => y.Key, l => l.OrderBy(z => z["CommonName"]).FirstOrDefault()).FirstOrDefault();

                if (personEntry.Key != null)
                {

                    // An address qualifies only if its _t array contains EmailAddress and its Type
                    // is Work; the first such MailTo is returned. A missing Addresses field or an
                    // _t that is not an array throws and ends in the catch, giving an empty
                    // string.
                    return personEntry.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString();
                }
                else
                    return string.Empty;
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        private string GetPhone(string v)
        {
            try
            {
                // Finds the person in the same way as GetEmail, and each call rescans the whole of
                // peopleInInstance.
                var personEntry = peopleInInstance.Where(a => a["_id"].ToString() == v).GroupBy(x => x["_id"].ToString()).ToDictionary(y => y.Key, l => l.OrderBy(z => z["CommonName"]).FirstOrDefault()).FirstOrDefault();
                if (personEntry.Key != null)
                {
                    // Takes the Number of the first address whose _t contains Phone and whose Type
                    // is Work, or null if there is none.
                    return personEntry.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString();
                }
                else
                    return string.Empty;
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }

        private string GetBadgeType(string v)
        {
            try
            {
                var personEntry = peopleInInstance.Where(a => a["_id"].ToString() == v).GroupBy(x => x["_id"].ToString()).ToDictionary(y => y.Key, l => l.OrderBy(z => z["CommonName"]).FirstOrDefault()).FirstOrDefault();
                if (personEntry.Key != null)
                {
                    // Returns the CommonName of the person's single BadgeType link, or null when
                    // there is no such link. Two BadgeType links, or ObjectLinks that is not an
                    // array, throw and end in the catch with an empty string.
                    return (personEntry.Value["ObjectLinks"] as BsonArray).SingleOrDefault(y => y["Relation"] == "BadgeType")?["CommonName"]?.ToString();
                }
                else
                    return string.Empty;
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return string.Empty;
            }
        }
    }
}
