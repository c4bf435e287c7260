/*
 * Builds MongoDB aggregation pipelines over documents whose _t discriminator is one of five reader
 * or controller types and that lie in the current folder's scope, then turns each returned
 * document into a flat report row. CreateReaderReportPerams builds an object carrying a SpanScope
 * flag, and GetQuery reads ReportPerams.SpanScope to decide whether documents are matched by the
 * folder's InstanceScope link or by its InInstance link. GetQuery returns one of three pipelines:
 * full rows, automatic buckets over CommonName, or a single count. ConsumeData maps a row document
 * to an expando and returns null when it cannot be read, and FilterItem returns true for exactly
 * that null.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Reports.ReportLogic
{
    /// <summary>
    /// Report logic for readers that works against one collection and one folder, with the folder's
    /// object links deciding which scope the queries cover.
    /// </summary>
    public class ReaderSummaryReportLogic : BaseReportLogic
    {
        /// <summary>
        /// The constant arguments go straight to the base constructor. Folder must be set before
        /// GetQuery runs, because every pipeline reads its ObjectLinks.
        /// </summary>
        public ReaderSummaryReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Packs the span flag and the optional start and end strings into an ExpandoObject, so
        /// that members such as SpanScope can be read dynamically. Start and end stay null when
        /// they are omitted.
        /// </summary>
        public dynamic CreateReaderReportPerams(bool spanscope, string start = null, string end = null)
        {
            dynamic expando = new ExpandoObject();

            expando.SpanScope = spanscope;
            expando.Start = start;
            expando.End = end;

            return expando;
        }

        /// <summary>
        /// Picks a pipeline by mode. Only Bucket mode reads buckets, which $bucketAuto needs as a
        /// positive count. Each scope stage expects the folder to hold exactly one link with the
        /// chosen relation: SingleOrDefault throws on duplicates, and if no link matches, reading
        /// LinkedObjectKey on its null result throws.
        /// </summary>
        protected override BsonDocument[] GetQuery( BucketEnum mode, int buckets = 0,  bool bucket =false) 
        {

            // Discriminator values for the $in match. Because the driver can store _t as an array
            // of class names, $in matches a document when any entry of that array is in this list.
            var readerTypes = new List<string> { "DorveviaReader", "IsonasController", "IsonasRC" , "iStarReader" , "SafrController" };

            switch (mode)
            {
                // Groups the scoped documents by CommonName into about `buckets` ranges of similar
                // size, each carrying a count. For example, 10 readers with buckets set to 5 give
                // roughly five ranges of two names each.
                case BucketEnum.Bucket:
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "_t",
                                        new BsonDocument
                                        {
                                            {
                                                "$in",
                                                new BsonArray(readerTypes.ToArray().Select(x => x))
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            { 
                                "$match",(ReportPerams.SpanScope) ?

                                new BsonDocument{ { "InstanceScopeId", new BsonObjectId(new ObjectId( this.Folder.ObjectLinks.Where(x => x.Relation == "InstanceScope").SingleOrDefault().LinkedObjectKey)) } }:
                                new BsonDocument{ { "ResourceInstanceId", new BsonObjectId(new ObjectId(this.Folder.ObjectLinks.Where(x => x.Relation == "InInstance").SingleOrDefault().LinkedObjectKey)) } }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project",
                                new BsonDocument
                                {
                                    { "CommonName", 1 },
                                    { "DorveviaReaderType", 1 },
                                    { "ElevatorType", 1 },
                                    { "DorveviaReaderAccessMethod", 1 },
                                    { "SafrAccessMode", 1 },
                                    { "DorveviaAntiPassbackType", 1 },  
                                    { "AntiPassbackTimeout", 1 },                                             
                                    { "OfflineAccessMethod", 1},
                                    { "ObjectLinks", 1},
                                    { "Tags", 1}
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$bucketAuto",
                                new BsonDocument
                                {
                                    { "groupBy", "$CommonName" },
                                    { "buckets", buckets },
                                    {
                                        "output",
                                        new BsonDocument
                                        {
                                            {
                                                "count",
                                                new BsonDocument
                                                {
                                                    { "$sum", 1 }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    };    
                   

                   
                // Returns the rows that ConsumeData reads. The projection keeps _t, AccessMode and
                // ObjectLinks, because ConsumeData reads the type from _t, the access mode from
                // AccessMode and the linked names from ObjectLinks.
                case BucketEnum.normal:
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "_t",
                                        new BsonDocument
                                        {
                                            {
                                                "$in",
                                                new BsonArray(readerTypes.ToArray().Select(x => x))
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",(ReportPerams.SpanScope) ?
                                new BsonDocument{ { "InstanceScopeId", new BsonObjectId(new ObjectId( this.Folder.ObjectLinks.Where(x => x.Relation == "InstanceScope").SingleOrDefault().LinkedObjectKey)) } }:
                                new BsonDocument{ { "ResourceInstanceId", new BsonObjectId(new ObjectId(this.Folder.ObjectLinks.Where(x => x.Relation == "InInstance").SingleOrDefault().LinkedObjectKey)) }}
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project",
                                new BsonDocument
                                {
                                    { "CommonName", 1 },
                                    { "_t",  1},
                                    { "DorveviaReaderType", 1 },
                                    { "ElevatorType", 1 },
                                    {"AccessMode", 1       },
                                    { "DorveviaReaderAccessMethod", 1 },
                                    { "DorveviaAntiPassbackType", 1 },
                                    { "AntiPassbackTimeout", 1},
                                    { "OfflineAccessMethod", 1},
                                    { "ObjectLinks", 1},
                                    { "Tags", 1}
                                }
                            }
                        },
                    
                    };
              
                // Count mode matches only the DorveviaReader discriminator, not the whole
                // readerTypes list. Its total can therefore be lower than the number of rows in
                // normal mode.
                case BucketEnum.count:
                    // After both matches, $count emits a single document whose Count field holds
                    // the number of matches, or no document at all when nothing matches.
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument{ { "_t", "DorveviaReader" } }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",(ReportPerams.SpanScope) ?
                                new BsonDocument{ { "InstanceScopeId", new BsonObjectId(new ObjectId( this.Folder.ObjectLinks.Where(x => x.Relation == "InstanceScope").SingleOrDefault().LinkedObjectKey)) } }:
                                new BsonDocument{ { "ResourceInstanceId", new BsonObjectId(new ObjectId(this.Folder.ObjectLinks.Where(x => x.Relation == "InInstance").SingleOrDefault().LinkedObjectKey)) }}
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$count",
                                "Count"
                            }
                        }
                    };
                    
                // Any other mode yields no pipeline, so callers get null instead of an empty stage
                // list.
                default:
                    return null;
            }
                
        
        }

        /// <summary>
        /// Returns true only for a null item, which is what ConsumeData returns for a document it
        /// could not map.
        /// </summary>
        protected override bool FilterItem(object item)
        {
            return item == null;
        }
        
        /// <summary>
        /// Returns true only when no pipeline was produced, which is the case for GetQuery's
        /// default branch.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Builds one row per reader document. Any exception from a missing field, a wrong BSON
        /// type or a duplicate link falls to the outer catch, which returns null for the whole row.
        /// </summary>
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {
                dynamic data = new ExpandoObject();

                data.Reader = item["CommonName"].ToString();

                // Uses the name of the Downstream link when one exists and falls back to the
                // reader's own CommonName otherwise. Two Downstream links make SingleOrDefault
                // throw, which drops the row.
                data.Downstream = (item["ObjectLinks"].AsBsonArray.Any(f => f["Relation"] == "Downstream")) ? item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Downstream")["CommonName"].ToString() : item["CommonName"].ToString();
                // Same fallback for the Controller link. Here the null-conditional guards the
                // element access, although Any has already shown that a match exists.
                data.Controller = (item["ObjectLinks"].AsBsonArray.Any(f => f["Relation"] == "Controller")) ? item["ObjectLinks"].AsBsonArray.SingleOrDefault(d => d["Relation"] == "Controller")?["CommonName"].ToString() : item["CommonName"].ToString();

                // Requires _t to be an array; a plain string throws and drops the row. The last
                // entry is taken, which under the driver's hierarchical discriminators is the most
                // derived class name.
                data.ReaderType = item["_t"].AsBsonArray.LastOrDefault().ToString();

                // Stored integers are cast to enums, so ToString gives the member name, or the
                // bare number when the value matches no member. A missing field gives an empty
                // string.
                data.ElevatorType = (item.Names.Contains("ElevatorType")) ? ((DorveviaElevatorType)item["ElevatorType"].ToInt32()).ToString() : string.Empty;

                data.DorveviaReaderAccessMethod = (item.Names.Contains("DorveviaReaderAccessMethod")) ? ((DorveviaReaderAccessMethods)item["DorveviaReaderAccessMethod"].ToInt32()).ToString() : string.Empty;

                data.OfflineAccessMethod = (item.Names.Contains("OfflineAccessMethod")) ? ((DorveviaReaderAccessMethods)item["OfflineAccessMethod"].ToInt32()).ToString() : string.Empty;            

                data.DorveviaAntiPassbackType = (item.Names.Contains("DorveviaAntiPassbackType")) ? ((DorveviaAntiPassbackTypes)item["DorveviaAntiPassbackType"].ToInt32()).ToString() : string.Empty;

                // The timeout is copied as its BSON text without an enum cast.
                data.AntiPassbackTimeout = (item.Names.Contains("AntiPassbackTimeout")) ? item["AntiPassbackTimeout"].ToString() : string.Empty;

                // Reads the AccessMode field that normal mode projects, and decodes it with the
                // SafrAccessMode enum.
                data.AccessMode = (item.Names.Contains("AccessMode")) ? ((SafrAccessMode)item["AccessMode"].ToInt32()).ToString() : string.Empty;

                try
                {
                    // Each tag is followed by one space, so ["A","B"] becomes "A B ". A missing
                    // Tags field or a non-array value throws into the inner catch, which leaves an
                    // empty string instead of dropping the row.
                    data.Tags = (item["Tags"] is BsonNull) ? "" : string.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception )
                {
                    data.Tags = "";
                }


                return data;
            }
            catch (Exception )
            {
                // A null row is what FilterItem flags, so an unreadable document never becomes a
                // partly filled row.
                return (dynamic)null;
            }
            
        }
    }
}
