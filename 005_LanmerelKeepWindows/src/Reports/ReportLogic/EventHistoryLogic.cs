/*
 * Builds and runs an event history report over MongoDB aggregation pipelines.
 * CreateEventHistoryReportPerams packs the filter options into a dynamic object whose members
 * GetQuery and ConsumeData later read through ReportPerams. GetQuery turns those options into one
 * of three pipelines: full event rows, time buckets with counts, or a single total. LoadPeopleData
 * fills a map of person documents keyed by id, and ConsumeData uses that map to turn each event
 * document into a flat row. The map must be loaded before rows are consumed, or every event that
 * has a person yields null; a row that fails to build comes back as null, which FilterItem flags.
 */
using Flurl;
using MongoDB.Bson;
using Reports.ReportLogic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using static MongoDB.Bson.BsonDocument;

namespace Reports.ReportLogic
{
    public class EventHistoryLogic : BaseReportLogic
    {
        /// <summary>
        /// Stores the target collection name and the folder whose InInstance and InstanceScope
        /// links GetQuery later uses to scope events; the three base arguments are passed as fixed
        /// values.
        /// </summary>
        public EventHistoryLogic(Lanmerel.Keep.WebApi.Wrapper.Client streamingClient, string collection, Lanmerel.Keep.WebApi.Model.FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }


        /// <summary>
        /// Person documents keyed by the string form of their _id; LoadPeopleData replaces the
        /// whole map and ConsumeData only reads it, so it stays empty until that load has run.
        /// </summary>
        private Dictionary<String, BsonDocument> peopleInInstance = new Dictionary<String, BsonDocument>();



        /// <summary>
        /// Both range ends are converted to UTC here, so GetQuery compares OccurredOn.Date against
        /// UTC values, and ConsumeData converts back with the stored TimeZone. A DateTime whose
        /// Kind is Local or Unspecified is treated as machine-local, so 09:00 on a machine at UTC+2
        /// is stored as 07:00 UTC. Start and End are only carried along; nothing here reads them.
        /// </summary>
        public dynamic CreateEventHistoryReportPerams(bool hidePersonDetails, bool spanscope, string[] forKeys, Tuple<DateTime, DateTime> forRange, TimeZoneInfo time, string start = null, string end = null)
        {
            dynamic no = new ExpandoObject();
            no.SpanScope = spanscope;
            no.ForKeys = forKeys;
            no.EventStart = forRange.Item1.ToUniversalTime();
            no.EventEnd = forRange.Item2.ToUniversalTime();
            no.TimeZone = time;
            no.Start = start;
            no.End = end;
            no.HidePersonDetails = hidePersonDetails;

            return no;
        }
        /// <summary>
        /// Builds the pipeline for the requested mode and returns null for any other mode, which
        /// FilterExport flags. The scope stage keeps events whose ResourceInstanceId equals the
        /// folder's InInstance link when SpanScope is false, or whose InstanceScopeId equals its
        /// InstanceScope link when it is true; the folder needs exactly one link of that relation,
        /// because none leaves a null that throws and several make SingleOrDefault throw.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {

