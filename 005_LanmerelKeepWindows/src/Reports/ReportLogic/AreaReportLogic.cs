/*
 * Builds MongoDB aggregation pipelines that pick the Person documents tied to a folder, and turns
 * each returned document into a flat row of name, work email, work phone, area and tags. The
 * constructor fixes the collection and folder, and hands the streaming client to the base class
 * with bucketing off and a bucket size of 5000. GetQuery picks a pipeline by mode, and ConsumeData
 * maps each result document. Both methods read SpanScope and HidePersonDetails through
 * ReportPerams, so those values have to be set before either method runs.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Dynamic;
using System.Linq;

namespace Reports.ReportLogic
{
    public class AreaReportLogic : BaseReportLogic
    {
        #region perams
        /// <summary>
        /// Packs the report options into an ExpandoObject, so they are read later as dynamic
        /// members; Start and End stay null when they are not given.
        /// </summary>
        public object CreateAreaReportPerams(bool hidePersonDetails, bool spanscope, string? start = null, string? end = null)
        {
            dynamic perams = new ExpandoObject();
            perams.SpanScope = spanscope;
            perams.Start = start;
            perams.End = end;
            perams.HidePersonDetails = hidePersonDetails;

            return perams;
        }
        #endregion
        /// <summary>
        /// Bucketing is switched off for this report, though a bucket size of 5000 is still passed
        /// to the base class.
        /// </summary>
        public AreaReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, useBucketing: false, bucketSize: 5000)
        {
            Collection = collection;
            Folder = folder;
        }


        /// <summary>
        /// Every mode shares the same first two stages: a match on _t equal to Person, then a match
        /// on either the instance or the instance scope. Only Bucket mode uses the buckets
        /// argument.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            switch (mode)
            {
                // When SpanScope is false the second stage matches ResourceInstanceId against the
                // key of the folder link whose Relation is InInstance. Otherwise it matches
                // InstanceScopeId against the InstanceScope link. SingleOrDefault throws if two
                // links share that relation, a missing link makes the null-forgiving dereference
                // throw, and ObjectId throws if the key is not a 24-digit hex string.
                case BucketEnum.Bucket:
                    return new BsonDocument[]
                    {
                        new BsonDocument {
                            {
                                "$match", new BsonDocument
                                {
                                    { "_t", "Person" }
                                }
                            }
                        },
                        ReportPerams.SpanScope == false
                            ? new BsonDocument {
                        {
                            "$match", new BsonDocument
                            {
                                { "ResourceInstanceId",  new BsonObjectId( new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance")!.LinkedObjectKey))}
                            }
                        } } :
                        new BsonDocument {
                        {
                            "$match", new BsonDocument
                            {
                                { "InstanceScopeId",  new BsonObjectId( new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")!.LinkedObjectKey))}
                            }
                        } },
                        new BsonDocument {
                            {
                                "$project", new BsonDocument
                                    {
                                        {
                                         "GivenName", 1
                                     },
                                     {
                                         "Surname", 1
                                     },
                                     {
                                         "Addresses", 1
                                     },
                                     {
                                         "ObjectLinks", 1
                                     },
                                     {
                                         "Metadata", 1
                                     },

                                     {
                                         "Tags", 1
                                     },
                                    }
                            },
                        },
                        new BsonDocument {
                            {
                                "$bucketAuto", new BsonDocument
                                    {
                                        { "groupBy", "$CommonName" },
                                        { "buckets", buckets },
                                        { "output", new BsonDocument
                                            {
                                                { "count", new BsonDocument {
                                                    {  "$sum", 1 }
                                                    }
                                                }
                                            }
                                        }

                                    }

                            }
                        }
                    };
                // Keeps six fields for ConsumeData. $project still returns _id unless it is
                // excluded, and ConsumeData reads _id as CommonID.
                case BucketEnum.normal:
                    return new BsonDocument[]
                    {
                        new BsonDocument {
                            {
                                "$match", new BsonDocument
                                {
                                    { "_t", "Person" }
                                }
                            }
                        },
                        ReportPerams.SpanScope == false
                            ? new BsonDocument {
                        {
                            "$match", new BsonDocument
                            {
                                { "ResourceInstanceId",  new BsonObjectId( new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance")!.LinkedObjectKey))}
                            }
                        } } :
                        new BsonDocument {
                        {
                            "$match", new BsonDocument
                            {
                                { "InstanceScopeId",  new BsonObjectId( new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")!.LinkedObjectKey))}
                            }
                        } },
                        new BsonDocument {
                            {
                                "$project", new BsonDocument
                                    {
                                        {
                                         "GivenName", 1
                                     },
                                     {
                                         "Surname", 1
                                     },
                                     {
                                         "Addresses", 1
                                     },
                                     {
                                         "ObjectLinks", 1
                                     },
                                     {
                                         "Metadata", 1
                                     },

                                     {
                                         "Tags", 1
                                     },
                                    }
                            },
                        }
                    };
                // $count produces one document of the form { Count: n }. When nothing matches it
                // produces no document at all.
                case BucketEnum.count:
                    return new BsonDocument[]
                    {
                        new BsonDocument {
                            {
                                "$match", new BsonDocument
                                {
                                    { "_t", "Person" }
                                }
                            }
                        },
                        ReportPerams.SpanScope == false
                            ? new BsonDocument {
                        {
                            "$match", new BsonDocument
                            {
                                { "ResourceInstanceId",  new BsonObjectId( new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance")!.LinkedObjectKey))}
                            }
                        } } :
                        new BsonDocument {
                        {
                            "$match", new BsonDocument
                            {
                                { "InstanceScopeId",  new BsonObjectId( new ObjectId( Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")!.LinkedObjectKey))}
                            }
                        } },
                        new BsonDocument {
                            {
                                "$count", "Count"
                            }
                        }
                    };
                // Any other mode gets null instead of a pipeline.
                default:
                    return null;
            }

        }

        /// <summary>
        /// Returns true only when the item is null.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }
        /// <summary>
        /// Returns true only when the array itself is null; its contents are not checked.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Any exception inside the outer try makes the row null. One example is the BsonDocument
        /// indexer throwing because Addresses or ObjectLinks is absent.
        /// </summary>
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {
                // Declared dynamic, so each ternary below tests its value at runtime.
                dynamic hidePersonDetails = ReportPerams.HidePersonDetails;
                // Holds the document id as a string. When details are hidden it takes the place of
                // the first name, so rows can still be told apart.
                string? CommonID = item["_id"].ToString();
                dynamic outputitem = new ExpandoObject();
                // A null GivenName gives an empty string rather than the text of the BSON null.
                outputitem.FirstName = hidePersonDetails ? CommonID : item["GivenName"] is BsonNull ? "" : item["GivenName"].ToString();
                outputitem.LastName = hidePersonDetails ? string.Empty : item["Surname"] is BsonNull ? "" : item["Surname"].ToString();
                // Takes MailTo from the first address whose _t array contains EmailAddress and
                // whose Type is Work. If no address matches, FirstOrDefault yields null and
                // WorkEmail becomes null.
                outputitem.WorkEmail = hidePersonDetails ? string.Empty : CommonID != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;
                // Works like WorkEmail, but looks for a Phone address and reads Number. Hiding
                // details blanks both contact fields.
                outputitem.WorkPhone = hidePersonDetails ? string.Empty : CommonID != null ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;
                // Takes CommonName from the first link whose Relation is InArea, or null if there
                // is none. HidePersonDetails does not apply here, so the area is shown even when
                // person details are hidden.
                outputitem.Area = item["ObjectLinks"].AsBsonArray.Where(y => y["Relation"].ToString() == "InArea")?.Select(z => z["CommonName"])?.FirstOrDefault()?.ToString();
                // This inner try catches errors from Tags alone, for example when it is not an
                // array. In that case Tags becomes empty and the rest of the row is kept.
                try
                {
                    // Each tag is followed by a space, so ["a","b"] becomes "a b " with a trailing
                    // space.
                    outputitem.Tags = item["Tags"] is BsonNull ? "" : string.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception)
                {
                    outputitem.Tags = "";
                }
                
                return outputitem;
            }
            catch (Exception)
            {
                // The outer catch returns null and drops the exception, so the caller gets no
                // error detail.
                return null;
            }
        }
    }
}
