/*
 * Builds a report of the Person documents linked to one access level inside the folder's instance
 * or instance scope, with one row per card assignment. GetQuery supplies a MongoDB aggregation
 * pipeline for each of three modes: bucket ranges, full rows or a row count. ConsumeData turns
 * each returned document into a flat dynamic row. LoadCustomForms rewrites the custom form
 * property name to the naming convention of the matching custom form. The members read from
 * ReportPerams are the ones CreateAllPeopleForAccessLevelReportPerams sets, so both must change
 * together.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using MongoDB.Bson.Serialization;

namespace Reports.ReportLogic
{
    /// <summary>
    /// Report logic for the people holding one access level; Collection and Folder, set in the
    /// constructor, decide where the pipelines look.
    /// </summary>
    public class AllPeopleForAccessLevelReportLogic : BaseReportLogic
    {
        /// <summary>
        /// The folder's ObjectLinks must hold a link with relation InstanceScope or InInstance, or
        /// GetQuery will throw when it builds its scope filter.
        /// </summary>
        public AllPeopleForAccessLevelReportLogic(Client streamingClient, string collection,
            Lanmerel.Keep.WebApi.Model.FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Builds the parameter bag as an ExpandoObject, so its member names must match the
        /// ReportPerams reads in this class exactly, including the spellings AplicationName and
        /// Perams. A null form property or application name becomes an empty string. Start and End
        /// are stored as passed, possibly null, and are not read in this class.
        /// </summary>
        public object CreateAllPeopleForAccessLevelReportPerams(bool hidePersonDetails, bool spanscope,
            string accessLevelKey, bool customFormSelected, string start = null, string end = null,
            string customFormProperty = null, string aplicationName = null)
        {
            dynamic reportParams = new ExpandoObject();
            reportParams.SpanScope = spanscope;
            reportParams.Start = start;
            reportParams.End = end;
            reportParams.CustomFormSelected = customFormSelected;
            reportParams.CustomFormProperty = customFormProperty ?? string.Empty;
            reportParams.AplicationName = aplicationName ?? string.Empty;
            reportParams.AccessLevelKey = accessLevelKey;
            reportParams.HidePersonDetails = hidePersonDetails;
            return reportParams;
        }

        /// <summary>
        /// All three pipelines share the same first stages: the access level match, the scope match
        /// and the card unwind. The mode picks the tail. Any other BucketEnum value returns null.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            switch (mode)
            {
                // $bucketAuto splits the matched rows by _id into the requested number of ranges.
                // Each range gets an _id of {min, max} and a count, so a later query can walk the
                // report one range at a time.
                case BucketEnum.Bucket:
                    // The second $match is chosen by SpanScope. True filters on InstanceScopeId
                    // with the folder's InstanceScope link key; false filters on
                    // ResourceInstanceId with its InInstance link key. SingleOrDefault throws if
                    // two links share the relation. If there is none, reading LinkedObjectKey
                    // throws NullReferenceException, and ObjectId throws on a key that is not a
                    // valid id.
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {"_t", "Person"},
                                    {"ObjectLinks.Relation", "AccessLevel"},
                                    {"ObjectLinks.LinkedObjectId", new BsonObjectId(ReportPerams.AccessLevelKey)},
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
                                                new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                    .SingleOrDefault(x => x.Relation == "InstanceScope")
                                                    .LinkedObjectKey))
                                            }
                                        }
                                    : new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                        }
                                    }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$unwind", new BsonDocument
                                {
                                    {"path", "$CardAssignments"},
                                    {"preserveNullAndEmptyArrays", true}
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    {"CardAssignments", 1},
                                    {"Addresses", 1},
                                    {"CommonName", 1},
                                    {"ObjectLinks", 1},
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$bucketAuto", new BsonDocument
                                {
                                    {"groupBy", "$_id"},
                                    {"buckets", buckets},
                                    {
                                        "output", new BsonDocument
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

                // Same filter and unwind as the other modes. The projection also keeps Metadata
                // and Tags, which ConsumeData reads; $project keeps _id by default. The $unwind
                // keeps people without cards through preserveNullAndEmptyArrays. A person with
                // three card assignments becomes three rows, each with CardAssignments as a single
                // subdocument. A person with none becomes one row without that field.
                case BucketEnum.normal:
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {"_t", "Person"},
                                    {"ObjectLinks.Relation", "AccessLevel"},
                                    {"ObjectLinks.LinkedObjectId", new BsonObjectId(ReportPerams.AccessLevelKey)}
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
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InstanceScope")
                                                .LinkedObjectKey))
                                        }
                                    }
                                    : new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                        }
                                    }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$unwind", new BsonDocument
                                {
                                    {"path", "$CardAssignments"},
                                    {"preserveNullAndEmptyArrays", true}
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project", new BsonDocument
                                {
                                    {"CardAssignments", 1},
                                    {"CommonName", 1},
                                    {"Addresses", 1},
                                    {"ObjectLinks", 1},
                                    {"Metadata", 1},
                                    {"Tags", 1}
                                }
                            }
                        },
                    };

                // Uses the same match and unwind as normal mode, so Count equals the number of
                // rows normal mode would return. $count emits a single {Count: n} document, or no
                // document at all when nothing matches.
                case BucketEnum.count:
                    return new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    {"_t", "Person"},
                                    {"ObjectLinks.Relation", "AccessLevel"},
                                    {"ObjectLinks.LinkedObjectId", new BsonObjectId(ReportPerams.AccessLevelKey)},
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
                                                new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                    .SingleOrDefault(x => x.Relation == "InstanceScope")
                                                    .LinkedObjectKey))
                                            }
                                        }
                                    : new BsonDocument
                                    {
                                        {
                                            "ResourceInstanceId",
                                            new BsonObjectId(new ObjectId(Folder.ObjectLinks
                                                .SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey))
                                        }
                                    }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$unwind", new BsonDocument
                                {
                                    {"path", "$CardAssignments"},
                                    {"preserveNullAndEmptyArrays", true}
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

                default:
                    return null;
            }
        }

        /// <summary>
        /// True exactly when the item is null. ConsumeData returns null for any row it fails to
        /// build.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return item == null;
        }

        /// <summary>
        /// True only when the export batch itself is null; a non-null batch is never filtered here.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Any exception not caught by the inner handlers drops the whole row by returning null.
        /// One example is a CardAssignments subdocument lacking DisplayCardNumber, where the
        /// BsonDocument indexer throws.
        /// </summary>
        protected override object ConsumeData(BsonDocument item)
        {
            try
            {
                // Read once because it decides several columns below.
                bool hideDetails = ReportPerams.HidePersonDetails;

                string community = string.Empty;
                // Errors in the custom form lookup only blank the custom column instead of
                // dropping the row. This covers a missing Metadata field, two Metadata entries for
                // the same application (where SingleOrDefault throws), or a missing property
                // value.
                try
                {
                    if (ReportPerams.CustomFormSelected)
                    {
                        // The Any check means SingleOrDefault runs only when at least one Metadata
                        // entry has Application equal to AplicationName. Otherwise relation stays
                        // null and community stays empty.
                        var relation = (ReportPerams.CustomFormSelected && item["Metadata"].AsBsonArray.Any(a =>
                                               a["Application"] == ReportPerams.AplicationName))
                            ? item["Metadata"].AsBsonArray.SingleOrDefault(y =>
                                y?["Application"] == ReportPerams.AplicationName)
                            : null;

                        if (relation != null)
                        {
                            // Deserializes the entry's Values into a key/value map and converts
                            // DateTime values to local time, then takes the value stored under
                            // CustomFormProperty. For example, Values {Community: "North"} with
                            // CustomFormProperty "Community" gives "North"; a missing key gives
                            // "". CustomFormProperty must already be in the form's naming
                            // convention, which LoadCustomForms ensures.
                            community = BsonSerializer
                                .Deserialize<ExpandoObject>(relation["Values"].ToString())
                                .ToDictionary(x => x.Key, y => y.Value is DateTime
                                    ? ((DateTime)y.Value).ToLocalTime()
                                    : y.Value)
                                .TryGetValue(ReportPerams.CustomFormProperty, out object temp)
                                ? temp.ToString()
                                : "";
                        }
                    }
                }
                catch (Exception)
                {
                    community = "";
                }
                // The row is an ExpandoObject, so its member names become the report columns. The
                // custom column is added below by name through the dictionary view.
                dynamic _event = new ExpandoObject();
                var person = item["_id"].ToString();
                // With details hidden, the Person column shows the document _id string instead of
                // the common name.
                _event.Person = !hideDetails
                    ? item["CommonName"].ToString()
                    : item["_id"].ToString();
                // Takes the MailTo of the first address whose _t array includes EmailAddress and
                // whose Type is Work. If no address matches, FirstOrDefault yields null and the
                // column is null. A missing Addresses field throws and drops the row.
                _event.WorkEmail = hideDetails
                    ? string.Empty
                    : person != null
                        ? item["Addresses"].AsBsonArray
                            .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") &&
                                        y["Type"] == "Work")
                            .Select(z => z["MailTo"])
                            .FirstOrDefault()?.ToString()
                        : string.Empty;
                // Same search as WorkEmail, but for a Phone address typed Work, returning its
                // Number.
                _event.WorkPhone = hideDetails
                    ? string.Empty
                    : person != null
                        ? item["Addresses"].AsBsonArray
                            .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") &&
                                        y["Type"] == "Work")
                            .Select(z => z["Number"])
                            .FirstOrDefault()?.ToString()
                        : string.Empty;
                // Uses the CommonName of the first ObjectLinks entry with relation BadgeType, or
                // "" when the person has none.
                _event.BadgeType = item["ObjectLinks"].AsBsonArray
                    .Where(a => a["Relation"] == "BadgeType")?.Select(c => c["CommonName"].ToString())
                    .FirstOrDefault() ?? "";
                // After the unwind, CardAssignments is one subdocument rather than an array, so
                // the card fields are read from it directly. People with no card lack the field
                // and get empty card columns.
                _event.DisplayCardNumber =
                    item.Contains("CardAssignments")
                        ? item["CardAssignments"]["DisplayCardNumber"].ToString()
                        : "";
                _event.EncodedCardNumber =
                    item.Contains("CardAssignments")
                        ? item["CardAssignments"]["EncodedCardNumber"].ToString()
                        : "";
                // Card dates are converted to local time before formatting, matching the DateTime
                // handling of custom form values.
                _event.ActiveOn =
                    item.Contains("CardAssignments")
                        ? item["CardAssignments"]?["ActiveOn"]?.ToLocalTime().ToString()
                        : "";
                // Same local time conversion as ActiveOn, for the expiry date.
                _event.ExpiresOn =
                    item.Contains("CardAssignments")
                        ? item["CardAssignments"]?["ExpiresOn"]?.ToLocalTime().ToString()
                        : "";

                (_event as IDictionary<string, object>)[ReportPerams.CustomFormProperty] = community;
                // Tags are joined with a space after each one, so ["A","B"] becomes "A B ". A
                // BsonNull gives "", and a missing Tags field throws here and is caught to give ""
                // as well.
                try
                {
                    _event.Tags = item["Tags"] is MongoDB.Bson.BsonNull
                        ? ""
                        : string.Concat(item["Tags"].AsBsonArray.Select(y
                            => $"{y} "));
                }
                catch (Exception)
                {
                    _event.Tags = "";
                }

                return _event;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the folder's CustomForm generics and deserializes each Values JSON. For the
        /// first form whose ApplicationName matches, it converts CustomFormProperty to that form's
        /// naming convention. The break keeps the conversion from being applied twice. Any failure
        /// is written to the console and leaves CustomFormProperty unchanged.
        /// </summary>
        protected override async Task LoadCustomForms()
        {
            try
            {
                foreach (var customForm in (await
                                StreamingClient.GetGenericsAsync(Folder, "CustomForm")).Select(x => x.Values))
                {
                    var customData = JsonConvert.DeserializeObject<CustomFormModel>(customForm);
                    if (customData.ApplicationName == ReportPerams.AplicationName)
                    {
                        ReportPerams.CustomFormProperty = ConvertToNamingConvention(
                            ReportPerams.CustomFormProperty, customData.NamingConvention);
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