            // Every mode starts with the same $match: at least one ObjectLinks entry whose
            // LinkedObjectId is among ForKeys, and OccurredOn.Date inside EventStart to EventEnd
            // inclusive. Each ForKeys string must parse as an ObjectId, or building the pipeline
            // throws.
            switch (mode)
            {
                // Bucket mode projects the displayed fields without EventData and lets $bucketAuto
                // split the matched events by OccurredOn.Date into the requested number of roughly
                // even groups, each with a count; for example, buckets = 4 over 100 events gives
                // about 25 per group.
                case BucketEnum.Bucket:
                    {
                        return new BsonDocument[]
                     {

                    new BsonDocument {
                        {
                            "$match",
                            new BsonDocument
                            {
                                { "ObjectLinks", new BsonDocument
                                {
                                    { "$elemMatch", new BsonDocument{ { "LinkedObjectId", new BsonDocument { {"$in", new BsonArray((((string[])ReportPerams.ForKeys).Select(x => new BsonObjectId(new ObjectId(x)))))}   } } }  }
                                }
                                },
                                new BsonDocument {
                                    { "$and", new BsonArray{ new BsonDocument{ { "OccurredOn.Date", new BsonDocument { {"$gte", ReportPerams.EventStart } } }  }, new BsonDocument{ { "OccurredOn.Date", new BsonDocument { {"$lte", ReportPerams.EventEnd } } }  } } }
                                }
                            }
                      }
                        },
                        !ReportPerams.SpanScope ?
                        new BsonDocument{
                            {"$match",
                                new BsonDocument{
                                 { "ResourceInstanceId",  new BsonObjectId(new ObjectId( ((Folder.ObjectLinks)).SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) }
                                }
                            }
                        }
                         : new BsonDocument{
                            {"$match",
                                new BsonDocument{
                                 {"InstanceScopeId", new BsonObjectId(new ObjectId( ((Folder.ObjectLinks)).SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) }
                                }
                            }
                        }    ,
                               new BsonDocument {
                     {"$project",
                                 new BsonDocument{
                 {"Priority" , 1 },
                    { "AlarmAcknowledgements" , 1 },
                    { "OccurredOn" , 1 },
                    { "MessageShort" , 1 },
                    { "ObjectLinks" , 1 },
                   { "Tags" , 1 }
                }
                            }
                        }
                        ,

                     new BsonDocument {
                         {
                                 "$bucketAuto", new BsonDocument {
                                     { "groupBy", "OccurredOn.Date"},
                                     { "buckets", buckets},
                                     { "output", new BsonDocument { { "count", new BsonDocument { { "$sum", 1 } } } } }
                                } }
                     }

                   };
                    }
                // Normal mode returns one document per event and, unlike bucket mode, keeps
                // EventData, which ConsumeData needs for the person check and the card number.
                case BucketEnum.normal:
                    {
                        return new BsonDocument[]
                     {

                    new BsonDocument {
                        {
                            "$match",
                            new BsonDocument
                            {
                                { "ObjectLinks", new BsonDocument
                                {
                                    { "$elemMatch", new BsonDocument{ { "LinkedObjectId", new BsonDocument { {"$in", new BsonArray((((string[])ReportPerams.ForKeys).Select(x => new BsonObjectId(new ObjectId(x)))))}   } } }   }
                                }
                                },
                                new BsonDocument {
                                    { "$and", new BsonArray{ new BsonDocument{ { "OccurredOn.Date", new BsonDocument { {"$gte", ReportPerams.EventStart } } }  }, new BsonDocument{ { "OccurredOn.Date", new BsonDocument { {"$lte", ReportPerams.EventEnd } } }  } } }
                                }
                            }
                      }
                        },
                        !ReportPerams.SpanScope ?
                        new BsonDocument{
                            {"$match",
                                new BsonDocument{
                                 {"ResourceInstanceId", new BsonObjectId(new ObjectId( ((Folder.ObjectLinks)).SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) }
                                }
                            }
                        }
                         : new BsonDocument{
                            {"$match",
                                new BsonDocument{
                                 { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) }
                                }
                            }
                        }    ,
                               new BsonDocument {
                     {"$project",
                                    new BsonDocument{
                                        {"Priority" , 1 },
                    { "AlarmAcknowledgements" , 1 },
                    { "OccurredOn" , 1 },
                    { "MessageShort" , 1 },
                    { "EventData" , 1 },
                    { "ObjectLinks" , 1 },
                   { "Tags" , 1 }
                }
                            }
                        }
                   };
                    }
                // Count mode drops the projection and ends with $count, giving a single document
                // whose Count field holds the number of matched events, or no document at all when
                // nothing matches.
                case BucketEnum.count:
                    {
                        return new BsonDocument[]
                        {

                    new BsonDocument {
                        {
                            "$match",
                            new BsonDocument
                            {
                                { "ObjectLinks", new BsonDocument
                                {
                                    { "$elemMatch", new BsonDocument{ { "LinkedObjectId", new BsonDocument { {"$in", new BsonArray((((string[])ReportPerams.ForKeys).Select(x => new BsonObjectId(new ObjectId(x)))))}   } } }   }
                                }
                                },
                                new BsonDocument {
                                    { "$and", new BsonArray{ new BsonDocument{ { "OccurredOn.Date", new BsonDocument { {"$gte", ReportPerams.EventStart } } }  }, new BsonDocument{ { "OccurredOn.Date", new BsonDocument { {"$lte", ReportPerams.EventEnd } } }  } } }
                                }
                            }
                      }
                        },
                        !ReportPerams.SpanScope ?
                        new BsonDocument{
                            {"$match",
                                new BsonDocument{
                                 {"ResourceInstanceId", new BsonObjectId(new ObjectId( ((Folder.ObjectLinks)).SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) }
                                }
                            }
                        }
                         : new BsonDocument{
                            {"$match",
                                new BsonDocument{
                                 {"InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) }
                                }
                            }
                        }    ,
                        new BsonDocument{ { "$count" , "Count" } }
                        }
                        ;
                    }
                default:
                    return null;
            }
        }



        /// <summary>
        /// True only for a null item; ConsumeData returns null when a row cannot be built, so those
        /// are the rows flagged.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        /// <summary>
        /// True only when no pipeline was built, which is what GetQuery returns for an unrecognized
        /// mode.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        protected async override Task LoadPeopleData()
        {
            try
            {

                // Selects every Person document, keeping only _id, CommonName, Addresses, Metadata
                // and ObjectLinks; ConsumeData reads _id, CommonName and Addresses from these.
                var peopleQuery = new List<BsonDocument>
                {
                    new BsonDocument {
                        {
                            "$match",
                            new BsonDocument
                            {
                               { "_t", "Person" }
                            }
                        }
                    },
                  new BsonDocument {
                     {"$project",
                                 new BsonDocument{
                                  { "_id" , 1 },
                 {"CommonName" , 1 },
                    { "Addresses" , 1},
                    { "Metadata" , 1},
                   { "ObjectLinks" , 1 }
                }
                        }
                    }
                    };


                // Reads from the KeepObjects collection named here, not from Collection.
                IEnumerable<BsonDocument> results = await StreamingClient.AggregateAsync(Folder, "KeepObjects", peopleQuery.ToArray(), QueryTimeout(60) , false);

                // Grouping by the _id string before ToDictionary keeps the first of any duplicate
                // ids instead of letting ToDictionary throw on a repeated key.
                peopleInInstance = results
                     .GroupBy(x => x["_id"].ToString())
                     .ToDictionary(y => y.Key, l => l.FirstOrDefault());




            }
            catch (Exception p)
            {
                // On failure the error is written to the console and rethrown, so the report does
                // not go on with a people map that would make person lookups fail.
                Console.WriteLine(p.ToString());
                throw;
            }
        }

        /// <summary>
        /// Turns one event document into a flat row. Outside the tag step, any missing field or
        /// wrong BSON type throws into the outer catch and the whole row becomes null, so an event
        /// lacking EventData, as bucket-mode results do, never yields a row.
        /// </summary>
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {


                var hidePersonDetails = ReportPerams.HidePersonDetails;


                dynamic printData = new ExpandoObject();

                printData.Priority = item["Priority"].ToString();



                // True when the acknowledgement array has at least one entry, false when it is
                // empty.
                printData.Acknowledgement = item["AlarmAcknowledgements"].AsBsonArray.Any();




                // Stored dates are read as UTC and shifted into the report time zone chosen in the
                // parameters.
                printData.OccurredOn = ConvertToLocal(item["OccurredOn"]["Date"].ToUniversalTime(), ReportPerams.TimeZone);






                // A null message becomes an empty string; a missing MessageShort field still
                // throws.
                printData.MessageShort = item["MessageShort"] is BsonNull ? "" : item["MessageShort"].ToString();





                // Only the presence of the Person key in EventData is checked; the person itself
                // is found through the event's ObjectLinks entry whose Relation is Person.
                if (item["EventData"].AsBsonDocument.TryGetValue("Person", out BsonValue objPersonid))
                {





                    // Null when no such link exists; two Person links make SingleOrDefault throw,
                    // and the row becomes null.
                    var personKey = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Person")?["LinkedObjectId"].ToString();

                    // FirstOrDefault scans the whole map; when the key is missing it gives a pair
                    // with a null Value, so the next line throws and the row becomes null. The
                    // same happens for every such event if LoadPeopleData has not run.
                    var person = peopleInInstance.FirstOrDefault(x => x.Key == personKey);

                    // With HidePersonDetails the person's id is shown instead of the name, and
                    // email and phone stay empty.
                    printData.Person = hidePersonDetails ? person.Value["_id"].ToString() : person.Value["CommonName"].ToString();
                    // The work email is the MailTo of the first address whose _t list includes
                    // EmailAddress and whose Type is Work, or null when there is none; the work
                    // phone below does the same with Phone and Number.
                    printData.WorkEmail = hidePersonDetails ? string.Empty : (personKey != null ? person.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty);
                    printData.WorkPhone = hidePersonDetails ? string.Empty : (personKey != null ? person.Value["Addresses"].AsBsonArray.Where(y =>
                    y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty);



                }
                else
                {
                    // Events without a person get empty strings rather than missing members, so
                    // rows from both branches carry the same fields.
                    printData.Person = string.Empty;
                    printData.WorkPhone = string.Empty;
                    printData.WorkEmail = string.Empty;
                }





                // CommonName of the single Controller link, or null without one; several
                // Controller links throw and null the row. Reader below works the same way.
                printData.Controller = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Controller")?["CommonName"].ToString();



                printData.Reader = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Reader")?["CommonName"].ToString();

                // The card number comes from EventData when present, otherwise an empty string.
                printData.card =
                     item["EventData"].AsBsonDocument.TryGetValue("EncodedCardNumber", out BsonValue objEvent) ? objEvent.ToString() : "";


                try
                {
                    // Each tag is followed by a space, so tags a and b give "a b "; a missing or
                    // non-array Tags field throws into the inner catch and leaves an empty string
                    // instead of nulling the row.
                    printData.Tags = item["Tags"] is BsonNull ? "" : String.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception ex)
                {
                    printData.Tags = "";
                }



                return printData;




            }
            catch (Exception ex)
            {
                // Any failure drops the event by returning null, which FilterItem reports.
                return null;
            }

        }



    }
}
