/*
 * Builds and runs a MongoDB aggregation report of people whose card assignments expire between now
 * and an optional cutoff, and turns each result row into a flat export record.
 * CreateAllCardsExpiringReportParams packs the options into a dynamic object; GetQuery and
 * ConsumeData later read the same member names through ReportPerams. GetQuery filters Person
 * documents to the folder's scope, expands each card assignment into its own row, filters by
 * expiry and badge type, then ends with a projection, an automatic bucketing stage or a count.
 * ConsumeData reads the projected fields and blanks person details when the report hides them.
 */
#region Using

using System;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using System.Dynamic;
#endregion

namespace Reports.ReportLogic
{
    /// <summary>
    ///     Contains functionality specific to AllCardsExpiring reports.
    /// </summary>
    public class AllCardsExpiringReportLogic : BaseReportLogic
    {
        #region Instance Methods

        /// <summary>
        /// Passes the client to the base report with fixed arguments false and 5000, and keeps the
        /// collection name and folder that GetQuery uses to scope the pipeline.
        /// </summary>
        public AllCardsExpiringReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(
            streamingClient, false, 5000)
        {
            this.Collection = collection;
            this.Folder = folder;
        }

        /// <summary>
        /// Packs the report options into an ExpandoObject whose member names must match those
        /// GetQuery and ConsumeData read through ReportPerams, including AplicationName as spelled.
        /// </summary>
        public object CreateAllCardsExpiringReportParams(bool hidePersonDetails, bool spanscope, TimeZoneInfo time,
            string[] badgeTypes = null, DateTime? expiresBefore = null, string start = null, string end = null,
            string applicationName = null)
        {
            dynamic expObj = new ExpandoObject();
            expObj.SpanScope = spanscope;
            expObj.Start = start;
            expObj.End = end;
            expObj.AplicationName = applicationName ?? string.Empty;
            expObj.BadgeTypes = badgeTypes;
            // The cutoff is stored in UTC, and a null cutoff stays null so that GetQuery falls
            // back to no upper limit.
            expObj.ExpiresBefore = expiresBefore?.ToUniversalTime();
            expObj.TimeZone = time;
            expObj.HidePersonDetails = hidePersonDetails;
            return expObj;
        }

        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            // With no cutoff the upper bound becomes DateTime.MaxValue, so every assignment that
            // has not yet expired passes the later date filter.
            DateTime howLong = ReportPerams.ExpiresBefore != null
                ? (DateTime)ReportPerams.ExpiresBefore
                : DateTime.MaxValue;

