/*
 * Builds a cardholder attendance report from access events stored in MongoDB. GetQuery turns
 * ReportPerams, shaped as CreateCardholderAttendanceReportParams builds it, into an aggregation
 * pipeline that picks events by type, date range and folder scope, with one document per linked
 * person. ConsumeDataCombined keeps each person's earliest event, loads the matching Person
 * objects, and builds one row per person. LoadCustomForms rewrites the custom form property name
 * and LoadControllerTimeZones fills the controller time zone map; ConsumeDataCombined reads both,
 * so they need to run before rows are built for their values to appear.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
namespace Reports.ReportLogic
{
    public class CardholderAttendanceReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Controller id to time zone string. Only LoadControllerTimeZones fills it;
        /// ConsumeDataCombined reads it when an event carries no time zone of its own.
        /// </summary>
        Dictionary<string, string> ControllerTimeZones = new Dictionary<string, string>();
        /// <summary>
        /// Collection and Folder are stored for later queries; Folder's ObjectLinks supply the
        /// scope id in GetQuery and Folder is passed to every aggregation.
        /// </summary>
        public CardholderAttendanceReportLogic(Client streamingClient, string collection, FolderInfo folder)
            : base(streamingClient)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Packs the options into an ExpandoObject whose members are later read by name. If
        /// startDate or endDate is null, reportDate is used for that end; if both it and reportDate
        /// are null, the nullable cast throws InvalidOperationException.
        /// </summary>
        public dynamic CreateCardholderAttendanceReportParams(bool hidePersonDetails, bool spanscope, bool customFormSelected, string[] eventKeys, string[] forKeys, TimeZoneInfo time, DateTime? reportDate = null, string start = null, string end = null, string customFormProperty = null, string applicationName = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            dynamic param = new ExpandoObject();
            param.SpanScope = spanscope;
            param.ForKeys = forKeys;
            param.Start = start;
            param.End = end;
            param.EventKey = eventKeys;
            param.CustomFormSelected = customFormSelected;
            // Null names become empty strings, so the column key set in ConsumeDataCombined and
            // the application comparisons never receive null.
            param.CustomFormProperty = customFormProperty != null ? customFormProperty : string.Empty;
            param.AplicationName = applicationName != null ? applicationName : string.Empty;
            // The time of day is dropped and the local midnight is converted to UTC; a DateTime of
            // Unspecified kind is treated as local by ToUniversalTime.
            param.StartReportDate = startDate != null ? ((DateTime)startDate).Date.ToUniversalTime() : ((DateTime)reportDate).Date.ToUniversalTime();
            // One day minus one millisecond is added to the same UTC midnight, so the range ends
            // at 23:59:59.999 local time on the end day.
            param.EndReportDate = endDate != null ? ((DateTime)endDate).Date.ToUniversalTime().AddDays(1).AddMilliseconds(-1) : ((DateTime)reportDate).Date.ToUniversalTime().AddDays(1).AddMilliseconds(-1);
            param.TimeZone = time;
            param.HidePersonDetails = hidePersonDetails;
            return param;
        }

        /// <summary>
        /// Pipeline order: event type filter, date filter, scope filter, then controller links
        /// copied aside, one document per object link, and only Person links kept. The mode picks
        /// the ending: a projection, a projection plus auto buckets, or a single count.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            var list = new List<BsonDocument>
            {
                new BsonDocument
                {
                    {
                        "$match", new BsonDocument
                        {
                            { "$or",new BsonArray((from string x in (System.Collections.IEnumerable)ReportPerams.EventKey select   new BsonDocument { { "EventTypeId", new BsonObjectId(new ObjectId(x)) } }).Select(BsonValue.Create)) }
                        }
                    }
                },
                new BsonDocument
                {
                    {
                        "$match", new BsonDocument
                        {
                            {
                                "$and", new BsonArray(new BsonValue[]
                                {
                                    new BsonDocument
                                    {
                                        {
                                            "OccurredOn.Date", new BsonDocument
                                            {
                                                { "$gte", ReportPerams.StartReportDate }
                                            }
                                        }
                                    },
                                    new BsonDocument
                                    {
                                        {
                                            "OccurredOn.Date", new BsonDocument
                                            {
                                                { "$lt", ReportPerams.EndReportDate }
                                            }
                                        }
                                    }
                                })
                            }
                        }
                    }
                },
                ReportPerams.SpanScope? new BsonDocument { { "$match", new BsonDocument { { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.Where(x => x.Relation == "InstanceScope").SingleOrDefault().LinkedObjectKey)) } } } }:new BsonDocument { { "$match", new BsonDocument { { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.Where(x => x.Relation == "InInstance").SingleOrDefault().LinkedObjectKey)) } } }}
            };
            // Controller links are copied into their own Controller array before the unwind, so
            // every per-person document still carries the event's controller id that
            // ConsumeDataCombined reads.
            list.Add(new BsonDocument("$addFields", new BsonDocument("Controller", new BsonDocument("$filter", new BsonDocument(new List<BsonElement>
            {
                new BsonElement("input", "$ObjectLinks"),
                new BsonElement("as", "controller"),
                new BsonElement("cond", new BsonDocument("$eq", new BsonArray(new string[]
                {
                    "$$controller.Relation",
                    "Controller"
                })))
            })))));
            // After unwinding, ObjectLinks is one link object instead of an array; an event linked
            // to two persons yields two documents.
            list.Add(new BsonDocument { { "$unwind", "$ObjectLinks" } });
            list.Add(new BsonDocument { { "$match", new BsonDocument { { "ObjectLinks.Relation", "Person" } } } });
            var query = list;
            // An empty ForKeys array adds no person filter, so events for every linked person are
            // kept.
            if (((IEnumerable<string>)ReportPerams.ForKeys).Any())
            {
                query.Add(new BsonDocument
                {
                    {
                        "$match", new BsonDocument
                        {
                            { "ObjectLinks.LinkedObjectId", new BsonDocument { { "$in", new BsonArray(from string x in (System.Collections.IEnumerable)ReportPerams.ForKeys select new BsonObjectId(new ObjectId(x))) } } }
                        }
                    }
                });
            }
            // Keeps only the fields ConsumeDataCombined and the export read; Person.Tags is listed
            // even though the row's tags come from the separate Person query.
            var project = new BsonDocument { { "$project", new BsonDocument {
                                                                                                            { "_id", 1 },
                                                                                                            {  "EventData.Timezone", 1 },
                                                                                                            {  "Controller", 1 },
                                                                                                            {  "EventData.Controller", 1 },
                                                                                                            {  "EventData.Reader", 1 },
                                                                                                            {  "Badge.CommonName", 1 },
                                                                                                            {  "EventData.DisplayedCardNumber", 1 },
                                                                                                            {  "OccurredOn.Date", 1 },
                                                                                                            {  "EventData.MessageTime", 1 },
                                                                                                            {  "ObjectLinks.Relation", 1 },
                                                                                                            {  "ObjectLinks.LinkedObjectId", 1 },
                                                                                                            {  "ObjectLinks.CommonName", 1 },
                                                                                                            {  "Person.Tags", 1 }
                    } } };

            // $bucketAuto splits the matched events into the requested number of ranges over
            // OccurredOn.Date, each with its event count.
            var bucketdoc = new BsonDocument { {  "$bucketAuto", new BsonDocument
            {
                {  "groupBy", "$OccurredOn.Date" },
                {  "buckets", buckets },
                {  "output", new BsonDocument
                    {
                        {  "count", new BsonDocument
                            {
                                {  "$sum", 1 }
                            }
                        }
                    }
                }
            }
            } };

            switch (mode)
            {
                case BucketEnum.Bucket:
                    query.Add(project);
                    query.Add(bucketdoc);
                    return query.ToArray();

                case BucketEnum.normal:
                    query.Add(project);
                    return query.ToArray();

                // The count mode skips the projection, since $count needs no fields and returns
                // one document with a Count field.
                case BucketEnum.count:
                    query.Add(new BsonDocument { { "$count", "Count" } });
                    return query.ToArray();

                default:
                    break;
            }

            // Any other mode value yields null instead of a pipeline.
            return null;
        }

        /// <summary>
        /// Returns true only when the item is null.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            return (item == null);
        }

        /// <summary>
        /// Returns true only when the pipeline array is null.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return (item == null);
        }

        /// <summary>
        /// Yields null for every document; this class builds its rows in ConsumeDataCombined.
        /// </summary>
        protected override object ConsumeData(BsonDocument item)
        {
            return null;
        }

        /// <summary>
        /// Builds one row per person. Any exception outside the inner try blocks is written to the
        /// console and null is returned in place of the list.
        /// </summary>
        protected override async Task<List<object>> ConsumeDataCombined(List<BsonDocument> items)
        {
            try
            {
                bool hidePersonDetails = ReportPerams.HidePersonDetails;
                var reportData = new List<object>();
                //group the results by perrson
                Dictionary<string, BsonDocument> PeopleInEvent = items.GroupBy(x => x["ObjectLinks"]["LinkedObjectId"].ToString()).ToDictionary(y => y.Key, l => l.OrderBy(z => z["OccurredOn"]["Date"]).FirstOrDefault());

                // One query fetches all needed Person objects by _id, so the loop below does no
                // further database calls for person details.
                BsonDocument[] query = new BsonDocument[] { new BsonDocument { { "$match", new BsonDocument { { "_t", "Person" }, { "_id", new BsonDocument { { "$in", new BsonArray((from string x in PeopleInEvent.Select(x => x.Key).ToArray() select new BsonObjectId(new ObjectId(x))).Select(BsonValue.Create)) } } } } } },
                new BsonDocument { { "$project", new BsonDocument { { "_id", 1 }, { "CommonName", 1 }, { "Tags", 1 }, { "Addresses", 1 }, { "Metadata", 1 }, { "ObjectLinks", 1 } } } } };
                IEnumerable<BsonDocument> people = await StreamingClient.AggregateAsync(Folder, "KeepObjects", query, QueryTimeout(60));
                foreach (var item in PeopleInEvent)
                {
                    var customFormValue = "";
                    // Yields a KeyValuePair whose Key is null when no Person object came back for
                    // this id; the later norms.Key != null checks rely on that default.
                    var norms = people.Where(a => a["_id"].ToString() == item.Key).GroupBy(x => x["_id"].ToString()).ToDictionary(y => y.Key, l => l.OrderBy(z => z["CommonName"]).FirstOrDefault()).FirstOrDefault();
                    try
                    {
                        if (ReportPerams.CustomFormSelected && norms.Key != null)
                        {
                            // Finds the Metadata entry for the configured application. If two
                            // entries match, SingleOrDefault throws and the catch below leaves the
                            // value empty.
                            BsonValue meta = ReportPerams.CustomFormSelected && norms.Value["Metadata"].AsBsonArray.Any(a => a["Application"] == ReportPerams.AplicationName) ? norms.Value["Metadata"].AsBsonArray.SingleOrDefault(y => y?["Application"] == ReportPerams.AplicationName) : null;
                            if (meta != null)
                            {
                                // The entry's Values are parsed as a BSON document string, and
                                // DateTime values are shifted to local time before ToString
                                // formats them.
                                var metaData = BsonSerializer.Deserialize<ExpandoObject>(meta["Values"].ToString()).ToDictionary(x => x.Key, y => y.Value is DateTime ? ((DateTime)y.Value).ToLocalTime() : y.Value);
                                if (metaData.TryGetValue(ReportPerams.CustomFormProperty, out object value))
                                    customFormValue = value.ToString();
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        customFormValue = "";
                    }

                    dynamic data = new ExpandoObject();
                    // With details hidden the person's object id is shown in place of the name; a
                    // BsonNull name becomes an empty string.
                    data.Person = hidePersonDetails ? item.Value["ObjectLinks"]["LinkedObjectId"]?.ToString() : item.Value["ObjectLinks"]["CommonName"] is BsonNull ? "" : item.Value["ObjectLinks"]["CommonName"]?.ToString();
                    // Takes the MailTo of the first address whose _t list contains EmailAddress
                    // and whose Type is Work; with none found the value is null, not an empty
                    // string.
                    data.Email = hidePersonDetails ? "" : norms.Key != null ? norms.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;

                    data.Mobile = hidePersonDetails ? "" : norms.Key != null ? norms.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Mobile").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;
                    // ArrivalTime is the event's OccurredOn date; ArrivalTime_Local is the
                    // controller's own MessageTime as stored.
                    data.ArrivalTime = (DateTime)item.Value["OccurredOn"]["Date"];
                    data.ArrivalTime_Local = (DateTime)item.Value["EventData"]["MessageTime"];
                    // Only the first controller link is used; with no controller link ControllerID
                    // is null.
                    string ControllerID = item.Value["Controller"].AsBsonArray.Select(z => z["LinkedObjectId"]?.ToString()).FirstOrDefault();
                    string ConTimeZone = "";
                    try
                    {
                        // A null ControllerID makes TryGetValue throw, which the catch turns into
                        // an empty time zone.
                        var stored = ControllerTimeZones.TryGetValue(ControllerID, out string value) ? GetControllerTimeZoneAsync(value.ToString()) : "";
                        // Priority: the time zone stored on the event, then the stored controller
                        // time zone, then the text Timezone Not Set.
                        ConTimeZone = item.Value["EventData"].AsBsonDocument.Contains("Timezone") && item.Value["EventData"]["Timezone"] != null ? GetControllerTimeZoneAsync(item.Value["EventData"]["Timezone"].ToString()) : !string.IsNullOrEmpty(stored) ? stored : "Timezone Not Set";

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        ConTimeZone = "";
                    }
                    data.ControllerTimeZone = ConTimeZone;


                    // BadgeType comes from the Person object's BadgeType link, not from the event;
                    // with no such link the value is null.
                    data.BadgeType = norms.Key != null ? norms.Value["ObjectLinks"].AsBsonArray.SingleOrDefault(x => x["Relation"] == "BadgeType")?["CommonName"].ToString() : string.Empty;

                    data.CardUsed = item.Value["EventData"]["DisplayedCardNumber"].ToString();
                    // Events without a Reader field get an empty string instead of a missing-key
                    // error.
                    data.Reader = item.Value["EventData"].AsBsonDocument.GetValue("Reader", "").ToString();
                    (data as IDictionary<string, object>)[ReportPerams.CustomFormProperty] = customFormValue;
                    try
                    {
                        // Each tag is followed by a space, so tags A and B give "A B " with a
                        // trailing space; a BsonNull Tags value gives an empty string.
                        data.Tags = norms.Key != null ? norms.Value["Tags"] is BsonNull ? "" : string.Concat(norms.Value["Tags"].AsBsonArray.Select(y => $"{y} ")) : string.Empty;

                    }
                    catch (Exception)
                    {
                        data.Tags = string.Empty;
                    }





                    reportData.Add(data);

                }

                await Task.CompletedTask;
                return reportData;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Finds the first CustomForm whose ApplicationName matches and rewrites CustomFormProperty
        /// into that form's naming convention, which ConsumeDataCombined uses both for the metadata
        /// lookup and as the column name. On error the property keeps its old value.
        /// </summary>
        protected override async Task LoadCustomForms()
        {
            try
            {
                var customForms = (await StreamingClient.GetGenericsAsync(Folder, "CustomForm")).Select(x => x.Values);
                foreach (var form in customForms)
                {
                    var customForm = JsonConvert.DeserializeObject<CustomFormModel>(form);
                    if (customForm.ApplicationName == ReportPerams.AplicationName)
                    {
                        ReportPerams.CustomFormProperty = ConvertToNamingConvention(ReportPerams.CustomFormProperty, customForm.NamingConvention);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Streams every Controller object in the folder and records its TimeZone by id;
        /// controllers without a TimeZone value are skipped. The 600-unit timeout passed to
        /// QueryTimeout is ten times the one used for the person query.
        /// </summary>
        protected override async Task LoadControllerTimeZones()
        {
            var query = new List<BsonDocument>
            {
                  new BsonDocument
                {
                    {
                        "$match", new BsonDocument
                        {
                            {  "_t", "Controller" }
                        }
                    }
                },
                  new BsonDocument
                {
                    {
                        $"$project", new BsonDocument
                        {
                            {  "_id", 1 }, {  "TimeZone", 1 }
                        }
                    }
                }

            };
            AggregateStream aggStream = await AggregateStream.Create(StreamingClient, Folder, "KeepObjects", query.ToArray(), QueryTimeout(600));
            while (await aggStream.ReadAsync())
            {
                var document = aggStream.Document;
                dynamic data = new ExpandoObject();
                data.ControllerID = document["_id"].ToString();
                data.TimeZone = GetStringOrNull(document, "TimeZone");
                if (data.TimeZone != null)
                {
                    (ControllerTimeZones as IDictionary<string, string>).Add(data.ControllerID, data.TimeZone);
                }
            }
        }


    }
}
