/*
 * Turns stored person documents into flat report rows. GetQuery builds a MongoDB aggregation
 * pipeline that keeps documents whose discriminator is Person within the folder's scope, then
 * lists them with a fixed projection, groups them into automatic CommonName buckets, or counts
 * them. ConsumeData maps each resulting document to a dynamic row, reading options from
 * ReportPerams, whose property names match the object CreatePersonReportPerams builds.
 * LoadCustomForms can rewrite ReportPerams.CustomFormProperty into a form's naming convention, and
 * ConsumeData looks up that rewritten name in the person's metadata values.
 */
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson.Serialization;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Reports.ReportLogic
{
    public class PersonReportLogic : BaseReportLogic
    {

        public PersonReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient,false,5000)
        {
            // Collection and Folder are set after the base constructor runs; GetQuery reads
            // Folder's object links to choose the scope filter.
            Collection = collection;
            Folder = folder;
        }


        /// <summary>
        /// Builds the dynamic options object whose property names (SpanScope, HidePersonDetails,
        /// CustomFormSelected, CustomFormProperty, AplicationName) are the ones the other methods
        /// read from ReportPerams.
        /// </summary>
        public dynamic CreatePersonReportPerams(bool hidePersonDetails , bool spanscope, bool customFormSelected, string start = null, string end = null, string customFormProperty = null, string aplicationName = null)
        {
            dynamic returnObj = new ExpandoObject();

            returnObj.SpanScope = spanscope;
            returnObj.Start = start;
            returnObj.End = end;
            returnObj.CustomFormSelected = customFormSelected;
            // Null property and application names become empty strings, while Start and End keep
            // null when omitted.
            returnObj.CustomFormProperty = customFormProperty ?? string.Empty;
            returnObj.AplicationName = aplicationName ?? string.Empty;
            returnObj.HidePersonDetails = hidePersonDetails;

            return returnObj;
        }

        /// <summary>
        /// Every mode shares the same first two stages: a match on the Person discriminator, then a
        /// scope match. With SpanScope true, it matches InstanceScopeId against the folder's
        /// "InstanceScope" link; otherwise it matches ResourceInstanceId against its "InInstance"
        /// link. SingleOrDefault throws on duplicate links, a missing link throws on
        /// LinkedObjectKey, and the key must parse as an ObjectId.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            switch (mode)
            {
                // $bucketAuto splits the projected people into the requested number of CommonName
                // ranges holding roughly equal counts; each output has an _id with min and max and
                // a count field.
                case BucketEnum.Bucket:
                    return new[]
                   {
                        new BsonDocument {{ "$match",new BsonDocument { { "_t" , "Person"} } }},
                        ReportPerams.SpanScope ? new BsonDocument { { "$match", new BsonDocument{{ "InstanceScopeId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } }  }} :
                        new BsonDocument { { "$match", new BsonDocument{{ "ResourceInstanceId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) } } } } 
                        ,new BsonDocument
                     {
                         {
                             "$project" ,
                             new BsonDocument
                             {
                                 {"GivenName", 1},
                                 {"Surname", 1},
                                 {"CommonName", 1},
                                 {"Addresses", 1},
                                 {"Metadata", 1},
                                 {"Tags", 1}
                             }
                         }
                     } ,
                        new BsonDocument
                        {
                            {
                                "$bucketAuto",
                                new BsonDocument
                                {
                                    {"groupBy", "$CommonName"},
                                    {"buckets", buckets},
                                    {
                                        "output",
                                        new BsonDocument
                                        {
                                            {"count", new BsonDocument {{"$sum", 1}}}
                                        }
                                    }
                                }
                            }
                        }
                    };

                // Returns the projected person documents themselves; _id stays in the output
                // because $project keeps it unless it is excluded, and ConsumeData relies on it
                // when details are hidden.
                case BucketEnum.normal:
                    return new[]
                    {
                        new BsonDocument {{ "$match",new BsonDocument { { "_t" , "Person"} } }},
                        ReportPerams.SpanScope ? new BsonDocument { { "$match", new BsonDocument{{ "InstanceScopeId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } }  }} :
                        new BsonDocument { { "$match", new BsonDocument{{ "ResourceInstanceId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) } } } } 
                        ,
                        new BsonDocument
                     {
                         {
                             "$project" ,
                             new BsonDocument
                             {
                                 {"GivenName", 1},
                                 {"Surname", 1},
                                 {"CommonName", 1},
                                 {"Addresses", 1},
                                 {"Metadata", 1},
                                 {"Tags", 1}
                             }
                         }
                     } 
                    };

                // $count yields a single document such as { Count: 42 }, and no document at all
                // when nothing matches.
                case BucketEnum.count:
                    return new[]
                    {
                        new BsonDocument {{ "$match",new BsonDocument { { "_t" , "Person"} } }},
                        ReportPerams.SpanScope ? new BsonDocument { { "$match", new BsonDocument{{ "InstanceScopeId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope").LinkedObjectKey)) } }  }} :
                        new BsonDocument { { "$match", new BsonDocument{{ "ResourceInstanceId",new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance").LinkedObjectKey)) } } } } 
                        ,
                        new BsonDocument { { "$count" , "Count" } }
                    };
                // Any other mode produces no pipeline.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reports true for a null row, which is what ConsumeData returns when building a row
        /// fails.
        /// </summary>
        protected override bool FilterItem(object item)
        {
            return item == null;
        }

        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        /// <summary>
        /// Any exception outside the two inner try blocks, such as a missing GivenName, Surname,
        /// CommonName or Addresses field (the BsonDocument indexer throws on absent names), or an
        /// address _t that is not an array, makes the whole row null.
        /// </summary>
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {
                bool isDetailsHidden = ReportPerams.HidePersonDetails ? true : false;
                string customFormPropertyValue = string.Empty;

                // Custom form failures are isolated so they blank only the custom column; for
                // example, two Metadata entries for the same application make SingleOrDefault
                // throw, and the value becomes "".
                try
                {
                    if (ReportPerams.CustomFormSelected)
                    {
                        dynamic val = ReportPerams.CustomFormSelected;

                        // Picks the Metadata entry whose Application equals the configured
                        // application name; with no such entry, customForm is null and the column
                        // stays empty.
                        BsonValue customForm = val && item["Metadata"].AsBsonArray.Any(a => a["Application"] == ReportPerams.AplicationName)
                            ? item["Metadata"].AsBsonArray
                                .SingleOrDefault(y => y?["Application"] == ReportPerams.AplicationName)
                            : null;

                        if (customForm != null)
                        {
                            // Values is re-parsed into a dictionary, and DateTime values are
                            // shifted to local time before being stringified below.
                            Dictionary<string, dynamic> t = BsonSerializer
                                .Deserialize<System.Dynamic.ExpandoObject>(customForm["Values"].ToString()).ToDictionary(
                                    x => x.Key,
                                    y => y.Value is DateTime ? ((DateTime)y.Value).ToLocalTime() : y.Value
                                );

                            customFormPropertyValue = t.TryGetValue(ReportPerams.CustomFormProperty, out object value)
                                ? value.ToString()
                                : "";
                        }
                    }
                }
                catch (Exception)
                {
                    customFormPropertyValue = "";

                }

                dynamic returnItem = new ExpandoObject();

                // Hidden details blank every personal column, and a BsonNull name becomes ""
                // rather than the text of a BSON null.
                returnItem.FirstName = isDetailsHidden ? "" : item["GivenName"] is BsonNull ? "" : item["GivenName"]?.ToString();
                returnItem.LastName = isDetailsHidden ? "" : item["Surname"] is BsonNull ? "" : item["Surname"]?.ToString() ?? "";
                // With details hidden, the row is identified by the document _id instead of
                // CommonName.
                returnItem.Person = isDetailsHidden ? item["_id"].ToString() :  item["CommonName"].ToString();
                // An address matches when its _t array lists the wanted type name and its Type
                // field equals the wanted kind; when there is no match, FirstOrDefault gives null
                // and the column is null.
                returnItem.WorkEmail = isDetailsHidden ? "" : item["Addresses"].AsBsonArray
                    .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString();
                returnItem.HomePhone = isDetailsHidden ? "" : item["Addresses"].AsBsonArray
                    .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Home").Select(z => z["Number"]).FirstOrDefault()?.ToString();
                returnItem.WorkPhone = isDetailsHidden ? "" : item["Addresses"].AsBsonArray
                    .Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString();
                returnItem.HomeStreet = isDetailsHidden ? "" : AddressString("Home", item);//Home
                returnItem.WorkStreet = isDetailsHidden ? "" : AddressString("Work", item);
                (returnItem as IDictionary<string, object>)[ReportPerams.CustomFormProperty] = customFormPropertyValue;
                // Tags are joined with a trailing space after each one, so ["a","b"] becomes "a b
                // "; a failure here blanks only Tags.
                try
                {
                    returnItem.Tags = item["Tags"] is BsonNull ? "" : string.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception)
                {
                    returnItem.Tags = "";
                }

                return returnItem;
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Stops at the first custom form whose ApplicationName matches; ConsumeData looks up the
        /// converted property name only if this conversion has run before rows are consumed. Errors
        /// are printed and swallowed, leaving the property name unchanged.
        /// </summary>
        protected override async Task LoadCustomForms()
        {
            try
            {
                // Each generic item's Values string holds the JSON of one CustomFormModel.
                IEnumerable<GenericInfo> customFormTemp = await StreamingClient.GetGenericsAsync(Folder, "CustomForm");

                foreach (string cf in from genericInfo in customFormTemp select genericInfo.Values)
                {

                    CustomFormModel t = JsonConvert.DeserializeObject<CustomFormModel>(cf);

                    if (t.ApplicationName == ReportPerams.AplicationName)
                    {
                        ReportPerams.CustomFormProperty =
                            this.ConvertToNamingConvention(ReportPerams.CustomFormProperty, t.NamingConvention);

                        return;
                    }
                }

                return;
            }catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Formats the first MailingAddress of the given Type as
        /// Street/City/Province/PostalCode/Country, with BsonNull parts left empty. For example, "1
        /// Main", "Town", null, "A1", "CA" gives "1 Main/Town//A1/CA". It returns null when no
        /// address matches, and a missing field throws up to ConsumeData.
        /// </summary>
        protected string AddressString(string AddressType, BsonDocument doc)
        {
            return doc["Addresses"].AsBsonArray
                ?.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "MailingAddress") && y["Type"] == AddressType)
                .Select(x =>
                    $"{(x["Street"] is BsonNull ? "" : x["Street"])}/" +
                    $"{(x["City"] is BsonNull ? "" : x["City"])}/" +
                    $"{(x["Province"] is BsonNull ? "" : x["Province"])}/" +
                    $"{(x["PostalCode"] is BsonNull ? "" : x["PostalCode"])}/" +
                    $"{(x["Country"] is BsonNull ? "" : x["Country"])}"
                ).FirstOrDefault();
            
        }
    }
}
