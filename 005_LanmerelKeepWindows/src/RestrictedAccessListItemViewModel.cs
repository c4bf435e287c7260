/*
 * A row for a person on a restricted list. Name reads the item's CommonName, and the restriction
 * columns stay null until GetMetaData fills them. GetMetaData reads the person's
 * restricted-visitor metadata entry as JSON. It then raises one change notification for all
 * properties.
 */
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    public class RestrictedAccessListItemViewModel : BaseViewModel<PersonInfo>
    {
        public string Name
        {
            get { return GetItemProperty(() => CommonName); }
            // Writes to Name are discarded, so the person's name can't be changed through this
            // property.
            set { }
        }

        public string Reason { get; set; }

        public string Authority { get; set; }

        public string Contact { get; set; }

        public string RestrictedBy { get; set; }

        public string RestrictedOn { get; set; }

        public byte[] Image { get; set; }

        public RestrictedAccessListItemViewModel(PersonInfo item = null) : base(item) { }

        public void GetMetaData()
        {
            // SingleOrDefault throws if the person has more than one entry for this application.
            // With no entry, nothing changes.
            var metadata = Item.Metadata.SingleOrDefault(x => x.Application == "lanmerel.visitormanagement.restrictedvisitor");

            if (metadata != null)
            {
                // Every " UTC" in the JSON text is removed before it is deserialized.
                var restrictedVisitor = JsonConvert.DeserializeObject<RestrictedVisitor>(metadata.Values.Replace(" UTC", ""));

                Reason = restrictedVisitor.Reason;

                Authority = restrictedVisitor.RestrictionAuthority;

                Contact = restrictedVisitor.RestrictionAuthorityContact;

                RestrictedBy = restrictedVisitor.RestrictedBy;

                // The time is converted to local time and formatted with the current culture's
                // default format.
                RestrictedOn = restrictedVisitor.RestrictedAsOf.ToLocalTime().ToString();

                // An empty property name tells bindings that every property changed, so all
                // columns refresh together.
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Forwards to the base implementation; GetMetaData calls it after filling the fields.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
