/*
 * Builds the MongoDB aggregation pipeline for the time and attendance report as an array of
 * BsonDocument stages, chosen by a BucketEnum mode. Every mode starts with the same filters, drawn
 * from ReportPerams and the Folder's object links: event type, a MessageTime window, an instance
 * or scope id, and the chosen readers. It then pairs each event's Person link with each of its
 * Controller or Reader links by unwinding two copies of the link array. After that it can narrow
 * the rows to chosen people. The modes differ only in the closing stages: an auto-bucketed
 * grouping, a projection of the paired rows, or a single count.
 */
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System.Collections.Generic;
using System.Linq;

namespace Reports.ReportLogic
{
    public partial class TimeAttendenceReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Returns the stages in pipeline order; MongoDB runs them top to bottom, so each $match
        /// sees only what the stages above it let through. The buckets argument is read only in the
        /// Bucket mode, as the bucket count for $bucketAuto; bucket is not read here. Every id
        /// string taken from ReportPerams or the Folder links is parsed with new ObjectId, which
        /// throws on a string that is not a valid 24-digit hex ObjectId. A bad id therefore fails
        /// while the pipeline is being built, before any query runs.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            // Each case assigns this before use; a list is used so the optional people filter and
            // the mode's closing stages can be appended after the shared stages.
            List<BsonDocument> stages;
            // The three handled cases repeat the same leading stages word for word, so a change to
            // the shared filtering has to be made in each case to keep counts, buckets and rows
            // consistent with one another.
            switch (mode)
            {
                // Bucket mode. Its first stage keeps events whose EventTypeId equals any id in
                // EventKey, built as an $or of equality tests, one per key; the casts to string[]
                // throw InvalidCastException if a parameter holds another type. The second stage
                // keeps events whose EventData.MessageTime lies between EventStart and EventEnd,
                // with both ends included by $gte and $lte.
                case BucketEnum.Bucket:
                    // The third stage picks the scope: when SpanScope is set it matches
                    // InstanceScopeId against the Folder link whose Relation is InstanceScope,
                    // otherwise it matches ResourceInstanceId against the InInstance link. The
                    // folder must carry exactly one such link, because LinkedObjectKey is read
                    // straight off the SingleOrDefault result. If there is none, a
                    // NullReferenceException follows, and two matches give
                    // InvalidOperationException. The fourth stage keeps events that have at least
                    // one link to a reader in InReaders or OutReaders.
                    stages = new List<BsonDocument>
                    {
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$or",
                                        new BsonArray(((string[])ReportPerams.EventKey).Select(x => new BsonDocument { {
                                            "EventTypeId",
                                            new BsonObjectId(new ObjectId(x))
                                        } }))
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$and",
                                         new BsonArray{
                                             new BsonDocument
                                             {
                                                 {
                                                    "EventData.MessageTime",
                                                     new BsonDocument
                                                     {
                                                         {
                                                             "$gte",
                                                             ReportPerams.EventStart
                                                         }
                                                     }
                                                 }
                                             },
                                                 new BsonDocument
                                             {
                                                 {
                                                    "EventData.MessageTime",
                                                     new BsonDocument
                                                     {
                                                         {
                                                             "$lte",
                                                             ReportPerams.EventEnd
                                                         }
                                                     }
                                                 }
                                             }
                                         }
                                    },

                                }
                            }
                        },
                        ReportPerams.SpanScope ? new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    { 
                                        "InstanceScopeId",
                                        new BsonObjectId(new ObjectId(((BaseInfo)Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))
                                    }
                                }
                            }  
                        }: new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "ResourceInstanceId",
                                        new BsonObjectId(new ObjectId(((BaseInfo)Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",
                                  new BsonDocument
                                  {
                                      {
                                          "ObjectLinks",
                                          new BsonDocument()
                                          {
                                              {
                                                  "$elemMatch",
                                                    new BsonDocument
                                                    {
                                                        {
                                                            "LinkedObjectId",
                                                            new BsonDocument
                                                            {
                                                                {
                                                                    "$in",
                                                                    new BsonArray(((string[])ReportPerams.InReaders).Concat((string[])ReportPerams.OutReaders).Select(x => new BsonObjectId(new ObjectId(x))))
                                                                }
                                                            }
                                                        }
                                                    }
                                              }
                                          }
                                      }
                                  }
                            }
                        },
                        new BsonDocument("$addFields", new BsonDocument {
                            {"OLinks","$ObjectLinks"}
                        }),

                        new BsonDocument("$unwind", "$ObjectLinks"),
                        new BsonDocument{
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {"ObjectLinks.Relation", "Person"}
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$OLinks"),
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {"$or", new BsonArray{new BsonDocument{{"OLinks.Relation", "Controller" } },  new BsonDocument{{ "OLinks.Relation", "Reader" } } } }
                                }
                            }
                        }
                    };
                    // The stages above copy ObjectLinks into OLinks before unwinding, so the two
                    // arrays unwind independently. For example, an event linked to Person P,
                    // Reader R and Controller C becomes three rows after the first $unwind and one
                    // after keeping Person. It becomes three again after unwinding OLinks and two
                    // after keeping Controller or Reader, giving the pairs P-R and P-C. An empty
                    // ForPeople list adds no stage, so every person is kept.
                    if (((string[])ReportPerams.ForPeople).Any())
                    {
                        // After the unwind, ObjectLinks holds a single Person link, so this $in
                        // compares that person's LinkedObjectId with the ids in ForPeople and
                        // drops the rows for anyone else.
                        stages.AddRange(new List<BsonDocument>
                        {
                            new BsonDocument
                            {
                                {
                                    "$match",
                                    new BsonDocument
                                    {
                                        {
                                            "ObjectLinks.LinkedObjectId",
                                            new BsonDocument
                                            {
                                                {
                                                    "$in",
                                                    new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x))))
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                    // Keeps only _id, the Person link in ObjectLinks, the Controller or Reader
                    // link in OLinks, and OccurredOn; any field not named here, EventData
                    // included, is unavailable to the later stages.
                    stages.Add(new BsonDocument
                    {
                        {"$project", new BsonDocument{
                              {"_id", 1},
                              {"ObjectLinks", 1},
                              {"OLinks", 1},
                              { "OccurredOn", 1 }
                            }
                        }
                    });
                    // This second projection runs on the output of the first, so it can only keep
                    // fields that survived that one; it keeps _id and the field spelled
                    // Objectlinks exactly as written here.
                    stages.Add(new BsonDocument
                    {
                        {
                            "$project", new BsonDocument {
                                { "_id", 1},
                                {"Objectlinks", 1 }
                            }
                        }
                    });
                    // $bucketAuto groups the rows by the value of CommonName into as many ranges
                    // as the buckets argument asks for, choosing boundaries so the groups are
                    // roughly even in size. For each bucket it outputs an _id holding the min and
                    // max bounds, plus count, the number of rows in that bucket. MongoDB requires
                    // buckets to be a positive integer, so callers of this mode must pass one
                    // rather than rely on the default of 0. With fewer distinct values than
                    // buckets, fewer buckets come back.
                    stages.Add(new BsonDocument
                    {
                        {"$bucketAuto", new BsonDocument {
                            { "groupBy", "$CommonName"},
                            {"buckets", buckets },
                            {
                                "output", new BsonDocument {
                                     {"count", new BsonDocument { {"$sum", 1 } } }
                                }
                            }
                        } }
                    });
                    // Returns the stages in the order they were added, which is the order in which
                    // they run.
                    return stages.ToArray();
                // Normal mode returns the paired rows themselves, after the same leading filters
                // as the Bucket case.
                case BucketEnum.normal:
                    // Besides the shared stages, this list adds a Controller field before any
                    // $unwind: a $filter over the full ObjectLinks array that keeps only the
                    // elements whose Relation equals Controller. Because it is computed before
                    // unwinding, every row of an event carries that event's whole list of
                    // controller links. The list is an empty array if the event has none, and it
                    // is present even on rows whose OLinks is a Reader link.
                    stages = new List<BsonDocument>
                    {
                         new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$or",
                                        new BsonArray(((string[])ReportPerams.EventKey).Select(x => new BsonDocument { {
                                            "EventTypeId",
                                            new BsonObjectId(new ObjectId(x))
                                        } }))
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$and",
                                         new BsonArray{
                                             new BsonDocument
                                             {
                                                 {
                                                    "EventData.MessageTime",
                                                     new BsonDocument
                                                     {
                                                         {
                                                             "$gte",
                                                             ReportPerams.EventStart
                                                         }
                                                     }
                                                 }
                                             },
                                                 new BsonDocument
                                             {
                                                 {
                                                    "EventData.MessageTime",
                                                     new BsonDocument
                                                     {
                                                         {
                                                             "$lte",
                                                             ReportPerams.EventEnd
                                                         }
                                                     }
                                                 }
                                             }
                                         }
                                    },

                                }
                            }
                        },
                        ReportPerams.SpanScope ? new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "InstanceScopeId",
                                        new BsonObjectId(new ObjectId(((BaseInfo)Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))
                                    }
                                }
                            }
                        }: new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "ResourceInstanceId",
                                        new BsonObjectId(new ObjectId(((BaseInfo)Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",
                                  new BsonDocument
                                  {
                                      {
                                          "ObjectLinks",
                                          new BsonDocument()
                                          {
                                              {
                                                  "$elemMatch",
                                                    new BsonDocument
                                                    {
                                                        {
                                                            "LinkedObjectId",
                                                            new BsonDocument
                                                            {
                                                                {
                                                                    "$in",
                                                                    new BsonArray(((string[])ReportPerams.InReaders).Concat((string[])ReportPerams.OutReaders).Select(x => new BsonObjectId(new ObjectId(x))))
                                                                }
                                                            }
                                                        }
                                                    }
                                              }
                                          }
                                      }
                                  }
                            }
                        },
                        new BsonDocument("$addFields", new BsonDocument {
                            {"OLinks","$ObjectLinks"}
                        }),
                        new BsonDocument("$addFields",
                            new BsonDocument("Controller", new BsonDocument
                                ("$filter", new BsonDocument
                                {
                                     {"input", "$ObjectLinks" },
                                     {"as", "controller" },
                                     {
                                         "cond", new BsonDocument
                                         {
                                             {
                                                 "$eq", new BsonArray{"$$controller.Relation", "Controller" }
                                             }
                                         }
                                     }
                                })
                            )
                        ),
                        new BsonDocument("$unwind", "$ObjectLinks"),
                        new BsonDocument{
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {"ObjectLinks.Relation", "Person"}
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$OLinks"),
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {"$or", new BsonArray{new BsonDocument{{"OLinks.Relation", "Controller" } },  new BsonDocument{{ "OLinks.Relation", "Reader" } } } }
                                }
                            }
                        }
                    };
                    // This is the same optional people filter as in Bucket mode, and it is skipped
                    // when ForPeople is empty.
                    if (((string[])ReportPerams.ForPeople).Any())
                    {
                        // Compares the single Person link left in ObjectLinks after unwinding
                        // against the requested person ids.
                        stages.AddRange(new List<BsonDocument>
                        {
                            new BsonDocument
                            {
                                {
                                    "$match",
                                    new BsonDocument
                                    {
                                        {
                                            "ObjectLinks.LinkedObjectId",
                                            new BsonDocument
                                            {
                                                {
                                                    "$in",
                                                    new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x))))
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                    // Each row keeps _id, the Person link, the Controller or Reader link, the
                    // event's MessageTime under EventData, and the Controller array. One event
                    // yields one row per Controller or Reader link, so the same _id can appear on
                    // several rows; the earlier example gives two rows, P-R and P-C, with the same
                    // _id.
                    stages.Add(new BsonDocument
                    {
                        {"$project", new BsonDocument{
                              {"_id", 1},
                              {"ObjectLinks", 1},
                              {"OLinks", 1},
                              { "EventData.MessageTime", 1 },
                              { "Controller", 1 }
                            }
                        }
                    });
                    // No $sort or $limit stage is added, so the rows come back in whatever order
                    // the server produces and all matching rows are returned.
                    return stages.ToArray();
                // Count mode runs the shared filters and pairing stages, without the Controller
                // field, and reduces the result to a single total.
                case BucketEnum.count:
                    // These leading stages match those of the other two cases stage for stage:
                    // event type, MessageTime window, instance or scope id, chosen readers, then
                    // the OLinks copy and the two unwinds with their Person and
                    // Controller-or-Reader filters.
                    stages = new List<BsonDocument>
                    {
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$or",
                                        new BsonArray(((string[])ReportPerams.EventKey).Select(x => new BsonDocument { {
                                            "EventTypeId",
                                            new BsonObjectId(new ObjectId(x))
                                        } }))
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$and",
                                         new BsonArray{
                                             new BsonDocument
                                             {
                                                 {
                                                    "EventData.MessageTime",
                                                     new BsonDocument
                                                     {
                                                         {
                                                             "$gte",
                                                             ReportPerams.EventStart
                                                         }
                                                     }
                                                 }
                                             },
                                                 new BsonDocument
                                             {
                                                 {
                                                    "EventData.MessageTime",
                                                     new BsonDocument
                                                     {
                                                         {
                                                             "$lte",
                                                             ReportPerams.EventEnd
                                                         }
                                                     }
                                                 }
                                             }
                                         }
                                    },

                                }
                            }
                        },
                        ReportPerams.SpanScope ? new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "InstanceScopeId",
                                        new BsonObjectId(new ObjectId(((BaseInfo)Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))
                                    }
                                }
                            }
                        }: new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "ResourceInstanceId",
                                        new BsonObjectId(new ObjectId(((BaseInfo)Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",
                                  new BsonDocument
                                  {
                                      {
                                          "ObjectLinks",
                                          new BsonDocument()
                                          {
                                              {
                                                  "$elemMatch",
                                                    new BsonDocument
                                                    {
                                                        {
                                                            "LinkedObjectId",
                                                            new BsonDocument
                                                            {
                                                                {
                                                                    "$in",
                                                                    new BsonArray(((string[])ReportPerams.InReaders).Concat((string[])ReportPerams.OutReaders).Select(x => new BsonObjectId(new ObjectId(x))))
                                                                }
                                                            }
                                                        }
                                                    }
                                              }
                                          }
                                      }
                                  }
                            }
                        },
             new BsonDocument("$addFields", new BsonDocument {
                            {"OLinks","$ObjectLinks"}
                        }),
                        new BsonDocument("$unwind", "$ObjectLinks"),
                        new BsonDocument{
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {"ObjectLinks.Relation", "Person"}
                                }
                            }
                        },
                        new BsonDocument("$unwind", "$OLinks"),
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {"$or", new BsonArray{new BsonDocument{{"OLinks.Relation", "Controller" } },  new BsonDocument{{ "OLinks.Relation", "Reader" } } } }
                                }
                            }
                        }
                    };
                    // When people are chosen, the count covers only their rows; when none are
                    // chosen, it covers every person.
                    if (((string[])ReportPerams.ForPeople).Any())
                    {
                        // Filters on the person id left in ObjectLinks after the unwind, as in the
                        // other cases.
                        stages.AddRange(new List<BsonDocument>
                        {
                            new BsonDocument
                            {
                                {
                                    "$match",
                                    new BsonDocument
                                    {
                                        {
                                            "ObjectLinks.LinkedObjectId",
                                            new BsonDocument
                                            {
                                                {
                                                    "$in",
                                                    new BsonArray(((string[])ReportPerams.ForPeople).Select(x => new BsonObjectId(new ObjectId(x))))
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                    // $count outputs one document whose Count field holds the number of rows that
                    // reach it. That number counts Person and Controller-or-Reader pairs, not
                    // events: the example event with one reader and one controller adds 2. If no
                    // row reaches this stage, $count outputs no document at all, so callers get an
                    // empty result rather than a Count of 0.
                    stages.Add(new BsonDocument
                    {
                        {
                            "$count","Count" 
                        }
                    });
                    // Returned in the same stage order as the other modes, with $count as the last
                    // stage.
                    return stages.ToArray();
                // Any BucketEnum value other than Bucket, normal and count yields null instead of
                // a pipeline, so callers must check for null before running the result.
                default: return null;
            }
        }    
    }
}
