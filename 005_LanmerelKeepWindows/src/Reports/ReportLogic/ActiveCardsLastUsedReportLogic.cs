/*
 * Builds a report of card assignments on person documents that are still enabled and unexpired but
 * have not been used for at least a given number of days. CreateActiveCardsLastUsedReportParams
 * makes the parameter object whose fields GetQuery and ConsumeData read back through ReportPerams.
 * GetQuery builds an aggregation pipeline that selects persons in the folder's scope or instance,
 * unwinds one document per card assignment, keeps active ones, optionally limits them to given
 * ids, then projects, buckets or counts by mode. ConsumeData turns each unwound document into a
 * row, dropping recently used cards and unreadable documents.
 */
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;

namespace Reports.ReportLogic
{
    /// <summary>
    /// Active cards which haven't been used in x amount of days
    /// </summary>
    public class ActiveCardsLastUsedReportLogic : BaseReportLogic
    {
        public ActiveCardsLastUsedReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            // Folder is read in GetQuery, so it must be set before any query is built.
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Create the report parameters
        /// </summary>
        /// <param name="hidePersonDetails">Should the details of the persons be hidden</param>
        /// <param name="daysNotUsed">How many days has it been since the card last accessed</param>
        /// <returns></returns>
        public dynamic CreateActiveCardsLastUsedReportParams(bool hidePersonDetails, bool spanscope, int daysNotUsed, string[] forKeys, string start = null, string end = null)
        {
            // The property names set here must match those read later as ReportPerams.SpanScope,
            // ForKeys, DaysNotUsed and HidePersonDetails, since the dynamic object is not checked
            // until runtime.
            dynamic obj = new ExpandoObject();
            obj.SpanScope = spanscope;
            obj.ForKeys = forKeys;
            obj.Start = start;
            obj.End = end;
            obj.DaysNotUsed = daysNotUsed;
            obj.HidePersonDetails = hidePersonDetails;            
            return obj;
        }

        /// <summary>
        /// Gets the mongodb query which we use to search for documents
        /// </summary>
        /// <param name="buckets">How many buckets we should split the documents into</param>
        /// <returns></returns>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {

            // Stage order matters: the type filter and the folder filter run first, the unwind
            // turns a person with two card assignments into two documents each holding one
            // assignment, and the active filter then tests each assignment on its own. SpanScope
            // true matches InstanceScopeId against the folder's "InstanceScope" link, otherwise
            // ResourceInstanceId against its "InInstance" link; the folder must hold exactly one
            // such link with a valid ObjectId key or building the query throws. ExpiresOn is
            // compared with the local time at which the query is built.
            var result = new List<BsonDocument>()
            {

            new BsonDocument{ { "$match", new BsonDocument{
                    { "_t", "Person" },
                } } },
            new BsonDocument { { "$match", (ReportPerams.SpanScope) ?  new BsonDocument{
                    {
                        "InstanceScopeId", new BsonObjectId(new MongoDB.Bson.ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) },
                }:new BsonDocument{
                    { 
                        "ResourceInstanceId", new BsonObjectId(new MongoDB.Bson.ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) },
                    }}},
            new BsonDocument{
                { "$unwind", "$CardAssignments" },
            },
            new BsonDocument{
                { "$match", new BsonDocument{
                    { "CardAssignments.IsDisabled", false },
                    { "CardAssignments.ExpiresOn", new BsonDocument{
                        { "$gte", DateTime.Now }
                    } },
                } },
            }
            };

            // An empty ForKeys array adds no id filter; otherwise every key must parse as an
            // ObjectId, and since _id is unchanged by the unwind it still names the person.
            if (((string[])ReportPerams.ForKeys).Any())
            {
                result.Add(new BsonDocument{ { "$match", new BsonDocument{ { "_id", new BsonDocument {
                            {
                                "$in", new BsonArray((IEnumerable<BsonValue>)((string[])ReportPerams.ForKeys).Select(x => new BsonObjectId(new ObjectId(x)))) 
                            }
                        } } } } });
            }

            // Keeps just the fields ConsumeData reads, so a new report column needs its source
            // field added here too.
            var projection = new BsonDocument{
                { "$project", new BsonDocument{
                    { "_id", 1 },
                    { "CommonName", 1 },
                    { "Addresses", 1 },
                    { "CardAssignments", 1 },
                    { "Tags", 1 },
                } },
            };

