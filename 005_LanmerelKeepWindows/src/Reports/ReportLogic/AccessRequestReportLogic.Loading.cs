/*
 * Loads reference data for an access-request report through StreamingClient into state shared with
 * the rest of the class. LoadCustomForms may rewrite ReportPerams.CustomFormProperty using the
 * matching custom form's naming convention. LoadPeopleData fills peopleInInstance from Person
 * documents, and LoadControllerTimeZones fills ControllerTimeZones from Controller documents, both
 * read from KeepObjects in Folder. The first two loaders write exceptions to the console and carry
 * on, while the time-zone loader lets them propagate. GetFilter builds a $match stage that selects
 * documents linked to given object ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Dynamic;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;

namespace Reports.ReportLogic
{
    public partial class AccessRequestReportLogic : BaseReportLogic
    {
        protected override async Task LoadCustomForms()
        {
            try
            {
                // Each returned generic's Values string is deserialized as JSON into a
                // CustomFormModel.
                var customForms = await StreamingClient.GetGenericsAsync(Folder, "CustomForm");
                var items = customForms.Select(x => x.Values).ToList();
                foreach (var item in items)
                {
                    var result = JsonConvert.DeserializeObject<CustomFormModel>(item);
                    // The match is exact, case-sensitive string equality. Because of the break,
                    // only the first matching form is applied, and if none matches,
                    // CustomFormProperty stays unchanged.
                    if ((result.ApplicationName == ReportPerams.AplicationName))
                    {
                        ReportPerams.CustomFormProperty = ConvertToNamingConvention(ReportPerams.CustomFormProperty, result.NamingConvention);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from the fetch or from deserializing, is swallowed here, so the
                // report goes on with the property as it was.
                Console.WriteLine(ex);
            }
        }

        protected override async Task LoadPeopleData()
        {
            try
            {
                // The pipeline keeps only Person documents and projects just the five fields the
                // report reads, which cuts the data transferred.
                var pipeline = new List<BsonDocument>
                {
                    new BsonDocument
                    {
                        { "$match",
                            new BsonDocument
                            {
                                 { "_t", "Person" }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$project", new BsonDocument
                            {
                                { "_id", 1 },
                                { "CommonName" , 1 },
                                { "Addresses" , 1 },
                                { "Metadata" , 1 },
                                { "ObjectLinks" , 1 }
                            }
                        }
                    }
                };

                var pAggregates = await StreamingClient.AggregateAsync(
                folder: Folder,
                collectionName: "KeepObjects",
                operations: pipeline.ToArray(),
                queryTimeout: QueryTimeout(60));

                // Grouping on the string form of _id and taking the first document keeps one entry
                // per id. This means a repeated id cannot make ToDictionary throw. The field is
                // replaced wholesale, and it keeps its old value if the aggregate fails.
                peopleInInstance = pAggregates.GroupBy(x => x["_id"].ToString()).ToDictionary(x => x.Key, l => l.FirstOrDefault());

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        protected override async Task LoadControllerTimeZones()
        {
            var aggs = new List<BsonDocument>
            {
                new BsonDocument
                {
                    { "$match",
                        new BsonDocument
                        {
                             { "_t", "Controller" }
                        }
                    }
                },
                {
                    new BsonDocument
                    {
                        { "$project",
                            new BsonDocument
                            {
                                { "_id", 1 },
                                { "TimeZone", 1 },
                            }
                        }
                    }
                }
            };
            // The controllers are read as a stream with caching turned off and a ten-minute
            // timeout (30 s outside the root), so each run sees current time zones.
            AggregateStream aggStream = await AggregateStream.Create(
                client: StreamingClient,
                folder: Folder,
                collectionName: "KeepObjects",
                operations: aggs.ToArray(),
                queryTimeout: QueryTimeout(600));

            // Documents are consumed one at a time until ReadAsync returns false.
            while (await aggStream.ReadAsync())
            {
                var doc = aggStream.Document;

                dynamic controller = new ExpandoObject();
                controller.ControllerID = doc["_id"].ToString();
                controller.TimeZone = GetStringOrNull(doc, "TimeZone");

                // Controllers with no TimeZone string get no entry, so lookups for them find
                // nothing.
                if (controller.TimeZone != null)
                {
                    ControllerTimeZones.Add(controller.ControllerID, controller.TimeZone);
                }

            }

        }


        /// <summary>
        /// Each item must be a 24-character hex ObjectId string, because the ObjectId constructor
        /// throws a FormatException otherwise. A document matches when at least one ObjectLinks
        /// element has a LinkedObjectId in the list. For example, two ids give $in with two
        /// ObjectIds, and an empty array gives $in [], which matches nothing.
        /// </summary>
        private BsonDocument GetFilter(string[] items)
        {
            return new BsonDocument
            {
                {
                    "$match",
                    new BsonDocument
                    {
                        { "ObjectLinks",
                            new BsonDocument
                            {
                                {
                                    "$elemMatch",
                                        new BsonDocument("LinkedObjectId", new BsonDocument
                                        {
                                            {
                                                "$in", new BsonArray(items.Select(x => new BsonObjectId(new ObjectId(x))))
                                            }
                                        })
                                }
                            }
                        }
                    }
                }
            };
        }

    }
}
