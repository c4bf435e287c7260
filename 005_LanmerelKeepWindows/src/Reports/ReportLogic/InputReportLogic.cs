/*
 * Builds MongoDB aggregation pipelines that select input documents whose "_t" is "DorveviaInput"
 * and that belong to the folder's instance or instance scope, then flattens each result into an
 * ExpandoObject row for a report. CreateInputReportPerams builds the parameter object, and
 * GetQuery casts its SpanScope to bool through ReportPerams, so ReportPerams must carry a bool
 * SpanScope before any pipeline is built. GetQuery picks a bucketed, plain or count pipeline by
 * mode. ConsumeData turns each returned document into a row, and FilterItem and FilterExport
 * return true for null values.
 */
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Linq;

using System.Dynamic;

namespace Reports.ReportLogic
{
    public class InputReportLogic : BaseReportLogic
    {

        /// <summary>
        /// Passes the client to the base with false and a bucket size of 5000, and keeps the
        /// collection name and folder; the folder's ObjectLinks supply the ObjectId that every
        /// pipeline filters on.
        /// </summary>
        public InputReportLogic (Client streamingClient, string collection, FolderInfo folder)
        : base(streamingClient, false, bucketSize: 5000)
        {
            Collection = collection;
            Folder = folder;


        }

   



        /// <summary>
        /// The returned object has SpanScope, Start and End; start and end default to null and are
        /// not checked here. SpanScope false filters by ResourceInstanceId, and true filters by
        /// InstanceScopeId.
        /// </summary>
        public object CreateInputReportPerams(bool spanscope, string start = null, string end = null)
        {

            //construct the expando object we are going to pass as the perams for the template

            dynamic temp = new ExpandoObject();

            temp.SpanScope = spanscope;

            temp.Start = start;

            temp.End = end;

            return temp;
        }


        /// <summary>
        /// All three pipelines share the same first two stages: a "_t" match, then the instance or
        /// scope match. If the folder has no link with the needed relation, SingleOrDefault returns
        /// null and reading LinkedObjectKey throws; two or more such links make SingleOrDefault
        /// throw. The key must be a valid 24-hex-digit string for the ObjectId constructor.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {



            switch (mode)
            {
                // After matching and projecting, $bucketAuto sorts the inputs by CommonName into
                // the requested number of ranges and counts each range. For example, 12000 inputs
                // with buckets = 3 give about 4000 per bucket, each reported with its min/max name
                // boundaries as _id and a count.
                case BucketEnum.Bucket:

                    return new BsonDocument[]
                   {

                    new BsonDocument
                {
                    { "$match", new BsonDocument //get all the documents that are of class 'DorveviaInput'
                        {
                            { "_t", new BsonString("DorveviaInput") },

                        }
                    }
                },
                    //filter by instance or by instance scope depending on the span scope

                    (((bool)ReportPerams.SpanScope) == false ? new BsonDocument
                    {

                        { "$match",

                            new BsonDocument {
                                {"ResourceInstanceId",

                                    new BsonObjectId(
                                        new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)
                                    )
                                }
                            }
                        },

                    } :
                    new BsonDocument
                    {

                        { "$match",

                            new BsonDocument {
                                {"InstanceScopeId",

                                    new BsonObjectId(
                                        new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)
                                    )
                                }
                            }
                        },

                    }
                ),

                   new BsonDocument {
                    { "$project",

                            new BsonDocument {
                                { "CommonName", 1  } ,
                                 { "SioIndex", 1  },
                                  { "ObjectLinks", 1 } ,
                                { "Behaviour", 1 },
                                { "EntryDelay", 1  },
                                { "ExitDelay", 1  },
                                { "LatchMode", 1  },
                                { "Debounce", 1  },
                                { "Tags", 1  },

                            }
                    }
                },

                new BsonDocument
                {
                    { "$bucketAuto",

                            new BsonDocument {
                                { "groupBy", "$CommonName"  } ,
                                 { "buckets", buckets  },
                                 { "output",
                                        new BsonDocument {

                                            { "count",
                                                new BsonDocument {
                                                    { "$sum", 1 }
                                                }
                                            }

                                        }
                                  },


                            }
                    }
                }



             };

