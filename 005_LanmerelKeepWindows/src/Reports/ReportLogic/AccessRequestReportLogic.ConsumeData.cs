/*
 * Turns one access-event BSON document into a flat dynamic report row, joining it with the person
 * record in peopleInInstance whose key matches the event's linked object id. When
 * HidePersonDetails is set, the person column holds the key and the email and phone columns are
 * blank. Badge, access levels and an optional custom-form value come from the person record. Any
 * exception in the outer block makes the method return null, while the custom-form and tags steps
 * have their own catches that fall back to an empty string.
 */
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Reports.ReportLogic
{
    public partial class AccessRequestReportLogic : BaseReportLogic
    {
        /// <summary>
        /// Builds and returns the object to be added to the report
        /// </summary>
        protected override object ConsumeData(MongoDB.Bson.BsonDocument item)
        {
            // Stays null and is returned as null if any step below throws.
            dynamic dynamicObject = null;
            try
            {               
                string personKey = item["ObjectLinks"]["LinkedObjectId"].ToString();
                var hidePersonDetails = ReportPerams.HidePersonDetails;
                // With no matching key, FirstOrDefault yields a default pair whose Key is null,
                // which is why the later person lookups test person.Key first.
                var person = peopleInInstance.FirstOrDefault(x => x.Key == personKey);
                var customFormResult = String.Empty;
                try
                {
                    if (ReportPerams.CustomFormSelected && person.Key != null)
                    {
                        // SingleOrDefault throws when two metadata entries share the application
                        // name, and the catch below turns that into an empty value.
                        var customForm = (ReportPerams.CustomFormSelected && person.Value["Metadata"].AsBsonArray.Any(a => a["Application"] == ReportPerams.AplicationName)) ? person.Value["Metadata"].AsBsonArray.SingleOrDefault(y => y?["Application"] == ReportPerams.AplicationName) : null;
                        if (customForm != null)
                        {
                            // The form's Values are read as an ExpandoObject and copied into a
                            // dictionary keyed by field name, so the selected property can be
                            // looked up by name.
                            var customFormValues = BsonSerializer.Deserialize<ExpandoObject>(customForm["Values"].ToString()).ToDictionary(x => x.Key, y => y.Value is DateTime ? (DateTime)y.Value : y.Value);
                            object customFormValue = null;
                            if (customFormValues.TryGetValue(ReportPerams.CustomFormProperty, out customFormValue))
                            {
                                customFormResult = customFormValue.ToString();
                            } else
                            {
                                customFormResult = "";
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A failed custom-form lookup gives a blank column rather than dropping the
                    // row.
                    customFormResult = "";                  
                }
                dynamicObject = new ExpandoObject();

                // A BsonNull common name becomes an empty string instead of the text of the null
                // value.
                dynamicObject.Person = hidePersonDetails == true ? personKey : (item["ObjectLinks"]["CommonName"] == MongoDB.Bson.BsonNull.Value ? "" : item["ObjectLinks"]["CommonName"]?.ToString());
                // Takes the first address whose "_t" array includes EmailAddress and whose Type is
                // Work, and gives null when none match.
                dynamicObject.WorkEmail = hidePersonDetails == true ? string.Empty : (person.Key != null ? person.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty);
                dynamicObject.WorkPhone = hidePersonDetails == true ? string.Empty : (person.Key != null ? person.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty);
                dynamicObject.Time = (DateTime)item["EventData"]["MessageTime"];
                // More than one BadgeType link makes SingleOrDefault throw, so the outer catch
                // returns null for the row.
                dynamicObject.Badge = person.Key != null ? (person.Value["ObjectLinks"] as MongoDB.Bson.BsonArray).SingleOrDefault(y => y["Relation"] == "BadgeType")?["CommonName"]?.ToString() : string.Empty;
                dynamicObject.Card = item["EventData"]["EncodedCardNumber"].ToString();
                // Each access level name is followed by "; ", so levels A and B give "A; B; ".
                dynamicObject.AccessLevels = person.Key != null ? string.Join(string.Empty, (person.Value["ObjectLinks"] as MongoDB.Bson.BsonArray).Where(y => y["Relation"] == "AccessLevel").Select(y => y["CommonName"].ToString() + "; ")) : string.Empty;
                // Only the first controller link is used, and an empty array gives "".
                var controller = item["Controller"].AsBsonArray.Select(z => z["LinkedObjectId"]?.ToString()).FirstOrDefault() ?? "";
                // An unknown controller id, or an event with no controller link, gives an empty zone name.
                var timeZone = ControllerTimeZones.TryGetValue(controller, out string timeZoneObject) ? timeZoneObject.ToString() : "";
                dynamicObject.ControllerTimeZone = GetControllerTimeZoneAsync(timeZone);
                // An event without a Reader field gets an empty reader.
                dynamicObject.Reader = item["EventData"].AsBsonDocument.GetValue("Reader", "").ToString();
                dynamicObject.Event = item["MessageLong"].ToString();
                ((IDictionary<String, Object>)dynamicObject)[ReportPerams.CustomFormProperty] = customFormResult;
                try
                {
                    // Each tag is followed by a space, so tags x and y give "x y ".
                    dynamicObject.Tags = item["Tags"] is MongoDB.Bson.BsonNull ? "" : String.Concat(item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception)
                {
                    dynamicObject.Tags = "";
                }
            }
            catch (Exception)
            {
                // The method returns null instead of a partly filled row.
                dynamicObject = null;
            }
            return dynamicObject;
        }

    }
}
