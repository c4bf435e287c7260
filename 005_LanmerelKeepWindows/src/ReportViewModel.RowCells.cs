/*
 * Fills one report row, a string-keyed cell dictionary, from one object of the report's source
 * data. Each block tests the object against one type and adds a cell only for the column keys
 * present in AssignedColumns. The blocks also read view-model state: ReportFilterViewModel,
 * People, Events, Days, EngageGateways, ReportType and AssociatedType. The IsSpecialCaptionSet
 * flag lets the first row that qualifies rewrite Caption once for the whole report. Person rows
 * can also get time-tracking cells from Events: lists of events per weekday, in/out spans, or one
 * day's rounded clock-in, clock-out and paid total.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.Windows.Properties;
    using MongoDB.Bson.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Bson;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
        /// <summary>
        /// Adds this object's cells to data, which the caller owns and may have seeded with a
        /// "Date" cell. Cells go in through IDictionary.Add, which throws if the key is already
        /// there. So a column key must be filled at most once per row. The type tests are separate
        /// ifs, so more than one block runs only when the object passes more than one test.
        /// AssignedColumns is scanned once per candidate column, and column order plays no part
        /// here.
        /// </summary>
        private void AddReportData(object keepObject, IDictionary<string, object> data)
        {
            // An access level entry already carries the display names of its reader and schedule,
            // so both cells come straight from the entry without any lookup.
            if (keepObject is AccessLevelEntryItem accessLevelEntry)
            {
                if (this.AssignedColumns.Any(x => x.Key == "Reader"))
                {
                    data.Add("Reader", accessLevelEntry.ReaderCommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Schedule"))
                {
                    data.Add("Schedule", accessLevelEntry.ScheduleCommonName);
                }
            }

            // Access level rows may first retitle the report, then add their columns, several of
            // which depend on the reader chosen in the report filter.
            if (keepObject is AccessLevelInfo accessLevel)
            {
                // IsSpecialCaptionSet is shared across every call for the report. After any
                // caption branch sets it, later rows leave Caption alone. The caption therefore
                // reflects the first qualifying row. If more than one report flag is true, the
                // earliest branch wins.
                if (this.IsAccesslevelsForReaderReport && !this.IsSpecialCaptionSet)
                {
                    this.IsSpecialCaptionSet = true;
                    // The word "Reader" in the report name is replaced by the filtered reader's
                    // name, or removed when the filter holds no Dorvevia reader.
                    this.Caption = this.CommonName.Replace("Reader", this.ReportFilterViewModel.Reader.Item is DorveviaReaderInfo dorveviaReaderInfo ? dorveviaReaderInfo.CommonName : "");
                }

                if (this.IsPeopleForAccessLevelReport && !this.IsSpecialCaptionSet)
                {
                    this.IsSpecialCaptionSet = true;
                    // For example, a CommonName of "People for Access Level" on a level named
                    // "Lobby" gives the caption "People for Lobby"; a null level name removes the
                    // phrase.
                    this.Caption = this.CommonName.Replace("Access Level", accessLevel.CommonName ?? "");
                }

                if (this.IsAccessRightsForAccessLevelReport && !this.IsSpecialCaptionSet)
                {
                    this.IsSpecialCaptionSet = true;
                    this.Caption = this.CommonName.Replace("Access Level", accessLevel.CommonName ?? "");
                }

                // The access level's own name, which may be null.
                if (this.AssignedColumns.Any(x => x.Key == "AccessLevel"))
                {
                    data.Add("AccessLevel", accessLevel.CommonName);
                }

                // Here the Reader cell shows the filter's reader rather than anything stored on
                // the access level. The cell is left out when AssociatedType is
                // "AccessLevelEntries", and an empty string is used when the filter's item is not
                // a DorveviaReaderInfo.
                if (this.AssignedColumns.Any(x => x.Key == "Reader") && this.AssociatedType != "AccessLevelEntries")
                {
                    data.Add("Reader", this.ReportFilterViewModel.Reader.Item is DorveviaReaderInfo dorveviaReaderInfo ? dorveviaReaderInfo.CommonName : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Schedule"))
                {
                    // The schedule is that of the entry for the filtered reader; SingleOrDefault throws
                    // if more than one entry names that reader.
                    data.Add("Schedule", accessLevel.AccessLevelEntries.SingleOrDefault(y => y.ReaderId == this.ReportFilterViewModel.ReaderKey)?.ScheduleCommonName ?? "");
                }

                // This column is skipped for reports whose ReportType is "AccessLevel", even when
                // it is assigned.
                if (this.AssignedColumns.Any(x => x.Key == "ElevatorAccessLevel") && this.ReportType != "AccessLevel")
                {
                    // The elevator access level is that of the elevator entry for the filtered reader;
                    // SingleOrDefault throws if more than one elevator entry names that reader.
                    data.Add("ElevatorAccessLevel", accessLevel.ElevatorAccessLevelEntries.SingleOrDefault(x => x.ReaderId == this.ReportFilterViewModel.ReaderKey)?.ElevatorAccessLevelCommonName ?? "");
                }

                // StartsOn and EndsOn are nullable. The null-conditional call leaves the cell null
                // when no date is set and otherwise converts it to local time.
                if (this.AssignedColumns.Any(x => x.Key == "StartsOn"))
                {
                    data.Add("StartsOn", accessLevel.StartsOn?.ToLocalTime());
                }

                if (this.AssignedColumns.Any(x => x.Key == "EndsOn"))
                {
                    data.Add("EndsOn", accessLevel.EndsOn?.ToLocalTime());
                }
            }

            // Card assignment rows: dates go out as local time, and the last-use columns are added
            // only when LastUsedEvents is on.
            if (keepObject is CardAssignmentInfo cardAssignment)
            {
                // The cell holds the negation of IsDisabled, so true means the card is not
                // disabled. For example, IsDisabled false gives a cell value of true.
                if (this.AssignedColumns.Any(x => x.Key == "IsDisabled"))
                {
                    data.Add("IsDisabled", !cardAssignment.IsDisabled);
                }

                if (this.AssignedColumns.Any(x => x.Key == "ActiveOn"))
                {
                    data.Add("ActiveOn", cardAssignment.ActiveOn.ToLocalTime());
                }

                if (this.AssignedColumns.Any(x => x.Key == "DisplayedCardNumber"))
                {
                    data.Add("DisplayedCardNumber", cardAssignment.DisplayCardNumber);
                }

                if (this.AssignedColumns.Any(x => x.Key == "EncodedCardNumber"))
                {
                    data.Add("EncodedCardNumber", cardAssignment.EncodedCardNumber);
                }

                if (this.AssignedColumns.Any(x => x.Key == "ExpiresOn"))
                {
                    data.Add("ExpiresOn", cardAssignment.ExpiresOn.ToLocalTime());
                }

                // Whole days from the current UTC time to ExpiresOn. TimeSpan.Days truncates
                // toward zero, so 36 hours ahead gives 1 and 36 hours past gives -1.
                if (this.AssignedColumns.Any(x => x.Key == "ExpiresOnDays"))
                {
                    data.Add("ExpiresOnDays", cardAssignment.ExpiresOn.Subtract(DateTime.UtcNow).Days);
                }

                if (this.AssignedColumns.Any(x => x.Key == "ManagerLevel"))
                {
                    data.Add("ManagerLevel", cardAssignment.ManagerLevel);
                }

                // The last-use columns depend on LastUsedEvents as well as AssignedColumns, so an
                // assigned LastEvent column gets no cell while the flag is off.
                if (this.LastUsedEvents)
                {
                    var cardHref = Regex.Match(cardAssignment.Href, @"people\/(.*?)\/").Groups[1].Value;
                    // LastUsed is null when the card has no recorded use. Every cell below falls
                    // back to an empty string, a text marker or ActiveOn in that case.
                    var lastUsed = cardAssignment.LastUsed;

                    if (this.AssignedColumns.Any(x => x.Key == "LastEvent"))
                    {
                        data.Add("LastEvent", lastUsed?.MessageShort ?? "");
                    }

                    if (this.AssignedColumns.Any(x => x.Key == "Reader"))
                    {
                        data.Add("Reader", lastUsed?.Reader ?? "");
                    }

                    if (this.AssignedColumns.Any(x => x.Key == "LastUsed"))
                    {
                        // The cell is text, not a DateTime: either the marker or the local time
                        // formatted by DateTime.ToString with the current culture.
                        data.Add("LastUsed", lastUsed == null ? "Never/Untracked" : lastUsed.LastUsedOn.ToLocalTime().ToString());
                    }

                    if (this.AssignedColumns.Any(x => x.Key == "LastUsedDays"))
                    {
                        // Counts days since the last use or, when there is none, days since
                        // ActiveOn. A card activated 10 days ago and never used gives 10.
                        data.Add("LastUsedDays", lastUsed == null ? (DateTime.UtcNow - cardAssignment.ActiveOn).Days : (DateTime.UtcNow - lastUsed.LastUsedOn).Days);
                    }
                }
            }

            // Elevator access level entries supply the reader name and the elevator access level
            // name straight from the entry.
            if (keepObject is AccessLevelElevatorEntryItem elevatorAccessLevelEntry)
            {
                if (this.AssignedColumns.Any(x => x.Key == "Reader"))
                {
                    data.Add("Reader", elevatorAccessLevelEntry.ReaderCommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "ElevatorAccessLevel"))
                {
                    data.Add("ElevatorAccessLevel", elevatorAccessLevelEntry.ElevatorAccessLevelCommonName);
                }
            }

            // Event rows read most of their cells from the event's stored payload rather than from
            // typed properties. Payload values go into the row as they are, so the cell types may
            // vary from one event to the next.
            if (keepObject is EventMessageData rawEngageEvent)
            {
                // The payload is read as a string-keyed dictionary, so each optional field is
                // guarded with ContainsKey. Nested objects such as AfterData and User are cast the
                // same way.
                IDictionary<string, object> payload = ObjectPersistence.BsonBase64To<ExpandoObject>(rawEngageEvent.EventDataBsonBase64);
                // The person key is the path segment after "people/" up to the next slash in
                // AfterData.Href. For example, ".../people/p42/cards/..." yields "p42". It is null
                // when AfterData or Href is missing or null, and it is an empty string when Href
                // has no "people/" segment.
                var personKey = payload.ContainsKey("AfterData") && ((IDictionary<string, object>)payload["AfterData"])?.ContainsKey("Href") == true && ((IDictionary<string, object>)payload["AfterData"])["Href"] != null ? Regex.Match((string)((IDictionary<string, object>)payload["AfterData"])["Href"], @"people\/(.*?)\/").Groups[1].Value : null;

                if (this.AssignedColumns.Any(x => x.Key == "AccessLevels"))
                {
                    // The person is looked up in People by key, and the names of their AccessLevel
                    // links are joined with ", ". The cell is empty when People is null or holds
                    // no such key, and Single throws if two people share the key.
                    data.Add("AccessLevels", this.People?.Any(x => x.Key == personKey) == true ? string.Join(", ", this.People.Single(x => x.Key == personKey)?.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => x.CommonName)) : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Acknowledged"))
                {
                    // The checks run in order: Closed if any acknowledgement closed the event,
                    // else Acknowledged if any comment equals the localized Alarm_viewed text,
                    // else Active if the event still requires acknowledgement, else null.
                    data.Add("Acknowledged", rawEngageEvent.AlarmAcknowledgements?.Any(x => x.CloseEvent) == true ? Resources.Closed : (rawEngageEvent.AlarmAcknowledgements?.Any(x => x.Comment == Resources.Alarm_viewed) == true ? Resources.Acknowledged : (rawEngageEvent.RequiresAcknowledgement ? Resources.Active : null)));
                }

                if (this.AssignedColumns.Any(x => x.Key == "Action"))
                {
                    // The raw payload value goes into the cell, and an empty string is used when
                    // the payload has no Action.
                    data.Add("Action", payload.ContainsKey("Action") ? payload["Action"] : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "ActiveOn"))
                {
                    // ActiveOn is taken from the AfterData snapshot as stored. It is not converted
                    // to local time, and it is an empty string when absent.
                    data.Add("ActiveOn", payload.ContainsKey("AfterData") && ((IDictionary<string, object>)payload["AfterData"])?.ContainsKey("ActiveOn") == true ? ((IDictionary<string, object>)payload["AfterData"])["ActiveOn"] : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "BadgeType"))
                {
                    // The badge type comes from the matching person in People. SingleOrDefault
                    // throws if People has two entries with the key or the person has two
                    // BadgeType links.
                    data.Add("BadgeType", this.People?.SingleOrDefault(x => x.Key == personKey) is PersonInfo eventPerson ? eventPerson.ObjectLinks.SingleOrDefault(x => x.Relation == "BadgeType")?.CommonName ?? "" : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Controller"))
                {
                    data.Add("Controller", payload.ContainsKey("Controller") ? payload["Controller"] : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "DisplayedCardNumber"))
                {
                    // The top-level DisplayedCardNumber is preferred. Otherwise AfterData's
                    // DisplayCardNumber is used, note the different key name, and otherwise an
                    // empty string. The conditional operators group from the right, so the three
                    // choices are tried in that order.
                    data.Add("DisplayedCardNumber", payload.ContainsKey("DisplayedCardNumber") ? payload["DisplayedCardNumber"] : payload.ContainsKey("AfterData") && ((IDictionary<string, object>)payload["AfterData"])?.ContainsKey("DisplayCardNumber") == true ? ((IDictionary<string, object>)payload["AfterData"])["DisplayCardNumber"] : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "EncodedCardNumber"))
                {
                    // The same fallback order as the displayed number, with the key
                    // EncodedCardNumber at both levels.
                    data.Add("EncodedCardNumber", payload.ContainsKey("EncodedCardNumber") ? payload["EncodedCardNumber"] : payload.ContainsKey("AfterData") && ((IDictionary<string, object>)payload["AfterData"])?.ContainsKey("EncodedCardNumber") == true ? ((IDictionary<string, object>)payload["AfterData"])["EncodedCardNumber"] : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "MessageShort"))
                {
                    data.Add("MessageShort", rawEngageEvent.MessageShort);
                }
                
                if (this.AssignedColumns.Any(x => x.Key == "MessageLong"))
                {
                    data.Add("MessageLong", rawEngageEvent.MessageLong);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Note"))
                {
                    // The note from the AfterData snapshot, or an empty string when AfterData or
                    // its Note key is missing.
                    data.Add("Note", payload.ContainsKey("AfterData") && ((IDictionary<string, object>)payload["AfterData"])?.ContainsKey("Note") == true ? ((IDictionary<string, object>)payload["AfterData"])["Note"] : "");
                }
                
                if (this.AssignedColumns.Any(x => x.Key == "OccurredOn"))
                {
                    // OccurredOn is converted to local time so it matches the local-date grouping
                    // used for person rows.
                    data.Add("OccurredOn", rawEngageEvent.OccurredOn.ToLocalTime());
                }
                
                if (this.AssignedColumns.Any(x => x.Key == "Person"))
                {
                    // The payload's Person value is preferred. Otherwise the name of the person
                    // found in People through the Href key is used, and otherwise an empty string.
                    data.Add("Person", payload.ContainsKey("Person") ? payload["Person"] : this.People?.SingleOrDefault(x => x.Key == personKey)?.CommonName ?? "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Priority"))
                {
                    data.Add("Priority", rawEngageEvent.Priority);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Types"))
                {
                    // Each element of the Types array is cast to string and joined, so ["Access",
                    // "Door"] becomes "Access, Door". A non-string element makes the cast throw.
                    data.Add("Types", payload.ContainsKey("Types") ? string.Join(", ", ((IEnumerable<object>)payload["Types"]).Select(x => (string)x)) : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Reader"))
                {
                    data.Add("Reader", payload.ContainsKey("Reader") ? payload["Reader"] : "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "User"))
                {
                    // If User is an object with a CommonName, that name is used. If User is any
                    // other value, it is used as it is, and a missing User gives an empty string.
                    data.Add("User", payload.ContainsKey("User") && (payload["User"] as IDictionary<string, object>)?.ContainsKey("CommonName") == true ? ((IDictionary<string, object>)payload["User"])["CommonName"] : payload.ContainsKey("User") ? payload["User"] : "");
                }
            }

            // Input rows show stored enum numbers as display names and the downstream link's name.
            if (keepObject is DorveviaInputInfo input)
            {
                if (this.AssignedColumns.Any(x => x.Key == "SioIndex"))
                {
                    data.Add("SioIndex", input.SioIndex);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Behaviour"))
                {
                    // The stored number is cast to the Behaviour enum and shown through
                    // GetDisplayName rather than as a raw integer.
                    data.Add("Behaviour", ((Behaviour)input.Behaviour).GetDisplayName());
                }

                if (this.AssignedColumns.Any(x => x.Key == "Debounce"))
                {
                    data.Add("Debounce", input.Debounce);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Downstream"))
                {
                    // The name of the single Downstream link, or null when there is none.
                    // SingleOrDefault throws if the input has two Downstream links.
                    data.Add("Downstream", input.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream")?.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "EntryDelay"))
                {
                    data.Add("EntryDelay", input.EntryDelay);
                }

                if (this.AssignedColumns.Any(x => x.Key == "ExitDelay"))
                {
                    data.Add("ExitDelay", input.ExitDelay);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Input"))
                {
                    data.Add("Input", input.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "LatchMode"))
                {
                    data.Add("LatchMode", ((LatchMode)input.LatchMode).GetDisplayName());
                }
            }

            // Output rows mirror input rows: the name, SioIndex, ActivationTime and the single
            // Downstream link's name.
            if (keepObject is DorveviaOutputInfo output)
            {
                if (this.AssignedColumns.Any(x => x.Key == "Output"))
                {
                    data.Add("Output", output.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "SioIndex"))
                {
                    data.Add("SioIndex", output.SioIndex);
                }

                if (this.AssignedColumns.Any(x => x.Key == "ActivationTime"))
                {
                    data.Add("ActivationTime", output.ActivationTime);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Downstream"))
                {
                    data.Add("Downstream", output.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream")?.CommonName);
                }
            }

            // Person rows are skipped entirely when ReportType is "Events", so an events report
            // never takes the person cells or time-tracking cells from this block.
            if (keepObject is PersonInfo person && this.ReportType != "Events")
            {
                if (this.IsAccessRightsForPersonReport && !this.IsSpecialCaptionSet)
                {
                    this.IsSpecialCaptionSet = true;
                    // Every "Person" in the report name is replaced by this person's name, once
                    // per report.
                    this.Caption = this.CommonName.Replace("Person", person.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Person"))
                {
                    data.Add("Person", person.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "GivenName"))
                {
                    data.Add("GivenName", person.GivenName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Surname"))
                {
                    data.Add("Surname", person.Surname);
                }

                if (this.AssignedColumns.Any(x => x.Key == "BadgeType"))
                {
                    // Joining a single string makes a missing BadgeType link give an empty cell
                    // instead of null.
                    data.Add("BadgeType", string.Join(", ", person.ObjectLinks.SingleOrDefault(x => x.Relation == "BadgeType")?.CommonName));
                }

                if (this.AssignedColumns.Any(x => x.Key == "AccessLevels"))
                {
                    // All AccessLevel links are joined with ", "; a person with none gets an empty
                    // string.
                    data.Add("AccessLevels", string.Join(", ", person.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => x.CommonName)));
                }

                if (this.AssignedColumns.Any(x => x.Key == "Cards"))
                {
                    // One entry per card assignment in the order of CardAssignments, joined with
                    // ", ".
                    data.Add("Cards", string.Join(", ", person.CardAssignments.Select(x => x.DisplayCardNumber)));
                }

                if (this.AssignedColumns.Any(x => x.Key == "EncodedCards"))
                {
                    data.Add("EncodedCards", string.Join(", ", person.CardAssignments.Select(x => x.EncodedCardNumber)));
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkEmail"))
                {
                    // Addresses mixes several address types, so OfType keeps one kind and
                    // FirstOrDefault takes the first with the wanted Type. The cell is null when
                    // there is no match.
                    data.Add("WorkEmail", person.Addresses.OfType<EmailAddressInfo>().FirstOrDefault(x => x.Type == "Work")?.MailTo);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomeEmail"))
                {
                    data.Add("HomeEmail", person.Addresses.OfType<EmailAddressInfo>().FirstOrDefault(x => x.Type == "Home")?.MailTo);
                }

                if (this.AssignedColumns.Any(x => x.Key == "MobilePhone"))
                {
                    data.Add("MobilePhone", person.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == "Mobile")?.Number);
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkPhone"))
                {
                    data.Add("WorkPhone", person.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == "Work")?.Number);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomePhone"))
                {
                    data.Add("HomePhone", person.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == "Home")?.Number);
                }

                // Each mailing-address column repeats its own lookup, so every Work cell reads the
                // first mailing address of Type "Work".
                if (this.AssignedColumns.Any(x => x.Key == "WorkStreet"))
                {
                    data.Add("WorkStreet", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Work")?.Street);
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkCity"))
                {
                    data.Add("WorkCity", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Work")?.City);
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkProvince"))
                {
                    data.Add("WorkProvince", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Work")?.Province);
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkCountry"))
                {
                    data.Add("WorkCountry", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Work")?.Country);
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkPostalCode"))
                {
                    data.Add("WorkPostalCode", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Work")?.PostalCode);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomeStreet"))
                {
                    data.Add("HomeStreet", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Home")?.Street);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomeCity"))
                {
                    data.Add("HomeCity", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Home")?.City);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomeProvince"))
                {
                    data.Add("HomeProvince", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Home")?.Province);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomeCountry"))
                {
                    data.Add("HomeCountry", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Home")?.Country);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomePostalCode"))
                {
                    data.Add("HomePostalCode", person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == "Home")?.PostalCode);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Area"))
                {
                    data.Add("Area", person.ObjectLinks.SingleOrDefault(x => x.Relation == "InArea")?.CommonName);
                }

                // Events holds event wrappers whose EventData dictionary carries Href, Reader and
                // card fields. Arrival columns are added only when Events is loaded.
                if (this.Events != null)
                {
                    // Candidates are events whose Href names this person, in OccurredOn order. The
                    // final condition picks which of them becomes the arrival event, and the
                    // result may be null.
                    var arrivalReaderEvent = this.Events.Where(x => x.EventData.ContainsKey("Href") && x.EventData["Href"] != null && Regex.Match((string)x.EventData["Href"], @"people\/(.*?)\/").Groups[1].Value == person.Key).OrderBy(x => x.Event.OccurredOn).FirstOrDefault(t => this.AssignedColumns.Any(x => person.ObjectLinks.Any(y => y.LinkedObjectKey == x.Key)));
                    
                    if (this.AssignedColumns.Any(x => x.Key == "ArrivalTime"))
                    {
                        // With no arrival event the cell reads "Never". Otherwise it holds the
                        // local time as culture-formatted text.
                        data.Add("ArrivalTime", arrivalReaderEvent == null ? "Never" : arrivalReaderEvent.Event.OccurredOn.ToLocalTime().ToString());
                    }

                    if (this.AssignedColumns.Any(x => x.Key == "ArrivalReader"))
                    {
                        // The arrival event's Reader and EncodedCardNumber values come from its
                        // EventData, and an empty string is used when there is no event or no key.
                        data.Add("ArrivalReader", arrivalReaderEvent?.EventData.ContainsKey("Reader") == true ? arrivalReaderEvent.EventData["Reader"] : "");
                    }

                    if (this.AssignedColumns.Any(x => x.Key == "CardUsed"))
                    {
                        data.Add("CardUsed", arrivalReaderEvent?.EventData.ContainsKey("EncodedCardNumber") == true ? arrivalReaderEvent.EventData["EncodedCardNumber"] : "");
                    }
                }

                // Person rows take one of three time layouts. With Days and no InAndOut and no
                // preset Date, each weekday gets a cell. With Days and InAndOut, each weekday gets
                // a listing and a total. In every other case a caller-seeded Date cell selects the
                // single-day timesheet.
                if (this.Days != null && !this.ReportFilterViewModel.InAndOut && !data.ContainsKey("Date"))
                {
                    foreach (var day in this.Days)
                    {
                        // Cells are keyed by weekday name and set through the indexer. If Days
                        // holds two dates on the same weekday, the later one overwrites the
                        // earlier. Each cell lists the person's events for that local date, one
                        // per line.
                        if (this.DateFilter == "All")
                        {
                            data[day.DayOfWeek.ToString()] = string.Join("\n", this.Events.OrderBy(x => x.Event.OccurredOn).Where(x => x.EventData.ContainsKey("Href") && x.EventData["Href"] != null && Regex.Match(((string)x.EventData["Href"]) ?? "", @"people\/(.*?)\/").Groups[1].Value == person.Key && x.Event.OccurredOn.ToLocalTime().Date == day.ToLocalTime().Date).Select(t => t.ToString()));
                        }

                        // The walk starts out expecting an in-reader. An event is skipped unless
                        // one of its links names a reader in nextReaders. The Span branch adds
                        // with Add, so two Days on the same weekday throw.
                        if (this.DateFilter == "Span")
                        {
                            var total = TimeSpan.Zero;
                            var nextReaders = this.ReportFilterViewModel.AssignedInReaders;
                            var lastInEvent = default(EventMessageData);


                            foreach (var x in this.Events.OrderBy(x => x.Event.OccurredOn).Where(x => x.EventData.ContainsKey("Href") && x.EventData["Href"] != null && Regex.Match(((string)x.EventData["Href"]) ?? "", @"people\/(.*?)\/").Groups[1].Value == person.Key && x.Event.OccurredOn.ToLocalTime().Date == day.ToLocalTime().Date))
                            {
                                if (!x.Event.ObjectLinks.Any(y => nextReaders.Any(z => z.Key == y.LinkedObjectKey)))
                                {
                                    continue;
                                }

                                if (lastInEvent != null)
                                {
                                    // The gap since the previous counted event is added when this
                                    // event's Reader link is in nextReaders. Single throws if the
                                    // event has no Reader link or has several.
                                    if (nextReaders.Any(y => y.Key == x.Event.ObjectLinks.Single(x => x.Relation == "Reader").LinkedObjectKey))
                                    {
                                        total += x.Event.OccurredOn - lastInEvent.OccurredOn;
                                    }
                                }

                                // nextReaders becomes AssignedOutReaders when the Reader link is
                                // in the current nextReaders, and otherwise becomes
                                // AssignedInReaders.
                                nextReaders = nextReaders.Any(z => z.Key == x.Event.ObjectLinks.Single(x => x.Relation == "Reader").LinkedObjectKey) == true ? this.ReportFilterViewModel.AssignedOutReaders : this.ReportFilterViewModel.AssignedInReaders;
                                lastInEvent = x.Event;
                            }

                            // For example, an in-read at 08:00 and an out-read at 12:00 store
                            // 04:00:00. An in-read alone, or no events at all, stores "*" because
                            // the last counted reader is not in nextReaders.
                            if (nextReaders.Any(z => z.Key == lastInEvent?.ObjectLinks.Single(x => x.Relation == "Reader").LinkedObjectKey) == true)
                            {
                                data.Add(day.DayOfWeek.ToString(), total);
                            }
                            else
                            {
                                data.Add(day.DayOfWeek.ToString(), "*");
                            }
                        }
                    }
                }
                else if (this.Days != null && this.ReportFilterViewModel.InAndOut)
                {
                    // weekTotal sums the day totals from every weekday, whether or not that day's
                    // total is shown, and ends in the "Total" cell.
                    var weekTotal = TimeSpan.Zero;
                    foreach (var day in this.Days)
                    {
                        // listing each event for the inout
                        data[$"{day.DayOfWeek}"] = string.Join("\n", this.Events.OrderBy(x => x.Event.OccurredOn).Where(t => this.ReportFilterViewModel.AssignedInReaders.Concat(this.ReportFilterViewModel.AssignedOutReaders).Concat(ReportFilterViewModel.AssignedOtherReaders).Any(x => t.Event.ObjectLinks.Any(n => n.LinkedObjectKey == x.Key)) && t.EventData.ContainsKey("Href") && t.EventData["Href"] != null && Regex.Match(((string)t.EventData["Href"]), @"people\/(.*?)\/").Groups[1].Value == person.Key && t.Event.OccurredOn.ToLocalTime().Date == day.ToLocalTime().Date).Select(x => x.ToString()));

                        // calculating the time between the in and out readers for the inout
                        var total = TimeSpan.Zero;
                        // The per-day walk matches the Span walk but only sees events at the
                        // assigned in, out or other readers.
                        var nextReaders = this.ReportFilterViewModel.AssignedInReaders;
                        var lastEvent = default(EventMessageData);

                        foreach (var x in this.Events.OrderBy(x => x.Event.OccurredOn).Where(t => this.ReportFilterViewModel.AssignedInReaders.Concat(this.ReportFilterViewModel.AssignedOutReaders).Concat(ReportFilterViewModel.AssignedOtherReaders).Any(x => t.Event.ObjectLinks.Any(n => n.LinkedObjectKey == x.Key)) && t.EventData.ContainsKey("Href") && t.EventData["Href"] != null && Regex.Match((string)t.EventData["Href"], @"people\/(.*?)\/").Groups[1].Value == person.Key && t.Event.OccurredOn.ToLocalTime().Date == day.ToLocalTime().Date))
                        {
                            if (!x.Event.ObjectLinks.Any(y => nextReaders.Any(z => z.Key == y.LinkedObjectKey)))
                            {
                                continue;
                            }

                            if (lastEvent != null)
                            {
                                if (nextReaders.Any(y => y.Key == x.Event.ObjectLinks.Single(x => x.Relation == "Reader").LinkedObjectKey))
                                {
                                    // The gap is not added when the current Reader link's key
                                    // appears among the previous event's links, so repeated reads
                                    // at one reader add no time.
                                    if (!x.Event.ObjectLinks.Any(r => r.Relation == "Reader" && lastEvent.ObjectLinks.Any(t => t.LinkedObjectKey == r.LinkedObjectKey)))
                                    {
                                        total += x.Event.OccurredOn - lastEvent.OccurredOn;
                                    }
                                }
                            }

                            nextReaders = nextReaders.Any(z => z.Key == x.Event.ObjectLinks.Single(x => x.Relation == "Reader").LinkedObjectKey) == true ? this.ReportFilterViewModel.AssignedOutReaders : this.ReportFilterViewModel.AssignedInReaders;
                            lastEvent = x.Event;
                        }

                        weekTotal += total;

                        if (nextReaders.Any(z => z.Key == lastEvent?.ObjectLinks.Single(x => x.Relation == "Reader").LinkedObjectKey) == true)
                        {
                            // The day's span is written as TimeSpan text under "<Weekday>Total".
                            // Days where the last counted reader is not in nextReaders get the
                            // localized None text instead.
                            data[$"{day.DayOfWeek}Total"] = total.ToString();
                        }
                        else
                        {
                            data[$"{day.DayOfWeek}Total"] = Resources.None;
                        }
                    }

                    data.Add("Total", weekTotal);
                }
                else
                {
                    // Single-day timesheet: the caller must have stored the day as a DateTime
                    // under "Date". If the key is missing, the person row gets no time cells here.
                    if (data.TryGetValue("Date", out var date))
                    {
                        // All events whose Href names this person on the local date of the Date
                        // cell. The array is reused for both the first-in and last-out searches.
                        var eventsForThisDay = this.Events.Where(t => t.EventData.ContainsKey("Href") && t.EventData["Href"] != null && Regex.Match((string)t.EventData["Href"], @"people\/(.*?)\/").Groups[1].Value == person.Key && t.Event.OccurredOn.ToLocalTime().Date == ((DateTime)date).ToLocalTime().Date).ToArray();
                        // The earliest event whose Reader link is an assigned in-reader.
                        // SingleOrDefault on the links throws if an event has two Reader links.
                        // With no match, DateTime.MinValue is used, whose time of day is midnight.
                        var firstInEvent = eventsForThisDay.Where(x => this.ReportFilterViewModel.AssignedInReaders.Any(y => y.Key == x.Event.ObjectLinks.SingleOrDefault(t => t.Relation == "Reader")?.LinkedObjectKey)).OrderBy(t => t.Event.OccurredOn).FirstOrDefault();
                        var firstIn = firstInEvent?.Event.OccurredOn.ToLocalTime() ?? DateTime.MinValue;
                        // The latest event at an assigned out-reader, with the same MinValue
                        // fallback.
                        var lastOutEvent = eventsForThisDay.Where(x => this.ReportFilterViewModel.AssignedOutReaders.Any(y => y.Key == x.Event.ObjectLinks.SingleOrDefault(t => t.Relation == "Reader")?.LinkedObjectKey)).OrderBy(t => t.Event.OccurredOn).LastOrDefault();
                        var lastOut = lastOutEvent?.Event.OccurredOn.ToLocalTime() ?? DateTime.MinValue;
                        // Both punches are rounded through GlobalContext.RoundToNearestN using the
                        // filter's RoundingValue, and only the time of day is kept.
                        var roundedIn = GlobalContext.RoundToNearestN(firstIn, (int)this.ReportFilterViewModel.RoundingValue).TimeOfDay;
                        var roundedOut = GlobalContext.RoundToNearestN(lastOut, (int)this.ReportFilterViewModel.RoundingValue).TimeOfDay;
                        // Only the times of day are subtracted, so an out-punch after midnight
                        // gives a negative total.
                        var total = roundedOut - roundedIn;
                        // The constructor's arguments are days, hours, minutes and seconds, so
                        // UnpaidLunch counts minutes. For example, 30 gives 00:30:00 and 90 gives
                        // 01:30:00.
                        var unpaidLunch = new TimeSpan(0, 0, (int)this.ReportFilterViewModel.UnpaidLunch, 0);
                        // Paid time is zero when either rounded punch is midnight, which is how a
                        // missing punch appears, or when the total is shorter than the lunch. For
                        // example, 08:00 to 16:30 with a 30-minute lunch gives 08:00:00.
                        var totalPaid = GlobalContext.RoundToNearestN(firstIn, (int)this.ReportFilterViewModel.RoundingValue).TimeOfDay != TimeSpan.Zero && GlobalContext.RoundToNearestN(lastOut, (int)this.ReportFilterViewModel.RoundingValue).TimeOfDay != TimeSpan.Zero && total >= unpaidLunch ? total - unpaidLunch : TimeSpan.Zero;

                        // In and Out hold the rounded times, while ClockIn and ClockOut hold the
                        // raw ones. Both are 12-hour "hh:mm:ss tt" text, and midnight becomes
                        // "00:00:00". UnpaidLunch is whole minutes, so 01:30:00 gives 90.
                        data.AddRange(new Dictionary<string, object>
                        {
                            { "In", roundedIn == TimeSpan.Zero ? roundedIn.ToString() : DateTime.Today.Add(roundedIn).ToString("hh\\:mm\\:ss tt") },
                            { "ClockIn", firstIn.TimeOfDay == TimeSpan.Zero ? firstIn.TimeOfDay.ToString() : DateTime.Today.Add(firstIn.TimeOfDay).ToString("hh\\:mm\\:ss tt") },
                            { "Out", roundedOut == TimeSpan.Zero ? roundedOut.ToString() : DateTime.Today.Add(roundedOut).ToString("hh\\:mm\\:ss tt") },
                            { "ClockOut", lastOut.TimeOfDay == TimeSpan.Zero ? lastOut.TimeOfDay.ToString() : DateTime.Today.Add(lastOut.TimeOfDay).ToString("hh\\:mm\\:ss tt") },
                            { "UnpaidLunch", (unpaidLunch.Minutes + unpaidLunch.Hours * 60) },
                            { "Total", totalPaid },
                        });
                        // The Date cell is turned into short-date text only after the lookups
                        // above have cast it as a DateTime.
                        data["Date"] = ((DateTime)data["Date"]).ToShortDateString();
                    }
                }

                // A selected custom form adds one cell, keyed "CustomData" plus the property name.
                // For example, property "StartDate" gives "CustomDataStartDate".
                if (this.ReportFilterViewModel.IsCustomFormSelected)
                {
                    // The person's metadata is matched on CustomForm.ToString(). Single throws if
                    // two metadata entries share that application.
                    if (person.Metadata.Any(x => x.Application == this.ReportFilterViewModel.CustomForm.ToString()))
                    {
                        // The stored values are deserialized into an ExpandoObject. The property
                        // name is converted to the form's naming convention to find its key. A
                        // missing key gives an empty string, and DateTime values are shown in
                        // local time.
                        IDictionary<string, object> csv = BsonSerializer.Deserialize<ExpandoObject>(person.Metadata.Single(x => x.Application == this.ReportFilterViewModel.CustomForm.ToString()).Values);
                        var day = csv.ContainsKey(GlobalContext.ConvertToNamingConvention(this.ReportFilterViewModel.CustomFormProperty.Property, this.ReportFilterViewModel.CustomForm.NamingConvention)) ? csv[GlobalContext.ConvertToNamingConvention(this.ReportFilterViewModel.CustomFormProperty.Property, this.ReportFilterViewModel.CustomForm.NamingConvention)] : "";
                        data.Add($"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}", day is DateTime ? ((DateTime)day).ToLocalTime() : day);
                    }
                    else
                    {
                        data.Add($"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}", "");
                    }
                }
            }

            // Attendee rows draw on the attendee, the visit, the optional linked person and the
            // Data links.
            if (keepObject is AttendeeReportModel doc)
            {
                if (this.AssignedColumns.Any(x => x.Key == "Attendee"))
                {
                    data.Add("Attendee", doc?.Attendee.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "DisplayedCardNumber"))
                {
                    data.Add("DisplayedCardNumber", doc?.Attendee?.Card?.DisplayCardNumber ?? "");
                }

                if (this.AssignedColumns.Any(x => x.Key == "CheckedIn"))
                {
                    data.Add("CheckedIn", doc?.Attendee.CheckedInOn?.ToLocalTime());
                }

                if (this.AssignedColumns.Any(x => x.Key == "CheckedOut"))
                {
                    data.Add("CheckedOut", doc?.Attendee.CheckedOutOn?.ToLocalTime());
                }

                if (this.AssignedColumns.Any(x => x.Key == "Status"))
                {
                    // CheckedIn and CheckedOut map to localized text. Any other status shows its
                    // enum name.
                    data.Add("Status", doc != null && doc.Attendee.Status == AttendeeStatus.CheckedIn ? Resources.Checked_In : doc != null && doc.Attendee.Status == AttendeeStatus.CheckedOut ? Resources.Checked_Out : doc?.Attendee.Status.ToString());
                }

                if (this.AssignedColumns.Any(x => x.Key == "VisitName"))
                {
                    data.Add("VisitName", doc?.Visit.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkEmail"))
                {
                    // The contact columns read the linked Person's addresses. A row with no Person
                    // gets null in each of them.
                    data.Add("WorkEmail", doc?.Person?.Addresses.OfType<EmailAddressInfo>().FirstOrDefault(x => x.Type == "Work")?.MailTo);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomeEmail"))
                {
                    data.Add("HomeEmail", doc?.Person?.Addresses.OfType<EmailAddressInfo>().FirstOrDefault(x => x.Type == "Home")?.MailTo);
                }

                if (this.AssignedColumns.Any(x => x.Key == "MobilePhone"))
                {
                    data.Add("MobilePhone", doc?.Person?.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == "Mobile")?.Number);
                }

                if (this.AssignedColumns.Any(x => x.Key == "WorkPhone"))
                {
                    data.Add("WorkPhone", doc?.Person?.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == "Work")?.Number);
                }

                if (this.AssignedColumns.Any(x => x.Key == "HomePhone"))
                {
                    data.Add("HomePhone", doc?.Person?.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == "Home")?.Number);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Building"))
                {
                    // The name of the single Building link, or null. SingleOrDefault throws if
                    // there are two Building links.
                    data.Add("Building", doc?.Data.SingleOrDefault(x => x.Relation == "Building")?.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "VisitLocation"))
                {
                    data.Add("VisitLocation", doc?.Visit.Location);
                }

                // Each Host name that splits into exactly two parts at a comma is reordered. For
                // example, "Last, First" becomes " First Last, ", keeping the space after the
                // comma and a trailing separator. Names without exactly one comma are left out.
                if (this.AssignedColumns.Any(x => x.Key == "Hosts"))
                {
                    var value = new StringBuilder();
                    foreach (var hostLink in doc?.Data.Where(x => x.Relation == "Host"))
                    {
                        var split = hostLink.CommonName.Split(new[] { ',' });
                        if (split.Any() && split.Length == 2)
                        {
                            value.Append(split[1] + " " + split[0] + ", ");
                        }
                    }

                    data.Add("Hosts", value.ToString());
                }
            }

            // For events reports, custom-form data comes from metadata rows. These are matched on
            // CustomForm.ApplicationName rather than on the form's ToString(), and a row from
            // another application gets an empty cell.
            if (keepObject is MetadataItem metaData && this.ReportType == "Events" && this.ReportFilterViewModel.IsCustomFormSelected)
            {
                if (metaData?.Application == this.ReportFilterViewModel.CustomForm.ApplicationName)
                {
                    IDictionary<string, object> csv = BsonSerializer.Deserialize<ExpandoObject>(metaData.Values);
                    // The value is looked up and converted exactly as in the person branch, under
                    // the same "CustomData" key.
                    var day = csv.ContainsKey(GlobalContext.ConvertToNamingConvention(this.ReportFilterViewModel.CustomFormProperty.Property, this.ReportFilterViewModel.CustomForm.NamingConvention)) ? csv[GlobalContext.ConvertToNamingConvention(this.ReportFilterViewModel.CustomFormProperty.Property, this.ReportFilterViewModel.CustomForm.NamingConvention)] : "";
                    data.Add($"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}", day is DateTime ? ((DateTime)day).ToLocalTime() : day);
                }
                else
                {
                    data.Add($"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}", "");
                }
            }

            // Dorvevia reader rows fill the shared reader columns from the reader's own
            // properties.
            if (keepObject is DorveviaReaderInfo dorveviaReader)
            {
                if (this.AssignedColumns.Any(x => x.Key == "SioIndex"))
                {
                    data.Add("SioIndex", dorveviaReader.SioIndex);
                }

                if (this.AssignedColumns.Any(x => x.Key == "AntiPassbackTimeout"))
                {
                    data.Add("AntiPassbackTimeout", dorveviaReader.AntiPassbackTimeout);
                }

                if (this.AssignedColumns.Any(x => x.Key == "DorveviaAntiPassbackType"))
                {
                    data.Add("DorveviaAntiPassbackType", dorveviaReader.DorveviaAntiPassbackType);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Controller"))
                {
                    data.Add("Controller", dorveviaReader.ControllerCommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Downstream"))
                {
                    data.Add("Downstream", dorveviaReader.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream")?.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "OfflineAccessMethod"))
                {
                    // Both access-method cells are worked out by GlobalContext from the whole
                    // reader object rather than read from one property.
                    data.Add("OfflineAccessMethod", GlobalContext.GetOfflineAccessMethod(dorveviaReader));
                }

                if (this.AssignedColumns.Any(x => x.Key == "DorveviaReaderAccessMethod"))
                {
                    data.Add("DorveviaReaderAccessMethod", GlobalContext.GetOnlineAccessMethod(dorveviaReader));
                }

                if (this.AssignedColumns.Any(x => x.Key == "Reader"))
                {
                    data.Add("Reader", dorveviaReader.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "DorveviaReaderType"))
                {
                    data.Add("DorveviaReaderType", dorveviaReader.DorveviaReaderType);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Version"))
                {
                    // Dorvevia readers have no version or gateway. "N/A" keeps the column filled
                    // when Dorvevia and Engage readers share one report.
                    data.Add("Version", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Gateway"))
                {
                    // The same "N/A" filler as Version, for the Gateway column.
                    data.Add("Gateway", "N/A");
                }
            }

            // Engage readers fill the Dorvevia-only columns with "N/A" so both reader kinds line up
            // in the same columns.
            if (keepObject is EngageReaderInfo engageReader)
            {
                // Each of these columns describes a Dorvevia-only property, so an Engage reader
                // row always shows the filler text.
                if (this.AssignedColumns.Any(x => x.Key == "SioIndex"))
                {
                    data.Add("SioIndex", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "AntiPassbackTimeout"))
                {
                    data.Add("AntiPassbackTimeout", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "DorveviaAntiPassbackType"))
                {
                    data.Add("DorveviaAntiPassbackType", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Controller"))
                {
                    data.Add("Controller", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Downstream"))
                {
                    data.Add("Downstream", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "OfflineAccessMethod"))
                {
                    data.Add("OfflineAccessMethod", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "DorveviaReaderAccessMethod"))
                {
                    data.Add("DorveviaReaderAccessMethod", "N/A");
                }

                if (this.AssignedColumns.Any(x => x.Key == "Reader"))
                {
                    data.Add("Reader", engageReader.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "DorveviaReaderType"))
                {
                    // The Engage lock type goes under the DorveviaReaderType column so one reader
                    // type column serves both kinds.
                    data.Add("DorveviaReaderType", engageReader.EngageLockType);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Version"))
                {
                    // The Engage reader's own version string, unlike the Dorvevia filler.
                    data.Add("Version", engageReader.Version);
                }

                if (this.AssignedColumns.Any(x => x.Key == "Gateway"))
                {
                    // The gateway name is that of the loaded gateway whose "EngageReader" link names
                    // this reader, and it is null when none does.
                    data.Add("Gateway", this.EngageGateways.SingleOrDefault(x => x.ObjectLinks.Any(z => z.Relation == "EngageReader" && z.LinkedObjectKey == engageReader.Key))?.CommonName);
                }
            }

            // Schedule rows: the name, the IsAlways flag and the one-off date, which stays null
            // when unset and is otherwise shown in local time.
            if (keepObject is ScheduleInfo schedule)
            {
                if (this.AssignedColumns.Any(x => x.Key == "Schedule"))
                {
                    data.Add("Schedule", schedule.CommonName);
                }

                if (this.AssignedColumns.Any(x => x.Key == "IsAlways"))
                {
                    data.Add("IsAlways", schedule.IsAlways);
                }

                if (this.AssignedColumns.Any(x => x.Key == "OneOffDate"))
                {
                    data.Add("OneOffDate", schedule.OneOffDate?.ToLocalTime());
                }
            }
        }
    }
}
