using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This ViewModel handles the contact view for people.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class AddressViewModel : DocumentViewModel<BaseInfo>
    {
        #region ViewModels

        /// <summary>
        /// The PersonViewModel associated with this instance.
        /// </summary>
        public PersonViewModel PersonViewModel { get; set; }

        #endregion

        #region ObservableCollections

        /// <summary>
        /// An <see cref="ObservableCollection{T}"/> of <see cref="PhoneViewModel"/> for phones.
        /// </summary>
        public virtual ObservableCollection<PhoneViewModel> PhoneNumbers { get; set; } = new ObservableCollection<PhoneViewModel>();

        /// <summary>
        /// An <see cref="ObservableCollection{T}"/> of <see cref="EmailAddressViewModel"/> for email addresses.
        /// </summary>
        public virtual ObservableCollection<EmailAddressViewModel> EmailAddresses { get; set; } = new ObservableCollection<EmailAddressViewModel>();

        /// <summary>
        /// An <see cref="ObservableCollection{T}"/> of <see cref="MailingAddressViewModel"/> for mailing addresses.
        /// </summary>
        public virtual ObservableCollection<MailingAddressViewModel> MailingAddresses { get; set; } = new ObservableCollection<MailingAddressViewModel>();

        #endregion

        #region Creation & Initialization

        /// <summary>
        /// Parameterless so ViewModelSource.Create can build the POCO proxy. The item starts null,
        /// and addresses are supplied later through SetAddressesForPerson.
        /// </summary>
        public AddressViewModel() : base(null)
        { }

        /// <summary>
        /// This is a static constructor which creates a rightfully wired
        /// <see cref="ViewModel{TItem}"/> for <see cref="KeepInfo"/> based documents.
        /// </summary>
        /// <param name="folder">
        /// The <see cref="FolderInfo"/> being encapsulated by this instance.
        /// </param>
        /// <param name="personViewModel"></param>
        /// <returns>
        /// A new <see cref="DocumentViewModel{BaseInfo}"/> instance.
        /// </returns>
        public static async Task<AddressViewModel> Create(FolderInfo folder,
            PersonViewModel personViewModel)
        {
            // Create the view model.
            AddressViewModel viewModel = ViewModelSource.Create(() => new AddressViewModel());

            // Set the folder.
            viewModel.Folder = folder;

            // Set the person view model
            viewModel.PersonViewModel = personViewModel;

            // Load the data.
            await viewModel.LoadData();

            // Return the new view model.
            return viewModel;
        }

        /// <summary>
        /// Used by initialization logic to preform any initialization specific to the view.
        /// </summary>
        protected Task LoadData()
        {
            // Nothing is fetched here. The view counts as initialized at once, and the collections
            // stay empty until SetAddressesForPerson fills them.
            IsInitialized = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The default, empty initialization method, this is called after all initialization has occurred. This
        /// is a convenience method that can be explicitly overridden in place of <see cref="Initializer"/>.
        /// </summary>
        protected override Task Initialize()
        {
            // Nothing runs after initialization for this view. The work happens in Create and
            // SetAddressesForPerson.
            return Task.CompletedTask;
        }

        #endregion

        #region Edit Methods

        /// <summary>
        /// This method is called when one of the tracked collections changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            // The base call records the change so Saving can act on it. It must stay before the
            // caption refresh.
            base.CollectionChanged(sender, e);

            // The owning person's caption is read again on every add or remove in any of the three
            // collections, so the person view can show the change.
            PersonViewModel.RaisePropertyChanged(x => x.Caption);
        }

        #endregion

        /// <summary>
        /// Set the person info for this instance.
        /// </summary>
        /// <param name="person"></param>
        public void SetAddressesForPerson(PersonInfo person)
        {
            // Add the existing address if any exist
            PhoneNumbers = person.Addresses != null ? new ObservableCollection<PhoneViewModel>(
                person.Addresses.OfType<PhoneInfo>().Select(x => PhoneViewModel.Create(x))) : new ObservableCollection<PhoneViewModel>();

            // OfType picks entries by their runtime type, so one mixed Addresses list splits into
            // the three collections. A null Addresses gives empty collections, not null ones.
            EmailAddresses = person.Addresses != null ? new ObservableCollection<EmailAddressViewModel>(
                person.Addresses.OfType<EmailAddressInfo>().Select(x => EmailAddressViewModel.Create(x))) : new ObservableCollection<EmailAddressViewModel>();

            MailingAddresses = person.Addresses != null ? new ObservableCollection<MailingAddressViewModel>(
                person.Addresses.OfType<MailingAddressInfo>().Select(x => MailingAddressViewModel.Create(x))) : new ObservableCollection<MailingAddressViewModel>();

            // Handlers are attached to the newly assigned collections. Without this, adds and
            // removes in them would not create change trackers.
            this.AddCollectionChangedEventHandler(PhoneNumbers);
            this.AddCollectionChangedEventHandler(EmailAddresses);
            this.AddCollectionChangedEventHandler(MailingAddresses);
            
            // Clears the trackers last, so that loading existing addresses is never sent to the
            // server as a set of creates.
            ChangeTrackers.Clear();
        }

        /// <summary>
        /// This method is overridden to save the contents of the document.
        /// </summary>
        public override async Task Saving()
        {
            // Trackers run in order, with one awaited server call at a time. Each tracker is
            // removed once handled. If a call throws, the loop stops and only the unsent changes
            // stay pending.
            foreach (ChangeTracker changeTracker in ChangeTrackers.ToList())
            {
                AddressInfo address = null;

                // BaseType is compared because ViewModelSource.Create returns a generated
                // subclass. GetType() itself never equals PhoneViewModel, so GetType() alone would
                // match nothing. A tracker of any other type leaves address null and is skipped.
                if (changeTracker.KeepObject.GetType().BaseType == typeof(PhoneViewModel))
                {
                    address = ((PhoneViewModel)changeTracker.KeepObject).Item;
                }

                else if (changeTracker.KeepObject.GetType().BaseType == typeof(EmailAddressViewModel))
                {
                    address = ((EmailAddressViewModel)changeTracker.KeepObject).Item;
                }

                else if (changeTracker.KeepObject.GetType().BaseType == typeof(MailingAddressViewModel))
                {
                    address = ((MailingAddressViewModel)changeTracker.KeepObject).Item;
                }

                // Trackers whose object has no matching address type do nothing at all.
                if (address != null)
                {
                    if (changeTracker.ChangeType == ChangeType.Create)
                    {
                        AddressInfo responseAddress;

                        if (changeTracker.KeepObject.GetType().BaseType == typeof(PhoneViewModel))
                        {
                            PhoneViewModel changeTrackerObject = (PhoneViewModel)changeTracker.KeepObject;

                            // The server's answer replaces the local item, so later updates and
                            // deletes use the server's copy rather than the unsaved one.
                            responseAddress = await GlobalContext.Client.AddAddressAsync(
                                PersonViewModel.Item, address
                            );

                            changeTrackerObject.Item = (PhoneInfo)responseAddress;
                        }

                        else if (changeTracker.KeepObject.GetType().BaseType == typeof(EmailAddressViewModel))
                        {
                            EmailAddressViewModel changeTrackerObject = (EmailAddressViewModel)changeTracker.KeepObject;

                            responseAddress = await GlobalContext.Client.AddAddressAsync(
                                PersonViewModel.Item, address
                            );

                            changeTrackerObject.Item = (EmailAddressInfo)responseAddress;
                        }

                        else if (changeTracker.KeepObject.GetType().BaseType == typeof(MailingAddressViewModel))
                        {
                            MailingAddressViewModel changeTrackerObject = (MailingAddressViewModel)changeTracker.KeepObject;

                            responseAddress = await GlobalContext.Client.AddAddressAsync(
                                PersonViewModel.Item, address
                            );

                            changeTrackerObject.Item = (MailingAddressInfo)responseAddress;
                        }
                    }

                    else if (changeTracker.ChangeType == ChangeType.Update)
                    {
                        // Updates send the edited item as it stands, with no reply used.
                        await GlobalContext.Client.UpdateAddressAsync(address);
                    }

                    else if (changeTracker.ChangeType == ChangeType.Delete)
                    {
                        // Deletes send the item that was held when it was removed from the
                        // collection.
                        await GlobalContext.Client.DeleteAddressAsync(address);
                    }
                }

                ChangeTrackers.Remove(changeTracker);
            }
            
            // Reached only when every call has succeeded. The list is cleared so the next save
            // does not send the same changes again.
            ChangeTrackers.Clear();
        }

        public void AddPhoneNumber()
        {
            string phoneType;

            // Picks the first unused type in the order Mobile, Work, Home, else Other. For
            // example, with Mobile and Work present a new entry gets Home. Only Other can repeat.
            if (!PhoneNumbers.Any(x => x.Type == "Mobile"))
            {
                phoneType = "Mobile";
            }

            else if (!PhoneNumbers.Any(x => x.Type == "Work"))
            {
                phoneType = "Work";
            }

            else if (!PhoneNumbers.Any(x => x.Type == "Home"))
            {
                phoneType = "Home";
            }

            else
            {
                phoneType = "Other";
            }

            PhoneViewModel phoneNumber = PhoneViewModel.Create(new PhoneInfo
            {
                Type = phoneType
            });

            // Adding raises CollectionChanged, which records a create for the next save.
            PhoneNumbers.Add(phoneNumber);
        }

        public void RemovePhoneNumber(PhoneViewModel phone)
        {
            // Removing raises CollectionChanged, which records a delete. An item not in the
            // collection is ignored.
            PhoneNumbers.Remove(phone);
        }


        public void AddEmailAddress()
        {
            string emailType;

            // Same rule as for phones, without Mobile: Work, then Home, else Other.
            if (!EmailAddresses.Any(x => x.Type == "Work"))
            {
                emailType = "Work";
            }

            else if (!EmailAddresses.Any(x => x.Type == "Home"))
            {
                emailType = "Home";
            }

            else
            {
                emailType = "Other";
            }

            EmailAddressViewModel emailAddress = EmailAddressViewModel.Create(new EmailAddressInfo
            {
                Type = emailType
            });

            EmailAddresses.Add(emailAddress);
        }

        public void RemoveEmailAddress(EmailAddressViewModel emailAddress)
        {
            EmailAddresses.Remove(emailAddress);
        }


        public void AddMailingAddress()
        {
            string mailingType;

            // Same rule as for email: Work, then Home, else Other.
            if (!MailingAddresses.Any(x => x.Type == "Work"))
            {
                mailingType = "Work";
            }

            else if (!MailingAddresses.Any(x => x.Type == "Home"))
            {
                mailingType = "Home";
            }

            else
            {
                mailingType = "Other";
            }

            MailingAddressViewModel mailingAddress = MailingAddressViewModel.Create(new MailingAddressInfo
            {
                Type = mailingType
            });

            MailingAddresses.Add(mailingAddress);
        }

        public void RemoveMailingAddress(MailingAddressViewModel mailingAddress)
        {
            MailingAddresses.Remove(mailingAddress);
        }
    }
}
