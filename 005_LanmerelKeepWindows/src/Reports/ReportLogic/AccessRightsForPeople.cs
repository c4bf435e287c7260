/*
 * Builds a report of people's access rights from an aggregation over the selected person keys. The
 * pipeline expands each person's AccessLevel links into one row per regular or elevator
 * access-level entry, limited to the folder's instance or instance scope. Person contact data is
 * loaded separately into a dictionary keyed by id. ConsumeData joins each row to that dictionary,
 * can drop inactive levels, reads one custom-form value from metadata and returns a dynamic row.
 * All parameters come from the dynamic model built by CreateAccessRightsReportPerams and read back
 * through ReportPerams, and LoadCustomForms rewrites the custom-form property name that
 * ConsumeData later uses.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Reports.ReportLogic
{
    /// <summary>
    /// Supplies the pipeline, row conversion and filters that BaseReportLogic works with; the
    /// constructor hands it the client and the fixed values false and 5000.
    /// </summary>
    public class AccessRightsForPeople : BaseReportLogic
    {
        /// <summary>
        /// Keyed by the person's _id string and replaced as a whole by LoadPeopleData; while it is
        /// empty, ConsumeData finds no person and leaves email and phone empty.
        /// </summary>
        Dictionary<string, BsonDocument> peopleInInstance = new Dictionary<string, BsonDocument>();

        /// <summary>
        /// Folder must carry an InstanceScope or InInstance object link, because GetQuery reads one
        /// of them to build its scope filter.
        /// </summary>
        public AccessRightsForPeople(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Null customFormProperty and aplicationName become empty strings, so later string casts
        /// and comparisons never see null; with no custom form, each row then gets a property with
        /// an empty name.
        /// </summary>
        public object CreateAccessRightsReportPerams(bool hidePersonDetails, bool spanscope, string[] forkeys, bool customFormSelected, bool activeOnly, string start = null, string end = null, string customFormProperty = null, string aplicationName = null)
        {
            dynamic model = new ExpandoObject();
            model.SpanScope = spanscope;
            model.Start = start;
            model.End = end;
            model.CustomFormSelected = customFormSelected;
            model.CustomFormProperty = customFormProperty ?? string.Empty;
            model.ForKeys = forkeys;
            model.ActiveAccessLevelsOnly = activeOnly;
            model.AplicationName = aplicationName ?? string.Empty;
            model.HidePersonDetails = hidePersonDetails;
            return model;
        }

        /// <summary>
        /// All three modes share the same first seven stages; only the tail differs. Any mode not
        /// handled below returns null.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            BsonDocument[] result = null;

            switch (mode)
            {
                // Each ForKeys string must be a valid ObjectId, or the ObjectId constructor
                // throws. Unwinding ObjectLinks and matching Relation "AccessLevel" keeps one
                // document per linked access level; $setUnion merges regular and elevator entries
                // and drops duplicates, and the second unwind emits one row per entry. For
                // example, two levels with three entries and one elevator entry each give eight
                // rows. SingleOrDefault throws on a missing or duplicate scope link. $bucketAuto
                // then groups rows by CommonName into the requested number of buckets with a count
                // per bucket.
                case BucketEnum.Bucket:
                    result = new BsonDocument[]
                    {
                        new BsonDocument{{ "$match", new BsonDocument{{ "_id" , new BsonDocument { { "$in", new BsonArray( ((string[])ReportPerams.ForKeys).Select(x=> new BsonObjectId(new ObjectId(x)))) } } } } } },
                        new BsonDocument{ { "$unwind" , "$ObjectLinks" } },
                        new BsonDocument{ { "$match" , new BsonDocument{{"ObjectLinks.Relation", "AccessLevel" } } } },
                        new BsonDocument{ { "$keepLookup" , new BsonDocument{{"as", "AccessLevel" }, { "localField" , "ObjectLinks.LinkedObjectId" } } } },
                        new BsonDocument("$addFields" , new BsonDocument{ {"CompleteAccessLevelEntries", new BsonDocument{ { "$setUnion" , new BsonArray{ "$AccessLevel.AccessLevelEntries", "$AccessLevel.ElevatorAccessLevelEntries" } } } } }),
                        new BsonDocument{ { "$unwind" , "$CompleteAccessLevelEntries" } },
                        ReportPerams.SpanScope ? new BsonDocument { { "$match", new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InstanceScope").LinkedObjectKey)) } } } } : new BsonDocument{ { "$match", new BsonDocument{ { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InInstance").LinkedObjectKey)) } } } },
                        new BsonDocument{ { "$project" , new BsonDocument{ {"CommonName",1}, { "AccessLevel.CommonName",1}, { "AccessLevel.StartsOn",1}, { "AccessLevel.EndsOn",1}, { "CompleteAccessLevelEntries",1}, { "Tags",1}, { "Metadata",1}}}},
                        new BsonDocument{ { "$bucketAuto",
                            new BsonDocument
                            {
                                {"groupBy", "$CommonName" },
                                { "buckets", buckets },
                                { "output",  new BsonDocument { { "count", new BsonDocument {{ "$sum" , 1 } } } } }
                            }
                        } }
                    };
                    break;
                // These projected rows go to ConsumeData, which reads CommonName, AccessLevel,
                // CompleteAccessLevelEntries, Tags and Metadata, so the projection must keep all
                // of them.
                case BucketEnum.normal:
                    result = new BsonDocument[]
                    {
                        new BsonDocument{{ "$match", new BsonDocument{{ "_id" , new BsonDocument { { "$in", new BsonArray( ((string[])ReportPerams.ForKeys).Select(x=> new BsonObjectId(new ObjectId(x)))) } } } } } },
                        new BsonDocument{ { "$unwind" , "$ObjectLinks" } },
                        new BsonDocument{ { "$match" , new BsonDocument{{"ObjectLinks.Relation", "AccessLevel" } } } },
                        new BsonDocument{ { "$keepLookup" , new BsonDocument{{"as", "AccessLevel" }, { "localField" , "ObjectLinks.LinkedObjectId" } } } },
                        new BsonDocument("$addFields" , new BsonDocument{ {"CompleteAccessLevelEntries", new BsonDocument{ { "$setUnion" , new BsonArray{ "$AccessLevel.AccessLevelEntries", "$AccessLevel.ElevatorAccessLevelEntries" } } } } }),
                        new BsonDocument{ { "$unwind" , "$CompleteAccessLevelEntries" } },
                        ReportPerams.SpanScope ? new BsonDocument { { "$match", new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InstanceScope").LinkedObjectKey)) } } } } : new BsonDocument{ { "$match", new BsonDocument{ { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InInstance").LinkedObjectKey)) } } } },
                        new BsonDocument{ { "$project" , new BsonDocument{ {"CommonName",1}, { "AccessLevel.CommonName",1}, { "AccessLevel.StartsOn",1}, { "AccessLevel.EndsOn",1}, { "CompleteAccessLevelEntries",1}, { "Tags",1}, { "Metadata",1}}}},

                    };
                    break;
                // The same filtering ends in $count, which yields one document holding Count, and
                // no document at all when nothing matches.
                case BucketEnum.count:
                    result = new BsonDocument[]
                    {
                        new BsonDocument{{ "$match", new BsonDocument{{ "_id" , new BsonDocument { { "$in", new BsonArray( ((string[])ReportPerams.ForKeys).Select(x=> new BsonObjectId(new ObjectId(x)))) } } } } } },
                        new BsonDocument{ { "$unwind" , "$ObjectLinks" } },
                        new BsonDocument{ { "$match" , new BsonDocument{{"ObjectLinks.Relation", "AccessLevel" } } } },
                        new BsonDocument{ { "$keepLookup" , new BsonDocument{{"as", "AccessLevel" }, { "localField" , "ObjectLinks.LinkedObjectId" } } } },
                        new BsonDocument("$addFields" , new BsonDocument{ {"CompleteAccessLevelEntries", new BsonDocument{ { "$setUnion" , new BsonArray{ "$AccessLevel.AccessLevelEntries", "$AccessLevel.ElevatorAccessLevelEntries" } } } } }),
                        new BsonDocument{ { "$unwind" , "$CompleteAccessLevelEntries" } },
                        ReportPerams.SpanScope ? new BsonDocument { { "$match", new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InstanceScope").LinkedObjectKey)) } } } } : new BsonDocument{ { "$match", new BsonDocument{ { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InInstance").LinkedObjectKey)) } } } },
                        new BsonDocument{ { "$count" , "Count" } },

                    };
                    break;
            }
            return result;
        }

        /// <summary>
        /// True exactly when the item is null, which is what ConsumeData returns for skipped or
        /// failed rows.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        /// <summary>
        /// Flags a null export batch in the same way that FilterItem flags a null row.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Loads every Person document in KeepObjects under the folder and keeps only its id, name,
        /// addresses, metadata and links.
        /// </summary>
        protected override async Task LoadPeopleData()
        {
            try
            {
                var peoplePipeline = new BsonDocument[] {
                    new BsonDocument{ { "$match" , new BsonDocument{{ "_t", "Person" } } } },
                    new BsonDocument{ { "$project" , new BsonDocument{ {"_id",1}, { "CommonName",1}, { "Addresses", 1}, { "Metadata", 1 }, { "ObjectLinks", 1 } }}}
                };

                var peopleInInstanceT = await StreamingClient.AggregateAsync(Folder, "KeepObjects", peoplePipeline, QueryTimeout(60));
                // Grouping by _id and taking the first document per group keeps ToDictionary from
                // throwing when an id appears twice. If the aggregate fails, the error is written
                // to the console and the previous dictionary stays in place.
                peopleInInstance = peopleInInstanceT.GroupBy(x => x["_id"].ToString()).ToDictionary(y => y.Key, l => l.FirstOrDefault());


            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }


        }

        protected override object ConsumeData(BsonDocument item)
        {
            try
            {

                // A missing or non-bool parameter throws here, and the outer catch turns the row
                // into null.
                var HidePersonDetails = (bool)ReportPerams.HidePersonDetails;
                var personKey = item["_id"].ToString();
                // A linear scan of the dictionary; when the person is absent it yields the default
                // pair, whose Key is null, and that null key is checked below.
                var person = peopleInInstance.FirstOrDefault(x => x.Key == personKey);
                var startdate = item["AccessLevel"]["StartsOn"];
                var endDate = item["AccessLevel"]["EndsOn"];

                // An access level is skipped only when both StartsOn and EndsOn are set and now
                // lies outside them; if either bound is null, the level is always reported. This
                // filter applies only when ActiveAccessLevelsOnly is set.
                if ((bool)ReportPerams.ActiveAccessLevelsOnly && !(startdate is BsonNull) && !(endDate is BsonNull))
                {
                    // For example, a level that starts tomorrow or ended yesterday is dropped,
                    // while one whose window contains the current UTC time is kept.
                    if (item["AccessLevel"]["StartsOn"].ToUniversalTime() > DateTime.UtcNow || item["AccessLevel"]["EndsOn"].ToUniversalTime() < DateTime.UtcNow)
                    {
                        return null;
                    }
                }


                string propertyValue = string.Empty;
                // Failures in the custom-form lookup are contained here, so the row is still
                // produced with an empty property value.
                try
                {
                    if ((bool)ReportPerams.CustomFormSelected)
                    {
                        // SingleOrDefault throws when two Metadata entries share the application
                        // name, and a missing Metadata field throws as well; both cases end in the
                        // catch with an empty value.
                        var customForm = item["Metadata"].AsBsonArray.Any(a => a["Application"] == ((string)ReportPerams.AplicationName));
                        var cf2 = customForm ? item["Metadata"].AsBsonArray.SingleOrDefault(y => y["Application"] == ((string)ReportPerams.AplicationName)) : null;


                        if (cf2 != null)
                        {
                            // The Values document is turned into JSON text and deserialized into a
                            // dictionary, and DateTime values are converted to local time before
                            // being turned into strings. A missing key gives an empty string.
                            var cf = BsonSerializer.Deserialize<ExpandoObject>(cf2["Values"].ToString()).ToDictionary(x => x.Key, y => y.Value is DateTime ? ((DateTime)y.Value).ToLocalTime() : y.Value);
                            propertyValue = cf.TryGetValue((string)ReportPerams.CustomFormProperty, out var customFormValue2) ? customFormValue2.ToString() : "";
                        }
                    }
                }
                catch (Exception ex)
                {
                    propertyValue = "";
                }

                dynamic result = new ExpandoObject();
                // When person details are hidden, the person's _id is shown instead of the name,
                // and email and phone stay empty.
                result.person = !HidePersonDetails ? item["CommonName"].ToString() : item["_id"].ToString();

                // Picks the first Work address whose _t array contains EmailAddress and reads its
                // MailTo value; if there is none, the null-conditional operator gives null.
                // WorkPhone below uses the same rule with Phone and Number.
                result.WorkEmail = HidePersonDetails ? String.Empty : person.Key != null ? ((BsonValue)person.Value)["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;
                result.WorkPhone = HidePersonDetails ? string.Empty : person.Key != null ? ((BsonValue)person.Value)["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;
                result.AccessLevel = item["AccessLevel"]["CommonName"].ToString();
                result.Reader = item["CompleteAccessLevelEntries"]["ReaderCommonName"].ToString();
                // Schedule and elevator names are optional on an entry and become null when
                // absent, while ReaderCommonName is required and throws if missing.
                result.Schedule = item["CompleteAccessLevelEntries"].AsBsonDocument.TryGetValue("ScheduleCommonName", out var scheduleName) ? scheduleName.ToString() : null;
                result.ElevatorAccessLevel = item["CompleteAccessLevelEntries"].AsBsonDocument.TryGetValue("ElevatorAccessLevelCommonName", out var elevatorName) ? elevatorName.ToString() : null;
                ((IDictionary<string, object>)result)[(string)ReportPerams.CustomFormProperty] = propertyValue;
                try
                {
                    // Each tag is followed by a space, so ["A","B"] gives "A B ". A missing Tags
                    // field throws, and the catch turns it into an empty string.
                    result.Tags = item["Tags"] is BsonNull ? "" : string.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception ex) 
                {
                    result.Tags = "";                
                }               

                return result;

            }
            catch (Exception e)
            {
                // Any other failure drops the row by returning null.
                return null;
            }
        }

        /// <summary>
        /// Reads the folder's CustomForm records and deserializes each Values string as JSON. The
        /// first form whose ApplicationName matches the chosen application sets the naming
        /// convention, and the loop stops there. Errors are written to the console and leave the
        /// property name unchanged.
        /// </summary>
        protected override async Task LoadCustomForms()
        {
            try
            {
                var customFormInfo = (await StreamingClient.GetGenericsAsync(Folder, "CustomForm")).Select(x => x.Values);
                foreach (var form in customFormInfo)
                {
                    var customForm = JsonConvert.DeserializeObject<CustomFormModel>(form);
                    if ((string)ReportPerams.AplicationName == customForm.ApplicationName)
                    {
                        // The converted name replaces the parameter in place, so later ConsumeData
                        // calls look up and emit the converted key.
                        ReportPerams.CustomFormProperty = ConvertToNamingConvention((string)ReportPerams.CustomFormProperty, customForm.NamingConvention);                      
                        break;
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
