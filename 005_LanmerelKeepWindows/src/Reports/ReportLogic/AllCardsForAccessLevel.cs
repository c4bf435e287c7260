/*
 * Builds a MongoDB aggregation report with one row for each pairing of a person's access-level
 * link and card assignment, limited to the folder's instance or instance scope. GetQuery assembles
 * a pipeline for the requested BucketEnum mode from flags held in ReportPerams, and
 * CreateAllCardsReportPerams produces an object with those flag names. ConsumeData flattens each
 * resulting document into a dynamic row, and its failures come back as null, which FilterItem
 * tests for. LoadCustomForms separately reads the folder's CustomForm generics and rewrites
 * ReportPerams.CustomFormProperty using the first form whose application name matches.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using Newtonsoft.Json;

namespace Reports.ReportLogic
{
    public class AllCardsForAccessLevel : BaseReportLogic
    {

        /// <summary>
        /// GetQuery reads Folder's ObjectLinks to build the scope match, so the folder must carry
        /// an InInstance link, or an InstanceScope link when spanning scope.
        /// </summary>
        public AllCardsForAccessLevel(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Property names on the returned object must stay as they are, because GetQuery and
        /// ConsumeData read them by name through ReportPerams and cast them to bool.
        /// </summary>
        public dynamic CreateAllCardsReportPerams(bool hidePersonDetails, bool spanscope, bool ActiveCardsOnly, bool ShowUsersWithoutCards, string start = null, string end = null)

        {
            dynamic perams = new ExpandoObject();
            perams.SpanScope = spanscope;
            perams.Start = start;
            perams.End = end;
            perams.ActiveCardsOnly = ActiveCardsOnly;
            perams.ShowUsersWithoutCards = ShowUsersWithoutCards;
            perams.HidePersonDetails = hidePersonDetails;
            return perams;
        }


        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {


            switch (mode)
            {

                // Person documents get BadgeType set to the first ObjectLinks entry whose Relation
                // is BadgeType. This happens before ObjectLinks is unwound, so the whole array is
                // still there. The unwind then gives one document per link, and only AccessLevel
                // links are kept. The card unwind multiplies again: a person with 2 access levels
                // and 3 cards yields 6 documents. With ShowUsersWithoutCards, people with no cards
                // survive with CardAssignments absent.
                case BucketEnum.Bucket:
                {
                    List<BsonDocument> aggregatePipeLine = new List<BsonDocument>
                    {
                        new BsonDocument {{"$match",
                new BsonDocument { { "_t", "Person" } } }},
                        new BsonDocument("$addFields",
                    new BsonDocument
                        {
                            { "BadgeType", new BsonDocument { { "$first", new BsonDocument { { "$filter", new BsonDocument { { "input", "$ObjectLinks" }, { "as", "l" }, { "cond", new BsonDocument { { "$eq", new BsonArray { "$$l.Relation", "BadgeType" } } } } } } } } } } }),
                        new BsonDocument("$unwind", "$ObjectLinks"),
                        new BsonDocument {{"$match",
                new BsonDocument { { "ObjectLinks.Relation", "AccessLevel" } } }},
                        ((bool) ReportPerams.ShowUsersWithoutCards)
                            ? new BsonDocument("$unwind",
                                new BsonDocument {{"path", "$CardAssignments"}, {"preserveNullAndEmptyArrays", true}})
                            : new BsonDocument("$unwind", new BsonDocument {{"path", "$CardAssignments"}})
                    };

                    // Both matches leave out documents where CardAssignments.IsDisabled or
                    // ExpiresOn is missing, so people kept only by preserveNullAndEmptyArrays drop
                    // out here as well. The expiry cutoff is the UTC time at which the pipeline is
                    // built, not when it runs.
                    if ((bool) ReportPerams.ActiveCardsOnly)
                    {
                        aggregatePipeLine.Add(new BsonDocument {{ "$match", new BsonDocument {{ "CardAssignments.IsDisabled", false }}}});
                        aggregatePipeLine.Add(new BsonDocument {{"$match", new BsonDocument {{ "CardAssignments.ExpiresOn", new BsonDocument {{ "$gte", new BsonDateTime(DateTime.UtcNow)}}}}}});
                    }


                    // SingleOrDefault throws if the folder has more than one link with that
                    // relation. If it has none, reading LinkedObjectKey throws. The key must be a
                    // 24-character hex string for ObjectId to parse.
                    aggregatePipeLine.Add(!ReportPerams.SpanScope
                        ? new BsonDocument("$match", new BsonDocument
                        { { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) } })
                        : new BsonDocument("$match", new BsonDocument
                        { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } }));

                    aggregatePipeLine.Add(new BsonDocument {{"$project",
                        new BsonDocument
                        {{"CardAssignments", 1}, {"CommonName", 1}, {"Addresses", 1}, {"ObjectLinks", 1}, {"Olinks",1}, {"Tags",1}}}});

                    return aggregatePipeLine.ToArray();
                }

                // Builds the same stages as the Bucket case up to the projection.
                case BucketEnum.normal:
                    {
                        List<BsonDocument> aggregatePipeLine1 = new List<BsonDocument>
                        {
                            new BsonDocument {{"$match",
                                new BsonDocument { { "_t", "Person" } } }},
                            new BsonDocument("$addFields",
                                new BsonDocument
                                {
                            { "BadgeType", new BsonDocument { { "$first",
                                new BsonDocument { { "$filter",
                                    new BsonDocument { { "input", "$ObjectLinks" },
                                        { "as", "l" }, { "cond", new BsonDocument
                                            { { "$eq", new BsonArray { "$$l.Relation", "BadgeType" } } } } } } } } } } }),
                            new BsonDocument("$unwind", "$ObjectLinks"),
                            new BsonDocument {{"$match",
                                new BsonDocument { { "ObjectLinks.Relation", "AccessLevel" } } }},
                            ((bool) ReportPerams.ShowUsersWithoutCards)
                                ? new BsonDocument("$unwind",
                                    new BsonDocument
                                        {{"path", "$CardAssignments"}, {"preserveNullAndEmptyArrays", true}})
                                : new BsonDocument("$unwind", new BsonDocument {{"path", "$CardAssignments"}})
                        };

                        if ((bool) ReportPerams.ActiveCardsOnly)
                        {
                            aggregatePipeLine1.Add(new BsonDocument
                                {{"$match", new BsonDocument {{ "CardAssignments.IsDisabled", false }}}});
                            aggregatePipeLine1.Add(new BsonDocument
                                {{"$match", new BsonDocument {
                                    {"CardAssignments.ExpiresOn", new BsonDocument {{ "$gte", new BsonDateTime(DateTime.UtcNow)}}}}}});
                        }

                        // Chooses between matching the folder's single instance and its wider
                        // instance scope, with the same link requirements as the Bucket case.
                        aggregatePipeLine1.Add(!(bool) ReportPerams.SpanScope
                            ? new BsonDocument("$match", new BsonDocument
                            {{"ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}})
                            : new BsonDocument("$match", new BsonDocument
                            {{"InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))}}));

                        // Keeps the fields ConsumeData reads. _id passes through by default, and
                        // ObjectLinks is by now a single access-level subdocument.
                        aggregatePipeLine1.Add(new BsonDocument {{"$project",
                            new BsonDocument
                            {{"CardAssignments", 1}, {"CommonName", 1}, {"Addresses", 1}, {"ObjectLinks", 1},{"BadgeType",1}, {"Tags",1}}}});

                        return aggregatePipeLine1.ToArray();
                    }

                // Applies the same filters as the other modes. Olinks keeps a copy of the full
                // link array from before the unwind.
                case BucketEnum.count:
                    {
                        List<BsonDocument> aggregatePipeLine = new List<BsonDocument>
                        {
                            new BsonDocument {{"$match", new BsonDocument { { "_t", "Person" } } }},
                            new BsonDocument("$addFields", new BsonDocument { {"Olinks", "$ObjectLinks"} }),
                            new BsonDocument("$unwind", "$ObjectLinks"),
                            new BsonDocument {{ "$match", new BsonDocument { {"ObjectLinks.Relation", "AccessLevel" } } }},
                            ((bool) ReportPerams.ShowUsersWithoutCards) ? new BsonDocument("$unwind", new BsonDocument
                            {
                                {"path", "$CardAssignments"},
                                {"preserveNullAndEmptyArrays", true}
                            }) : new BsonDocument("$unwind", new BsonDocument
                            {
                                {"path", "$CardAssignments"}
                            })


                        };

                        if ((bool)ReportPerams.ActiveCardsOnly)
                        {
                            aggregatePipeLine.Add(new BsonDocument { { "$match", new BsonDocument {{"CardAssignments.IsDisabled", false }}}});
                            aggregatePipeLine.Add(new BsonDocument { { "$match", new BsonDocument {{"CardAssignments.ExpiresOn", new BsonDocument {{ "$gte", new BsonDateTime(DateTime.UtcNow)}}}}}});
                        }

                        aggregatePipeLine.Add(!ReportPerams.SpanScope
                            ? new BsonDocument("$match", new BsonDocument
                            {{"ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))}})
                            : new BsonDocument("$match", new BsonDocument
                            {{"InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey))}}));


                        // The count is of person, access-level and card rows, not of distinct
                        // people. When nothing matches, $count emits no document at all rather
                        // than a zero.
                        aggregatePipeLine.Add(new BsonDocument("$count", "Count"));
                        return aggregatePipeLine.ToArray();
                    }
                default:
                    return null;

            }
        }

        /// <summary>
        /// Returns true only for a null item, which ConsumeData produces when a document cannot be
        /// read.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Each input is a single unwound document, so ObjectLinks and CardAssignments are
        /// subdocuments, not arrays. A missing required field such as ObjectLinks, CommonName or
        /// Addresses throws into the outer catch, and the whole row is lost.
        /// </summary>
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {
                var hideDetails = (bool)ReportPerams.HidePersonDetails;
                dynamic row = new ExpandoObject();
                string id = item["_id"].ToString();
                row.AcessLevel = item["ObjectLinks"]["CommonName"].ToString();

                // CardAssignments is absent only for people kept without cards, and they get empty
                // card numbers.
                row.DisplayCardNumber = item.TryGetValue("CardAssignments", out var value) ? (value["DisplayCardNumber"].ToString()) : "";
                row.EncodedCardNumber = item.TryGetValue("CardAssignments", out var value1) ? (value1["EncodedCardNumber"].ToString()) : "";

                // Hiding details swaps the name for the document id, and the email and phone
                // columns become empty strings.
                row.Person = hideDetails ? item["_id"].ToString() : item["CommonName"].ToString();
                // Takes the MailTo of the first address whose _t array contains EmailAddress and
                // whose Type is Work. When no address matches, the ?. yields null instead of
                // throwing.
                row.WorkEmail = hideDetails ? string.Empty : id != null ? item["Addresses"].AsBsonArray.Where(y =>
                    y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;
                row.WorkPhone = hideDetails ? string.Empty : id != null ? item["Addresses"].AsBsonArray.Where(y =>
                    y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;
                // BadgeType is absent when the person has no BadgeType link or the pipeline did
                // not project it, and then the column is empty.
                row.BadgeType = (item.TryGetValue("BadgeType", out var badgeType) ? badgeType["CommonName"].ToString(): string.Empty);
                try
                {
                    // Each tag is followed by a space, so ["A","B"] becomes "A B ". A missing Tags
                    // field throws, and the inner catch turns that into an empty string without
                    // losing the row.
                    row.Tags = item["Tags"] is BsonNull ? "" : 
                        string.Concat(item["Tags"].AsBsonArray.Select(y => string.Format("{0} ", y)));
                }
                catch (Exception)
                {
                    row.Tags = "";
                }

                return row;
            }
            catch (Exception f)
            {
                // The error is only logged. Returning null lets FilterItem recognise the bad row.
                Console.WriteLine(f);
                return null;
            }
        }


        /// <summary>
        /// Errors are logged and swallowed, and if no form matches, CustomFormProperty is left
        /// unchanged.
        /// </summary>
        protected override async Task LoadCustomForms()

        {
            try
            {
                // Each generic's Values string is expected to hold the JSON of a CustomFormModel.
                List<string> formProp = (await StreamingClient.GetGenericsAsync(Folder, "CustomForm")).Select(x => x.Values).ToList();
                foreach (var s in formProp)
                {
                    CustomFormModel customFormModel = JsonConvert.DeserializeObject<CustomFormModel>(s);
                    // Only the first form with a matching application name is applied, and the
                    // method returns straight away, so any later matches are ignored.
                    if (customFormModel.ApplicationName == ReportPerams.AplicationName)
                    {
                        ReportPerams.CustomFormProperty = ConvertToNamingConvention(ReportPerams.CustomFormProperty, customFormModel.NamingConvention);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
