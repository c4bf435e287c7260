/*
 * Builds MongoDB aggregation pipelines that find people whose access levels have entries pointing
 * at a chosen set of readers, and turns each resulting document into a flat report row.
 * CreateAccessRightsReadersReportPerams builds a dynamic parameter object whose member names
 * (Readers, SpanScope, CustomFormSelected, CustomFormProperty, AplicationName, HidePersonDetails)
 * are the ones GetQuery, ConsumeData and LoadCustomForms read through ReportPerams. GetQuery
 * returns one of three pipelines that share the same filtering stages and end in either automatic
 * bucketing, a field projection for rows, or a count. ConsumeData maps one projected document to a
 * row. When LoadCustomForms runs before ConsumeData, the rewritten CustomFormProperty is the key
 * ConsumeData looks up in the custom-form metadata and the name of the extra row column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using static Reports.ReportLogic.BaseReportLogic;

namespace Reports.ReportLogic;

public class AccessRightsReadersReportLogic : BaseReportLogic
{
    /// <summary>
    /// Keeps the folder because its object links supply the instance id, or the scope id, used in
    /// the second $match of every pipeline.
    /// </summary>
    public AccessRightsReadersReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(
        streamingClient, false, 5000)
    {
        Collection = collection;
        Folder = folder;
    }

    /// <summary>
    /// Returns an ExpandoObject so the other methods read its members dynamically. A null
    /// custom-form property or application name becomes an empty string, while start and end stay
    /// null. Each reader string must parse as an ObjectId, because GetQuery converts every one with
    /// new ObjectId.
    /// </summary>
    public object CreateAccessRightsReadersReportPerams(bool hidePersonDetails, bool spanscope,
        bool customFormSelected, string[] readers, string start = null, string end = null,
        string customFormProperty = null, string aplicationName = null)
    {
        dynamic expandoObject = new System.Dynamic.ExpandoObject();
        expandoObject.SpanScope = spanscope;
        expandoObject.Start = start;
        expandoObject.End = end;
        expandoObject.CustomFormSelected = customFormSelected;
        // Keeping this non-null matters because ConsumeData uses it as a dictionary key, both for
        // the metadata lookup and for the extra column on the row.
        expandoObject.CustomFormProperty = customFormProperty ?? string.Empty;
        expandoObject.Readers = readers;
        expandoObject.AplicationName = aplicationName ?? string.Empty;
        expandoObject.HidePersonDetails = hidePersonDetails;
        return expandoObject;
    }

    /// <summary>
    /// Every mode starts with the same stages: keep Person documents, restrict them to the folder's
    /// instance (or to its scope when SpanScope is true), make one document per AccessLevel link,
    /// join the access level, merge its normal and elevator entries, make one document per entry,
    /// keep entries on the chosen readers, and join the reader. Only the final stage differs
    /// between modes.
    /// </summary>
    protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
    {
        // The $in clause is built once and shared by all three pipelines. An id that is not a
        // valid ObjectId string throws here, before any pipeline is built. An empty Readers array
        // gives $in [], which matches no entry, so the report is empty.
        var readersIn = new BsonDocument()
        {
            {
                "$in", new BsonArray(((string[])ReportPerams.Readers).Select(x => new BsonObjectId(new ObjectId(x))))
            }
        };
        var readers = (BsonValue)readersIn;
        switch (mode)
        {
            // Bucket mode projects the row fields, but not Tags, and then lets $bucketAuto split
            // the rows into the requested number of ranges of CommonName, each with a count. For
            // example, 500 rows and 10 buckets give about 50 rows per bucket. Equal names are
            // never split across buckets, so the sizes can differ.
            case BucketEnum.Bucket:
                return new BsonDocument[]
                {
                    new BsonDocument() { { "$match", new BsonDocument() { { "_t", "Person" } } } },
                    new BsonDocument
                    {
                        { "$match", ReportPerams.SpanScope !=  true ? new BsonDocument()
                        {
                            { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) }
                        } : new BsonDocument()
                        {
                            { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) }
                        } }
                    },
                    new BsonDocument("$unwind", "$ObjectLinks"),
                    new BsonDocument() { { "$match", new BsonDocument("ObjectLinks.Relation", "AccessLevel") } },
                    new BsonDocument()
                    {
                        {
                            "$keepLookup",
                            new BsonDocument { { "as", "AccessLevel" }, { "localField", "ObjectLinks.LinkedObjectId" } }
                        }
                    },
                    new BsonDocument("$addFields",
                        new BsonDocument
                        {
                            {
                                "CompleteAccessLevelEntries",
                                new BsonDocument
                                {
                                    {
                                        "$setUnion",
                                        new BsonArray()
                                        {
                                            "$AccessLevel.AccessLevelEntries",
                                            "$AccessLevel.ElevatorAccessLevelEntries"
                                        }
                                    }
                                }
                            }
                        }),
                    new BsonDocument("$unwind", "$CompleteAccessLevelEntries"),
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                { "CompleteAccessLevelEntries.ReaderId", readers }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$keepLookup",
                            new BsonDocument
                            {
                                { "as", "Reader" }, { "localField", "CompleteAccessLevelEntries.ReaderId" }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$project",
                            new BsonDocument
                            {
                                { "GivenName", 1 }, { "Surname", 1 }, { "CommonName", 1 }, { "Addresses", 1 },
                                { "CardAssignments", 1 }, { "CompleteAccessLevelEntries", 1 }, { "ObjectLinks", 1 },
                                { "Metadata", 1 }, { "AccessLevel.CommonName", 1 }, { "Reader.CommonName", 1 },
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$bucketAuto",
                            new BsonDocument
                            {
                                { "groupBy", "$CommonName" },
                                { "buckets", buckets },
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

                                        },
                                    }
                                }
                            }
                        }
                    }
                };
            // Normal mode produces the documents that ConsumeData reads. Because the entries were
            // unwound earlier, CompleteAccessLevelEntries is a single document in each row, which
            // is why ConsumeData calls AsBsonDocument on it. The joined AccessLevel and Reader are
            // read there as documents for their CommonName.
            case BucketEnum.normal:
                return new BsonDocument[]
                {
                    new BsonDocument() { { "$match", new BsonDocument() { { "_t", "Person" } } } },
                    new BsonDocument
                    {
                        { "$match", ReportPerams.SpanScope !=  true ? new BsonDocument()
                        {
                            { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) }
                        } : new BsonDocument()
                        {
                            { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) }
                        } }
                    },
                    new BsonDocument("$unwind", "$ObjectLinks"),
                    new BsonDocument() { { "$match", new BsonDocument("ObjectLinks.Relation", "AccessLevel") } },
                    new BsonDocument()
                    {
                        {
                            "$keepLookup",
                            new BsonDocument { { "as", "AccessLevel" }, { "localField", "ObjectLinks.LinkedObjectId" } }
                        }
                    },
                    new BsonDocument("$addFields",
                        new BsonDocument
                        {
                            {
                                "CompleteAccessLevelEntries",
                                new BsonDocument
                                {
                                    {
                                        "$setUnion",
                                        new BsonArray()
                                        {
                                            "$AccessLevel.AccessLevelEntries",
                                            "$AccessLevel.ElevatorAccessLevelEntries"
                                        }
                                    }
                                }
                            }
                        }),
                    new BsonDocument("$unwind", "$CompleteAccessLevelEntries"),
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                { "CompleteAccessLevelEntries.ReaderId", readers }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$keepLookup",
                            new BsonDocument
                            {
                                { "as", "Reader" }, { "localField", "CompleteAccessLevelEntries.ReaderId" }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$project",
                            new BsonDocument
                            {
                                { "GivenName", 1 }, { "Surname", 1 }, { "CommonName", 1 }, { "Addresses", 1 }, { "CardAssignments", 1 }, { "Tags", 1 },
                                { "CompleteAccessLevelEntries", 1 }, { "ObjectLinks", 1 }, { "Metadata", 1 },
                                { "AccessLevel.CommonName", 1 }, { "Reader.CommonName", 1 },
                            }
                        }
                    },
                };
            // Count mode yields one document with a Count field. It counts person and entry pairs,
            // not distinct people: a person with two matching entries adds 2. When nothing
            // matches, $count outputs no document at all.
            case BucketEnum.count:
                return new BsonDocument[]
                {
                    new BsonDocument() { { "$match", new BsonDocument() { { "_t", "Person" } } } },
                    new BsonDocument
                    {
                        { "$match", ReportPerams.SpanScope !=  true ? new BsonDocument()
                            {
                                { "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) }
                            } : new BsonDocument()
                            {
                                { "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) }
                            } }
                    },
                    new BsonDocument("$unwind", "$ObjectLinks"),
                    new BsonDocument() { { "$match", new BsonDocument("ObjectLinks.Relation", "AccessLevel") } },
                    new BsonDocument()
                    {
                        {
                            "$keepLookup",
                            new BsonDocument { { "as", "AccessLevel" }, { "localField", "ObjectLinks.LinkedObjectId" } }
                        }
                    },
                    new BsonDocument("$addFields",
                        new BsonDocument
                        {
                            {
                                "CompleteAccessLevelEntries",
                                new BsonDocument
                                {
                                    {
                                        "$setUnion",
                                        new BsonArray()
                                        {
                                            "$AccessLevel.AccessLevelEntries",
                                            "$AccessLevel.ElevatorAccessLevelEntries"
                                        }
                                    }
                                }
                            }
                        }),
                    new BsonDocument("$unwind", "$CompleteAccessLevelEntries"),
                    new BsonDocument
                    {
                        {
                            "$match",
                            new BsonDocument
                            {
                                { "CompleteAccessLevelEntries.ReaderId", readers }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        {
                            "$keepLookup",
                            new BsonDocument
                            {
                                { "as", "Reader" }, { "localField", "CompleteAccessLevelEntries.ReaderId" }
                            }
                        }
                    },
                    new BsonDocument
                    {
                        { "$count", "Count" }
                    }
                };
        }

        // Reached for any BucketEnum value other than the three handled above.
        return null;
    }

    /// <summary>
    /// True only for a null item; ConsumeData returns null when mapping a document fails.
    /// </summary>
    protected override bool FilterItem(Object item)
    {
        return item == null;
    }

    protected override bool FilterExport(BsonDocument[] item)
    {
        return item == null;
    }

    /// <summary>
    /// Any exception that the inner try blocks do not catch, such as a missing Addresses,
    /// CardAssignments, Reader or AccessLevel field, drops the whole row by returning null.
    /// </summary>
    protected override object ConsumeData(BsonDocument item)
    {
        try
        {
            // The cast throws when HidePersonDetails is not a bool, and the outer catch then
            // returns null.
            bool hidePeople = (bool)ReportPerams.HidePersonDetails;
            string cardCount = string.Empty;
            try
            {
                // Looks up the custom-form value. Any failure inside this block only blanks
                // cardCount and logs the exception, so the row itself is still produced.
                if (ReportPerams.CustomFormSelected)
                {
                    // The metadata entry is chosen by matching Application to AplicationName. If
                    // two entries share that application, SingleOrDefault throws, and the inner
                    // catch leaves cardCount empty.
                    var metaData = ReportPerams.CustomFormSelected && item["Metadata"].AsBsonArray.Any(a => a["Application"] == ReportPerams.AplicationName)
                        ? item["Metadata"].AsBsonArray.SingleOrDefault(y => y?["Application"] == ReportPerams.AplicationName)
                        : null;
                    if (metaData != null)
                    {
                        // The entry's Values are rendered as JSON text and deserialized into a
                        // dictionary. DateTime values are shifted to local time, so a date
                        // property ends up in cardCount as local-time text.
                        var fields = BsonSerializer.Deserialize<System.Dynamic.ExpandoObject>(metaData["Values"].ToString()).ToDictionary(x => x.Key, y =>
                        {
                            if (y.Value is DateTime)
                            {
                                return ((DateTime)y.Value).ToLocalTime();
                            }
                            return y.Value;
                        });

                        object cards = null;
                        // When the form has no property under this name, cardCount stays empty.
                        if (fields.TryGetValue(ReportPerams.CustomFormProperty, out cards))
                        {
                            cardCount = cards.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cardCount = "";
                Console.WriteLine(ex);
            }

            // The row is an expando so that a column whose name is known only at run time, the
            // custom-form property, can be added to it through its dictionary view.
            dynamic race = new System.Dynamic.ExpandoObject();
            var id = item["_id"].ToString();
            // With hidePeople set, FirstName carries the document id while the last name, email
            // and phone are blank, so rows can still be told apart without naming anyone. A
            // BsonNull name becomes an empty string.
            race.FirstName = hidePeople ? id : item["GivenName"] is BsonNull  ? "" : item["GivenName"]?.ToString();
            race.LastName = hidePeople ? "" : item["Surname"] is BsonNull ? "" : item["Surname"]?.ToString() ?? "";
            // Takes the first address whose _t array contains EmailAddress and whose Type is Work.
            // If there is no such address, FirstOrDefault yields null and the email is null.
            race.WorkEmail = hidePeople ? string.Empty : id != null
                ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work")
                    .Select(z => z["MailTo"]).FirstOrDefault()?.ToString()
                : string.Empty;

            // Same selection as the email, for Phone addresses, taking their Number.
            race.WorkPhone = hidePeople ? string.Empty : id != null
                ? item["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work")
                    .Select(z => z["Number"]).FirstOrDefault()?.ToString()
                : string.Empty;
            // Keeps only cards that are not disabled and whose ExpiresOn lies after the current
            // UTC time, and writes each number followed by "; ". For example, valid cards 100 and
            // 200 give "100; 200; ". A card without ExpiresOn makes the indexer throw, and the
            // outer catch then drops the row.
            race.Cards = string.Join(string.Empty, item["CardAssignments"].AsBsonArray.Where(c=> c["IsDisabled"] != (BsonValue)true && c["ExpiresOn"].ToUniversalTime() > DateTime.UtcNow).Select(y => y["DisplayCardNumber"].ToString()+"; "));
            race.Reader = item["Reader"]["CommonName"].ToString();
            race.AccessLevel = item["AccessLevel"]["CommonName"].ToString();
            // Null when the entry has no ScheduleCommonName.
            race.AccessLevelSchedule = (item["CompleteAccessLevelEntries"].AsBsonDocument.TryGetValue("ScheduleCommonName", out var schedule))  ? schedule.ToString():null;
            (race as IDictionary<string, object>)[ReportPerams.CustomFormProperty] = cardCount;
            try
            {
                // Each tag is followed by a space, so ["a","b"] becomes "a b ". A BsonNull Tags
                // field gives an empty string, and a missing one throws and is caught below with
                // the same result.
                race.Tags = item["Tags"] is MongoDB.Bson.BsonNull ? "" : string.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} " ));
            }
            catch (Exception)
            {
                race.Tags = "";
            }
            return race;
        }
        catch (Exception)
        {
            // Signals a failed mapping with null, which FilterItem recognises.
            return null;
        }
    }

    /// <summary>
    /// Loads the folder's CustomForm generics and deserializes each one's Values as a
    /// CustomFormModel. For the first form whose ApplicationName equals AplicationName, it converts
    /// CustomFormProperty with ConvertToNamingConvention using that form's NamingConvention. If no
    /// form matches, the property is left unchanged, and any error is only logged.
    /// </summary>
    protected override async Task LoadCustomForms()
    {
        try
        {
            var resp = await this.StreamingClient.GetGenericsAsync(Folder, "CustomForm");
            foreach (var g in resp.Select(x => x.Values))
            {
                var customForm = JsonConvert.DeserializeObject<CustomFormModel>(g);
                if(((string)ReportPerams.AplicationName) == customForm.ApplicationName)
                {
                    ReportPerams.CustomFormProperty = ConvertToNamingConvention( ReportPerams.CustomFormProperty, customForm.NamingConvention);
                    // Stopping at the first match means a later form with the same application
                    // name cannot convert the already converted property a second time.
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
