/*
 * Produces an entry and exit report over access events. MongoDB aggregation pipelines pick events
 * of chosen types in a time range that fall inside the folder's scope and touch chosen in or out
 * readers. They then pair each event's person link with its reader and controller links.
 * CreateEntryExitReportPerams gathers the user's choices into a dynamic object using the member
 * names that GetQuery and ConsumeDataCombined later read from ReportPerams. GetQuery builds a
 * bucket, row or count pipeline, and ConsumeDataCombined groups the rows by weekday into one
 * output row per person with a time-ordered IN or OUT text cell per day. LoadControllerTimeZones
 * fills the controller-to-time-zone map that ConsumeDataCombined reads, so zones are only found if
 * it has run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Dynamic;
using System.Windows.Threading;
using System.Windows;

namespace Reports.ReportLogic
{
    /// <summary>
    /// Report logic for entry and exit events, driven through the overridden query, filter, consume
    /// and time-zone loading members, with every report choice read from the ReportPerams object.
    /// </summary>
    public class EntryExitLogic : BaseReportLogic
    {
        /// <summary>
        /// Maps a controller _id, as a hex string, to its TimeZone text. Only
        /// LoadControllerTimeZones writes it, and only non-null zones are stored.
        /// ConsumeDataCombined reads it with TryGetValue, so an absent controller yields an empty
        /// zone rather than an exception.
        /// </summary>
        private Dictionary<string, string> ControllerTimeZones = new Dictionary<string, string>();
        public EntryExitLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            // Folder is later the source of the scope ids in GetQuery and is passed to every
            // aggregation call in this class.
            Collection = collection;
            Folder = folder;
        }



        /// <summary>
        /// Collects the report choices into an ExpandoObject whose member names (SpanScope,
        /// ForPeople, InReaders, OutReaders, EventKey, EventStart, EventEnd, HidePersonDetails) are
        /// the ones GetQuery and ConsumeDataCombined read back, so renaming one here breaks those
        /// reads at run time, not at compile time. The arrays are stored as given and later cast to
        /// string[] and passed to Any, Concat and Select, so a null array makes those calls throw.
        /// An empty forPeople means no person filter. Start and End are kept as given and are not
        /// read in this class.
        /// </summary>
        public dynamic CreateEntryExitReportPerams(bool hidePersonDetails, bool spanscope,
            string[] forPeople,
            string[] inReaders, string[] outReaders, string[] eventKeys,
            Tuple<DateTime, DateTime> forRange, string start = null, string end = null)
        {

            // Only the Kind label changes below: SpecifyKind keeps the clock value and does no
            // conversion, so times picked as local values are queried as if they were UTC values.
            DateTimeKind dateTime = DateTimeKind.Utc;
                dynamic LocalreportPerams = new ExpandoObject();
                LocalreportPerams.SpanScope = spanscope;
                LocalreportPerams.ForPeople = forPeople;
                LocalreportPerams.InReaders = inReaders;
                LocalreportPerams.OutReaders = outReaders;
                LocalreportPerams.EventKey = eventKeys;
                // The start keeps its time of day, so a start at 09:00 leaves out earlier events
                // on that day.
                LocalreportPerams.EventStart = DateTime.SpecifyKind(forRange.Item1, dateTime);
                // The end is widened to the last whole second of its day: an end of 14:30 becomes
                // 23:59:59 of the same day, and GetQuery compares with $lte, so events up to that
                // second are included.
                LocalreportPerams.EventEnd = DateTime.SpecifyKind(forRange.Item2.Date.AddDays(1).AddSeconds(-1), dateTime);
                LocalreportPerams.Start = start;
                LocalreportPerams.End = end;
                LocalreportPerams.HidePersonDetails = hidePersonDetails;
            // Returned as dynamic. Nothing here stores it, so where it goes is up to the caller.
            return LocalreportPerams;
        }

      

        /// <summary>
        /// Builds the aggregation over the event collection for one mode. Bucket returns auto-sized
        /// groups with counts, normal returns one row per person and per reader or controller link
        /// of each event, and count returns a single total document. The buckets argument is read
        /// only by Bucket mode.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode,int buckets=0, bool bucket = false)
        {

            List<BsonDocument> pipline;
            // Each case rebuilds the shared leading stages on its own, so any change to the
            // filters must be made in all three cases to keep buckets, rows and counts in
            // agreement.
            switch (mode)
            {
                // Bucket mode runs the shared filters and the person-to-link pairing, then trims
                // fields and hands the result to $bucketAuto.
                case BucketEnum.Bucket:

                    // Shared leading stages. First keep events whose EventTypeId equals any
                    // EventKey id and whose EventData.MessageTime lies in [EventStart, EventEnd],
                    // both ends included. Then keep events in the folder's scope: by
                    // InstanceScopeId from its InstanceScope link when SpanScope is set, else by
                    // ResourceInstanceId from its InInstance link. Finally keep events with an
                    // ObjectLinks entry pointing at any in or out reader. SingleOrDefault throws
                    // on two links of that relation, a missing link throws at LinkedObjectKey, and
                    // new ObjectId throws for any string that is not valid ObjectId hex.
                    pipline = new List<BsonDocument>(){new BsonDocument()
                        {
                            {"$match", new BsonDocument()
                                {
                                    {"$or", new BsonArray(((string[])ReportPerams.EventKey).Select(x => new BsonDocument()
                                    {
                                        {"EventTypeId",new BsonObjectId(new ObjectId(x))}

                                    }))}
                                }
                            }
                        },new BsonDocument()
                        {
                            {"$match",new BsonDocument()
                                {
                                    {"$and", new BsonArray()
                                        {
                                            new BsonDocument()
                                            {
                                                {"EventData.MessageTime",new BsonDocument()
                                                    {
                                                        {"$gte",ReportPerams.EventStart}
                                                    }
                                                }
                                            },
                                            new BsonDocument()
                                            {
                                                {"EventData.MessageTime",new BsonDocument()
                                                    {
                                                        {"$lte",ReportPerams.EventEnd}
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },new BsonDocument()
                        {
                            {"$match",ReportPerams.SpanScope ? new BsonDocument() {{"InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x =>x.Relation == "InstanceScope").LinkedObjectKey))}} : new BsonDocument() {{"ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}}}
                        },new BsonDocument()
                        {
                            {"$match",new BsonDocument()
                                {
                                    {"ObjectLinks", new BsonDocument()
                                        {
                                            {"$elemMatch",new BsonDocument()
                                                {

                                                    {"LinkedObjectId", new BsonDocument(){
                                                        {
                                                            "$in", new BsonArray(((string[])ReportPerams.InReaders).Concat((string[])ReportPerams.OutReaders).Select(x =>
                                                                new BsonObjectId(new ObjectId(x))))
                                                        }
                                                    }}
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },new BsonDocument
                        {
                            {
                                "$addFields",new BsonDocument()
                                {
                                    {"OLinks", "$ObjectLinks"}
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$ObjectLinks"),
                        new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ObjectLinks.Relation", "Person"
                                    }
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$OLinks"),
                        new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "$or", new BsonArray()
                                        {
                                            new BsonDocument()
                                            {
                                                {"OLinks.Relation", "Controller"}
                                            },
                                            new BsonDocument()
                                            {
                                                {"OLinks.Relation", "Reader"}
                                            }
                                        }
                                    }

                                }
                            }
                        },
                    };
                    // The people filter has to come after the ObjectLinks unwind, where
                    // ObjectLinks is the single Person link of the row, so the $in tests the
                    // person id and not a reader or controller id. An empty ForPeople adds no
                    // stage, so every person stays.
                    if (((string[])ReportPerams.ForPeople).Any())
                    {
                        pipline.Add(new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ObjectLinks.LinkedObjectId", new BsonDocument()
                                        {
                                            {"$in", new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x))))}
                                        }
                                    }
                                }
                            }
                        });
                    }
                    
                    // Keeps only the id, the two link fields and the message time; every other
                    // event field is dropped from here on.
                    pipline.Add(new BsonDocument()
                    {
                        {
                            "$project", new BsonDocument()
                            {
                                {"_id", 1},
                                {"ObjectLinks", 1},
                                {"OLinks", 1},
                                {"EventData.MessageTime", 1},
                            }
                        }
                    });
                    pipline.Add(new BsonDocument()
                    {
                        {
                            "$project", new BsonDocument()
                            {
                                {"_id", 1},
                                {"Objectlinks", 1}
                            }
                        }
                    });
                    // $bucketAuto splits the incoming documents into the requested number of
                    // groups by their CommonName value and counts the documents in each group. The
                    // server rejects a buckets value below 1, so the default 0 only suits the
                    // other modes, which ignore it.
                    pipline.Add(new BsonDocument()
                    {
                        {
                            "$bucketAuto",new BsonDocument()
                            {
                                {"groupBy","$CommonName"},
                                {"buckets", buckets},
                                { "output", new BsonDocument(){
                                    { "count", new BsonDocument { 
                                        { "$sum", 1 } 
                                        }
                                    }
                                }}
                            }
                        }
                    });
                    return pipline.ToArray();
                // Row mode is the only pipeline whose output carries every field
                // ConsumeDataCombined reads: ObjectLinks, OLinks, EventData.MessageTime and
                // Controller.
                case BucketEnum.normal:
                    // Same leading filters as Bucket mode. OLinks is added as a full copy of
                    // ObjectLinks, and Controller as only the links whose Relation is Controller,
                    // taken before any unwind so every row keeps them. Unwinding ObjectLinks and
                    // keeping Person, then unwinding OLinks and keeping Controller or Reader,
                    // pairs the person with each reader and controller link. Example: links
                    // [Person P, Reader R, Controller C] give 3 rows, then 1 (P), then 3, then 2:
                    // (P,R) and (P,C). An event with two people yields rows for both.
                    pipline = new List<BsonDocument>(){new BsonDocument()
                        {
                            {"$match", new BsonDocument()
                                {
                                    {"$or", new BsonArray(((string[])ReportPerams.EventKey).Select(x => new BsonDocument()
                                    {
                                        {"EventTypeId",new BsonObjectId(new ObjectId(x))}

                                    }))}
                                }
                            }
                        },new BsonDocument()
                        {
                            {"$match",new BsonDocument()
                                {
                                    {"$and", new BsonArray()
                                        {
                                            new BsonDocument()
                                            {
                                                {"EventData.MessageTime",new BsonDocument()
                                                    {
                                                        {"$gte",ReportPerams.EventStart}
                                                    }
                                                }
                                            },
                                            new BsonDocument()
                                            {
                                                {"EventData.MessageTime",new BsonDocument()
                                                    {
                                                        {"$lte",ReportPerams.EventEnd}
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },new BsonDocument()
                        {
                            {"$match",ReportPerams.SpanScope ? new BsonDocument() {{"InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x =>x.Relation == "InstanceScope").LinkedObjectKey))}} : new BsonDocument() {{"ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}}}
                        }, new BsonDocument()
                        {
                            {"$match",new BsonDocument()
                                {
                                    {"ObjectLinks", new BsonDocument()
                                        {
                                            {"$elemMatch",new BsonDocument()
                                                {

                                                    {"LinkedObjectId", new BsonDocument(){
                                                        {
                                                            "$in", new BsonArray(((string[])ReportPerams.InReaders).Concat((string[])ReportPerams.OutReaders).Select(x =>
                                                                new BsonObjectId(new ObjectId(x))))
                                                        }
                                                    }}
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }, new BsonDocument
                        {
                            {
                                "$addFields",new BsonDocument()
                                {
                                    {"OLinks", "$ObjectLinks"}
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$addFields",new BsonDocument
                                {
                                    {"Controller", new BsonDocument
                                    {
                                        {"$filter", new BsonDocument
                                                {
                                                    {"input", "$ObjectLinks"},
                                                    {"as", "controller"},
                                                    {"cond", new BsonDocument { 
                                                            { "$eq", new BsonArray
                                                                { 
                                                                    "$$controller.Relation", 
                                                                    "Controller" 
                                                                } 
                                                            } 
                                                        }
                                                    }
                                                }
                                        }
                                    }}
                                }
                            }
                        },new BsonDocument("$unwind", "$ObjectLinks"),
                        new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ObjectLinks.Relation", "Person"
                                    }
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$OLinks"),

                        new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "$or", new BsonArray()
                                        {
                                            new BsonDocument()
                                            {
                                                {"OLinks.Relation", "Controller"}
                                            },
                                            new BsonDocument()
                                            {
                                                {"OLinks.Relation", "Reader"}
                                            }
                                        }
                                    }
                                }
                            }
                        },
                    };
                    // Same people filter and placement as in Bucket mode, applied to the single
                    // Person link of each row.
                    if (((string[])ReportPerams.ForPeople).Any())
                    {
                        pipline.Add(new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ObjectLinks.LinkedObjectId", new BsonDocument()
                                        {
                                            {"$in", new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x))))}
                                        }
                                    }
                                }
                            }
                        });
                    }
                    
                    // Keeps exactly the fields ConsumeDataCombined reads, including the Controller
                    // array whose first entry supplies the controller id there.
                    pipline.Add(new BsonDocument()
                    {
                        {
                            "$project", new BsonDocument()
                            {
                                {"_id", 1},
                                {"ObjectLinks", 1},
                                {"OLinks", 1},
                                {"EventData.MessageTime", 1},
                                {"Controller", 1}, 
                            }
                        }
                    });
                    // Each returned row is one event paired with one of its reader or controller
                    // links for one person. ConsumeDataCombined later drops the controller rows by
                    // their id.
                    return pipline.ToArray();
                // Count mode runs the same leading filters and pairing as the other modes, without
                // the Controller field, and ends in a single $count.
                case BucketEnum.count:
                    pipline = new List<BsonDocument>(){new BsonDocument()
                        {
                            {"$match", new BsonDocument()
                                {
                                    {"$or", new BsonArray(((string[])ReportPerams.EventKey).Select(x => new BsonDocument()
                                    {
                                        {"EventTypeId",new BsonObjectId(new ObjectId(x))}

                                    }))}
                                }
                            }
                        },new BsonDocument()
                        {
                            {"$match",new BsonDocument()
                                {
                                    {"$and", new BsonArray()
                                        {
                                            new BsonDocument()
                                            {
                                                {"EventData.MessageTime",new BsonDocument()
                                                    {
                                                        {"$gte",ReportPerams.EventStart}
                                                    }
                                                }
                                            },
                                            new BsonDocument()
                                            {
                                                {"EventData.MessageTime",new BsonDocument()
                                                    {
                                                        {"$lte",ReportPerams.EventEnd}
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },new BsonDocument()
                        {
                            {"$match",ReportPerams.SpanScope ? new BsonDocument() {{"InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x =>x.Relation == "InstanceScope").LinkedObjectKey))}} : new BsonDocument() {{"ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}}}
                        },new BsonDocument()
                        {
                            {"$match",new BsonDocument()
                                {
                                    {"ObjectLinks", new BsonDocument()
                                        {
                                            {"$elemMatch",new BsonDocument()
                                                {

                                                    {"LinkedObjectId", new BsonDocument(){
                                                        {
                                                            "$in", new BsonArray(((string[])ReportPerams.InReaders).Concat((string[])ReportPerams.OutReaders).Select(x =>
                                                                new BsonObjectId(new ObjectId(x))))
                                                        }
                                                    }}
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },new BsonDocument
                        {
                            {
                                "$addFields",new BsonDocument()
                                {
                                    {"OLinks", "$ObjectLinks"}
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$ObjectLinks"),
                        new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ObjectLinks.Relation", "Person"
                                    }
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$OLinks"),

                        new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "$or", new BsonArray()
                                        {
                                            new BsonDocument()
                                            {
                                                {"OLinks.Relation", "Controller"}
                                            },
                                            new BsonDocument()
                                            {
                                                {"OLinks.Relation", "Reader"}
                                            }
                                        }
                                    }
                                }
                            }
                        },
                    };
                    // Placed as in the other modes, so the count covers exactly the rows the
                    // normal mode would return before its projection.
                    if (((string[])ReportPerams.ForPeople).Any())
                    {
                        pipline.Add(new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ObjectLinks.LinkedObjectId", new BsonDocument()
                                        {
                                            {"$in", new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x))))}
                                        }
                                    }
                                }
                            }
                        });
                    }
                    
                    // $count turns the rows into one document {Count: n}, counting pairing rows
                    // rather than events: an event with one reader and one controller link adds 2.
                    // With no matching rows, $count emits no document at all rather than a Count
                    // of 0.
                    pipline.Add(new BsonDocument(){{"$count", "Count"}});
                    return pipline.ToArray();
                // Any other mode value yields null instead of a pipeline.
                default:
                    return null;
            }
        }



        /// <summary>
        /// Returns true exactly when the item is null, and false for any non-null object.
        /// </summary>
        protected override bool FilterItem(object item)
        {
            return item == null;
        }

        /// <summary>
        /// Returns true exactly when the pipeline is null, which is what GetQuery gives for an
        /// unknown mode.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Passes each document through unchanged; shaping into report rows happens in
        /// ConsumeDataCombined.
        /// </summary>
        protected override object ConsumeData(BsonDocument item)
        {
            return item;
        }


        /// <summary>
        /// Turns row-mode documents into report rows. Event rows are cut to the chosen readers and
        /// grouped by weekday. Every Person matching the people filter is then read from
        /// KeepObjects and given one ExpandoObject with a name, work e-mail, work phone, a text
        /// cell per weekday and a controller time zone. Rows are matched by comparing each row's
        /// person link id with the person's _id, so rows for people outside the person query never
        /// appear.
        /// </summary>
        protected override async Task<List<object>> ConsumeDataCombined(List<BsonDocument> items)
        {
            var reportData = new List<object>();
            bool hidePersonDetails = ReportPerams.HidePersonDetails;
            // The reader ids as hex strings, compared with OLinks.LinkedObjectId.ToString(), which
            // renders an ObjectId in the same 24-character hex form.
            var inReaders = ((string[])ReportPerams.InReaders).ToList();
            var outReaders = ((string[])ReportPerams.OutReaders).ToList();

            // Keeps only rows whose paired link is a chosen reader, which drops the controller
            // rows of the pairing. Groups them by the weekday of EventData.MessageTime into a
            // DayOfWeek-to-rows dictionary. Example: rows at Monday 08:00 and the following Monday
            // 17:00 on an in reader, plus the first event's controller row, give one Monday key
            // holding two rows. A weekday with no rows has no key, which the ContainsKey checks
            // below handle.
            var dailyResults = items.Where(w => inReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString()) || outReaders.Contains(w["OLinks"]["LinkedObjectId"].ToString())).GroupBy(x => ((DateTime)x["EventData"]["MessageTime"].AsBsonDateTime).DayOfWeek).ToDictionary(y => y.Key, l => l.ToList());

            // Reads Person objects with only id, name and addresses. Without a ForPeople list,
            // every person comes back, including people with no event rows, who still get a report
            // row with empty weekday cells.
            BsonDocument[] pipeline = new[]
            {
                new BsonDocument()
                {
                    {
                        "$match", new BsonDocument()
                        {
                            {"_t", "Person"}
                        }
                    }
                },
                new BsonDocument()
                {
                    {
                        "$project", new BsonDocument()
                        {
                            {"_id", 1},
                            {"CommonName", 1},
                            {"Addresses", 1}
                        }
                    }
                },



            };
            // With a ForPeople list the pipeline is replaced, not extended, by one that also
            // limits _id to those ids; the projection stays the same.
            if (((string[])ReportPerams.ForPeople).Any())
            {
                pipeline = new BsonDocument[]
                {
                    new BsonDocument()
                    {
                        {
                            "$match", new BsonDocument()
                            {
                                {"_t","Person"},
                                {"_id",new BsonDocument
                                    {
                                        {"$in", new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x))))}
                                    }
                                }
                            }
                        }
                    },
                    new BsonDocument()
                    {
                        {
                            "$project", new BsonDocument()
                            {
                                {"_id", 1},
                                {"CommonName", 1},
                                {"Addresses", 1}
                            }
                        }
                    }
                };
            }

            
            // Runs the person query with QueryTimeout(60) and walks the results. The using block
            // disposes the enumerator when the loop ends or an exception leaves it.
            using (var enumerator = (await StreamingClient.AggregateAsync(Folder, "KeepObjects", pipeline, QueryTimeout(60), false)).GetEnumerator())
            {

                

                while (enumerator.MoveNext())
                {
                    var person = enumerator.Current;


                    // Each person is built inside its own try. A document that throws, such as one
                    // missing CommonName or Addresses, or an event row whose Controller array is
                    // empty, is logged and left out while the other people still appear.
                    try
                    {
                        dynamic addData = new ExpandoObject();
                        // The _id as a hex string. It is used for row matching below and also
                        // replaces the name when details are hidden.
                        var personId = person["_id"].ToString();
                        // Hiding details shows the id in place of the person's name.
                        addData.CommonName = hidePersonDetails ? personId : person["CommonName"].ToString();
                        // The work e-mail is the MailTo of the first address whose _t array
                        // contains EmailAddress and whose Type equals Work. With no such address,
                        // FirstOrDefault gives null and ?. leaves the cell null rather than empty.
                        // Hidden details give an empty string.
                        addData.WorkEmail = hidePersonDetails ? string.Empty :  personId != null ? person["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;
                        // The work phone is found the same way, from the first address typed Phone
                        // with Type Work, taking its Number.
                        addData.WorkPhone = hidePersonDetails ? string.Empty : personId != null ? person["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;
                        // Each row of the day that belongs to this person is labelled IN Reader
                        // when its reader id is in InReaders and OUT Reader otherwise, so an id
                        // listed in both shows as IN. Example: a row at 08:02 on a reader named
                        // Front Door in InReaders becomes "8:02 AM:Front Door: IN Reader" under an
                        // en-US culture, since ToShortTimeString follows the current culture.
                        // Several rows are joined with newlines in time order.
                        addData.Sunday = dailyResults.ContainsKey(DayOfWeek.Sunday) ? string.Join("\n", dailyResults[DayOfWeek.Sunday].Where(x => x["ObjectLinks"]["LinkedObjectId"] == person["_id"]).OrderBy(z => (DateTime)z["EventData"]["MessageTime"]).Select(x => $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader" )}")) : "";
                        // Every Monday in the range shares this one cell, so two weeks of events
                        // appear together here, ordered by their full timestamps.
                        addData.Monday = dailyResults.ContainsKey(DayOfWeek.Monday) ? string.Join("\n", dailyResults[DayOfWeek.Monday].Where(x => x["ObjectLinks"]["LinkedObjectId"] == person["_id"]).OrderBy(z => (DateTime)z["EventData"]["MessageTime"]).Select(x => $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader" )}")) : "";
                        // The nullable cast gives the same text as the other days when the time is
                        // present.
                        addData.Tuesday = dailyResults.ContainsKey(DayOfWeek.Tuesday)? string.Join("\n", dailyResults[DayOfWeek.Tuesday].Where(x => x["ObjectLinks"]["LinkedObjectId"] == person["_id"]).OrderBy(z => (DateTime)z["EventData"]["MessageTime"]).Select(x => $"{((DateTime?)x["EventData"]["MessageTime"])?.ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader" )}")) : "";
                        addData.Wednesday = dailyResults.ContainsKey(DayOfWeek.Wednesday)? string.Join("\n", dailyResults[DayOfWeek.Wednesday].Where(x => x["ObjectLinks"]["LinkedObjectId"] == person["_id"]).OrderBy(z => (DateTime)z["EventData"]["MessageTime"]).Select(x => $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader" )}")) : "";
                        addData.Thursday = dailyResults.ContainsKey(DayOfWeek.Thursday)? string.Join("\n", dailyResults[DayOfWeek.Thursday].Where(x => x["ObjectLinks"]["LinkedObjectId"] == person["_id"]).OrderBy(z => (DateTime)z["EventData"]["MessageTime"]).Select(x => $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader" )}")) : "";
                        addData.Friday = dailyResults.ContainsKey(DayOfWeek.Friday)? string.Join("\n", dailyResults[DayOfWeek.Friday].Where(x => x["ObjectLinks"]["LinkedObjectId"] == person["_id"]).OrderBy(z => (DateTime)z["EventData"]["MessageTime"]).Select(x => $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader" )}")) : "";
                        addData.Saturday = dailyResults.ContainsKey(DayOfWeek.Saturday)? string.Join("\n", dailyResults[DayOfWeek.Saturday].Where(x => x["ObjectLinks"]["LinkedObjectId"] == person["_id"]).OrderBy(z => (DateTime)z["EventData"]["MessageTime"]).Select(x => $"{((DateTime)x["EventData"]["MessageTime"]).ToShortTimeString()}:{x["OLinks"]["CommonName"]}: {(((string[])ReportPerams.InReaders).Any(r => x["OLinks"]["LinkedObjectId"].ToString() == r) ? "IN Reader" : "OUT Reader" )}")) : "";


                        // The controller is looked for in this person's rows of all weekday groups.
                        // If the person has no rows, controllerID stays empty and no time zone is found.
                        var firstEvent = dailyResults.Values.SelectMany(v => v).FirstOrDefault(x =>  x["ObjectLinks"]["LinkedObjectId"].ToString() == person["_id"].ToString());
                        // The controller id is the first entry of the Controller array that row
                        // mode added to the row, in the same hex form as the keys of
                        // ControllerTimeZones.
                        var controllerID = firstEvent != null ? firstEvent["Controller"][0]["LinkedObjectId"].ToString() : "";

                        // An unknown controller, or an empty id when the person has no rows, gives
                        // an empty zone text.
                        var timeZone = ControllerTimeZones.TryGetValue(controllerID, out string value) ? value.ToString() : "";
                            
                        // The cell holds whatever GetControllerTimeZoneAsync returns for that zone
                        // text.
                        addData.ControllerTimeZone = GetControllerTimeZoneAsync(timeZone);
                        // Only a person who got through every field above is added.
                        reportData.Add(addData);
                    }
                    catch (Exception e)
                    {
                        
                        // The exception is written to the console and the loop moves on to the
                        // next person; the report gives no other sign that a person was dropped.
                        Console.WriteLine(e);
                    }


                }

            }

            // Rows appear in the order the person query returned them.
            return reportData;
        }

        /// <summary>
        /// Reads the _id and TimeZone of every Controller object in KeepObjects into
        /// ControllerTimeZones, which ConsumeDataCombined uses for its lookups.
        /// </summary>
        protected override async Task LoadControllerTimeZones()
        {

            // Selects Controller objects and projects them down to the two fields read below.
            var pipeline = new List<BsonDocument>()
            {
                new BsonDocument()
                {
                    {
                        "$match", new BsonDocument()
                        {
                            {"_t","Controller"}
                        }
                    }
                },
                new BsonDocument()
                {
                    {
                        "$project", new BsonDocument()
                        {
                            {"_id", 1},
                            {"TimeZone",1}
                        }
                    }
                }
            };

            // Streams the result with QueryTimeout(600). ReadAsync below advances the stream, and
            // Document holds the current result.
            var aggStream = await AggregateStream.Create(StreamingClient, Folder, "KeepObjects", pipeline.ToArray(), QueryTimeout(600), false);

            while (await aggStream.ReadAsync())
            {
                var result = aggStream.Document;
                dynamic addData = new ExpandoObject();
                addData.ControllerID = result["_id"].ToString();
                // A null result here is what the check below leaves out of the map.
                addData.TimeZone = GetStringOrNull(result, "TimeZone");
                if (addData.TimeZone != null)
                {
                    // Add throws on a key already present, and nothing here clears the map, so
                    // running this load twice on one instance fails at its first controller.
                    // Within one run the keys are distinct _id values.
                    ControllerTimeZones.Add(addData.ControllerID, addData.TimeZone);
                }
            }
        }
    }

}
