/*
 * Holds the view models for hosts and visitors, both wrapping a PersonInfo. Each keeps an Items
 * collection that starts with one association entry when the person already has a key, plus a
 * "new" flag that IsSaved clears and announces. VisitorViewModel also carries the attendee card,
 * status and key. It reports validation through INotifyDataErrorInfo. Its checks apply only while
 * IsSubmitting is true, and setting IsSubmitting or IsDuplicateCard raises change notices so that
 * bound controls query the errors again.
 */
namespace Lanmerel.Keep.Windows
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.Linq;
	using Lanmerel.Keep.WebApi.Model;
	using Properties;

	public class HostViewModel : BaseViewModel<PersonInfo>
	{
		public System.Collections.ObjectModel.ObservableCollection<AssociationViewModel> Items
		{
			get => this.GetProperty(() => this.Items);
			set => this.SetProperty(() => this.Items, value);
		}

		public AttendeeStatus Status {get;set;}
		public bool IsNewHost { get; set; }

		/// <summary>
		/// The flag is an auto property with no notification, so the change is raised by hand here.
		/// </summary>
		public void IsSaved() {
			IsNewHost = false;
			RaisePropertyChanged(() => IsNewHost);
		}

		public HostViewModel(bool isNew, PersonInfo item = null)
			: base(item)
		{
			IsNewHost = isNew;

			Items = new System.Collections.ObjectModel.ObservableCollection<AssociationViewModel>();
			// Only a person that already has a key starts with an association entry; otherwise
			// Items stays empty.
			if (Item.Key != null) {
				Items.Add(new AssociationViewModel(item, true));
			}
		}
	}

	public class VisitorViewModel : BaseViewModel<PersonInfo>, INotifyDataErrorInfo
	{
		public System.Collections.ObjectModel.ObservableCollection<AssociationViewModel> Items
		{
			get => this.GetProperty(() => this.Items);
			set => this.SetProperty(() => this.Items, value);
		}

		public bool IsNewVisitor { get; set; }

		public void IsSaved() {
			IsNewVisitor = false;
			RaisePropertyChanged(() => IsNewVisitor);
		}

		public AttendeeStatus Status {get;set;}
		public virtual string CardNumber { get; set; }
		public virtual string AttendeeKey { get; set; }

		public VisitorViewModel(bool isNew, PersonInfo item = null, AttendeeInfo attendee = null)
			: base(item)
		{
			try {
			IsNewVisitor = isNew;

			Items = new System.Collections.ObjectModel.ObservableCollection<AssociationViewModel>();			
			if (Item.Key != null) {
				Items.Add(new AssociationViewModel(item, true));
				
				// The card text comes from IsCardExpired, so an expired card shows its number with
				// the localized expired word in parentheses.
				CardNumber = attendee?.Card == null ? "" : IsCardExpired(attendee.Card);
				Status = attendee?.Status ?? default(AttendeeStatus);
				AttendeeKey = attendee?.Key;
			}

			// A new visitor always starts as NotInFacility, overriding any status taken from the
			// attendee.
			if (isNew) {
				Status = AttendeeStatus.NotInFacility;
			}
			} catch (Exception e) { Console.WriteLine(e); }
		}

		public ImageInfo VisitorImage {get;set;}

		/// <summary>
		/// Compares expiry with the current UTC time: a card that expires tomorrow returns just its
		/// display number, and one that expired yesterday gets the expired suffix. A null card
		/// gives an empty string.
		/// </summary>
		public string IsCardExpired(CardAssignmentInfo card) {
			if (card != null) {
				if (card.ExpiresOn > DateTime.UtcNow) {
					return card.DisplayCardNumber;
				} else {
					return card.DisplayCardNumber + " (" + Resources.Expired + ")";
				}
			}

			return "";
		}
		
		public string IsDuplicateCard
		{
			get => this.GetProperty(() => this.IsDuplicateCard);
			// Raising CardNumber makes the binding query GetErrors again, so the duplicate check
			// uses the new value.
			set
			{
				this.SetProperty(() => this.IsDuplicateCard, value);
				
				this.RaisePropertyChanged(() => this.CardNumber);
			}
		}

		private bool isSubmitting;
		public bool IsSubmitting
		{
			get => this.isSubmitting;
			// Notifies both validated properties, so switching into submit mode shows their errors
			// immediately.
			set
			{
				this.isSubmitting = value;
				
				this.RaisePropertyChanged(() => this.CardNumber);
				
				this.RaisePropertyChanged(() => this.Item);
			}
		}

		#region INotifyDataErrorInfo Members
        /// <summary>
        /// True when any check in GetErrors fails for the whole object.
        /// </summary>
        public bool HasErrors
        {
            get { return this.GetErrors(null) != null; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
		
        /// <summary>
        /// A null property name runs every check. Each check returns a single message, so only the
        /// first failure in the order below is reported.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
	            if (propertyName == null || propertyName == nameof(this.CardNumber))
	            {
		            // The numeric check is skipped for a card text that carries the expired marker
		            // and for a null CardNumber, since null == false is false. While submitting,
		            // "12A" fails and "1234" passes.
		            if (this.CardNumber?.Contains(Resources.Expired) == false) {
						long cnum = 0;
						if (this.IsSubmitting) {
							if (!string.IsNullOrEmpty(this.CardNumber?.ToString()))
							{
								if (!long.TryParse(this.CardNumber.ToString(), out cnum))
								{
									return new[] { Resources.Card_number_must_be_numeric };
								}
							}
						}
					}
					
                    if (this.IsSubmitting)
                    {
	                    if (!string.IsNullOrEmpty(this.CardNumber?.ToString()))
	                    {
		                    // Matches when the typed card number equals the string stored in
		                    // IsDuplicateCard, for example "1234" against "1234".
		                    if (this.CardNumber?.ToString() == this.IsDuplicateCard)
		                    {
			                    return new[] { Resources.Card_Already_Assigned };
		                    }
	                    }
                    }
	            }
	            
	            if (propertyName == null || propertyName == nameof(this.Item))
	            {
		            if (this.IsSubmitting)
		            {
			            // A person without a key, or no person at all, blocks submission.
			            if (string.IsNullOrEmpty(this.Item?.Key))
			            {
				            return new[] { Resources.Please_select_a_person };
			            }
		            }
	            }
	            
	            return null;
        }
        #endregion
	}
}