                // Returns the matching inputs reduced to the projected fields, with _id kept
                // because $project keeps it by default; these are the fields ConsumeData reads.
                case BucketEnum.normal:
                    return new BsonDocument[]
                   {

                    new BsonDocument
                {
                    { "$match", new BsonDocument //get all the documents that are of class 'DorveviaInput'
                        {
                            { "_t", new BsonString("DorveviaInput") },

                        }
                    }
                },
                    //filter by instance or by instance scope depending on the span scope

                    (((bool)ReportPerams.SpanScope) == false ? new BsonDocument
                    {

                        { "$match",

                            new BsonDocument {
                                {"ResourceInstanceId",

                                    new BsonObjectId(
                                        new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)
                                    )
                                }
                            }
                        },

                    } :
                    new BsonDocument
                    {

                        { "$match",

                            new BsonDocument {
                                {"InstanceScopeId",

                                    new BsonObjectId(
                                        new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)
                                    )
                                }
                            }
                        },

                    }
                ),

                   new BsonDocument {
                    { "$project",

                            new BsonDocument {
                                { "CommonName", 1  } ,
                                 { "SioIndex", 1  },
                                  { "ObjectLinks", 1 } ,
                                { "Behaviour", 1 },
                                { "EntryDelay", 1  },
                                { "ExitDelay", 1  },
                                { "LatchMode", 1  },
                                { "Debounce", 1  },
                                { "Tags", 1  },


                            }
                    }
                }



             };

                // Yields a single document of the form { Count: n }; when nothing matches, $count
                // emits no document at all instead of a zero.
                case BucketEnum.count:

                    return new BsonDocument[]
              {

                    new BsonDocument
                {
                    { "$match", new BsonDocument //get all the documents that are of class 'DorveviaInput'
                        {
                            { "_t", new BsonString("DorveviaInput") },

                        }
                    }
                },
                    //filter by instance or by instance scope depending on the span scope

                    (((bool)ReportPerams.SpanScope) == false ? new BsonDocument
                    {

                        { "$match",

                            new BsonDocument {
                                {"ResourceInstanceId",

                                    new BsonObjectId(
                                        new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)
                                    )
                                }
                            }
                        },

                    } :
                    new BsonDocument
                    {

                        { "$match",

                            new BsonDocument {
                                {"InstanceScopeId",

                                    new BsonObjectId(
                                        new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)
                                    )
                                }
                            }
                        },

                    }
                ),

                   new BsonDocument {
                    { "$count", "Count"
                            }
                }



             };

                // Any other mode gives a null pipeline, which FilterExport returns true for.
                default:
                    return null;
            }

        }


        /// <summary>
        /// Returns true only for null, which is what ConsumeData returns when a document cannot be
        /// mapped.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return (item == null);
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return (item == null);
        }

        //just unwrap the bson document to make it easier to work with down the line
        protected override dynamic ConsumeData(BsonDocument item)
        {

            // A missing field, which makes the BsonDocument indexer throw, or a value of the wrong
            // type is caught by the outer catch, so one malformed document becomes a null row
            // instead of ending the run.
            try
            {

                // we simplify the document into a single expando
                dynamic temp = new ExpandoObject();




                //this is the input name

                temp.Input = item["CommonName"].ToString();

                // ToString gives the BSON value's text form, so a numeric index becomes a string
                // such as "7".
                temp.Address = item["SioIndex"].ToString();

                // AsInt32 throws if the value is stored as another type, such as Int64 or double,
                // and the whole row then becomes null; LatchMode below behaves the same way.
                temp.Behaviour = item["Behaviour"].AsInt32;

                temp.Debounce = item["Debounce"].ToString();

                // Unlike Controller and Reader, this lookup has no null-conditional operator, so a
                // missing Downstream link throws and nulls the whole row. Two links with the same
                // relation make SingleOrDefault throw on all three lookups.
                temp.Downstream = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Downstream")["CommonName"].ToString();

                // A missing Controller or Reader link leaves the field null while the rest of the
                // row is kept.
                temp.Controller = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Controller")?["CommonName"].ToString();

                temp.Reader = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Reader")?["CommonName"].ToString();

                temp.LatchMode = item["LatchMode"].AsInt32;

                // A stored null becomes an empty string, but an absent field still throws and
                // nulls the row.
                temp.EntryDelay = (item["EntryDelay"] is BsonNull ? "" : item["EntryDelay"].ToString());

                temp.ExitDelay = (item["ExitDelay"] is BsonNull ? "" : item["ExitDelay"].ToString());

                // item tags needs a try catch

                try
                {
                    // Each tag is followed by a space, so ["a","b"] becomes "a b ". The inner
                    // catch sets Tags to empty when the field is missing or not an array, keeping
                    // the other fields.
                    temp.Tags = (item["Tags"] is BsonNull ? "" : String.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} ")));
                }
                catch (Exception)
                {
                    temp.Tags = "";
                }

                return temp;
            }
            catch (Exception)
            {
                return null;
            }

        }



    }
}
