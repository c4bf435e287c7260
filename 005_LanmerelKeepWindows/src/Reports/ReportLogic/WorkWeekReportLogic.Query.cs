/*
 * Builds MongoDB aggregation pipelines, as arrays of BsonDocument stages. Each pipeline selects
 * events by event type, message-time window, resource instance or instance scope, and reader
 * links, then pairs each Person link on an event with each Controller or Reader link on that same
 * event. The mode decides how the pipeline ends: Bucket groups the pairs with $bucketAuto, normal
 * projects them as rows, and count reduces them to one count document. The three branches repeat
 * the same filter stages built from ReportPerams and the Folder's links, so a change to one filter
 * has to be made in each branch. The caller runs the returned stages in order, and gets null back
 * for any other mode.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

using MongoDB.Bson;

using Lanmerel.Keep.WebApi.Model;


#endregion

namespace Reports.ReportLogic
{
    public partial class WorkWeekReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Reads ReportPerams (EventKey, EventStart, EventEnd, SpanScope, InReaders, OutReaders,
        /// ForPeople) and Folder on every call. The array-valued params are cast to string[], so
        /// any other runtime type throws InvalidCastException. Every id string passes through new
        /// ObjectId, which throws unless it is a 24-character hex string. buckets is read only in
        /// Bucket mode.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            

            // Each case builds its own list and returns directly from inside the switch, so no
            // case falls through and no stage object is shared between modes.
            switch (mode)
            {
                // Filters the events, pairs each person with controller or reader links, and
                // groups the pairs with $bucketAuto.
                case BucketEnum.Bucket:
                    // The $or holds one EventTypeId equality per EventKey id, so an event of any
                    // listed type passes. MongoDB rejects an $or over an empty array, so EventKey
                    // must hold at least one id.
                    var vv = new BsonDocument("$match",
                    new BsonDocument
                       {
                           { "$or", new BsonArray(((string[])this.ReportPerams.EventKey).Select(x=> new BsonDocument("EventTypeId", new BsonObjectId(new ObjectId(x))))) }
                       });




                    // Both bounds are inclusive, so an event stamped exactly at EventStart or
                    // EventEnd passes. Two conditions on the same path under $and act the same as
                    // one document holding both $gte and $lte.
                    var outputReebon = new BsonDocument("$match",
                         new BsonDocument
                            {
                                { "$and", new BsonArray
                                    {
                                        new BsonDocument
                                            {
                                                { "EventData.MessageTime",
                                        new BsonDocument
                                            {
                                                { "$gte", this.ReportPerams.EventStart}


                                            }
                                            }
                                            },
                                             new BsonDocument
                                            {
                                                { "EventData.MessageTime",
                                        new BsonDocument
                                            {
                                                { "$lte",this.ReportPerams.EventEnd}

                                            }
                                            }

                                            }
                                    }
                                }
                            });

            

                    
                    //for when spanscope does not exist
                    BsonDocument inBad;
                    // Without span scope, events are tied to the one resource instance the folder
                    // links to. With span scope, they are tied to the instance scope the folder
                    // links to.
                    if (!this.ReportPerams.SpanScope)
                    {
                        // SingleOrDefault needs the folder to carry exactly one InInstance link.
                        // With none it returns null and reading LinkedObjectKey throws
                        // NullReferenceException; with two or more, SingleOrDefault throws
                        // InvalidOperationException itself.
                        inBad = new BsonDocument("$match",
                        new BsonDocument
                           {
                               { "ResourceInstanceId", new BsonObjectId(new ObjectId(((BaseInfo)this.Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}
                           });
                    }
                    else
                    {

                        // Same lookup, on the InstanceScope relation, with the same need for
                        // exactly one such link on the folder.
                        inBad = new BsonDocument("$match",
                        new BsonDocument
                           {
                               { "InstanceScopeId", new BsonObjectId(new ObjectId(((BaseInfo)this.Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))}
                           });
                    }
                        

                    // InReaders and OutReaders are joined into one $in list, and $elemMatch passes
                    // an event when at least one of its links points at any of those ids. If both
                    // lists are empty, the $in set is empty and no event passes.
                    var inReebon = new BsonDocument("$match",
                         new BsonDocument
                            {
                                { "ObjectLinks", new BsonDocument
                                    {
                                        { "$elemMatch", new BsonDocument
                                            {
                                                {"LinkedObjectId", new BsonDocument
                                                    {
                                                        { "$in", new BsonArray(((string[])this.ReportPerams.InReaders).Concat((string[])this.ReportPerams.OutReaders).Select(x=> new BsonObjectId(new ObjectId(x)))) }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            });
                    


              
                    // The whole-event matches go first, so the unwinds later on only multiply
                    // events that already passed every filter.
                    List<BsonDocument> pipeline = new List<BsonDocument>();
                    pipeline.Add(vv);
                    pipeline.Add(outputReebon);
                    pipeline.Add(inBad);
                    pipeline.Add(inReebon);
                   // OLinks copies the full link array before the unwind below replaces
                   // ObjectLinks with a single element. The second unwind needs that copy to pair
                   // each person link with every link of the same event.
                   pipeline.Add(new BsonDocument { 
                       { 
                          "$addFields", new BsonDocument
                             { 
                                 {"OLinks", "$ObjectLinks"}
                             }
                       } 
                   });
                    // Makes one document per link. An event whose ObjectLinks is missing or empty
                    // yields no document here and drops out of the report.
                    pipeline.Add(new BsonDocument("$unwind", "$ObjectLinks"));
                    // After this match, ObjectLinks in each document is a single Person link.
                    pipeline.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "ObjectLinks.Relation", "Person" }
                                   }
                           }
                       });
                    // Unwinding the copy repeats every person document once per original link.
                    // Example: an event with links Person P, Reader R and Controller C leaves one
                    // document after the Person match, three after this unwind, and two (P with R,
                    // P with C) after the next match.
                    pipeline.Add(new BsonDocument("$unwind", "$OLinks"));
                    // Keeps only pairs whose second link is a Controller or a Reader, which also
                    // drops the person link paired with itself.
                    pipeline.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "$or", new BsonArray
                                           {
                                               new BsonDocument
                                                   {
                                                       { "OLinks.Relation", "Controller" }
                                                   },
                                                   new BsonDocument
                                                   {
                                                       { "OLinks.Relation", "Reader" }
                                                   }
                                           }
                                       }
                                   }
                           }
                       });




                    // This stage runs after the unwinds, so ObjectLinks is the single Person link
                    // and the $in tests that person's id. An empty ForPeople adds no stage and
                    // keeps every person.
                    if (((string[])this.ReportPerams.ForPeople).Any()) //Quick Report Check
                    {
                        // Each ForPeople string is turned into an ObjectId, so the list compares
                        // against LinkedObjectId values as ids and not as strings.
                        pipeline.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "ObjectLinks.LinkedObjectId",  new BsonDocument
                                                    {
                                                        { "$in", new BsonArray(((string[])this.ReportPerams.ForPeople).Select(x=> new BsonObjectId(new ObjectId(x)))) }
                                                    }
                                                }
                                   }
                           }
                       });
                    }


                    // Narrows each pair to the event id, the person link, the partner link and
                    // OccurredOn. A field that is absent on the event is left out rather than
                    // added as null.
                    pipeline.Add(new BsonDocument
                    {
                        {
                                "$project",
                                 new BsonDocument
                                    {
                                        {"_id", 1},
                                        {"ObjectLinks", 1},
                                        {"OLinks", 1},
                                        {"OccurredOn", 1}
                                    }
                        }
                    });

                    pipeline.Add(new BsonDocument
                    {
                        {
                                "$project",
                                 new BsonDocument
                                    {
                                        {"_id", 1},
                                        {"Objectlinks", 1},
                                    }
                        }
                    });

                    // $bucketAuto sorts the documents by CommonName and splits them into up to the
                    // requested number of groups of similar size. Each output document has the
                    // group's min and max bounds in _id and, in count, the number of documents in
                    // the group. MongoDB needs buckets to be a positive integer, so this mode
                    // cannot use the default of zero.
                    pipeline.Add(new BsonDocument
                        {
                            {
                                "$bucketAuto", new BsonDocument
                                {
                                    { "groupBy", "$CommonName" },
                                    {"buckets", buckets },
                                    { "output",new BsonDocument
                            {
                                {"count", new BsonDocument
                                            {
                                                {"$sum", 1}
                                            }

                                }
                                       } }
                                           }
                            }
                        });
                    // The stages are returned in the order they were added, and that order is the
                    // order MongoDB runs them.
                    return pipeline.ToArray();



                // Uses the same filters and pairing as Bucket mode, but ends with a projection
                // that leaves one row per person and controller-or-reader pair.
                case BucketEnum.normal:

                    // Same event-type filter as Bucket mode, so EventKey must again be nonempty.
                    var v = new BsonDocument("$match",
                     new BsonDocument
                        {
                            { "$or", new BsonArray(((string[])this.ReportPerams.EventKey).Select(x=> new BsonDocument("EventTypeId", new BsonObjectId(new ObjectId(x))))) }
                        });




                    // Same inclusive MessageTime window between EventStart and EventEnd.
                    var Reebon = new BsonDocument("$match",
                         new BsonDocument
                            {
                                { "$and", new BsonArray
                                    {
                                        new BsonDocument
                                            {
                                                { "EventData.MessageTime",
                                        new BsonDocument
                                            {
                                                { "$gte", this.ReportPerams.EventStart}


                                            }
                                            }
                                            },
                                             new BsonDocument
                                            {
                                                { "EventData.MessageTime",
                                        new BsonDocument
                                            {
                                                { "$lte",this.ReportPerams.EventEnd}

                                            }
                                            }

                                            }
                                    }
                                }
                            });





                    // Same choice between resource instance and instance scope. Each branch needs
                    // exactly one matching link on the folder.
                    BsonDocument inBadd;
                    if (!this.ReportPerams.SpanScope)
                    {
                        inBadd = new BsonDocument("$match",
                        new BsonDocument
                           {
                               { "ResourceInstanceId", new BsonObjectId(new ObjectId(((BaseInfo)this.Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}
                           });
                    }
                    else
                    {
                        // Looks up the InstanceScope link with the same SingleOrDefault rule as
                        // the InInstance branch.
                        inBadd = new BsonDocument("$match",
                        new BsonDocument
                           {
                               { "InstanceScopeId", new BsonObjectId(new ObjectId(((BaseInfo)this.Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))}
                           });
                    }


                    // Same reader test: at least one link of the event must point at an id in
                    // InReaders or OutReaders.
                    var inReebonn = new BsonDocument("$match",
                         new BsonDocument
                            {
                                { "ObjectLinks", new BsonDocument
                                    {
                                        { "$elemMatch", new BsonDocument
                                            {
                                                {"LinkedObjectId", new BsonDocument
                                                    {
                                                        { "$in", new BsonArray(((string[])this.ReportPerams.InReaders).Concat((string[])this.ReportPerams.OutReaders).Select(x=> new BsonObjectId(new ObjectId(x)))) }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            });

          

                    // The four whole-event filters go first, in the same order as in the other
                    // modes.
                    List<BsonDocument> pipelinee = new List<BsonDocument>();
                    pipelinee.Add(v);
                    pipelinee.Add(Reebon);
                    pipelinee.Add(inBadd);
                    pipelinee.Add(inReebonn);
                    // Copy taken before any unwind, for the same pairing step as in Bucket mode.
                    pipelinee.Add(new BsonDocument
                       {
                           {
                              "$addFields", new BsonDocument
                                 {
                                     {"OLinks", "$ObjectLinks"}
                                 }
                           }
                       });

                    // $filter runs while ObjectLinks is still the whole array, so Controller holds
                    // every Controller link of the event, or an empty array if there is none. Both
                    // unwinds then carry that array unchanged onto every pair. Example: for an
                    // event with links P, R and C, both output pairs carry Controller = [C].
                    pipelinee.Add(new BsonDocument
                       {
                           {
                             "$addFields", new BsonDocument
                                 {
                                     {"Controller", new BsonDocument
                                         {
                                             { "$filter", new BsonDocument
                                                 {
                                                     { "input", "$ObjectLinks" }, { "as", "controller" }, { "cond", new BsonDocument {{ "$eq", new BsonArray {"$$controller.Relation", "Controller"} }} }
                                                 }
                                             }
                                         }
                                     }
                                 }
                           }
                       });

                    // Splits the event into one document per link. The next match keeps only the
                    // person links.
                    pipelinee.Add(new BsonDocument("$unwind", "$ObjectLinks"));
                    pipelinee.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "ObjectLinks.Relation", "Person" }
                                   }
                           }
                       });
                    // Pairs each person link with every link of the event. The following match
                    // keeps only Controller and Reader partners.
                    pipelinee.Add(new BsonDocument("$unwind", "$OLinks"));
                    pipelinee.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "$or", new BsonArray
                                           {
                                               new BsonDocument
                                                   {
                                                       { "OLinks.Relation", "Controller" }
                                                   },
                                                   new BsonDocument
                                                   {
                                                       { "OLinks.Relation", "Reader" }
                                                   }
                                           }
                                       }
                                   }
                           }
                       });

                    // Optional person filter, placed after the unwinds as in Bucket mode so it
                    // tests the single person link.
                    if (((string[])this.ReportPerams.ForPeople).Any()) //Quick Report Check
                    {
                        pipelinee.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "ObjectLinks.LinkedObjectId",  new BsonDocument
                                                    {
                                                        { "$in", new BsonArray(((string[])this.ReportPerams.ForPeople).Select(x=> new BsonObjectId(new ObjectId(x)))) }
                                                    }
                                                }
                                   }
                           }
                       });
                    }
           
                    // The dotted path keeps only MessageTime inside EventData. Every row keeps its
                    // event's _id, so an event that yields several pairs gives several rows with
                    // the same _id.
                    pipelinee.Add(new BsonDocument
                    {
                        {
                                "$project",
                             new BsonDocument
                                    {
                                        {"_id", 1},
                                        {"ObjectLinks", 1},
                                        {"OLinks", 1},
                                        {"EventData.MessageTime", 1},
                                        {"Controller", 1}
                                    }
                        }
                    });
                    // Returns one document per pair, with no grouping or sorting stage.
                    return pipelinee.ToArray();

                   

                // Runs the same filter and pairing chain as the other modes, but ends in a single
                // count instead of rows.
                case BucketEnum.count:
                    // Same event-type filter, and the same need for at least one EventKey id.
                    var vii = new BsonDocument("$match",
                    new BsonDocument
                       {
                           { "$or", new BsonArray(((string[])this.ReportPerams.EventKey).Select(x=> new BsonDocument("EventTypeId", new BsonObjectId(new ObjectId(x))))) }
                       });




                    // Same inclusive time window on EventData.MessageTime.
                    var outputReebonn = new BsonDocument("$match",
                         new BsonDocument
                            {
                                { "$and", new BsonArray
                                    {
                                        new BsonDocument
                                            {
                                                { "EventData.MessageTime",
                                        new BsonDocument
                                            {
                                                { "$gte", this.ReportPerams.EventStart}


                                            }
                                            }
                                            },
                                             new BsonDocument
                                            {
                                                { "EventData.MessageTime",
                                        new BsonDocument
                                            {
                                                { "$lte",this.ReportPerams.EventEnd}

                                            }
                                            }

                                            }
                                    }
                                }
                            });
             



                    //for when spanscope does not exist
                    BsonDocument inBaddd;
                    if (!this.ReportPerams.SpanScope)
                    {
                        // Scope match on the folder's single InInstance link, used when SpanScope
                        // is false.
                        inBaddd = new BsonDocument("$match",
                        new BsonDocument
                           {
                               { "ResourceInstanceId", new BsonObjectId(new ObjectId(((BaseInfo)this.Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}
                           });
                    }
                    else
                    {

                        // Scope match on the folder's single InstanceScope link, used when
                        // SpanScope is true.
                        inBaddd = new BsonDocument("$match",
                        new BsonDocument
                           {
                               { "InstanceScopeId", new BsonObjectId(new ObjectId(((BaseInfo)this.Folder).ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))}
                           });
                    }


                    // Same reader test over the combined InReaders and OutReaders ids, despite the
                    // different variable name.
                    var outReebon = new BsonDocument("$match",
                         new BsonDocument
                            {
                                { "ObjectLinks", new BsonDocument
                                    {
                                        { "$elemMatch", new BsonDocument
                                            {
                                                {"LinkedObjectId", new BsonDocument
                                                    {
                                                        { "$in", new BsonArray(((string[])this.ReportPerams.InReaders).Concat((string[])this.ReportPerams.OutReaders).Select(x=> new BsonObjectId(new ObjectId(x)))) }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            });
                    



                    // Stage order matches the other modes, so counts agree with the number of rows
                    // normal mode returns for the same params.
                    List<BsonDocument> pipelineee = new List<BsonDocument>();
                    pipelineee.Add(vii);
                    pipelineee.Add(outputReebonn);
                    pipelineee.Add(inBaddd);
                    pipelineee.Add(outReebon);
                    // Copy of the link array kept for the second unwind.
                    pipelineee.Add(new BsonDocument
                       {
                           {
                              "$addFields", new BsonDocument
                                 {
                                     {"OLinks", "$ObjectLinks"}
                                 }
                           }
                       });

                    // The unwind and the Person match leave one document per person link on the
                    // event.
                    pipelineee.Add(new BsonDocument("$unwind", "$ObjectLinks"));
                    pipelineee.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "ObjectLinks.Relation", "Person" }
                                   }
                           }
                       });
                    // Repeats each person document once per link; the next match keeps the
                    // Controller and Reader partners.
                    pipelineee.Add(new BsonDocument("$unwind", "$OLinks"));
                    pipelineee.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "$or", new BsonArray
                                           {
                                               new BsonDocument
                                                   {
                                                       { "OLinks.Relation", "Controller" }
                                                   },
                                                   new BsonDocument
                                                   {
                                                       { "OLinks.Relation", "Reader" }
                                                   }
                                           }
                                       }
                                   }
                           }
                       });




                    // Optional person filter, applied to the single person link of each pair.
                    if (((string[])this.ReportPerams.ForPeople).Any()) //Quick Report Check
                    {
                        pipelineee.Add(new BsonDocument
                       {
                           {
                               "$match",
                               new BsonDocument
                                   {
                                       { "ObjectLinks.LinkedObjectId",  new BsonDocument
                                                    {
                                                        { "$in", new BsonArray(((string[])this.ReportPerams.ForPeople).Select(x=> new BsonObjectId(new ObjectId(x)))) }
                                                    }
                                                }
                                   }
                           }
                       });
                    }

              

                    // $count emits one document whose Count field is the number of pairs, not
                    // events, so an event that yields two pairs adds two. If no document reaches
                    // this stage, the pipeline returns no document at all rather than a zero
                    // count.
                    pipelineee.Add(new BsonDocument("$count", "Count"));
    
                    // The result is meant to be read as at most one document.
                    return pipelineee.ToArray();



                // Any other mode gets null instead of a pipeline, so callers must check for null
                // before running it.
                default:
                    return null;
            }
        }
        
    }
}
