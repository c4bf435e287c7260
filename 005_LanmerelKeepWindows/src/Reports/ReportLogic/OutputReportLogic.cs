/*
 * Builds MongoDB aggregation pipelines over "DorveviaOutput" documents that belong to one folder,
 * and turns each result document into a flat dynamic record. The record holds the output's name,
 * address, downstream and controller link names, and tags. The constructor stores the collection
 * name and folder. CreateOutputReportPerams builds the parameter object, and GetQuery reads its
 * SpanScope flag through ReportPerams to pick the scope field. The other overrides are hooks for
 * BaseReportLogic. ConsumeData returns null for any document it cannot read, and FilterItem
 * recognises exactly that null.
 */
using System;
using System.Dynamic;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;

namespace Reports.ReportLogic
{
    public class OutputReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Passes the client to the base with fixed arguments false and 5000. Folder must carry the
        /// ObjectLinks that GetQuery resolves into scope ids, or query building throws.
        /// </summary>
        public OutputReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        //Perams
        public dynamic CreateOutputReportPerams(bool spanscope, string start = null, string end = null)
        {
            //Create reportSetup 
            dynamic ReportPerams = new ExpandoObject();
            ReportPerams.SpanScope = spanscope;
            ReportPerams.Start = start;
            ReportPerams.End = end;

            return ReportPerams;
        }

        /// <summary>
        /// Every mode first restricts to DorveviaOutput documents and then to the folder's scope;
        /// ReportPerams must be set before this runs, since SpanScope chooses the scope field.
        /// Unknown modes yield null, which FilterExport treats as nothing to export.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            switch (mode)
            {
                // Bucket mode matches and projects like normal mode, then lets $bucketAuto split
                // the documents into about `buckets` ranges of CommonName, with a document count
                // per range. MongoDB requires a positive bucket count, so the default of 0 must
                // not reach this branch.
                case BucketEnum.Bucket:
                    //Bucket Query Unique Names
                {
                    // The second stage matches by InstanceScopeId against the folder link whose
                    // Relation is "InstanceScope" when SpanScope is true, else by
                    // ResourceInstanceId against the "InInstance" link. A missing link makes
                    // SingleOrDefault yield null, so reading LinkedObjectKey throws. Two such
                    // links make SingleOrDefault throw. A key that is not a valid 24-hex-digit id
                    // makes ObjectId throw.
                    BsonDocument[] query =
                    {
                        //FilterDevices
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {"_t", "DorveviaOutput"},
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match", ReportPerams.SpanScope
                                    ? new BsonDocument
                                    {
                                        {
                                            "InstanceScopeId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(
                                                x => x.Relation == "InstanceScope").LinkedObjectKey))
                                        }
                                    }
                                    : new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(
                                                x => x.Relation == "InInstance").LinkedObjectKey))

                                        }
                                    }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    {"CommonName", 1},
                                    {"ActivationTime", 1},
                                    {"SioIndex", 1},
                                    {"ObjectLinks", 1},
                                    {"Tags", 1},
                                }
                            }
                        },
                        new BsonDocument      //Unique Buckets
                        {
                            {
                                "$bucketAuto", new BsonDocument
                                {
                                    {"groupBy", "$CommonName"},
                                    {"buckets", buckets},
                                    {
                                        "output", new BsonDocument
                                        {
                                            {
                                                "count", new BsonDocument
                                                {
                                                    {"$sum", 1}
                                                }
                                            },
                                        }
                                    },
                                }
                            }

                        },
                    };

                    return query;
                }
                // Same match and projection as bucket mode without grouping. The result is one
                // projected document per output, carrying only the fields ConsumeData reads plus
                // _id.
                case BucketEnum.normal:

                {
                    //No Bucket Query
                    BsonDocument[] csv =
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {"_t", "DorveviaOutput"},
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match", ReportPerams.SpanScope
                                    ? new BsonDocument
                                    {
                                        {
                                            "InstanceScopeId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(
                                                x => x.Relation == "InstanceScope").LinkedObjectKey))
                                        }
                                    }
                                    : new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(
                                                x => x.Relation == "InInstance").LinkedObjectKey))

                                        }
                                    }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    {"CommonName", 1},
                                    {"ActivationTime", 1},
                                    {"SioIndex", 1},
                                    {"ObjectLinks", 1},
                                    {"Tags", 1},
                                }
                            }
                        },
                    };

                    return csv;
                }

                // $count yields a single document of the form { Count: n }. When no document
                // matches, MongoDB emits no document at all rather than a zero count.
                case BucketEnum.count:
                {
                    //Unique Count
                    BsonDocument[] count =
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {"_t", "DorveviaOutput"},
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match", ReportPerams.SpanScope
                                    ? new BsonDocument
                                    {
                                        {
                                            "InstanceScopeId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(
                                                x => x.Relation == "InstanceScope").LinkedObjectKey))
                                        }
                                    }
                                    : new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(
                                                x => x.Relation == "InInstance").LinkedObjectKey))

                                        }
                                    }
                            }
                        },
                        new BsonDocument
                        {
                            {"$count", "Count"}
                        }
                    };

                    return count;
                }
                // Reached for any other BucketEnum value.
                default:
                    return null;
            }
        }

        /// <summary>
        /// True exactly for null items, which is what ConsumeData returns whenever a document lacks
        /// the fields it needs.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        /// <summary>
        /// True only for the null pipeline from GetQuery's default branch.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }


        /// <summary>
        /// Maps one projected document to an ExpandoObject. Any lookup failure other than one in
        /// Tags is caught by the outer handler, and the whole item becomes null.
        /// </summary>
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {
                //Create a report item.
                dynamic exportItem = new ExpandoObject();
                // The BsonDocument indexer throws when CommonName or SioIndex is absent. That
                // drops the item through the outer catch.
                exportItem.Output = item["CommonName"].ToString();
                exportItem.Address = item["SioIndex"].ToString();
                // Downstream needs exactly one link with Relation "Downstream". With none,
                // SingleOrDefault gives null and indexing it throws. With two, SingleOrDefault
                // itself throws. Controller uses ?. so a missing link leaves Controller null, but
                // duplicate Controller links still throw and drop the item.
                exportItem.Downstream = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Downstream")["CommonName"].ToString();
                exportItem.Controller = item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Controller")?["CommonName"].ToString();
                try
                {
                    // A null Tags value becomes "". Otherwise each element is followed by one
                    // space, so ["a","b"] becomes "a b " with a trailing space and [] becomes "".
                    exportItem.Tags = item["Tags"] is BsonNull ? "" : String.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception)
                {
                    // A missing or non-array Tags field lands here, so tag problems never discard
                    // the item.
                    exportItem.Tags = "";
                }

                return exportItem;
            }
            catch (Exception)
            {
                // Callers see null instead of an exception for any unreadable document.
                return null;
            }
        }
    }
}
