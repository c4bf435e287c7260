/*
 * Presents one PersonInfo as a row of display strings built from its addresses, object links, card
 * assignments and notes. GivenName and Surname read and write through the base GetItemProperty and
 * SetItemProperty and turn null into an empty string. Contact values take the first address of the
 * matching subtype and type label. Card values consider only assignments whose ActiveOn to
 * ExpiresOn window, both ends inclusive, contains the current UTC time.
 */
using DevExpress.Mvvm.DataAnnotations;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class PeopleListItemViewModel : InfoViewModel<PersonInfo>
    {
        public PeopleListItemViewModel(PersonInfo item) : base(item)
        {
        }

        public virtual ObservableCollection<PropertyViewModel> Properties { get; set; } = new ObservableCollection<PropertyViewModel>();

        public string GivenName
        {
            get
            {
                return GetItemProperty(() => GivenName) ?? string.Empty;
            }
            set
            {
                SetItemProperty(() => GivenName, value);
            }
        }

        public string Surname
        {
            get
            {
                return GetItemProperty(() => Surname) ?? string.Empty;
            }
            set
            {
                SetItemProperty(() => Surname, value);
            }
        }

        private string AddressByType(string type)
        {
            // If several addresses share the type, the first in collection order wins; the result
            // has the form "Street, City Province".
            var add = Item.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == type);
            if (add == null)
            {
                return string.Empty;
            }
            return $"{add.Street}, {add.City} {add.Province}";
        }
        private string GetBadge()
        {
            if (Item.ObjectLinks != null)
            {
                // SingleOrDefault yields an empty string when no BadgeType link exists but throws
                // when there are two or more.
                return Item.ObjectLinks.Where(x => x.Relation == "BadgeType").SingleOrDefault()?.CommonName ?? string.Empty;
            }
            return string.Empty;
        }

        private string EmailByType(string type)
        {
            return Item.Addresses.OfType<EmailAddressInfo>().FirstOrDefault(x => x.Type == type)?.MailTo ?? string.Empty;
        }
        private string PhoneByType(string type)
        {
            return Item.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == type)?.Number ?? string.Empty;
        }

        public string HomeAddress => AddressByType("Home");

        public string OfficeAddress => AddressByType("Work");

        public string OfficeEmail => EmailByType("Work");

        public string HomeEmail => EmailByType("Home");

        public string OfficePhone => PhoneByType("Work");

        public string MobilePhone => PhoneByType("Mobile");

        public string HomePhone => PhoneByType("Home");

        public string Badge => GetBadge();

        /// <summary>
        /// Each current card becomes one entry joined by " / ". For example, a disabled card 123
        /// and an enabled card 456 give "123 (Inactive) / 456 (exp: short date)", where the suffix
        /// text comes from resources.
        /// </summary>
        public string BadgeNumbersCurrent => String.Join(" / ", this.Item.CardAssignments.Where(x => x.ActiveOn <= DateTime.UtcNow && x.ExpiresOn >= DateTime.UtcNow).Select(x => {
            if (x.IsDisabled)
            {
                return $"{x.DisplayCardNumber} ({Lanmerel.Keep.Windows.Properties.Resources.Inactive})";
            }
            return $"{x.DisplayCardNumber} (exp: {x.ExpiresOn.ToShortDateString()})";
        }));
        public string AccessLevel
        {
            get
            {
                if (Item.ObjectLinks != null)
                {
                    // Puts one access level name per line, and gives an empty string when no link
                    // has the AccessLevel relation.
                    return String.Join(Environment.NewLine, Item.ObjectLinks.Where(x => x.Relation == "AccessLevel").Select(x => x.CommonName));
                }
                return string.Empty;
            }
        }

        public bool HasProperties
        {
            get
            {
                return Properties.Any();
            }
        }

        public virtual ExpandoObject CustomData { get; set; }

        public long? CardNumber
        {
            get {
                // Returns the encoded number of the first currently valid assignment in collection
                // order, or null when none is valid.
                return Item.CardAssignments.FirstOrDefault(x => x.ActiveOn <= DateTime.UtcNow && x.ExpiresOn >= DateTime.UtcNow)?.EncodedCardNumber;
            }
        }

        public string Note
        {
            get
            {
                // Shows only the last note in collection order, and an empty string when there are
                // no notes.
                return Item.Notes.Any() ? Item.Notes.Select(x => x.NoteText).Last() : string.Empty;
            }
        }

        /// <summary>
        /// The new modifier hides the base method and exposes it publicly, so code outside the
        /// class can raise change notifications for this row.
        /// </summary>
        public new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
