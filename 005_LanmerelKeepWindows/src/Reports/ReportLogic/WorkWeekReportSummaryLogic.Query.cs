/*
 * Builds MongoDB aggregation pipelines, as arrays of BsonDocument stages, that select events by
 * type, time window, instance or scope, and reader. Each surviving event is then expanded into one
 * row for every pairing of a Person link with a Controller or Reader link on the same event. All
 * three shapes share the same opening stages and take their filter values from ReportPerams and
 * from the ObjectLinks of Folder, both inherited state. The Bucket shape ends in $bucketAuto, the
 * normal shape projects the rows, and the count shape reduces them to one count document. Stage
 * order matters, because later stages read fields that earlier ones add or reshape.
 */
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Reports.ReportLogic
{
    public partial class WorkWeekReportSummaryLogic : BaseReportLogic
    {
        /// <summary>
        /// Chooses one of three pipelines by mode and builds it fresh on each call from the current
        /// ReportPerams and Folder. The buckets value reaches the query only in Bucket mode. For a
        /// mode other than Bucket, normal or count, it returns null instead of throwing.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            // Bucket mode ends in $bucketAuto, which MongoDB accepts only with a positive bucket
            // count, so buckets must be greater than zero whenever this branch is taken.
            if (mode == BucketEnum.Bucket)
            {
                // The four opening $match stages narrow the events. EventTypeId must equal one of
                // the EventKey ids, and MongoDB rejects an empty $or, so EventKey needs at least
                // one entry. EventData.MessageTime must lie between EventStart and EventEnd, with
                // both ends inclusive. InstanceScopeId or ResourceInstanceId, chosen by SpanScope,
                // must equal the matching Folder link. At least one ObjectLinks entry must point
                // at an id from InReaders or OutReaders. Filtering here, before any $unwind, keeps
                // the expansion below to events that already qualify.
                List<BsonDocument> pipe = new List<BsonDocument>
                {
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                {
                                    "$or",
                                    new BsonArray(((string[])ReportPerams.EventKey)
                                        .Select(x => new BsonDocument { { "EventTypeId", new BsonObjectId(new ObjectId(x)) } }))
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
                                    new BsonArray
                                    {
                                        new BsonDocument
                                        {
                                            {"EventData.MessageTime",new BsonDocument { {"$gte" , ReportPerams.EventStart } } }
                                        },
                                        new BsonDocument
                                        {
                                            {"EventData.MessageTime", new BsonDocument { {"$lte" ,ReportPerams.EventEnd } } }
                                        }
                                    }
                                }
                            }
                        }
                    },

                    new BsonDocument
                    {
                        {
                            "$match",
                            ReportPerams.SpanScope
                                ? new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } }
                                : new BsonDocument { { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))} }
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
                                    new BsonDocument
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
                                                            new BsonArray(
                                                                ((string[])ReportPerams.InReaders)
                                                                .Concat((string[])ReportPerams.OutReaders)
                                                                .Select(x => new BsonObjectId(new ObjectId(x))))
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


                    new BsonDocument
                    {
                        {
                            "$addFields",
                            new BsonDocument
                            {
                                {
                                    "Controller",
                                    new BsonDocument
                                    {
                                        {
                                            "$filter",
                                            new BsonDocument
                                            {
                                                {"input", "$ObjectLinks" },
                                                {"as" , "controller"},
                                                {"cond" , new BsonDocument
                                                {
                                                    {
                                                        "$eq", new BsonArray
                                                        {
                                                            "$$controller.Relation",
                                                            "Controller"
                                                        }
                                                    }
                                                }}
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    },

                    new BsonDocument { {"$addFields",  new BsonDocument { { "OLinks", "$ObjectLinks" } } } },
                    new BsonDocument { {"$unwind", "$ObjectLinks" } },

                    new BsonDocument { {"$match",  new BsonDocument { {"ObjectLinks.Relation",  "Person"} } } },
                     
                    new BsonDocument { {"$unwind", "$OLinks" } },

                    new BsonDocument 
                    { 
                        {"$match",  new BsonDocument
                            {
                                {"$or" ,
                                     new BsonArray {
                                         new BsonDocument { { "OLinks.Relation" , "Controller" } },
                                         new BsonDocument { { "OLinks.Relation" , "Reader" } }
                                     }
                                }
                            }
                        }                        
                    }
                };

                // The people filter is added only when ForPeople has entries, so an empty list
                // keeps every Person link and the report covers all people on the qualifying
                // events. The cast of a null value yields null, and Any then throws, so ForPeople
                // must be an array even when no one is picked.
                if (((string[])ReportPerams.ForPeople).Any())
                {
                    // This stage comes after the Person match, so ObjectLinks here is the single
                    // unwound Person link. LinkedObjectId therefore tests that person's id against
                    // the chosen ids. Rows for other people drop out, while each chosen person
                    // keeps all of their Controller and Reader pairings.
                    pipe.Add(new BsonDocument
                    {
                        {
                            "$match",  new BsonDocument
                            {
                                {
                                    "ObjectLinks.LinkedObjectId",  new BsonDocument
                                    {
                                        {"$in", new BsonArray(((string[])ReportPerams.ForPeople ).Select(x => new BsonObjectId(new ObjectId(x))))  }
                                        
                                    } 
                                }
                            } 
                        }
                    } );
                }                

                // Trims each row to its id, the unwound Person link, the paired OLinks entry and
                // the message time. This drops the rest of the event document before the grouping
                // stages run.
                pipe.Add(new BsonDocument { { "$project", new BsonDocument { { "_id", 1 }, { "ObjectLinks", 1 }, { "OLinks", 1 }, { "EventData.MessageTime" , 1} } } });

                pipe.Add(new BsonDocument { { "$project", new BsonDocument { { "_id", 1 }, { "Objectlinks", 1 } } } });

                // $bucketAuto sorts the incoming rows by the groupBy value and splits them into up
                // to buckets groups of roughly equal size. Each group reports its min and max
                // bounds in _id and a count that adds 1 per row. It yields fewer groups when there
                // are too few distinct values to fill them.
                pipe.Add(new BsonDocument { { "$bucketAuto", new BsonDocument { { "groupBy", "$CommonName" }, { "buckets" , buckets },
                    { "output", new BsonDocument { { "count", new BsonDocument { { "$sum", 1 } } }
                        } } } } });

                // The stages are gathered in a List so the optional people stage can slot in
                // before the closing stages. They are then handed back as an array in run order.
                return pipe.ToArray();
            }
            else if (mode == BucketEnum.normal)
            {
                // After the filters, Controller is set to the ObjectLinks entries whose Relation
                // is Controller. OLinks is set to a copy of the whole array, and that copy must be
                // taken before ObjectLinks is unwound, or the second unwind would have no full
                // list to expand. For links [Person P, Reader R, Controller C], the first unwind
                // gives 3 rows and the Person match keeps 1. The OLinks unwind then gives 3, and
                // the final match keeps 2: P with R, and P with C.
                List<BsonDocument> pipe = new List<BsonDocument>
                {
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                {
                                    "$or",
                                    new BsonArray(((string[])ReportPerams.EventKey)
                                        .Select(x => new BsonDocument { { "EventTypeId", new BsonObjectId(new ObjectId(x)) } }))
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
                                    new BsonArray
                                    {
                                        new BsonDocument
                                        {
                                            {"EventData.MessageTime",new BsonDocument { {"$gte" , ReportPerams.EventStart } } }
                                        },
                                        new BsonDocument
                                        {
                                            {"EventData.MessageTime", new BsonDocument { {"$lte" ,ReportPerams.EventEnd } } }
                                        }
                                    }
                                }
                            }
                        }
                    },

                    new BsonDocument
                    {
                        {
                            "$match",
                            ReportPerams.SpanScope
                                ? new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } }
                                : new BsonDocument { { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))} }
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
                                    new BsonDocument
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
                                                            new BsonArray(
                                                                ((string[])ReportPerams.InReaders)
                                                                .Concat((string[])ReportPerams.OutReaders)
                                                                .Select(x => new BsonObjectId(new ObjectId(x))))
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


                     new BsonDocument
                    {
                        {
                            "$addFields",
                            new BsonDocument
                            {
                                {
                                    "Controller",
                                    new BsonDocument
                                    {
                                        {
                                            "$filter",
                                            new BsonDocument
                                            {
                                                {"input", "$ObjectLinks" },
                                                {"as" , "controller"},
                                                {
                                                    "cond" , new BsonDocument
                                                    {
                                                        {
                                                            "$eq", new BsonArray
                                                            {
                                                                "$$controller.Relation",
                                                                "Controller"
                                                            }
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

                    new BsonDocument { {"$addFields",  new BsonDocument { { "OLinks", "$ObjectLinks" } } } },
                    new BsonDocument { {"$unwind", "$ObjectLinks" } },

                    new BsonDocument { {"$match",  new BsonDocument { {"ObjectLinks.Relation",  "Person"} } } },
                     
                    new BsonDocument { {"$unwind", "$OLinks" } },

                    new BsonDocument
                    {
                        {"$match",  new BsonDocument
                            {
                                {"$or" ,
                                     new BsonArray {
                                         new BsonDocument { { "OLinks.Relation" , "Controller" } },
                                         new BsonDocument { { "OLinks.Relation" , "Reader" } }
                                     }
                                }
                            }
                        }
                    }
                };

                // The same optional people filter as in Bucket mode, added after the pairing
                // stages so that it tests the unwound Person link rather than the whole array.
                if (((string[])ReportPerams.ForPeople).Any())
                {
                    // With ids A and B chosen, a row whose Person link points at A passes and a
                    // row pointing at C is dropped, whatever its OLinks entry holds.
                    pipe.Add(new BsonDocument
                    {
                        {
                            "$match",  new BsonDocument
                            {
                                {
                                    "ObjectLinks.LinkedObjectId",  new BsonDocument
                                    {
                                        {"$in", new BsonArray(((string[])ReportPerams.ForPeople ).Select(x => new BsonObjectId(new ObjectId(x))))  }

                                    }
                                }
                            }
                        }
                    } );
                }

                // Unlike Bucket mode, this projection also keeps Controller, the event's filtered
                // Controller links. Each row therefore carries all of the event's controllers
                // beside its single OLinks pairing. MessageTime stays nested under EventData.
                pipe.Add(new BsonDocument { { "$project", new BsonDocument { { "_id", 1 }, { "ObjectLinks", 1 }, { "OLinks", 1 }, { "EventData.MessageTime" , 1}, { "Controller" , 1 } } } });

                // The caller gets the paired rows themselves. When InReaders and OutReaders are
                // both empty, the $in list is empty and no event passes, so the result is empty
                // rather than unfiltered.
                return pipe.ToArray();
            }
            else if (mode == BucketEnum.count)
            {
                // Every id string, from EventKey, InReaders, OutReaders, ForPeople or the Folder
                // link, goes through new ObjectId, which throws unless the string is 24 hex
                // digits. Bad input therefore fails while the stages are built, before any query
                // runs. The scope stage uses SingleOrDefault, so Folder must carry exactly one
                // link with the chosen relation. Two such links throw, and none leaves a null
                // whose LinkedObjectKey read throws. Each ReportPerams list must also hold a
                // string array for its cast to succeed.
                List<BsonDocument> pipe = new List<BsonDocument>
                {
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                {
                                    "$or",
                                    new BsonArray(((string[])ReportPerams.EventKey)
                                        .Select(x => new BsonDocument { { "EventTypeId", new BsonObjectId(new ObjectId(x)) } }))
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
                                    new BsonArray
                                    {
                                        new BsonDocument
                                        {
                                            {"EventData.MessageTime",new BsonDocument { {"$gte" , ReportPerams.EventStart } } }
                                        },
                                        new BsonDocument
                                        {
                                            {"EventData.MessageTime", new BsonDocument { {"$lte" ,ReportPerams.EventEnd } } }
                                        }
                                    }
                                }
                            }
                        }
                    },

                    new BsonDocument
                    {
                        {
                            "$match",
                            ReportPerams.SpanScope
                                ? new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } }
                                : new BsonDocument { { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))} }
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
                                    new BsonDocument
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
                                                            new BsonArray(
                                                                ((string[])ReportPerams.InReaders)
                                                                .Concat((string[])ReportPerams.OutReaders)
                                                                .Select(x => new BsonObjectId(new ObjectId(x))))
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


                    new BsonDocument
                    {
                        {
                            "$addFields",
                            new BsonDocument
                            {
                                {
                                    "Controller",
                                    new BsonDocument
                                    {
                                        {
                                            "$filter",
                                            new BsonDocument
                                            {
                                                {"input", "$ObjectLinks" },
                                                {"as" , "controller"},
                                                {
                                                    "cond" , new BsonDocument
                                                    {
                                                        {
                                                            "$eq", new BsonArray
                                                            {
                                                                "$$controller.Relation",
                                                                "Controller"
                                                            }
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

                    new BsonDocument { {"$addFields",  new BsonDocument { { "OLinks", "$ObjectLinks" } } } },
                    new BsonDocument { {"$unwind", "$ObjectLinks" } },

                    new BsonDocument { {"$match",  new BsonDocument { {"ObjectLinks.Relation",  "Person"} } } },

                    new BsonDocument { {"$unwind", "$OLinks" } },

                    new BsonDocument
                    {
                        {"$match",  new BsonDocument
                            {
                                {"$or" ,
                                     new BsonArray {
                                         new BsonDocument { { "OLinks.Relation" , "Controller" } },
                                         new BsonDocument { { "OLinks.Relation" , "Reader" } }
                                     }
                                }
                            }
                        }
                    }
                };

                // The people filter sits before $count so the total covers only the chosen
                // people's rows. With ForPeople empty, every person's rows are counted.
                if (((string[])ReportPerams.ForPeople).Any())
                {
                    // Same $in test on the unwound Person link as in the other two modes. With ids
                    // A and B chosen, only rows whose Person link points at A or B reach the
                    // count.
                    pipe.Add(new BsonDocument
                    {
                        {
                            "$match",  new BsonDocument
                            {
                                {
                                    "ObjectLinks.LinkedObjectId",  new BsonDocument
                                    {
                                        {"$in", new BsonArray(((string[])ReportPerams.ForPeople ).Select(x => new BsonObjectId(new ObjectId(x))))  }

                                    }
                                }
                            }
                        }
                    } );
                }

                // $count emits one document whose Count field holds the row total. It counts
                // pairings, not events: the [P, R, C] event above adds 2. When no rows reach this
                // stage, MongoDB emits no document at all, so an empty result stands for zero.
                pipe.Add(new BsonDocument { { "$count", "Count" } });

                // The count pipeline repeats the opening stages of the other two modes. A change
                // to those filters must be made in all three blocks, or counts and rows will
                // disagree.
                return pipe.ToArray();
            }
            // Reached for any other BucketEnum value, giving callers null rather than an
            // exception.
            return null;
        }
    }
}
