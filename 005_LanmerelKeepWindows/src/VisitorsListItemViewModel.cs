/*
 * Builds one row of the visitor list from a PersonInfo, turning its data into display strings: the
 * cards active now, the classification stored in the "Visitor" metadata JSON, the latest note, and
 * addresses, emails and phones picked by type. These values are computed on each read, so callers
 * raise change notices after altering Item.
 */
namespace Lanmerel.Keep.Windows
{
	using System.Linq;
	using Lanmerel.Keep.WebApi.Model;
	using Newtonsoft.Json;
	using Properties;

	public class VisitorsListItemViewModel : InfoViewModel<PersonInfo>
	{
		public string CurrentCards
		{
			get
			{
				// A card counts as current when its active and expiry dates both include the
				// current UTC time. Two active cards give, for example, "100 (exp: 1/2/2030) / 200
				// (exp: 3/4/2030)".
				return this.Item.CardAssignments == null ? null : string.Join(" / ", this.Item.CardAssignments.Where(x => x.ActiveOn <= System.DateTime.UtcNow && x.ExpiresOn >= System.DateTime.UtcNow).Select(x => $"{x.DisplayCardNumber} (exp: {x.ExpiresOn.ToShortDateString()})"));
			}
		}
		
		public string VisitorClassification
		{
			get
			{
				// A person without visitor metadata shows the None text.
				if (Item.Metadata == null || !Item.Metadata.Any(x => x.Application == "Visitor"))
				{
					return Resources.None;
				}
				
				// Single throws when more than one metadata entry has the application "Visitor".
				VisitorModel obj = JsonConvert.DeserializeObject<VisitorModel>(Item.Metadata.Single(x => x.Application == "Visitor").Values);

				switch (obj.VisitorClassification) {
					case VisitorClassificationType.Contractor:
						return Resources.Contractor;
					case VisitorClassificationType.Foreign:
						return Resources.Foreign;
					case VisitorClassificationType.EscortRequired:
						return Resources.Escort_Required;
					case VisitorClassificationType.Visitor:
						return Resources.Visitor;
				}

				// Classification values not listed in the switch also show None.
				return Resources.None;
			}
		}

		public string Note
		{
			get
			{
				// Shows the text of the last note in Notes order; Any throws if Notes is null.
				return this.Item.Notes.Any() ? this.Item.Notes.Select(x => x.NoteText).Last() : string.Empty;
			}
		}
		
		private string AddressByType(string type)
		{
			// Takes the first mailing address of the given type and formats it as "Street, City
			// Province".
			var address = this.Item.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == type);

			if (address == null)
			{
				return null;
			}

			return $"{address.Street}, {address.City} {address.Province}";
		}
		
		private string EmailByType(string type)
		{
			var address = this.Item.Addresses.OfType<EmailAddressInfo>().FirstOrDefault(x => x.Type == type);

			return address?.MailTo;
		}
		
		private string PhoneByType(string type)
		{
			var address = this.Item.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == type);

			return address?.Number;
		}

		public string HomeAddress => this.AddressByType("Home");
		public string OfficeAddress => this.AddressByType("Work");

		public string OfficeEmail => this.EmailByType("Work");
		public string HomeEmail => this.EmailByType("Home");

		public string OfficePhone => this.PhoneByType("Work");
		public string MobilePhone => this.PhoneByType("Mobile");

		/// <summary>
		/// Computed in the same way as CurrentCards.
		/// </summary>
		public string BadgeNumbersCurrent => this.Item.CardAssignments == null ? null : string.Join(" / ", this.Item.CardAssignments.Where(x => x.ActiveOn <= System.DateTime.UtcNow && x.ExpiresOn >= System.DateTime.UtcNow).Select(x => $"{x.DisplayCardNumber} (exp: {x.ExpiresOn.ToShortDateString()})"));

		public VisitorsListItemViewModel(PersonInfo person)
			: base(person)
		{
		}

		/// <summary>
		/// Public entry point that lets VisitorsListViewModel announce a change to Note after it
		/// replaces the notes.
		/// </summary>
		public void RaisePropertyChanged(string propertyName)
		{
			base.RaisePropertyChanged(propertyName);
		}
	}
}
