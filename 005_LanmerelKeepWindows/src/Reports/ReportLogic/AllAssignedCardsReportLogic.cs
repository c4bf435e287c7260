/*
 * Builds a report of the card assignments held by Person documents, producing one row for each
 * assignment. CreateAllAssignedCardsReportPerams packs the caller's options into a dynamic object
 * whose property names match the ones GetQuery and ConsumeData read through ReportPerams. GetQuery
 * assembles a MongoDB aggregation pipeline that limits people to one instance or instance scope,
 * unwinds each card assignment into its own document and applies status and date filters.
 * ConsumeData then flattens each resulting document into a dynamic row, converting dates to the
 * requested time zone and optionally showing the person key instead of name and contact details.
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
    public class AllAssignedCardsReportLogic : BaseReportLogic
    {

        /// <summary>
        /// Codes compared with CardStatus in GetQuery. EXPIRED selects disabled assignments rather
        /// than testing a date. Any other value adds no IsDisabled filter.
        /// </summary>
        public int ACTIVE = 1;
        public int EXPIRED = 2;

        public AllAssignedCardsReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            // GetQuery reads Folder's ObjectLinks to find the instance or instance scope id.
            Collection = collection;
            Folder = folder;
        }

        #region Peram
        /// <summary>
        /// The DateTime bounds are stored as UTC so they compare directly with stored dates. A
        /// value of Unspecified kind is treated as local before conversion. The start and end
        /// strings are stored unchanged.
        /// </summary>
        public object CreateAllAssignedCardsReportPerams(bool hidePersonDetails, bool spanscope, bool currentOnly, int cardStatus, TimeZoneInfo time, DateTime? activeAfter = null, DateTime? expiresBefore = null, string start = null, string end = null, DateTime? expiresAfter = null)
        {
            dynamic expando = new ExpandoObject();
            expando.SpanScope = spanscope;
            expando.Start = start;
            expando.End = end;
            expando.CurrentOnly = currentOnly;
            expando.CardStatus = cardStatus;
            expando.ActiveAfter = activeAfter == null ? activeAfter : activeAfter.Value.ToUniversalTime();
            expando.ExpiresBefore = expiresBefore == null ? expiresBefore : expiresBefore.Value.ToUniversalTime();
            expando.ExpiresAfter = expiresAfter?.ToUniversalTime();
            expando.TimeZone = time;
            expando.HidePersonDetails = hidePersonDetails;
            return expando;
        }
        #endregion
        #region Queries
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            List<BsonDocument> query = new List<BsonDocument>();

            query.Add(new BsonDocument { { "$match", new BsonDocument { { "_t", "Person" } } } });
            // Uses the folder's single InInstance link unless SpanScope is set, and its
            // InstanceScope link otherwise. SingleOrDefault throws if the folder has two links
            // with that relation. If it has none, reading LinkedObjectKey throws.
            query.Add(new BsonDocument { { "$match", (!ReportPerams.SpanScope) ? new BsonDocument { { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) } } :
                new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } } } });
            // From here on, CardAssignments is one subdocument per pipeline document. By default
            // $unwind drops people with no assignments.
            query.Add(new BsonDocument { { "$unwind", "$CardAssignments" } });
            
            if (ReportPerams.CurrentOnly)
            {
                // Compares against the server's current local time. Assignments whose ExpiresOn is
                // earlier are removed.
                query.Add(new BsonDocument { { "$match", new BsonDocument { { "CardAssignments.ExpiresOn", new BsonDocument { { "$gte", DateTime.Now } } } } } });
            }
            if (ReportPerams.CardStatus == ACTIVE)
            {
                query.Add(new BsonDocument { { "$match", new BsonDocument { { "CardAssignments.IsDisabled", false } } } });
            }
            else if (ReportPerams.CardStatus == EXPIRED)
            {
                query.Add(new BsonDocument { { "$match", new BsonDocument { { "CardAssignments.IsDisabled", true } } } });
            }

            // Each optional bound adds its own $match stage, so all bounds must hold together. For
            // example, ExpiresAfter and ExpiresBefore together keep only expiry dates inside that
            // range.
            if (ReportPerams.ActiveAfter != null)
            {
                query.Add(new BsonDocument
                {
                    { "$match", new BsonDocument { { "CardAssignments.ActiveOn", new BsonDocument { { "$gte", ReportPerams.ActiveAfter } } } } }
                });
            }
            if (ReportPerams.ExpiresAfter != null)
            {
                query.Add(new BsonDocument { { "$match", new BsonDocument { { "CardAssignments.ExpiresOn", new BsonDocument { { "$gte", ReportPerams.ExpiresAfter } } } } } });
            }
            if (ReportPerams.ExpiresBefore != null)
            {
                query.Add(new BsonDocument
                {
                    { "$match", new BsonDocument { { "CardAssignments.ExpiresOn", new BsonDocument { { "$lte", ReportPerams.ExpiresBefore } } } } }
                });
            }
            // Limits the fields handed to ConsumeData to those it reads.
            BsonDocument UsedFields = new BsonDocument
            {
                { "$project", new BsonDocument
                    {
                        {"_id",1},
                        {"CommonName",1 },
                        {"Addresses",1 },
                        {"CardAssignments",1 },
                        {"ObjectLinks",1 },
                        {"Tags",1 }
                    }
                }
            };

            // Groups documents by person _id into the requested number of ranges, each with a
            // count. Documents unwound from the same person share an _id and so land in the same
            // bucket.
            BsonDocument BucketAutoDoc = new BsonDocument
            {
                { "$bucketAuto", new BsonDocument
                    {
                        {"groupBy","$_id" },
                        {"buckets", buckets },
                        {"output",new BsonDocument
                            {
                                {"count",new BsonDocument
                                    {
                                        {"$sum",1 }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // Bucket and normal both end with the projection. Count replaces the documents with a
            // single Count field. Any other mode yields no pipeline.
            switch (mode)
            {
                case BucketEnum.Bucket:
                    {
                        query.Add(UsedFields);
                        query.Add(BucketAutoDoc);
                        return query.ToArray();
                    }
                case BucketEnum.normal:
                    {
                        query.Add(UsedFields);
                        return query.ToArray();
                    }
                case BucketEnum.count:
                    {
                        query.Add(new BsonDocument
                        {
                            { "$count", "Count" }
                        }   );
                        return query.ToArray();
                    }
                default:
                    return null;
            }
          
        }

        /// <summary>
        /// Returns true only for null, which is what ConsumeData returns when a document cannot be
        /// converted.
        /// </summary>
        protected override bool FilterItem(object item)
        {
            return item == null;
        }
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        protected override object ConsumeData(BsonDocument item)
        {
            try
            {
                dynamic etoPerson = new ExpandoObject();

                bool hidePersonDetails = ReportPerams.HidePersonDetails;
                var personKey = item["_id"].ToString();

                // With HidePersonDetails set, the person key replaces the name and both contact
                // fields become empty.
                etoPerson.Person = hidePersonDetails ? personKey : item["CommonName"].ToString();
                etoPerson.WorkEmail = hidePersonDetails
                    ? string.Empty
                    : personKey != null
                        ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString()
                        : string.Empty;
                etoPerson.WorkPhone = hidePersonDetails
                    ? string.Empty
                    : personKey != null
                        ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString()
                        : string.Empty;
                // After the unwind, CardAssignments is a single document, so its fields are read
                // directly.
                etoPerson.DisplayCardNumber = item.Contains("CardAssignments") ? item["CardAssignments"]["DisplayCardNumber"].ToString() : "";
                etoPerson.EncodedCardNumber = item.Contains("CardAssignments") ? item["CardAssignments"]["EncodedCardNumber"].ToString() : "";
                // Gives the negation of IsDisabled as the text "True" or "False".
                etoPerson.Active = (!item["CardAssignments"]?["IsDisabled"]?.ToBoolean()).ToString();
                // Takes the CommonName of the first link whose Relation is BadgeType. It falls
                // back to an empty string when there is none.
                etoPerson.BadgeType = ((IEnumerable<BsonValue>)item["ObjectLinks"]
                       .AsBsonArray)
                   .Where(a => a["Relation"] == "BadgeType")
                    ?.Select(c => c["CommonName"].ToString()).FirstOrDefault() ?? "";
                // Both dates go through ConvertToLocal with the time zone taken from the
                // parameters.
                etoPerson.ActiveOn = item.Contains("CardAssignments") ? ConvertToLocal(item["CardAssignments"]?["ActiveOn"]?.ToUniversalTime(), ReportPerams.TimeZone) : null;
                etoPerson.ExpiresOn = item.Contains("CardAssignments") ? ConvertToLocal(item["CardAssignments"]?["ExpiresOn"]?.ToUniversalTime(), ReportPerams.TimeZone) : null;
                // Unlike the guarded fields above, this reads CardAssignments without a Contains
                // check. A missing field throws, and the outer catch then returns null for the
                // whole row.
                etoPerson.ManagerLevel = item["CardAssignments"]["ManagerLevel"].ToString();
                {
                    try
                    {
                        // Joins the tags, each followed by a space, so the tags A and B become "A
                        // B ". A null Tags value gives an empty string, and any other failure is
                        // caught and does the same.
                        etoPerson.Tags = item["Tags"] is BsonNull ? "" : string.Concat(item["Tags"].AsBsonArray.Select(y => string.Format("{0} ", y)));
                    }
                    catch (Exception)
                    {
                        etoPerson.Tags = "";
                    }
                }
                return etoPerson;
            }
            catch (Exception)
            {
                return null;
            }

        }



        #endregion
    }
}
