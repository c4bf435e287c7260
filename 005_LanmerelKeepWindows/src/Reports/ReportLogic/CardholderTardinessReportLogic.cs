/*
 * Builds a daily tardiness report. An aggregation pipeline selects events of the chosen types that
 * fall on the calendar day of the arrival cutoff and lie within the folder's scope. It keeps each
 * event's controller links and expands the event into one row per linked person. The
 * combined-consume step loads the selected people, takes each person's earliest event, and emits a
 * row for anyone with no event or whose first event came after the cutoff. Controller time zones
 * are cached by a separate load step and looked up through the controller linked to that earliest
 * event.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Reports.ReportLogic
{
    public class CardholderTardinessReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Maps a controller id string to its time zone string. LoadControllerTimeZones fills it
        /// and ConsumeDataCombined reads it; a lookup that finds no entry yields an empty zone
        /// string.
        /// </summary>
        private Dictionary<string, string> ControllerTimeZones = new Dictionary<string, string>();

        public CardholderTardinessReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Packs the arguments into a dynamic object whose field names match those that GetQuery
        /// and ConsumeDataCombined read from ReportPerams.
        /// </summary>
        public dynamic CreateCardholderTardinessReportParams(bool hidePersonDetails, bool spanscope, string[] forKeys, string[] eventKeys, DateTime arrivedAfter, TimeZoneInfo time, string start = null, string end = null)
        {
            dynamic parms = new ExpandoObject();
            parms.SpanScope = spanscope;
            parms.ForKeys = forKeys;
            parms.EventKeys = eventKeys;
            // SpecifyKind only relabels the value as UTC and does not shift the clock time.
            parms.ArrivedAfter = DateTime.SpecifyKind(arrivedAfter, DateTimeKind.Utc);
            parms.TimeZone = time;
            parms.Start = start;
            parms.End = end;
            parms.HidePersonDetails = hidePersonDetails;

            return parms;
        }

        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {

            // The report covers one whole day, the one containing the cutoff. For a cutoff of
            // 09:30, the window runs from 00:00:00.000 to 23:59:59.999 of that same day.
            var time = (DateTime)ReportPerams.ArrivedAfter;
            DateTime currentDate = new DateTime(time.Year, time.Month, time.Day);
            var endDateTimeUtc = currentDate.AddDays(1).AddMilliseconds(-1);

            var matchCriteria = new List<BsonDocument>();
            // Each event-type key is parsed as an ObjectId, so a key that is not a valid ObjectId
            // string throws while the pipeline is being built.
            matchCriteria.Add(
            new BsonDocument
            {
                {
                    "$match", new BsonDocument
                    {
                        { "EventTypeId", new BsonDocument
                            {
                                { "$in", new BsonArray(((string[])ReportPerams.EventKeys).Select(x => new BsonObjectId(new MongoDB.Bson.ObjectId(x)))) }
                            }
                        },
                        { "EventData.MessageTime", new BsonDocument
                            {
                                { "$gte", currentDate }, { "$lte", endDateTimeUtc }
                            }
                        }
                    }
                }
            });

            // SpanScope chooses between matching the folder's instance scope and matching its
            // single instance. Either way, SingleOrDefault needs at most one link with that
            // relation on the folder.
            matchCriteria.Add(ReportPerams.SpanScope ?
                new BsonDocument("$match", new BsonDocument("InstanceScopeId", new BsonObjectId(new MongoDB.Bson.ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)))) :
                new BsonDocument("$match", new BsonDocument("ResourceInstanceId", new BsonObjectId(new MongoDB.Bson.ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)))));

            #region addControllerField
            // Copies only the links whose relation is Controller into a new Controller array. This
            // has to happen before the $unwind below, because after it ObjectLinks holds a single
            // link rather than the full array.
            matchCriteria.Add(
                new BsonDocument("$addFields",
                    new BsonDocument("Controller",
                        new BsonDocument("$filter",
                            new BsonDocument
                            {
                                { "input", "$ObjectLinks" },
                                { "as", "controller" },
                                { "cond",
                                    new BsonDocument("$eq", new BsonArray{ "$$controller.Relation", "Controller" })
                            }
                }))));
            #endregion

            // Produces one document per link of each event. The following $match keeps only the
            // Person links, so an event tied to two people becomes two rows and an event with no
            // person link drops out.
            matchCriteria.Add(
            new BsonDocument()
            {
               {"$unwind", "$ObjectLinks" }
            });

            matchCriteria.Add(
            new BsonDocument()
            {
               {"$match", new BsonDocument()
               {
                    { "ObjectLinks.Relation", "Person" }
               } }
            });

            if (mode == BucketEnum.Bucket)
            {
                matchCriteria.Add(
                new BsonDocument
                {
                    { "$project", new BsonDocument
                        {
                            { "ObjectLinks", 1 }, { "EventData.MessageTime", 1 },
                            { "EventData.Reader", 1 },
                            { "Controller", 1 }
                        }
                    }
                });

                // Divides the day's rows into the requested number of time ranges by MessageTime
                // and counts the rows in each range.
                matchCriteria.Add(
                new BsonDocument
                {
                    { "$bucketAuto", new BsonDocument
                        {
                            { "groupBy", "$EventData.MessageTime" },
                            { "buckets", buckets },
                            {
                                "output",
                                new BsonDocument
                                {
                                    {
                                        "count",
                                        new BsonDocument
                                        {
                                            { "$sum", 1 }
                                        }
                                    }
                                }
                            }
                        }
                    }
                });

                return matchCriteria.ToArray();
            }

            else if (mode == BucketEnum.normal)
            {
                matchCriteria.Add(
                new BsonDocument
                {
                    { "$project", new BsonDocument
                        {
                            { "ObjectLinks", 1 }, { "EventData.MessageTime", 1 },
                            { "EventData.Reader", 1 },
                            { "Controller", 1 }
                        }
                    }
                });

                return matchCriteria.ToArray();
            }

            else if (mode == BucketEnum.count)
            {
                // Collapses the pipeline output into one document holding the row total in a field
                // named Count.
                matchCriteria.Add(
                new BsonDocument("$count", "Count"));

                return matchCriteria.ToArray();
            }

            else
            {
                // Any mode other than Bucket, normal or count yields no pipeline at all.
                return null;
            }
        }

        protected override bool FilterItem(dynamic item)
        {

            // Returns true only for a null item.
            if (item == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            if (item == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override object ConsumeData(BsonDocument item)
        {
            // Passes each document through unchanged, so rows keep their raw BSON shape.
            return item;
        }

        protected override async Task LoadControllerTimeZones()
        {
            // Reads the id and time zone of every controller object in the KeepObjects collection.
            List<BsonDocument> q = new List<BsonDocument> {
                new BsonDocument {{"$match", new BsonDocument { { "_t", "Controller" } } } },
                new BsonDocument
                {
                    { "$project", new BsonDocument
                        {
                            {"_id", 1 },
                            { "TimeZone", 1 }
                        }
                    }
                }
            };

            var aggStream = await AggregateStream.Create(StreamingClient, Folder, "KeepObjects", q.ToArray(), QueryTimeout(600), false);

            while (await aggStream.ReadAsync())
            {
                var itm = aggStream.Document;

                dynamic item = new ExpandoObject();
                item.ControllerID = itm["_id"].ToString();
                item.TimeZone = GetStringOrNull(itm, "TimeZone");
                // Controllers without a time zone are left out, so rows tied to them later get an
                // empty zone string. Add throws on a repeated id, so this load should run only
                // once per instance.
                if (item.TimeZone != null)
                {
                    ControllerTimeZones.Add(item.ControllerID, item.TimeZone);
                }
            }
        }

        protected async override Task<List<dynamic>> ConsumeDataCombined(List<BsonDocument> items)
        {
            try
            {
                var hidePersonDetails = (bool)ReportPerams.HidePersonDetails;
                string[] spanscope = ReportPerams.ForKeys;
                List<dynamic> reportData = new List<dynamic>();

                // With no person keys selected, the method returns an empty list and runs no
                // person query.
                if (spanscope.Any())
                {
                    var q = new BsonDocument[]
                    {
                        new BsonDocument
                        {
                            {"$match", new BsonDocument
                                {
                                    { "_t", "Person" },
                                    { "_id", new BsonDocument
                                        {
                                            { "$in", new BsonArray(((string[])ReportPerams.ForKeys).Select(x => new BsonObjectId(new MongoDB.Bson.ObjectId(x)))) }
                                        }
                                    }
                                }
                            }

                        },
                        new BsonDocument
                        {
                            { "$project", new BsonDocument
                                {
                                    {"_id", 1 },
                                    { "CommonName", 1 },
                                    { "Addresses", 1 },
                                    { "Tags", 1 }
                                }
                            }
                        }
                    };

                    var results = await StreamingClient.AggregateAsync(Folder, "KeepObjects", q, QueryTimeout(60), false);

                    // Groups the event rows by linked person id and keeps each person's earliest
                    // event. Group keys are unique, so ToDictionary cannot meet a duplicate key.
                    var dic = items.GroupBy(x => x["ObjectLinks"]["LinkedObjectId"].ToString()).ToDictionary(x => x.Key, l => l.OrderBy(z => z["EventData"]["MessageTime"]).FirstOrDefault());

                    foreach (var itm in results)
                    {
                        // A person with no event on that day leaves val null.
                        dic.TryGetValue(itm["_id"].ToString(), out var val);

                        // A person is reported as late if they never badged, or if their earliest
                        // event is after the cutoff. With a cutoff of 09:00, a first event at
                        // 09:15 is reported and one at 08:50 is not.
                        if (val == null || val != null && (DateTime)val["EventData"]["MessageTime"] > ReportPerams.ArrivedAfter)
                        {
                            dynamic item = new ExpandoObject();

                            // With details hidden, the person id stands in for the name. Otherwise
                            // a null CommonName becomes an empty string.
                            item.Person = !hidePersonDetails ? itm["CommonName"] is BsonNull ? "" : itm["CommonName"]?.ToString() : itm["_id"].ToString();
                            // Takes the MailTo of the first address whose type list includes
                            // EmailAddress and whose Type is Work. When no address matches, the
                            // value is null, not an empty string.
                            item.WorkEmail = (hidePersonDetails) ? "" : itm["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString();
                            item.MobilePhone = (hidePersonDetails) ? "" : itm["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Mobile")
                                .Select(z => z["Number"])
                                .FirstOrDefault()?.ToString();
                            // The arrival time text is formatted with the current culture's short
                            // time pattern. ArrivalTimeAdjusted keeps the raw time of day, or null
                            // when there was no arrival.
                            item.ArrivalTime = val == null ? "Never" : ((DateTime)val["EventData"]["MessageTime"]).ToShortTimeString();
                            item.ArrivalTimeAdjusted = val == null ? (TimeSpan?)null : ((DateTime)val["EventData"]["MessageTime"]).TimeOfDay;
                            item.ArrivalReader = val != null ? val["EventData"].AsBsonDocument.GetValue("Reader", "").ToString() : "";
                            try
                            {
                                // Each tag is followed by a space, so tags A and B become "A B ".
                                // Any failure to read the tags falls back to an empty string.
                                item.Tags = itm["Tags"] is BsonNull ? "" : string.Concat(itm["Tags"].AsBsonArray.Select(y => $"{y} "));
                            }
                            catch (Exception)
                            {
                                item.Tags = "";
                            }
                            // Uses the first linked controller of the earliest event, or an empty
                            // id when there is no event or no controller link.
                            string controllerID = val != null && val["Controller"] != null ? val["Controller"].AsBsonArray.Select(z => z["LinkedObjectId"]?.ToString()).FirstOrDefault() ?? "" : "";
                            var controlerTimeZone = ControllerTimeZones.TryGetValue(controllerID, out var timeZone) ? timeZone.ToString() : "";
                            // The cached zone string, possibly empty, is passed on, and the call's
                            // result becomes the row's ControllerTimeZone.
                            item.ControllerTimeZone = GetControllerTimeZoneAsync(controlerTimeZone);


                            reportData.Add(item);
                        }

                    }
                }

                return reportData;
            }
            catch (Exception e)
            {
                // Any exception thrown while building rows is written to the console, and null is
                // returned in place of a partial list.
                Console.WriteLine(e);
                return null;
            }
        }
    }
}
