/*
 * Builds a report of people and attendees who hold current card assignments in one folder's
 * instance or instance scope, with their badge type, access levels, work contacts, tags and one
 * optional custom form value. GetQuery returns one of three MongoDB aggregation pipelines that
 * share the same person, scope and expiry filter. The full form lists rows, the bucket form groups
 * them by CommonName, and the count form returns only a total. ConsumeData turns each returned
 * document into a flat ExpandoObject row, and the Filter overrides flag the null rows it gives
 * back when a document cannot be read. LoadCustomForms rewrites ReportPerams.CustomFormProperty
 * with the matching form's NamingConvention, and ConsumeData later uses that same name as its
 * lookup key and column name.
 */
extern alias WAPI;
using System;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;
using WAPI::Lanmerel.Keep.WebApi.Wrapper;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;

namespace Reports.ReportLogic
{
    public class BadgeTypeReportLogic : BaseReportLogic
    {
        #region Contructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="streamingClient">The client object to use to interface with the server.</param>
        public BadgeTypeReportLogic(
                Client streamingClient,
                string collection,
                FolderInfo folder)
            : base(streamingClient, false, 5000)
        {
            // Folder's ObjectLinks supply the instance or instance scope id that every pipeline in
            // GetQuery filters on, so a folder without the needed link makes query building fail.
            Collection = collection;
            Folder = folder;
        }
        #endregion

        #region methods

        /// <summary>
        /// Creates the badge type report params.
        /// </summary>
        public dynamic CreateBadgeTypeReportParams(
            bool hidePersonDetails,
            bool spanscope,
            bool customFormSelected,
            string start = null,
            string end = null,
            string customFormProperty = null,
            string applicationName = null)
        {
            // An ExpandoObject lets the members be read by name later; GetQuery, ConsumeData and
            // LoadCustomForms read members with exactly these names, including the AplicationName
            // spelling, so renaming one here breaks those reads at runtime.
            dynamic parameters = new ExpandoObject();
            parameters.SpanScope = spanscope;
            parameters.Start = start;
            parameters.End = end;
            parameters.CustomFormSelected = customFormSelected;
            // Null becomes an empty string because ConsumeData uses this value as a key on the
            // row's IDictionary, and a null key would throw there.
            parameters.CustomFormProperty = customFormProperty ?? string.Empty;
            // Compared against each Metadata entry's Application and each
            // CustomFormModel.ApplicationName, so an empty value matches only entries whose name
            // is also empty.
            parameters.AplicationName = applicationName ?? string.Empty;
            parameters.HidePersonDetails = hidePersonDetails;

            return parameters;
        }
        #endregion

        #region Overrides of Base Report Logic

