/*
 * Builds the MongoDB aggregation pipeline for the access request report as an array of stage
 * documents, chosen by the requested mode. Every mode starts with the same filters on event type,
 * scope and optional people and reader lists, read from ReportPerams and the linked Folder. Bucket
 * mode then groups event times into automatic time buckets, count mode collapses the matches into
 * one total, and normal mode adds reader, controller and per-person shaping for row output. Stage
 * order matters, because each $match narrows the documents that later stages see.
 */
using FastMember;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System.Collections.Generic;
using System.Linq;

namespace Reports.ReportLogic
{
    public partial class AccessRequestReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Returns the stage list for one pipeline, or null for an unhandled mode; buckets is only
        /// read in Bucket mode, where it becomes the $bucketAuto bucket count.
        /// </summary>
        protected override BsonDocument[] GetQuery(BaseReportLogic.BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            // The "as" casts give null when the parameter is missing or is not a string array, and
            // the null checks below then skip that filter.
            string[] people = ReportPerams.People as string[];
            string[] readers = ReportPerams.Readers as string[];
            switch (mode)
            {
                // The timeline pipeline: filter, strip each event to its id and time, then let
                // $bucketAuto spread the times over the requested number of buckets.
                case BaseReportLogic.BucketEnum.Bucket:
                    {
                        var result = new List<BsonDocument>();
                        // EventKeys must be a string array of ObjectId strings; the direct cast
                        // throws for any other type, and new ObjectId throws for a malformed key.
                        // Each key becomes one equality branch of $or, so two keys match events of
                        // either type.
                        result.Add(new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument{
                                    {
                                        "$or",
                                        new BsonArray(((string[])ReportPerams.EventKeys).Select(x => new BsonDocument { { "EventTypeId", new BsonObjectId(new ObjectId(x)) } })
                                        )
                                    }
                                }
                            }
                        });
                        // The time range is half-open: with EventStart at 08:00 and EventEnd at
                        // 09:00, an event at 08:00 is kept and one at exactly 09:00 is dropped.
                        // When FilterType is 0, an empty $match passes every document through, so
                        // no time limit applies.
                        result.Add((ReportPerams.FilterType != 0) ? new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "EventData.MessageTime",
                                        new BsonDocument
                                        {
                                            {
                                                "$gte",
                                                ReportPerams.EventStart
                                            },
                                            {
                                                "$lt",
                                                ReportPerams.EventEnd
                                            }
                                        }
                                    }
                                }


                            }
                        } : new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument()
                            }
                        });
                        // SpanScope picks which id field to compare with the Folder's link.
                        // SingleOrDefault throws if the Folder holds more than one link with that
                        // relation, and a missing link leaves null, so reading LinkedObjectKey
                        // then throws.
                        result.Add((
                        ReportPerams.SpanScope) ?
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument{
                                    {
                                        "InstanceScopeId",
                                        new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))
                                    }
                                }
                            }
                        } :
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument{
                                    {
                                        "ResourceInstanceId",
                                        new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                    }
                                }
                            }
                        });
                        // The null or empty check uses the cast arrays, but GetFilter receives the
                        // original ReportPerams values.
                        if (people != null && people.Any())
                        {
                            result.Add(this.GetFilter(ReportPerams.People));
                        }
                        if (readers != null && readers.Any())
                        {
                            result.Add(this.GetFilter(ReportPerams.Readers));
                        }
                        // Keeps only the id and the event time, because the buckets group on
                        // MessageTime alone.
                        result.Add(new BsonDocument(){
                            {
                                "$project",
                                  new BsonDocument() {
                                    {"_id", 1},
                                    {"EventData.MessageTime", 1}
                                }

                            }
                        });
                        // $bucketAuto sorts documents by MessageTime and splits them into the
                        // requested number of groups of roughly equal size. Each output document
                        // gives a min and max time as its _id and a count. For example, 1000
                        // events with buckets set to 10 give about 10 groups of about 100 events
                        // each. The default buckets value of 0 is not a usable count here, so
                        // Bucket mode needs a positive number.
                        result.Add(
                          new BsonDocument(){
                              {
                                  "$bucketAuto",
                                  new BsonDocument()
                                  {
                                      {
                                          "groupBy",
                                          "$EventData.MessageTime"
                                      },
                                        {
                                           "buckets",
                                           buckets
                                        },

                                      {
                                          "output",
                                          new BsonDocument()
                                          {
                                              {
                                                  "count",
                                                  new BsonDocument()
                                                  {
                                                      {"$sum", 1 }
                                                  }
                                              }
                                          }
                                      }
                                  }

                              }
                           }); 
                        return result.ToArray();
                 }
                // The row pipeline: the same opening filters, then extra fields for reader and
                // controller and one output document per person link.
                case BaseReportLogic.BucketEnum.normal:
                    {
                        List<BsonDocument> result = new List<BsonDocument>();
                        result.Add(new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$or",
                                        new BsonArray(((string[])ReportPerams.EventKeys).Select(x => new BsonDocument { { "EventTypeId", new BsonObjectId(new ObjectId(x)) } }))
                                    }
                                }
                            }
                        });
                        // Unlike the other two modes, this range filter is always added and does
                        // not check FilterType, so rows are always limited to EventStart up to but
                        // not including EventEnd.
                        result.Add(new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "EventData.MessageTime",
                                        new BsonDocument
                                        {
                                            {
                                                "$gte",
                                                ReportPerams.EventStart
                                            },
                                            {
                                                "$lt",
                                                ReportPerams.EventEnd
                                            }
                                        }
                                    }
                                }
                            }
                        });
                        result.Add((ReportPerams.SpanScope) ? new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "InstanceScopeId",
                                        new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))
                                    }
                                }
                            }
                        } : new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "ResourceInstanceId",
                                        new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                    }
                                }
                            }
                        });
                        // The people and reader filters come after the scope match, so they only
                        // see events already narrowed by type, time and scope.
                        if (people != null && people.Any())
                        {
                            result.Add(this.GetFilter(ReportPerams.People));
                        }
                        if (readers != null && readers.Any())
                        {
                            result.Add(this.GetFilter(ReportPerams.Readers));
                        }
                        // The Reader and Controller fields are built while ObjectLinks is still an
                        // array. $filter keeps only the links whose Relation matches, so an event
                        // with no reader link gets an empty Reader array. These $addFields stages
                        // must stay ahead of $unwind, because after the unwind ObjectLinks holds a
                        // single link rather than an array. $unwind then emits one copy of the
                        // event per link, and the following $match keeps only copies whose link is
                        // a Person. An event with two person links therefore gives two rows, and
                        // an event with none gives no row at all.
                        List<BsonDocument> empendOfQ = new List<BsonDocument>{
                          new BsonDocument("$addFields",
                            new BsonDocument("Reader",
                            new BsonDocument("$filter",
                            new BsonDocument
                                       {
                                        {"input", "$ObjectLinks"}, {"as", "reader"}, {"cond",
                                        new BsonDocument("$eq", new BsonArray {"$$reader.Relation", "Reader" })
                                           }}))),
                          new BsonDocument("$addFields",
                            new BsonDocument("Controller",
                                 new BsonDocument("$filter",
                                      new BsonDocument
                                       {
                               {"input", "$ObjectLinks"}, {"as", "controller"}, {"cond",
                                    new BsonDocument("$eq", new BsonArray {"$$controller.Relation", "Controller" })
                                     }}))),
                          new BsonDocument("$unwind", "$ObjectLinks"),
                               new BsonDocument
                               {
                                  { "$match", new BsonDocument
                                          {
                                              {
                                                 "ObjectLinks.Relation",
                                                 "Person"
                                              }
                                          }
                                     }
                               },
                           new BsonDocument
                           {
                                {
                                    "$project", new BsonDocument {
                                     {"_id", 1},
                                     {"Reader", 1},
                                     {"Controller", 1},
                                     {"EventData.Reader", 1 },
                                     {"EventData.EncodedCardNumber", 1 },
                                     {"EventData.MessageTime", 1},
                                     {"ObjectLinks", 1},
                                     {"MessageLong",1},
                                     {"Tags",1}
                                     }
                                }
                            }
                          };
                        // The shaping stages go after the shared filters, so the unwinding only
                        // runs on events that already passed them.
                        return result.Concat(empendOfQ).ToArray();
                    }
                // The total-only pipeline: it filters like Bucket mode and then counts the
                // survivors instead of grouping them.
                case BaseReportLogic.BucketEnum.count:
                    {
                        var result = new List<BsonDocument>();
                        result.Add(new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument{
                                    {
                                        "$or",
                                        new BsonArray(((string[])ReportPerams.EventKeys).Select(x => new BsonDocument { { "EventTypeId", new BsonObjectId(new ObjectId(x)) } })
                                        )
                                    }
                                }
                            }
                        });
                        // The time filter depends on FilterType in the same way as Bucket mode, so
                        // counts and timeline buckets cover the same events.
                        result.Add((ReportPerams.FilterType != 0) ? new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "EventData.MessageTime",
                                        new BsonDocument
                                        {
                                            {
                                                "$gte",
                                                ReportPerams.EventStart
                                            },
                                            {
                                                "$lt",
                                                ReportPerams.EventEnd
                                            }
                                        }
                                    }
                                }


                            }
                        } : new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument()
                            }
                        });
                        result.Add((
                        ReportPerams.SpanScope) ?
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument{
                                    {
                                        "InstanceScopeId",
                                        new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))
                                    }
                                }
                            }
                        } :
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument{
                                    {
                                        "ResourceInstanceId",
                                        new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                    }
                                }
                            }
                        });
                        // The filters are applied in the same order as the other modes, so the
                        // count agrees with the documents those pipelines start from.
                        if (people != null && people.Any())
                        {
                            result.Add(this.GetFilter(ReportPerams.People));
                        }
                        if (readers != null && readers.Any())
                        {
                            result.Add(this.GetFilter(ReportPerams.Readers));
                        }
                        // The projection only trims each document before counting, so it does not
                        // change the total.
                        result.Add(new BsonDocument(){
                            {
                                "$project",
                                  new BsonDocument() {
                                    {"_id", 1},
                                    {"EventData.MessageTime", 1}
                                }

                            }
                        });
                        // $count returns a single document whose Count field holds the number of
                        // matching events. When nothing matches, $count outputs no document, so
                        // the caller gets an empty result rather than a count of zero.
                        result.Add(new BsonDocument("$count",
                                "Count"));
                        return result.ToArray();
                    }
                default:
                    {
                        // Any other mode value yields null rather than an empty array, so callers
                        // must check for null before running the pipeline.
                        return default(BsonDocument[]);
                    }
            }

        }
    }
}
