/*
 * Drives the modal dialog that creates or edits a visitor (an AttendeeInfo) together with its
 * linked PersonInfo, ID photo, addresses and restriction flag. ShowDialog builds a DevExpress POCO
 * proxy and sets Folder. It then awaits InitDialog, which loads the person, visit code,
 * restriction state, names, photo, address rows and badge types, and finally resets IsDirty. Only
 * after that does it open the window modally. Saving checks the email count and the validation
 * errors, then writes the person, the ID images and the pending address changes in that order. The
 * state shared across these steps is IsDirty, IsPhotoDirty and the base class's ChangeTrackers.
 * Folder must be set before InitDialog, because LoadBadges and the add-person call read it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Errors are reported through INotifyDataErrorInfo only while IsSubmitting is true, so empty
    /// name fields show no error until a save is attempted.
    /// </summary>
    public class CreateVisitorViewModel : DocumentViewModel<AttendeeInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Starts empty so bindings have a collection before InitDialog; SetAddressesForPerson
        /// replaces it with rows built from the person's addresses.
        /// </summary>
        public virtual ObservableCollection<PhoneViewModel> PhoneNumbers { get; set; } = new ObservableCollection<PhoneViewModel>();

        public virtual ObservableCollection<EmailAddressViewModel> EmailAddresses { get; set; } = new ObservableCollection<EmailAddressViewModel>();

        public virtual ObservableCollection<MailingAddressViewModel> MailingAddresses { get; set; } = new ObservableCollection<MailingAddressViewModel>();

        public virtual ObservableCollection<BadgeTypeInfo> Badges { get; set; } = new ObservableCollection<BadgeTypeInfo>();

        /// <summary>
        /// Holds the loaded person, or a new empty PersonInfo when the attendee has no PersonKey or
        /// the lookup returns nothing. Saving replaces it with the server's copy when a new person
        /// is added.
        /// </summary>
        public PersonInfo Person { get; set; }

        public virtual string FirstName { get; set; }

        /// <summary>
        /// Copied from Item.Card at load time. DeleteCard sets it to null while Item.Card stays
        /// set, and Saving uses that difference to decide whether to send an attendee update.
        /// </summary>
        public virtual CardAssignmentInfo Card { get; set; }

        /// <summary>
        /// Computed on each read and never announced through PropertyChanged. It is true only when
        /// the card has an expiry at or after the current UTC time; with no card or no expiry it is
        /// false.
        /// </summary>
        public virtual bool ShowDelete
        {
            get
            {
                if (Item.Card?.ExpiresOn is { } exp)
                {
                    var now = DateTime.UtcNow;
                    return exp >= now;
                }
                return false;
            }
        }

        public virtual string LastName { get; set; }

        public virtual string VisitCode { get; set; }

        public BadgeTypeInfo BadgeType { get; set; }

        /// <summary>
        /// Reads CanSave on every access, so its value follows IsDirty and the pending trackers.
        /// </summary>
        public bool AllowSave => CanSave();

        public bool IsNewVisitor { get; set; }

        public bool IsRestricted { get; set; }

        public bool CanRestrict { get; set; }

        /// <summary>
        /// Caption text picked from IsRestricted. Because it is computed, InitDialog and Restrict
        /// raise its change notification by hand.
        /// </summary>
        public string Restricted => IsRestricted ? Properties.Resources.Unresrict : Properties.Resources.Restrict_Visitor;

        /// <summary>
        /// Set to OK after a successful save and to Cancel by Cancel. The caller of ShowDialog
        /// reads it once the window has closed.
        /// </summary>
        public MessageBoxResult ButtonResult { get; set; }

        public CreateVisitorView CreateVisitorView { get; set; }

        /// <summary>
        /// A null or empty key marks a new visitor. This decides whether a blank email row is added
        /// at load and which photo branch Saving takes.
        /// </summary>
        public CreateVisitorViewModel(AttendeeInfo visitor) : base(visitor)
        {
            IsNewVisitor = string.IsNullOrEmpty(visitor.Key);
        }

        /// <summary>
        /// The window's ShowDialog blocks until the window closes, so the returned view model
        /// already holds ButtonResult and the saved state.
        /// </summary>
        public static async Task<CreateVisitorViewModel> ShowDialog(AttendeeInfo visitor, FolderInfo folder)
        {
            CreateVisitorViewModel createVisitorsViewModel = ViewModelSource.Create(() => new CreateVisitorViewModel(visitor));
            createVisitorsViewModel.Folder = folder;

            await createVisitorsViewModel.InitDialog();

            createVisitorsViewModel.CreateVisitorView = new CreateVisitorView { Owner = GlobalContext.MainView };

            // The ?? binds only to the resource, as in key != null ? CommonName : (resource ??
            // ""). An empty, non-null key therefore still shows CommonName as the title.
            createVisitorsViewModel.CreateVisitorView.Title = visitor.Key != null ? visitor.CommonName : Properties.Resources.Create_Visitor ?? "";

            createVisitorsViewModel.CreateVisitorView.DataContext = createVisitorsViewModel;

            createVisitorsViewModel.CreateVisitorView.ShowDialog();

            return createVisitorsViewModel;
        }

        public async Task InitDialog()
        {
            // The first element returned for the key is cast to PersonInfo. An empty result falls
            // back to a new PersonInfo, so Person is not null after this line.
            Person = Item.PersonKey != null ? (PersonInfo)(await GlobalContext.Client.GetByIdsAsync(Item.PersonKey))
                .FirstOrDefault() ?? new PersonInfo() : new PersonInfo();

            Card = Item.Card;
            try
            {
                // Takes the nickname of the first moniker in the "Visit Code" namespace, or null
                // when there is none. The catch also turns a null Monikers list, which makes Where
                // throw, into null.
                VisitCode = Item.Monikers.Where(x => x.Namespace == "Visit Code").Select(x => x.Nickname).FirstOrDefault();
            }
            catch
            {
                VisitCode = null;
            }

            // Restriction is the presence of a metadata entry with this application key. A null
            // Person or null Metadata counts as not restricted.
            IsRestricted = Person?.Metadata?.Any(x => x.Application == "lanmerel.visitormanagement.restrictedvisitor") ?? false;

            // IsRestricted is a plain property and Restricted is computed, so neither raises its
            // own change notification.
            RaisePropertyChanged(() => Restricted);
            RaisePropertyChanged(() => IsRestricted);

            // Only attendees with an Href get the restrict option, their stored names and a photo
            // lookup. For new visitors the names stay empty.
            if (!string.IsNullOrEmpty(Item.Href))
            {
                CanRestrict = true;
                RaisePropertyChanged(() => CanRestrict);
                FirstName = Person.GivenName;
                LastName = Person.Surname;
                await LoadPhotoId();
            }

            // Runs after Person is resolved, because the address rows come from Person.Addresses.
            SetAddressesForPerson(Person);

            await LoadBadges();

            // Setting FirstName and LastName above goes through OnPropertyChanged and marks the
            // model dirty. This reset keeps the loaded values from counting as user edits.
            IsDirty = false;
        }

        protected override void CollectionChanged(object sender, EventArgs e)
        {
            base.CollectionChanged(sender, e);
        }

        /// <summary>
        /// Splits the person's addresses by runtime type into the three row collections and hooks
        /// the base class's change handlers onto each one. ChangeTrackers is then cleared so the
        /// loaded rows are not sent back as pending changes.
        /// </summary>
        private void SetAddressesForPerson(PersonInfo person)
        {
            PhoneNumbers = person.Addresses != null ? new ObservableCollection<PhoneViewModel>(person.Addresses.OfType<PhoneInfo>().Select(x => PhoneViewModel.Create(x))) : new ObservableCollection<PhoneViewModel>();

            EmailAddresses = person.Addresses != null ? new ObservableCollection<EmailAddressViewModel>(person.Addresses.OfType<EmailAddressInfo>().Select(x => EmailAddressViewModel.Create(x))) : new ObservableCollection<EmailAddressViewModel>();

            MailingAddresses = person.Addresses != null ? new ObservableCollection<MailingAddressViewModel>(person.Addresses.OfType<MailingAddressInfo>().Select(x => MailingAddressViewModel.Create(x))) : new ObservableCollection<MailingAddressViewModel>();

            AddCollectionChangedEventHandler(PhoneNumbers);
            AddCollectionChangedEventHandler(EmailAddresses);
            AddCollectionChangedEventHandler(MailingAddresses);

            ChangeTrackers.Clear();

            // The blank email row for a new visitor is added after the clear, so whatever tracking
            // the collection handler records for it is kept.
            if (IsNewVisitor)
            {
                AddEmailAddress();
            }
        }

        /// <summary>
        /// A null ChangeTrackers makes the comparison false rather than throwing. IsPhotoDirty is
        /// not part of this check.
        /// </summary>
        public override bool CanSave()
        {
            return IsDirty || ChangeTrackers?.Any() == true;
        }

        /// <summary>
        /// On success Badges is replaced with a new collection. On failure the exception is
        /// rethrown while IsInitialized is false; otherwise it is reported and Badges keeps its
        /// previous contents.
        /// </summary>
        private async Task LoadBadges()
        {
            try
            {
                var badgeTypes = await GlobalContext.Client.GetBadgeTypesAsync(Folder);
                Badges = new ObservableCollection<BadgeTypeInfo>(badgeTypes);
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }

                GlobalContext.HandleException(e, "CreateVisitorViewModel", "LoadBadges");
            }
        }

        /// <summary>
        /// Works in two stages. The first loads the visitor's image for display and the person's
        /// image only as a reference, reporting any failure without throwing. The second shows the
        /// person's image when no visitor image was loaded. There a NotFound status returns
        /// silently, and other errors are rethrown while IsInitialized is false.
        /// </summary>
        private async Task LoadPhotoId()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
                {
                    VisitorIdPhoto = await GlobalContext.Client.GetImageByCategoryAsync(Item, "ID Photo");
                    // VisitorIdPhoto is assigned before IdPhotoImage so that the setter compares
                    // against the same array and leaves IsPhotoDirty false.
                    IdPhotoImage = VisitorIdPhoto.Image;
                }

                if (Person.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
                {
                    PersonIdPhoto = await GlobalContext.Client.GetImageByCategoryAsync(Person, "ID Photo");
                }
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, "CreateVisitorViewModel", "LoadPhotoId");
            }

            try
            {
                // This stage runs only when the first stage produced neither a visitor image
                // object nor displayed bytes, for example when the visitor has no key or its image
                // request threw.
                if (Person.Key != null && GlobalContext.HasReadPermission("ImagePointer") && IdPhotoImage == null && VisitorIdPhoto == null)
                {
                    PersonIdPhoto = await GlobalContext.Client.GetImageByCategoryAsync(Person, "ID Photo");
                    // PersonIdPhoto is assigned first and VisitorIdPhoto is null here, so the
                    // setter compares against this same array and the photo stays clean.
                    IdPhotoImage = PersonIdPhoto.Image;
                }
            }
            catch (Exception e)
            {
                // A missing person image is a normal case, and a NotFound status ends the method
                // without raising an error.
                if (e is FailedOutcomeException && ((FailedOutcomeException)e).HttpStatus == HttpStatusCode.NotFound)
                {
                    return;
                }

                if (!IsInitialized)
                {
                    throw e;
                }

                GlobalContext.HandleException(e, "PersonViewModel", "LoadPhotoId");
            }
        }

        public ImageInfo VisitorIdPhoto { get; set; }
        public ImageInfo PersonIdPhoto { get; set; }

        /// <summary>
        /// The setter compares the new value with the visitor image's bytes when a visitor image
        /// object exists, and otherwise with the person image's bytes. The != on byte[] compares
        /// references, so a fresh array with identical content counts as dirty. Example: with no
        /// image objects, setting null leaves it clean, because null != null is false.
        /// </summary>
        public virtual byte[] IdPhotoImage
        {
            get => GetProperty(() => IdPhotoImage);
            set
            {
                SetProperty(() => IdPhotoImage, value);
                IsPhotoDirty = VisitorIdPhoto != null
                    ? VisitorIdPhoto?.Image != value
                    : PersonIdPhoto?.Image != value;
            }
        }

        public virtual bool IsPhotoDirty { get; set; }

        /// <summary>
        /// Save is refused with a message unless at least one email row exists. After that, setting
        /// IsSubmitting turns on the name checks, and any error on the form or on a row leaves the
        /// dialog open with nothing sent.
        /// </summary>
        public override async Task Saving()
        {
            if (!EmailAddresses.Any())
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.A_created_visitor_must_have_a_valid_email_address,
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }

            try
            {
                IsSubmitting = true;
                // This is evaluated after IsSubmitting is set, so empty first or last names now
                // count as errors.
                if (!HasErrors)
                {
                    if (!EmailAddresses.Any(x => x.HasErrors))
                    {
                        if (!PhoneNumbers.Any(x => x.HasErrors))
                        {
                            if (!MailingAddresses.Any(x => x.HasErrors))
                            {
                                // The person is written only when names or the card changed.
                                // CommonName is built as surname, comma, given name; for example
                                // LastName "Doe" and FirstName "Ann" give "Doe, Ann", which is
                                // also copied to the attendee.
                                if (IsDirty)
                                {
                                    Person.Surname = LastName;
                                    Person.GivenName = FirstName;
                                    Person.CommonName = LastName + ", " + FirstName;
                                    Item.CommonName = Person.CommonName;
                                    // An empty Href takes the add path, and the new person's key
                                    // is linked to the attendee through PersonKey.
                                    if (string.IsNullOrEmpty(Href))
                                    {
                                        Person = await GlobalContext.Client.AddPersonAsync(Folder, Person, false);
                                        Item.PersonKey = Person.Key;
                                    }
                                    else
                                    {
                                        await GlobalContext.Client.UpdatePersonAsync(Person);

                                        // Card is null while Item.Card is still set only after
                                        // DeleteCard. In that case the attendee is sent so its
                                        // changed expiry is stored.
                                        if (Card == null && Item.Card != null)
                                        {
                                            await GlobalContext.Client.UpdateAttendeeAsync(Item);
                                        }
                                    }

                                    IsDirty = false;
                                }

                                if (IsPhotoDirty)
                                {
                                    // For a new visitor, both image objects are built from the
                                    // chosen bytes but only the person image is sent to the
                                    // server. VisitorIdPhoto stays a local object.
                                    if (IsNewVisitor)
                                    {
                                        VisitorIdPhoto = new ImageInfo
                                        {
                                            CommonName = $"{Properties.Resources.ID_Photo_for} {Item.CommonName}",
                                            Image = IdPhotoImage,
                                            Category = "ID Photo"
                                        };

                                        PersonIdPhoto = new ImageInfo
                                        {
                                            CommonName = $"{Properties.Resources.ID_Photo_for} {Person.CommonName}",
                                            Image = IdPhotoImage,
                                            Category = "ID Photo"
                                        };

                                        PersonIdPhoto = await GlobalContext.Client.AddImageToObjectAsync(Person, PersonIdPhoto);
                                    }
                                    else
                                    {
                                        // When the photo was cleared, each existing image object
                                        // is deleted. The else below belongs only to the
                                        // person-image check.
                                        if(IdPhotoImage == null && VisitorIdPhoto != null)
                                        {
                                            await GlobalContext.Client.DeleteImageAsync(VisitorIdPhoto);
                                        }

                                        if (IdPhotoImage == null && PersonIdPhoto != null)
                                        {
                                            await GlobalContext.Client.DeleteImageAsync(PersonIdPhoto);
                                        }
                                        else
                                        {
                                            // Branches on which image objects exist. With none,
                                            // the person image is added and then the visitor
                                            // image. With only the person image, the visitor image
                                            // is added and the person image keeps its old bytes.
                                            // With only the visitor image, it is updated and a
                                            // person image is added. With both, both are updated.
                                            if (IdPhotoImage != null)
                                            {
                                                if (VisitorIdPhoto == null && PersonIdPhoto == null)
                                                {
                                                    VisitorIdPhoto = new ImageInfo
                                                    {
                                                        CommonName = $"{Properties.Resources.ID_Photo_for} {Item.CommonName}",
                                                        Image = IdPhotoImage,
                                                        Category = "ID Photo"
                                                    };

                                                    PersonIdPhoto = new ImageInfo
                                                    {
                                                        CommonName = $"{Properties.Resources.ID_Photo_for} {Person.CommonName}",
                                                        Image = IdPhotoImage,
                                                        Category = "ID Photo"
                                                    };

                                                    PersonIdPhoto = await GlobalContext.Client.AddImageToObjectAsync(Person, PersonIdPhoto);
                                                    VisitorIdPhoto = await GlobalContext.Client.AddImageToObjectAsync(Item, VisitorIdPhoto);
                                                }
                                                else if (VisitorIdPhoto == null && PersonIdPhoto != null)
                                                {
                                                    VisitorIdPhoto = new ImageInfo
                                                    {
                                                        CommonName = $"{Properties.Resources.ID_Photo_for} {Item.CommonName}",
                                                        Image = IdPhotoImage,
                                                        Category = "ID Photo"
                                                    };

                                                    VisitorIdPhoto = await GlobalContext.Client.AddImageToObjectAsync(Item, VisitorIdPhoto);
                                                }
                                                else if(VisitorIdPhoto != null && PersonIdPhoto == null)
                                                {
                                                    VisitorIdPhoto.Image = IdPhotoImage;

                                                    await GlobalContext.Client.UpdateImageAsync(VisitorIdPhoto);

                                                    PersonIdPhoto = new ImageInfo
                                                    {
                                                        CommonName = $"{Properties.Resources.ID_Photo_for} {Person.CommonName}",
                                                        Image = IdPhotoImage,
                                                        Category = "ID Photo"
                                                    };

                                                    PersonIdPhoto = await GlobalContext.Client.AddImageToObjectAsync(Person, PersonIdPhoto);
                                                }
                                                else if (VisitorIdPhoto != null && PersonIdPhoto != null)
                                                {
                                                    VisitorIdPhoto.Image = IdPhotoImage;
                                                    PersonIdPhoto.Image = IdPhotoImage;

                                                    await GlobalContext.Client.UpdateImageAsync(VisitorIdPhoto);
                                                    await GlobalContext.Client.UpdateImageAsync(PersonIdPhoto);
                                                }
                                            }

                                            // These placeholders have no Image. Later IdPhotoImage
                                            // assignments then compare against a non-null object
                                            // whose Image is null, so any non-null photo counts as
                                            // dirty.
                                            if (VisitorIdPhoto == null)
                                            {
                                                VisitorIdPhoto = new ImageInfo
                                                {
                                                    CommonName = $"{Properties.Resources.ID_Photo_for} {Item.CommonName}",
                                                    Category = "ID Photo"
                                                };
                                            }

                                            if (PersonIdPhoto == null)
                                            {
                                                PersonIdPhoto = new ImageInfo
                                                {
                                                    CommonName = $"{Properties.Resources.ID_Photo_for} {Person.CommonName}",
                                                    Category = "ID Photo"
                                                };
                                            }
                                        }
                                    }

                                    // Cleared only after every image call has succeeded; an
                                    // exception above leaves the photo marked dirty for the next
                                    // attempt.
                                    IsPhotoDirty = false;
                                }

                                // Pending address changes are replayed only once the person has a
                                // key. Iterating over a ToList copy allows each tracker to be
                                // removed as soon as its call succeeds.
                                if (Person.Key != null)
                                {
                                    foreach (var change in ChangeTrackers.ToList())
                                    {
                                        AddressInfo a = null;
                                        // The test matches objects whose direct base class is the
                                        // row view model type, such as DevExpress POCO proxies. A
                                        // tracker whose object matches none of the three types
                                        // gets a null address and is just removed.
                                        if (change.KeepObject.GetType().BaseType == typeof(PhoneViewModel))
                                        {
                                            a = ((PhoneViewModel)change.KeepObject).Item;
                                        }
                                        else if (change.KeepObject.GetType().BaseType == typeof(EmailAddressViewModel))
                                        {
                                            a = ((EmailAddressViewModel)change.KeepObject).Item;
                                        }
                                        else if (change.KeepObject.GetType().BaseType == typeof(MailingAddressViewModel))
                                        {
                                            a = ((MailingAddressViewModel)change.KeepObject).Item;
                                        }

                                        if (a != null)
                                        {
                                            // For an add, the server's returned address replaces
                                            // the row's Item, so later updates or deletes on that
                                            // row use the stored address.
                                            if (change.ChangeType == ChangeType.Add)
                                            {
                                                AddressInfo add;
                                                if (change.KeepObject.GetType().BaseType == typeof(PhoneViewModel))
                                                {
                                                    PhoneViewModel vm = (PhoneViewModel)change.KeepObject;
                                                    add = await GlobalContext.Client.AddAddressAsync(Person, a);
                                                    vm.Item = (PhoneInfo)add;
                                                }
                                                else if (change.KeepObject.GetType().BaseType == typeof(EmailAddressViewModel))
                                                {
                                                    EmailAddressViewModel vm = (EmailAddressViewModel)change.KeepObject;
                                                    add = await GlobalContext.Client.AddAddressAsync(Person, a);
                                                    vm.Item = (EmailAddressInfo)add;
                                                }
                                                else if (change.KeepObject.GetType().BaseType == typeof(MailingAddressViewModel))
                                                {
                                                    MailingAddressViewModel vm = (MailingAddressViewModel)change.KeepObject;
                                                    add = await GlobalContext.Client.AddAddressAsync(Person, a);
                                                    vm.Item = (MailingAddressInfo)add;
                                                }
                                            }
                                            else if (change.ChangeType == ChangeType.Update)
                                            {
                                                await GlobalContext.Client.UpdateAddressAsync(a);
                                            }
                                            else if (change.ChangeType == ChangeType.Delete)
                                            {
                                                await GlobalContext.Client.DeleteAddressAsync(a);
                                            }
                                        }

                                        ChangeTrackers.Remove(change);
                                    }

                                    // Trackers are cleared only after every address call succeeds.
                                    // On an exception the unsent ones remain for another attempt.
                                    ChangeTrackers.Clear();
                                }

                                // Reached only when every validation check passed and no call
                                // threw. An exception instead shows the handled message and leaves
                                // the dialog open.
                                ButtonResult = MessageBoxResult.OK;
                                CreateVisitorView.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, "CreateVisitorViewModel", "Saving"), Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// The window is closed before ButtonResult is set to Cancel.
        /// </summary>
        public void Cancel()
        {
            CreateVisitorView.Close();
            ButtonResult = MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Toggles the restriction. Removing it needs an OK confirmation, and its failures are
        /// reported here. Adding it goes through the restriction prompt and writes a metadata
        /// object; failures from that call propagate to the caller. Both paths send RefreshRequired
        /// for the folder's metadata, so other views can reload.
        /// </summary>
        public async Task Restrict()
        {
            if (IsRestricted)
            {
                if (DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.Restricted_Access_Confirm, Properties.Resources.Remove_Restricted_Access, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    try
                    {
                        await GlobalContext.Client.RemoveMetadataAsync(Person, "lanmerel.visitormanagement.restrictedvisitor");

                        IsRestricted = false;

                        RaisePropertyChanged(() => IsRestricted);
                        RaisePropertyChanged(() => Restricted);
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(MetadataItem) });
                    }
                    catch (Exception e)
                    {
                        GlobalContext.HandleException(e, "RestrictedAccessListViewModel", "Restrict");
                    }
                }
            }
            else
            {
                var restrictVisitorViewModel = RestrictVisitorViewModel.ShowDialog();

                if (restrictVisitorViewModel.Result == PromptButtons.Ok)
                {
                    await GlobalContext.Client.SetMetadataAsync(Person, "lanmerel.visitormanagement.restrictedvisitor",
                        new
                        {
                            restrictVisitorViewModel.Data.Reason,
                            RestrictedAsOf = restrictVisitorViewModel.Data.RestrictedAsOf.ToUniversalTime().ToString(),
                            restrictVisitorViewModel.Data.RestrictedBy,
                            restrictVisitorViewModel.Data.RestrictionAuthority,
                            restrictVisitorViewModel.Data.RestrictionAuthorityContact
                        }, false);

                    IsRestricted = true;

                    RaisePropertyChanged(() => IsRestricted);
                    RaisePropertyChanged(() => Restricted);

                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(MetadataItem) });
                }
            }
        }

        public void AddPhoneNumber()
        {
            // Picks the first type not yet in use from Mobile, Work and Home, and falls back to
            // Other. Example: with Mobile and Work present, the new row is Home; once all three
            // exist, every new row is Other.
            var type = !PhoneNumbers.Any(x => x.Type == "Mobile") ? "Mobile" : !PhoneNumbers.Any(x => x.Type == "Work") ? "Work" : !PhoneNumbers.Any(x => x.Type == "Home") ? "Home" : "Other";
            var add = PhoneViewModel.Create(new PhoneInfo
            {
                Type = type,
            });
            PhoneNumbers.Add(add);
        }

        /// <summary>
        /// Removing the row from the collection is what lets the collection handlers see the
        /// deletion.
        /// </summary>
        public void RemovePhoneNumber(PhoneViewModel phone)
        {
            PhoneNumbers.Remove(phone);
        }

        public void AddEmailAddress()
        {
            // Uses the same first-unused rule, with the order Work, Home, then Other.
            var type = !EmailAddresses.Any(x => x.Type == "Work") ? "Work" : !EmailAddresses.Any(x => x.Type == "Home") ? "Home" : "Other";
            var add = EmailAddressViewModel.Create(new EmailAddressInfo
            {
                Type = type,
            });
            EmailAddresses.Add(add);
        }

        public void RemoveEmailAddress(EmailAddressViewModel emailAddress)
        {
            EmailAddresses.Remove(emailAddress);
        }

        public void AddMailingAddress()
        {
            // Uses the same first-unused rule as email addresses: Work, Home, then Other.
            var type = !MailingAddresses.Any(x => x.Type == "Work") ? "Work" : !MailingAddresses.Any(x => x.Type == "Home") ? "Home" : "Other";
            var add = MailingAddressViewModel.Create(new MailingAddressInfo
            {
                Type = type,
            });
            MailingAddresses.Add(add);
        }

        public void RemoveMailingAddress(MailingAddressViewModel mailingAddress)
        {
            MailingAddresses.Remove(mailingAddress);
        }

        /// <summary>
        /// Only name edits set IsDirty here; every other property change is left to the base class.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FirstName) || e.PropertyName == nameof(LastName))
            {
                IsDirty = true;
            }

            base.OnPropertyChanged(sender, e);
        }

        private bool isSubmitting;
        /// <summary>
        /// Raising change notifications for both names makes bound fields refresh, so the
        /// empty-name errors from GetErrors can show. The flag is copied only to rows that have a
        /// pending tracker, not to unchanged loaded rows.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;

                RaisePropertyChanged(() => FirstName);
                RaisePropertyChanged(() => LastName);

                foreach (var change in ChangeTrackers.Select(x => x.KeepObject).OfType<PhoneViewModel>())
                {
                    change.IsSubmitting = value;
                }

                foreach (var change in ChangeTrackers.Select(x => x.KeepObject).OfType<EmailAddressViewModel>())
                {
                    change.IsSubmitting = value;
                }

                foreach (var change in ChangeTrackers.Select(x => x.KeepObject).OfType<MailingAddressViewModel>())
                {
                    change.IsSubmitting = value;
                }
            }
        }

        /// <summary>
        /// Non-null whenever either name check in GetErrors fails while submitting.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns at most one message. First name is checked before last name, so when both are
        /// empty and the property is null, only the first-name message comes back.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(FirstName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(FirstName))
                {
                    return new[] { Properties.Resources.Please_enter_a_first_name };
                }
            }

            if (propertyName == null || propertyName == nameof(LastName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(LastName))
                {
                    return new[] { Properties.Resources.Please_enter_a_last_name };
                }
            }

            return null;
        }

        /// <summary>
        /// Marks the card as expired at the current UTC time on the attendee and sets the local
        /// Card to null. IsDirty ensures Saving enters the branch that sends the attendee update.
        /// </summary>
        public void DeleteCard()
        {
            Card = null;
            Item.Card.ExpiresOn = DateTime.UtcNow;
            IsDirty = true;
            RaisePropertyChanged(nameof(Card));
        }
    }
}