            List<BsonDocument> query = new List<BsonDocument>();
            query.Add(new BsonDocument
            {
                {
                    "$match", new BsonDocument
                    {
                        {
                            "_t", "Person"
                        }
                    }
                }
            });
            // SpanScope picks the field to scope on: InstanceScopeId from the folder's
            // "InstanceScope" link, or ResourceInstanceId from its "InInstance" link.
            // SingleOrDefault throws when several links share the relation, and a missing link
            // leaves null, so reading LinkedObjectKey throws; the key must also parse as an
            // ObjectId.
            query.Add(
                (bool)ReportPerams.SpanScope
                    ? new BsonDocument
                    {
                        {
                            "$match", new BsonDocument
                            {
                                {
                                    "InstanceScopeId",
                                    new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x =>
                                            x.Relation == "InstanceScope")
                                        .LinkedObjectKey))
                                }
                            }
                        }
                    }
                    : new BsonDocument
                    {
                        {
                            "$match", new BsonDocument
                            {
                                {
                                    "ResourceInstanceId",
                                    new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x =>
                                            x.Relation == "InInstance")
                                        .LinkedObjectKey))
                                }
                            }
                        }
                    });

            // Unwind emits one row per element of CardAssignments, so a person holding three cards
            // can yield three rows, and with MongoDB's default options people with no assignments
            // drop out here.
            query.Add(new BsonDocument
            {
                {
                    "$unwind", new BsonDocument
                    {
                        {
                            "path", "$CardAssignments"
                        }
                    }
                }
            });
            // Keeps only rows whose single assignment expires from now up to the cutoff inclusive;
            // an already expired card is excluded because of the $gte bound.
            query.Add(new BsonDocument
            {
                {
                    "$match", new BsonDocument
                    {
                        {
                            "CardAssignments.ExpiresOn", new BsonDocument
                            {
                                { "$gte", DateTime.Now },
                                { "$lte", howLong }
                            }
                        }
                    }
                }
            });

            // The badge filter is added only for a non-empty list, and each id string must parse
            // as an ObjectId or building the query throws. The two conditions are on array fields
            // and are matched separately, so they can be met by different ObjectLinks entries.
            if (ReportPerams.BadgeTypes != null && ReportPerams.BadgeTypes.Length > 0)
                query.Add(new BsonDocument
                {
                    {
                        "$match", new BsonDocument
                        {
                            {
                                "ObjectLinks.Relation", "BadgeType"
                            },
                            {
                                "ObjectLinks.LinkedObjectId", new BsonDocument
                                {
                                    {
                                        "$in",
                                        new BsonArray((IEnumerable<BsonValue>)((string[])ReportPerams.BadgeTypes).Select(x =>
                                            new BsonObjectId(new ObjectId(x))))
                                    }
                                }
                            }
                        }
                    }
                });

            // The projection keeps only the fields ConsumeData reads; _id stays by MongoDB default
            // and supplies the Person value when details are hidden.
            BsonDocument projection = new BsonDocument
            {
                {
                    "$project", new BsonDocument
                    {
                        {
                            "CardAssignments", 1
                        },
                        {
                            "CommonName", 1
                        },
                        {
                            "ObjectLinks", 1
                        },
                        {
                            "Tags", 1
                        },
                        {
                            "Addresses", 1
                        }
                    }
                }
            };

            // $bucketAuto splits rows into the requested number of groups of roughly even size by
            // encoded card number, and reports a row count for each group.
            BsonDocument bucketDoc = new BsonDocument
            {
                {
                    "$bucketAuto", new BsonDocument
                    {
                        {
                            "groupBy", "$CardAssignments.EncodedCardNumber"
                        },
                        {
                            "buckets", buckets
                        },
                        {
                            "output", new BsonDocument
                            {
                                {
                                    "count", new BsonDocument
                                    {
                                        {
                                            "$sum", 1
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // Bucket and normal modes share the earlier filters and projection; count mode skips
            // the projection and returns one document whose Count field holds the number of
            // matching rows. Any other mode returns null.
            switch (mode)
            {
                case BucketEnum.Bucket:
                    query.Add(projection);
                    query.Add(bucketDoc);
                    return query.ToArray();
                case BucketEnum.normal:
                    query.Add(projection);
                    return query.ToArray();
                case BucketEnum.count:
                    query.Add(new BsonDocument
                    {
                        {
                            "$count", "Count"
                        }
                    });
                    return query.ToArray();
                default: return null;
            }
        }

        protected override bool FilterItem(object item)
        {
            // Reports true only for a null item, which is what ConsumeData returns when a row
            // fails.
            return item == null;
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Any exception while reading the row, such as a missing field or an unexpected value
        /// type, is caught by the outer handler and yields null instead of a partial record.
        /// </summary>
        protected override object ConsumeData(BsonDocument item)
        {
            try
            {
                var hidePersonDetails = (bool)ReportPerams.HidePersonDetails;
                dynamic exportObj = new ExpandoObject();
                // Hidden details show the document _id instead of the name; a BsonNull name
                // becomes an empty string.
                exportObj.Person = hidePersonDetails
                    ? item["_id"].ToString()
                    : item["CommonName"] is BsonNull ? "" : item["CommonName"]?.ToString();
                exportObj.DisplayCardNumber =
                    item.Contains("CardAssignments") ? item["CardAssignments"]["DisplayCardNumber"].ToString() : "";
                exportObj.EncodedCardNumber =
                    item.Contains("CardAssignments") ? item["CardAssignments"]["EncodedCardNumber"].ToString() : "";
                // The day count truncates toward zero: an expiry 2.9 days from now gives "2", and
                // one under a day away gives "0".
                exportObj.ExpiresOnDays = ((int)item["CardAssignments"]["ExpiresOn"].ToLocalTime().Subtract(DateTime.Now).TotalDays).ToString();
                // The UTC expiry value and the report time zone go to ConvertToLocal, a base
                // helper, to produce the displayed date.
                exportObj.ExpiresOn =
                    ConvertToLocal(item["CardAssignments"]["ExpiresOn"].ToUniversalTime(),
                        ReportPerams.TimeZone);
                // Takes the CommonName of the first BadgeType link, or an empty string when the
                // person has none.
                exportObj.BadgeType = item["ObjectLinks"].AsBsonArray
                                          .Where(a => a["Relation"] == "BadgeType")
                                          .Select(c => c["CommonName"].ToString()).FirstOrDefault() ?? "";
                // Each contact field takes the first Addresses entry whose _t array names the kind
                // and whose Type matches; when none matches the value is null rather than empty,
                // while hidden details give an empty string.
                exportObj.WorkEmail = hidePersonDetails
                    ? ""
                    : item["Addresses"].AsBsonArray
                        .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") &&
                                    y["Type"] == "Work")
                        .Select(z =>
                            z["MailTo"])
                        .FirstOrDefault()?.ToString();

                exportObj.HomeEmail = hidePersonDetails
                    ? ""
                    : item["Addresses"].AsBsonArray
                        .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") &&
                                    y["Type"] == "Home")
                        .Select(z => z["MailTo"])
                        .FirstOrDefault()?.ToString();
                exportObj.HomePhone = hidePersonDetails
                    ? ""
                    : item["Addresses"].AsBsonArray
                        .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") &&
                                    y["Type"] == "Home")
                        .Select(x => x["Number"])
                        .FirstOrDefault()?.ToString();
                exportObj.WorkPhone = hidePersonDetails
                    ? ""
                    : item["Addresses"].AsBsonArray
                        .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") &&
                                    y["Type"] == "Work")
                        .Select(x => x["Number"])
                        .FirstOrDefault()?.ToString();
                exportObj.HomeStreet = hidePersonDetails ? "" : AddressString("Home", item);
                exportObj.WorkStreet = hidePersonDetails ? "" : AddressString("Work", item);

                try
                {
                    // Tags are joined with a trailing space after each one, so ["A","B"] gives "A
                    // B ". The inner handler turns a missing or non-array Tags field into an empty
                    // string so it doesn't discard the row.
                    exportObj.Tags = item["Tags"] is BsonNull
                        ? ""
                        : string.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception)
                {
                    exportObj.Tags = "";
                }

                return exportObj;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the first MailingAddress entry of the given Type as five slash-separated parts,
        /// with each BsonNull part left empty, so a null Province gives "a/b//d/e". Returns null
        /// when no entry matches, and throws if Addresses or an entry's _t is not an array.
        /// </summary>
        protected string AddressString(string AddressType, BsonDocument doc)
        {
            return doc["Addresses"].AsBsonArray
                .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "MailingAddress") &&
                            y["Type"] == AddressType)
                .Select(x => $"{(x["Street"] is BsonNull ? "" : x["Street"])}/" +
                             $"{(x["City"] is BsonNull ? "" : x["City"])}/" +
                             $"{(x["Province"] is BsonNull ? "" : x["Province"])}/" +
                             $"{(x["PostalCode"] is BsonNull ? "" : x["PostalCode"])}/" +
                             $"{(x["Country"] is BsonNull ? "" : x["Country"])}")
                .FirstOrDefault();
        }
        #endregion
    }
}