        /// <summary>
        /// Get the query definition.
        /// </summary>
        /// <param name="mode">The mode of query to define</param>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            // Each case builds a new pipeline on every call, so DateTime.UtcNow in the expiry
            // match is taken at build time; any mode outside these three falls through to the null
            // return.
            switch (mode)
            {
                // Bucket mode runs the shared filter and projection, then $bucketAuto groups the
                // rows by CommonName into the requested number of buckets, each with a count of
                // its rows. MongoDB requires a positive bucket count, so the default of 0 is not
                // usable here.
                case BucketEnum.Bucket:
                    // The first $match keeps only documents whose _t includes Person or Attendee
                    // and that have a CardAssignments field at all. The second picks the scope:
                    // with SpanScope it matches InstanceScopeId against the folder's
                    // "InstanceScope" link, otherwise ResourceInstanceId against its "InInstance"
                    // link. SingleOrDefault returns null when the link is absent, which throws on
                    // LinkedObjectKey, and it throws when the link appears twice. The link key
                    // must parse as a 24-hex ObjectId.
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "_t", new BsonDocument
                                        {
                                            {
                                                "$in", new BsonArray { "Person", "Attendee" }
                                            }
                                        }
                                    }, // For People/Attendees
                                    { "CardAssignments", new BsonDocument("$exists", true) }, // Is assigned a card
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match", ReportPerams.SpanScope
                                    ? (BsonValue)new BsonDocument
                                    {
                                        {
                                            "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InstanceScope")
                                                .LinkedObjectKey))
                                        }, // For the chosen Instance scope
                                    }
                                    : (BsonValue)new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InInstance")
                                                .LinkedObjectKey))
                                        }, // For the chosen instance
                                    }
                            }
                        },
                        new BsonDocument { { "$unwind", "$CardAssignments" } },
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "CardAssignments.ExpiresOn", new BsonDocument
                                        {
                                            {"$gte", new BsonDateTime(DateTime.UtcNow) }
                                        }
                                    }, // For Current assignments
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    {"_id", 1},
                                    { "CommonName", 1 },
                                    { "Addresses", 1 },
                                    { "Card", 1 },
                                    { "CardAssignments", 1 },
                                    { "ObjectLinks", 1 },
                                    { "AccessLevelEntries", 1 },
                                    { "Tags", 1 },
                                    { "Metadata", 1 },
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$bucketAuto", new BsonDocument
                                {
                                    { "groupBy", "$CommonName" },
                                    { "buckets", buckets },
                                    {
                                        "output",new BsonDocument
                                        {
                                            {
                                                "count", new BsonDocument
                                                {
                                                    {"$sum", 1}
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    };
                // Normal mode is the same filter and projection without grouping. Because of
                // $unwind, each returned document is one card assignment, so a person with two
                // unexpired cards appears as two rows.
                case BucketEnum.normal:
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "_t", new BsonDocument
                                        {
                                            {
                                                "$in", new BsonArray { "Person", "Attendee" }
                                            }
                                        }
                                    }, // For People/Attendees
                                    { "CardAssignments", new BsonDocument("$exists", true) }, // Is assigned a card
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match", ReportPerams.SpanScope
                                    ? (BsonValue)new BsonDocument
                                    {
                                        {
                                            "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InstanceScope")
                                                .LinkedObjectKey))
                                        }, // For the chosen Instance scope
                                    }
                                    : (BsonValue)new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InInstance")
                                                .LinkedObjectKey))
                                        }, // For the chosen instance
                                    }
                            }
                        },
                        new BsonDocument { { "$unwind", "$CardAssignments" } },
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "CardAssignments.ExpiresOn", new BsonDocument
                                        {
                                            {"$gte", new BsonDateTime(DateTime.UtcNow) }
                                        }
                                    }, // For Current assignments
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    {"_id", 1},
                                    { "CommonName", 1 },
                                    { "Addresses", 1 },
                                    { "Card", 1 },
                                    { "CardAssignments", 1 },
                                    { "ObjectLinks", 1 },
                                    { "AccessLevelEntries", 1 },
                                    { "Tags", 1 },
                                    { "Metadata", 1 },
                                }
                            }
                        },
                    };
                // Count mode stops after the expiry match and ends with $count, giving a single
                // document such as { Count: 7 }. It counts current card assignments, not distinct
                // people, and returns no document when nothing matches.
                case BucketEnum.count:
                    return new[]
                  {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "_t", new BsonDocument
                                        {
                                            {
                                                "$in", new BsonArray { "Person", "Attendee" }
                                            }
                                        }
                                    }, // For People/Attendees
                                    { "CardAssignments", new BsonDocument("$exists", true) }, // Is assigned a card
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match", ReportPerams.SpanScope
                                    ? (BsonValue)new BsonDocument
                                    {
                                        {
                                            "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InstanceScope")
                                                .LinkedObjectKey))
                                        }, // For the chosen Instance scope
                                    }
                                    : (BsonValue)new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InInstance")
                                                .LinkedObjectKey))
                                        }, // For the chosen instance
                                    }
                            }
                        },
                        new BsonDocument { { "$unwind", "$CardAssignments" } },
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {
                                        "CardAssignments.ExpiresOn", new BsonDocument
                                        {
                                            {"$gte", new BsonDateTime(DateTime.UtcNow) }
                                        }
                                    }, // For Current assignments
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$count", "Count"
                            }
                        }
                    };
            }

            // Reached only for enum values not handled above.
            return null;
        }

        /// <summary>
        /// Returns true only for null, which is exactly what ConsumeData returns when a document
        /// cannot be turned into a row.
        /// </summary>
        protected override bool FilterItem(object item)
        {
            return item == null;
        }

        /// <summary>
        /// Same null test for a whole pipeline array, such as the null GetQuery returns for an
        /// unhandled mode.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Builds one report row from one unwound document. Every field read by the BsonDocument
        /// indexer must exist; a missing field throws KeyNotFoundException, and the outer catch
        /// then returns null instead of a partial row. A failure confined to the custom form value
        /// or to Tags only blanks that column.
        /// </summary>
        protected override object ConsumeData(BsonDocument item)
        {
            try
            {
                // When HidePersonDetails is true, Person shows the _id string instead of the name,
                // and WorkEmail and WorkPhone are left empty.
                var useNames = ReportPerams.HidePersonDetails;
                var tagsValue = string.Empty;
                // A separate try block so that a missing or malformed Metadata array, or a failed
                // lookup, only blanks the custom form column and the row is still produced.
                try
                {
                    if (ReportPerams.CustomFormSelected)
                    {
                        if (ReportPerams.CustomFormSelected)
                        {
                            // Any requires Metadata to be an array; if it is BsonNull or missing,
                            // the exception lands in the catch below.
                            var tag = item["Metadata"].AsBsonArray.Any(a =>
                                a["Application"] == ReportPerams.AplicationName);
                            if (tag)
                            {
                                // SingleOrDefault throws if two Metadata entries share the
                                // application name, which also ends in an empty value.
                                var myTag = item["Metadata"].AsBsonArray.SingleOrDefault(y =>
                                    y["Application"] == ReportPerams.AplicationName);
                                // The entry's Values document is deserialized into an
                                // ExpandoObject, DateTime values are moved to local time, and the
                                // converted property name is looked up. For example, Values {
                                // Dept: "Ops" } with CustomFormProperty "Dept" gives "Ops", and a
                                // missing key gives "".
                                tagsValue = myTag!=null ? BsonSerializer.Deserialize<ExpandoObject>(myTag["Values"].ToString())
                                    .ToDictionary(x => x.Key, y=> y.Value is DateTime? ((DateTime)y.Value).ToLocalTime():y.Value)
                                .TryGetValue((string)ReportPerams.CustomFormProperty, out var value)
                                    ? value.ToString()
                                    : "" : "";
                            }
                        }
                    }
                }
                catch(Exception)
                {
                    tagsValue = "";
                }
                dynamic output = new ExpandoObject();
                // The _id string becomes the Person value when names are hidden.
                var idtype = item["_id"].ToString();
                // A BsonNull CommonName becomes an empty string rather than the text the BsonNull
                // value would print.
                output.Person = (useNames
                    ? idtype
                    : (item["CommonName"] is BsonNull ? "" : item["CommonName"])?.ToString());
                // Takes the MailTo of the first address whose _t array contains "EmailAddress" and
                // whose Type is "Work". If there is none, FirstOrDefault yields null and the
                // column is null. An address without an _t array throws, and the whole row is
                // dropped.
                output.WorkEmail = useNames
                    ? string.Empty
                    : idtype != null
                        ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") 
                                                                   && y["Type"] == "Work")
                            .Select(z => z["MailTo"])
                            .FirstOrDefault()?.ToString()
                        : string.Empty;
                // Same selection as WorkEmail, but for "Phone" entries, taking their Number.
                output.WorkPhone = useNames
                    ? string.Empty
                    : idtype != null
                        ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone")
                                                                   && y["Type"] == "Work")
                            .Select(z => z["Number"])
                            .FirstOrDefault()?.ToString()
                        : string.Empty;
                // Takes the CommonName of the first "BadgeType" link, or an empty string when the
                // person has none.
                output.BadgeType = item["ObjectLinks"].AsBsonArray.Where(a => a["Relation"] == "BadgeType").Select(c => c["CommonName"].ToString()).FirstOrDefault() ?? "";
                // Joins every "AccessLevel" link name in link order, for example "Main Door, Lab".
                // No such links gives an empty string.
                output.AccessLevels = string.Join(", ", item["ObjectLinks"].AsBsonArray.Where(a=>a["Relation"]=="AccessLevel").Select(c => c["CommonName"].ToString()));
                // After $unwind, CardAssignments is a single embedded document rather than an
                // array, so its fields can be read directly.
                output.DisplayCardNumber = item["CardAssignments"]["DisplayCardNumber"].ToString();
                // AsBsonDateTime throws if ActiveOn is missing or not a date, which drops the row;
                // the stored UTC time is shown in the machine's local time.
                output.ActiveOn = item["CardAssignments"]["ActiveOn"].AsBsonDateTime.ToLocalTime();
                output.ExpiresOn = item["CardAssignments"]["ExpiresOn"].AsBsonDateTime.ToLocalTime();
                (output as IDictionary<string, object>)[ReportPerams.CustomFormProperty] = tagsValue;
                // Its own try block, so a missing or non-array Tags field yields an empty column
                // instead of dropping the row.
                try
                {
                    // Each tag is followed by a space, so ["A", "B"] becomes "A B " with a
                    // trailing space.
                    output.Tags = item["Tags"] is BsonNull
                        ? ""
                        : string.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception)
                {
                    output.Tags = "";
                }
                return output;
            }
            catch (Exception)
            {
                // Any other read failure yields null, which FilterItem reports as true.
                return null;
            }
        }

        /// <summary>
        /// Fetches the folder's "CustomForm" generics and deserializes each Values JSON string into
        /// a CustomFormModel. Only the first form whose ApplicationName equals AplicationName is
        /// used. Its NamingConvention rewrites CustomFormProperty in place, so ConsumeData then
        /// uses the converted name for both the lookup and the column.
        /// </summary>
        protected override async Task LoadCustomForms()
        {
            try
            {
                var customTags = (await StreamingClient.GetGenericsAsync(Folder, "CustomForm"))
                    .Select(x => x.Values);
                foreach (var c in customTags)
                {
                    var customForm = JsonConvert.DeserializeObject<CustomFormModel>(c);
                    if (customForm.ApplicationName == ReportPerams.AplicationName)
                    {
                        ReportPerams.CustomFormProperty = ConvertToNamingConvention(ReportPerams.CustomFormProperty, customForm.NamingConvention);
                        // Stops after the first match, so later forms with the same application
                        // name are ignored.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                //Do nothing we are wrapping the value in a try catch when we use it
                Console.WriteLine(ex);
            }
        }
        #endregion
    }
}