            // Groups the unwound documents by encoded card number into the requested number of
            // buckets, each carrying a document count; buckets defaults to 0, so callers in Bucket
            // mode must pass a real value.
            var aggrgate = new BsonDocument
            {
                {
                    "$bucketAuto",
                    new BsonDocument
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
                                 {"count", new BsonDocument{ { "$sum", 1 } } }
                             }
                        }
                    }
                }
            };

            // Bucket mode projects then buckets, normal mode only projects, and count mode skips
            // the projection and ends in a single document such as { Count: 42 }.
            switch (mode)
            {
                case BucketEnum.Bucket:
                    result.Add(projection);
                    result.Add(aggrgate);
                    return result.ToArray();
                case BucketEnum.normal:
                    result.Add(projection);
                    return result.ToArray();
                case BucketEnum.count:
                    result.Add(new BsonDocument { { "$count", "Count" } });
                    return result.ToArray();
            }
            // Any other mode yields null rather than a pipeline.
            return null;
        }

        /// <summary>
        /// We don't want to filter anything away
        /// </summary>
        /// <param name="item">Item which should be included in search results</param>
        /// <returns></returns>
        protected override bool FilterItem(object item)
        {
            return item == null;
        }
        /// <summary>
        /// Finds out which documents to include or exclude
        /// </summary>
        /// <param name="item">Item which should be included in search results</param>
        /// <returns></returns>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Builds a report row for a card assignment that has not been used for at least the requested number of days
        /// </summary>
        /// <param name="item">Person document with a single unwound card assignment</param>
        /// <returns>The report row, or null when the card was used recently or the document could not be read</returns>
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try {
                var hidePersonDetails = ReportPerams.HidePersonDetails;
                // Whole days since the last use, or since ActiveOn when the card has no LastUsed
                // record; a card last used 10 days and 5 hours ago gives 10, because Days
                // truncates.
                var usedDaysSince = (item["CardAssignments"]["LastUsed"] is BsonNull) ? (DateTime.UtcNow).Subtract(item["CardAssignments"]["ActiveOn"].ToUniversalTime()).Days : (DateTime.UtcNow).Subtract(item["CardAssignments"]["LastUsed"]["LastUsedOn"].ToUniversalTime()).Days;

                // With DaysNotUsed of 30, a card idle 29 days is dropped and one idle 30 days is
                // reported.
                if  (usedDaysSince >= ReportPerams.DaysNotUsed)
                {
                    dynamic obj = new ExpandoObject();

                    var id = item["_id"].ToString();

                    // When details are hidden the person's id stands in for the name; otherwise a
                    // null CommonName becomes an empty string.
                    obj.Person = hidePersonDetails ? item["_id"].ToString() : ((item["CommonName"] is BsonNull) ? "" : item["CommonName"]?.ToString());
                    // Takes the first address whose _t list includes "EmailAddress" and whose Type
                    // is Work; with no match the value is null, not an empty string.
                    obj.WorkEmail = hidePersonDetails ? string.Empty : id == null ? string.Empty : item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString();
                    // Same selection as the email, but for "Phone" entries, reading Number.
                    obj.WorkPhone = hidePersonDetails ? string.Empty : id == null ? string.Empty : item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString();
                    obj.DisplayCardNumber = item["CardAssignments"]["DisplayCardNumber"].ToString();
                    obj.EncodedCardNumber = item["CardAssignments"]["EncodedCardNumber"].ToString();
                    obj.LastUsedDays = usedDaysSince.ToString();
                    // Converted to local time for display; a null LastUsed means the card was
                    // never used or its use was not recorded.
                    obj.LastUsed = (item["CardAssignments"]["LastUsed"] is BsonNull) ? "Never/Untracked" : item["CardAssignments"]["LastUsed"]["LastUsedOn"].ToLocalTime().ToString();
                    obj.LastEvent = (item["CardAssignments"]["LastUsed"] is BsonNull) ? "" : item["CardAssignments"]["LastUsed"]["MessageShort"].ToString();
                    obj.Reader = (item["CardAssignments"]["LastUsed"] is BsonNull) ? "" : item["CardAssignments"]["LastUsed"]["Reader"].ToString();
                    
                    try
                    {
                        // Each tag is followed by a space, so ["A","B"] becomes "A B "; the inner
                        // try means a bad Tags field blanks only this column instead of dropping
                        // the whole row.
                        obj.Tags = (item["Tags"] is BsonNull) ? "" : string.Concat(item["Tags"].AsBsonArray.Select(y => string.Format("{0} ", y)));
                    }
                    catch (Exception)
                    {
                        obj.Tags = "";
                    }


                    return obj;
                }

                return null;

            }
            catch (Exception)
            {
                // Any missing field or wrong type while reading the document drops the row, the
                // same result as a recently used card.
                return null;
            }          

        }
    }
}
