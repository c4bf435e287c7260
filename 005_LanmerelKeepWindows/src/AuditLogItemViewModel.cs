/*
 * Wraps one audit event message for display in the audit log grid, deriving its display columns
 * from the message's ObjectLinks and from the loosely typed EventData dictionary. EventData holds
 * nested dictionaries under "BeforeData" and "AfterData", each tagged with a "_t" entry. Type,
 * CheckForPermissionOperation and GetGroupName all read BeforeData first and use AfterData only
 * when BeforeData is absent or null. CommonName combines these: for a permission change with a
 * null name it reads the credential's name from the nested ObjectLinks, and with no name key at
 * all it picks a linked object by relation. Event and EventData must both be set before any
 * derived property is read.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Type reads the "_t" tag of BeforeData, else of AfterData. A tag that is a list yields its
    /// last entry, and anything else yields its ToString; a plain string is not an
    /// IEnumerable&lt;object&gt;, so it takes the ToString path. "Info" is then removed before
    /// AddSpacesToSentence, so a tag list ending in "OperationRightInfo" becomes "OperationRight"
    /// before spacing.
    /// </summary>
    public class AuditLogItemViewModel : ViewModel
    {
        /// <summary>
        /// Represents the type of the event message's message data.
        /// </summary>
        public string Type => this.EventData.ContainsKey("BeforeData") && this.EventData["BeforeData"] is not null
           ? ((((IDictionary<string, object>)this.EventData["BeforeData"])["_t"] as IEnumerable<object>)?.Last() as string
           ?? ((IDictionary<string, object>)this.EventData["BeforeData"])["_t"].ToString()).Replace("Info", string.Empty).AddSpacesToSentence()
           : this.EventData.ContainsKey("AfterData") && this.EventData["AfterData"] is not null
           ? ((((IDictionary<string, object>)this.EventData["AfterData"])["_t"] as IEnumerable<object>)?.Last() as string
           ?? ((IDictionary<string, object>)this.EventData["AfterData"])["_t"].ToString()).Replace("Info", string.Empty).AddSpacesToSentence()
           : null;
        /// <summary>
        /// Represents the user responsible for the event.
        /// </summary>
        public string User => this.Event.ObjectLinks.FirstOrDefault(x => x.Relation == "User" || x.Relation == "PublishingUser")?.CommonName;

        /// <summary>
        /// Represents The name of the object sourcing the event message.
        /// </summary>
        public string CommonName
        {
            get
            {
                // A name key that is present but null is resolved from the permission data only
                // for permission operations; for other events with a null name the final branch
                // returns that null.
                if (EventData.ContainsKey("CommonName") && (string)EventData["CommonName"] == null && CheckForPermissionOperation(EventData))
                {
                    return GetGroupName(EventData);
                }
                else if (!EventData.ContainsKey("CommonName"))
                {
                    // With no name key at all, links are tried in this fixed relation order and
                    // the first match wins; SingleOrDefault throws if the event has two links with
                    // the relation being tried.
                    return this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "Procedure")?.CommonName
                        ?? this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "Person")?.CommonName
                        ?? this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "Reader")?.CommonName
                        ?? this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "Input")?.CommonName
                        ?? this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "Output")?.CommonName
                        ?? this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream")?.CommonName
                        ?? this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "Controller")?.CommonName;



                }
                else { return (string)EventData["CommonName"]; }
            }
        }

        /// <summary>
        /// Represents the instance that published the event.
        /// </summary>
        public string Instance => this.Event.ObjectLinks.SingleOrDefault(x => x.Relation == "PublishingInstance")?.CommonName;

        public virtual Lanmerel.Keep.WebApi.Model.EventMessageData Event { get; set; }

        public virtual IDictionary<string, object> EventData { get; set; }

        public virtual System.DateTime OccurredOn
        {
            get
            {
                // ToLocalTime treats an Unspecified kind as UTC, so the grid shows local time.
                return this.Event.OccurredOn.ToLocalTime();
            }
        }

        /// <summary>
        /// The label gets a colon only when no property rows follow it.
        /// </summary>
        public virtual bool AddColonToLabel => !Properties.Any();
        /// <summary>
        /// When BeforeData is present and non-null, it alone decides the result, and AfterData is
        /// checked only otherwise. Unlike Type, a "_t" that is not a list gives null here, and so
        /// false.
        /// </summary>
        public bool CheckForPermissionOperation(IDictionary<string, object> eventData)
        {

            if (EventData.ContainsKey("BeforeData") && EventData["BeforeData"] != null)
            {
                return ((((IDictionary<string, object>)EventData["BeforeData"])["_t"] as IEnumerable<object>)?.Last() as string)
               == "OperationRightInfo";
            }

            if (EventData.ContainsKey("AfterData") && EventData["AfterData"] != null)
            {
                return ((((IDictionary<string, object>)EventData["AfterData"])["_t"] as IEnumerable<object>)?.Last() as string)
               == "OperationRightInfo";
            }

            return false;
        }

        /// <summary>
        /// Returns the CommonName of the first nested ObjectLinks entry whose values include
        /// "Credential". A missing key, no matching link or an entry that is not a dictionary
        /// throws into the catch, which yields an empty string.
        /// </summary>
        public string GetGroupName(IDictionary<string, object> eventData)
        {
            try
            {
                if (EventData["BeforeData"] != null)
                {
                    return ((IEnumerable<object>)((IDictionary<string, object>)EventData["BeforeData"])?["ObjectLinks"])
                        ?.Where(x => (x as IDictionary<string, Object>).Values.Contains("Credential"))
                        ?.Select(y => (y as IDictionary<string, Object>)["CommonName"])
                        ?.First()?.ToString();
                }

                if (EventData["AfterData"] != null)
                {
                    return ((IEnumerable<object>)((IDictionary<string, object>)EventData["AfterData"])?["ObjectLinks"])
                        ?.Where(x => (x as IDictionary<string, Object>).Values.Contains("Credential"))
                        ?.Select(y => (y as IDictionary<string, Object>)["CommonName"])
                        ?.First()?.ToString();
                }
                // Reached when both BeforeData and AfterData are present but null.
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets a bool indicating the event has properties to show
        /// </summary>
        public virtual bool HasProperties => this.Properties.Any();

        /// <summary>
        /// Gets an ObservableCollection of 'interesting' items to display.
        /// </summary>
        public virtual ObservableCollection<PropertyViewModel> Properties { get; set; } = new ObservableCollection<PropertyViewModel>();

        /// <summary>
        /// Gets an ObservableCollection of 'interesting' items to display coming before AfterData
        /// </summary>
        public virtual ObservableCollection<PropertyViewModel> BeforeProperties { get; set; } = new ObservableCollection<PropertyViewModel>();


        /// <summary>
        /// Gets an ObservableCollection of 'interesting' items to display coming before AfterData
        /// </summary>
        public virtual ObservableCollection<PropertyViewModel> AfterProperties { get; set; } = new ObservableCollection<PropertyViewModel>();

    }
}
