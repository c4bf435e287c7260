/*
 * Saves a person edited in this document view to the server through GlobalContext.Client, in one
 * asynchronous Saving pass. Checks on access levels, scheduled access levels and the error state
 * of every sub-form run first, and any failure either shows a warning or raises a View flag with
 * nothing sent. A person without an Href is created in one request that carries its links,
 * addresses, cards and moniker. An existing person is updated instead, and its pending edits are
 * replayed from ChangeTrackers, one server call for each tracked create, update or delete. Server
 * failures reach one catch, which turns known JSON error bodies into localized messages.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using Flurl;
using Flurl.Http;
using FrameworkElement = System.Windows.FrameworkElement;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Security.Policy;
using DevExpress.Mvvm;
using System.Windows.Xps.Serialization;
using System.Dynamic;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Runs the save command, overriding the base DocumentViewModel. Each server call is
        /// awaited before the next one starts, because later calls rely on the Key and links
        /// returned by earlier ones, such as the stored person that AddPersonAsync puts into Item.
        /// Exceptions from these calls are handled by the catch at the bottom, which shows them in
        /// message boxes instead of passing them to the caller.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // This is set before any check runs, so it is already true while the warnings
                // below are shown and while every server call is awaited.
                IsSubmitting = true;

                // Access levels not valid
                if (AssignedAccessLevels.Any(x => x.Item is null))
                {
                    // Each of these four checks shows a warning and ends the save without a server
                    // call. None of them reaches the View flags further down, because those sit in
                    // the final else branch. A row in AssignedAccessLevels whose Item is still
                    // null blocks the save.
                    DXMessageBox.Show(Resources.Saving_is_disabled_because_there_are_unselected_access_levels,
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                }
                else if (AssignedScheduledAccessLevels.Any(x => x.Key is null))
                {
                    // A row in AssignedScheduledAccessLevels with a null Key blocks the save and
                    // gets its own warning text, in the same way as a regular row with no Item.
                    DXMessageBox.Show(Resources.Saving_is_disabled_because_there_are_unselected_scheduled_access_levels,
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                }
                else if (AssignedScheduledAccessLevels.Any(x => ((ScheduledAccessLevelInfo)x.Item).ActiveOn?.ToUniversalTime() >= ((ScheduledAccessLevelInfo)x.Item).ExpiresOn.ToUniversalTime() || ((ScheduledAccessLevelInfo)x.Item).ExpiresOn.ToUniversalTime() <= DateTime.UtcNow))
                {
                    // Dates are compared in UTC. A row fails if it activates at or after its
                    // expiry, or if it has already expired. Example: ActiveOn 10:00 with ExpiresOn
                    // 09:00 fails the first test, and ExpiresOn yesterday fails the second. A null
                    // ActiveOn makes the first comparison false, so that row is judged on its
                    // expiry alone.
                    DXMessageBox.Show(Resources.Saving_is_disabled_because_there_are_scheduled_access_levels_with_invalid_activation_or_expiry_dates,
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                }
                else if (AssignedScheduledAccessLevels.Any(x => ((ScheduledAccessLevelInfo)x.Item).ActiveOn?.ToUniversalTime() > DateTime.UtcNow && AssignedAccessLevels.Any(y => y.Key == x.Key)))
                {
                    // This refuses a scheduled level that starts in the future while the same
                    // level, matched by Key, is already in AssignedAccessLevels as a regular
                    // assignment. Example: level K, assigned normally and also scheduled from
                    // tomorrow, is refused. The same row scheduled from an hour ago passes, and so
                    // does one with no ActiveOn, because a null ActiveOn makes the comparison
                    // false.
                    DXMessageBox.Show(Resources.Cannot_assign_a_scheduled_level_for_a_regular_access_level_that_is_already_assigned,
                    Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK);
                }
                else
                {
                    // From here a chain of nested checks must all pass before anything is saved.
                    // HasErrors covers this view model's own validation, and SecurePinHasError
                    // covers the secure PIN. If any check in the chain fails, control leaves the
                    // nesting and goes to the View flags after it, and this method shows no
                    // message box.
                    if (!HasErrors && !SecurePinHasError()) // Errors
                    {
                        // Address form
                        if (!AddressViewModel.PhoneNumbers.Any(x => x.HasErrors))
                        {
                            // Each address list is checked row by row, so one phone, email or
                            // mailing address row with errors blocks the whole save.
                            if (!AddressViewModel.EmailAddresses.Any(x => x.HasErrors))
                            {
                                if (!AddressViewModel.MailingAddresses.Any(x => x.HasErrors))
                                {
                                    // Intrusion user form
                                    if (!AssignedIntrusionUsers.Any(x => x.HasErrors))
                                    {
                                        // Intrusion user rows and reader access rows are checked
                                        // next. For an existing person both kinds are later
                                        // replayed from ChangeTrackers.
                                        if (!AssignedAccesses.Any(x => x.HasErrors))
                                        {
                                            //Elevator configuration form
                                            if (!AssignedUserSettings.Any(x => x.HasErrors))
                                            {
                                                // Card form
                                                if (!CurrentlyAssignedCards.Any(x => x.HasErrors))
                                                {
                                                    // User form
                                                    if (!this.UserViewModel.HasErrors)
                                                    {
                                                        // The remaining gates are helper methods of this
                                                        // class, and they run in the order written:
                                                        // duplicate passcodes, an email for the user, a
                                                        // group for the user, a note for restricted access,
                                                        // then duplicate card numbers. Of these, only the
                                                        // email check also drives a View flag below.
                                                        if (!HasDuplicatePasscodes())
                                                        {
                                                            if (HasEmailForUser())
                                                            {
                                                                if (HasGroupForUser())
                                                                {
                                                                    if (HasNoteForRestrictedAccess())
                                                                    {
                                                                        if (!HasDuplicateCardNumber())
                                                                        {
                                                                            // IsDirty gates only the person record itself. When
                                                                            // it is false the person fields are not sent, but
                                                                            // the photo, the signature and the tracker replay
                                                                            // below still run, so an edit limited to those parts
                                                                            // is still saved.
                                                                            if (IsDirty)
                                                                            {
                                                                                // An empty Href marks a person not yet stored, so it
                                                                                // is created with one AddPersonAsync call; otherwise
                                                                                // the else branch updates it. Creation packs links,
                                                                                // addresses, cards and the moniker into Item before
                                                                                // that call. The tracker replay below handles access
                                                                                // levels and cards only when IsCreate is false.
                                                                                if (string.IsNullOrEmpty(Href))
                                                                                {
                                                                                    // connected is a lazy query over the tracked
                                                                                    // objects. Each OfType chain below enumerates
                                                                                    // ChangeTrackers again when it runs, so all of them
                                                                                    // see the same trackers as long as none is added or
                                                                                    // removed in between.
                                                                                    var connected = ChangeTrackers.Select(x => x.KeepObject);
                                                                                    // Notes are held aside and cleared from Item, so
                                                                                    // they are not part of the create request. After
                                                                                    // AddPersonAsync returns the stored person, each
                                                                                    // note is posted separately against it.
                                                                                    var notes = Item.Notes;
                                                                                    Item.Notes = null;
                                                                                    // Scheduled levels are collected here and kept out
                                                                                    // of ObjectLinks. After the person is created, they
                                                                                    // are sent one by one through
                                                                                    // AssignConnectedObjectAsync, which takes ActiveOn
                                                                                    // and ExpiresOn as metadata.
                                                                                    var scheduledAccess = connected
                                                                                        .OfType<AssociationViewModel>()
                                                                                        .Where(x => x.Item is ScheduledAccessLevelInfo)
                                                                                        .Select(x => x.Item)
                                                                                        .ToArray();
                                                                                    // ObjectLinks is replaced, not extended. It holds
                                                                                    // the regular access levels from the trackers, each
                                                                                    // linked with the AccessLevel relation, plus the
                                                                                    // badge type appended below. The second test keeps
                                                                                    // any ScheduledAccessLevelInfo out of this list, so
                                                                                    // it is not also sent as a plain access level link.
                                                                                    Item.ObjectLinks = connected
                                                                                        .OfType<AssociationViewModel>()
                                                                                        .Where(x => x.Item is AccessLevelInfo && (x.Item as ScheduledAccessLevelInfo) is null)
                                                                                        .Select(x => x.Item.AsObjectLink("AccessLevel"))
                                                                                        .ToArray();
                                                                                    // Item is read through dynamic, so it is bound at
                                                                                    // run time on each tracked address object. An object
                                                                                    // without an Item member throws
                                                                                    // RuntimeBinderException, and the outer catch
                                                                                    // reports it. The cast to object and OfType keep
                                                                                    // only AddressInfo values, which drops nulls and
                                                                                    // other types.
                                                                                    Item.Addresses = AddressViewModel.ChangeTrackers.Select(x => (object)((dynamic)x.KeepObject).Item).OfType<AddressInfo>().ToArray();
                                                                                    // Card assignments go with the create request, and
                                                                                    // SetCardAssignments also runs once the person is
                                                                                    // stored.
                                                                                    Item.CardAssignments = connected.OfType<CardAssignmentViewModel>().Select(x => x.Item).ToArray();
                                                                                    // A moniker is attached only when one was entered.
                                                                                    // Item.Monikers is then replaced by a single entry
                                                                                    // under DomainName. With an empty Moniker, whatever
                                                                                    // Item.Monikers already held is sent unchanged.
                                                                                    if (!string.IsNullOrEmpty(Moniker))
                                                                                    {
                                                                                        Item.Monikers = new[]
                                                                                        {
                                                                                            new MonikerItem()
                                                                                            {
                                                                                                Namespace = DomainName,
                                                                                                Nickname = Moniker
                                                                                            }
                                                                                        };
                                                                                    }

                                                                                    // The badge type is appended as one more link with
                                                                                    // the BadgeType relation. For an existing person it
                                                                                    // is set after the replay through SetConnectedObject
                                                                                    // instead.
                                                                                    if (AssignedBadgeType != null)
                                                                                    {
                                                                                        Item.ObjectLinks = Item.ObjectLinks.Concat(new[]
                                                                                        {
                                                                                            // BadgeType
                                                                                            AssignedBadgeType.Item.AsObjectLink("BadgeType")
                                                                                        }).ToArray();
                                                                                    }

                                                                                    // Item is replaced by the server's copy, so from
                                                                                    // here on Item.Key and any other value the server
                                                                                    // assigns come from the response. Every later call
                                                                                    // in this branch passes this new Item.
                                                                                    Item = await GlobalContext.Client.AddPersonAsync(Folder, Item, false, false);
                                                                                    // Address rows were sent inside the create request,
                                                                                    // and the AddressViewModel.Saving call further down
                                                                                    // is skipped while IsCreate is set. This call is how
                                                                                    // the address view model receives the stored person.
                                                                                    AddressViewModel.SetAddressesForPerson(Item);

                                                                                    if (notes != null)
                                                                                    {
                                                                                        // Only NoteText is copied into a fresh NoteInfo for
                                                                                        // each note; other fields of the held notes are not
                                                                                        // sent. Notes are posted one at a time, in the order
                                                                                        // Item.Notes held them.
                                                                                        foreach (var note in notes)
                                                                                        {
                                                                                            await GlobalContext.Client.AddNoteAsync<PersonInfo>(Item, new NoteInfo()
                                                                                            {
                                                                                                NoteText = note.NoteText
                                                                                            });
                                                                                        }
                                                                                    }

                                                                                    // This runs after AddPersonAsync, so it works
                                                                                    // against the stored person now held in Item.
                                                                                    await SetCardAssignments(); 

                                                                                    // Scheduled Access
                                                                                    foreach (var accesslevel in scheduledAccess.OfType<ScheduledAccessLevelInfo>())
                                                                                    {
                                                                                        // Both dates are converted to UTC before they are
                                                                                        // sent as link metadata, which matches the UTC
                                                                                        // comparisons in the checks at the top.
                                                                                        DateTime? active = accesslevel.ActiveOn?.ToUniversalTime();
                                                                                        DateTime expires = accesslevel.ExpiresOn.ToUniversalTime();
                                                                                        // Believe ScheduledAccessLevel is still Zulu time
                                                                                        await GlobalContext.Client.AssignConnectedObjectAsync(
                                                                                            Item,
                                                                                            accesslevel,
                                                                                            "ScheduledAccessLevel",
                                                                                            false,
                                                                                            new
                                                                                            {
                                                                                                ActiveOn = active,
                                                                                                ExpiresOn = expires
                                                                                            });

                                                                                        // If Scheduled access level is active now,
                                                                                        // Also assign regular access level
                                                                                        if (accesslevel.ActiveOn <= DateTime.Now || accesslevel.ActiveOn is null)
                                                                                        {
                                                                                            // A scheduled level that has started (ActiveOn at or
                                                                                            // before DateTime.Now) or that has no ActiveOn is
                                                                                            // also assigned as a regular access level. The Key
                                                                                            // test skips this when the same level is already in
                                                                                            // AssignedAccessLevels. Example: ActiveOn an hour
                                                                                            // ago, and no regular row with that Key, leads to
                                                                                            // SetAccessLevelForPersonAsync.
                                                                                            if (!AssignedAccessLevels.Any(z => z.Key == accesslevel.Key))
                                                                                            {
                                                                                                await GlobalContext.Client.SetAccessLevelForPersonAsync(Item, accesslevel);
                                                                                            }
                                                                                        }
                                                                                    }

                                                                                    // Update UI with real items from server
                                                                                    if (scheduledAccess.Any())
                                                                                    {
                                                                                        // This runs only when scheduled levels were sent.
                                                                                        // LoadItem runs, then a RefreshRequired message for
                                                                                        // ScheduledAccessLevelInfo in this folder goes out
                                                                                        // with the UpdatedScheduledAccessLevel action.
                                                                                        await LoadItem();
                                                                                        Messenger.Default.Send(new RefreshRequired()
                                                                                        {
                                                                                            FolderKey = Folder.Key,
                                                                                            ForType = typeof(ScheduledAccessLevelInfo),
                                                                                            Action = "UpdatedScheduledAccessLevel"
                                                                                        });
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Monikers
                                                                                    if (IsMonikerDirty)
                                                                                    {
                                                                                        // For an existing person, moniker edits are synced
                                                                                        // one call at a time before UpdatePersonAsync. A
                                                                                        // FailedOutcomeException here is shown through
                                                                                        // DisplayError, and Saving then returns. That skips
                                                                                        // UpdatePersonAsync, the photo, the signature and
                                                                                        // the tracker replay, and IsDirty stays true.
                                                                                        try
                                                                                        {
                                                                                            // personMonikers is built over the Monikers array
                                                                                            // that Item holds right now. The filter is lazy, but
                                                                                            // its source array is fixed, so reassigning
                                                                                            // Item.Monikers below does not change what this
                                                                                            // query yields. The removal loop therefore walks
                                                                                            // only the monikers that existed before this save.
                                                                                            var personMonikers = Item.Monikers.Where(x => x.Namespace == DomainName);
                                                                                            // Add
                                                                                            if (!string.IsNullOrEmpty(Moniker) && !personMonikers.Where(x => x.Nickname == Moniker).Any())
                                                                                            {
                                                                                                // A moniker is added only when a nickname is entered
                                                                                                // and no DomainName moniker with that nickname
                                                                                                // exists. The server call comes first, and the local
                                                                                                // array is extended only after it returns.
                                                                                                var newMoniker = new MonikerItem()
                                                                                                {
                                                                                                    Namespace = DomainName,
                                                                                                    Nickname = Moniker
                                                                                                };
                                                                                                await GlobalContext.Client.SetMonikerAsync(Item, newMoniker);
                                                                                                // The local array now includes the new entry, so the
                                                                                                // removal filter below keeps it.
                                                                                                Item.Monikers = Item.Monikers.Concat(new[] { newMoniker }).ToArray();
                                                                                            }
                                                                                            // Remove
                                                                                            if (Item.Monikers.Where(x => x.Namespace == DomainName).Any())
                                                                                            {
                                                                                                // Every old DomainName moniker whose nickname
                                                                                                // differs from Moniker is deleted. Example: old
                                                                                                // monikers (D, a) with Moniker b: b is added above,
                                                                                                // a is deleted here, and the filter below leaves
                                                                                                // only (D, b). With an empty Moniker nothing is
                                                                                                // added, and every old DomainName moniker with a
                                                                                                // different nickname is deleted.
                                                                                                foreach (var item in personMonikers)
                                                                                                {
                                                                                                    if (item.Nickname != Moniker)
                                                                                                    {
                                                                                                        await GlobalContext.Client.DeleteMonikerAsync(Item, item.Namespace, item.Nickname);
                                                                                                    }
                                                                                                }
                                                                                                // This mirrors the deletions locally. Entries in
                                                                                                // other namespaces stay, and under DomainName only
                                                                                                // the entry equal to Moniker is kept.
                                                                                                Item.Monikers = Item.Monikers.Where(x => (x.Namespace != DomainName) || (x.Nickname == Moniker)).ToArray();
                                                                                            }
                                                                                        }
                                                                                        catch (FailedOutcomeException foe)
                                                                                        {
                                                                                            GlobalContext.DisplayError("PersonViewModel", "Save", foe);
                                                                                            return;
                                                                                        }
                                                                                    }
                                                                                    // Item is not reassigned from this call, unlike in
                                                                                    // the create branch.
                                                                                    await GlobalContext.Client.UpdatePersonAsync(Item);
                                                                                }

                                                                                // After either branch the PIN state is refreshed:
                                                                                // CanAddSecurePin is cleared and announced through
                                                                                // RaisePropertyChanged, then LoadPersonPin is called
                                                                                // without being awaited.
                                                                                CanAddSecurePin = false;
                                                                                RaisePropertyChanged(() => CanAddSecurePin);
                                                                                LoadPersonPin();
                                                                            }

                                                                            // ID Photo
                                                                            if (IsPhotoDirty)
                                                                            {
                                                                                // Photo sync has three outcomes, chosen from the
                                                                                // local image and the stored record. If the image
                                                                                // was cleared and a record exists, the record is
                                                                                // deleted on the server and dropped. If a record
                                                                                // exists, the new image goes into it. If there is no
                                                                                // record, one is created and attached to the person
                                                                                // with the ID Photo category.
                                                                                if (IdPhotoImage == null && IdPhoto != null)
                                                                                {
                                                                                    // The server record is deleted first; IdPhoto is
                                                                                    // reset only after that call returns.
                                                                                    await GlobalContext.Client.DeleteImageAsync(IdPhoto);
                                                                                    IdPhoto = default(ImageInfo);
                                                                                }
                                                                                else if (IdPhoto != null)
                                                                                {
                                                                                    // Only Image is replaced on the existing record
                                                                                    // before UpdateImageAsync, so its name and category
                                                                                    // stay as stored.
                                                                                    IdPhoto.Image = IdPhotoImage;
                                                                                    await GlobalContext.Client.UpdateImageAsync(IdPhoto);
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The new record is named from the ID_Photo_for
                                                                                    // resource and the CommonName that Item holds at
                                                                                    // this point.
                                                                                    IdPhoto = await GlobalContext.Client.AddImageToObjectAsync(Item, new ImageInfo()
                                                                                    {
                                                                                        CommonName = Resources.ID_Photo_for + " " + Item.CommonName,
                                                                                        Image = IdPhotoImage,
                                                                                        Category = "ID Photo"
                                                                                    }, useMongo:false);

                                                                                    // The returned record is given the local image, so
                                                                                    // IdPhoto holds the picture the user picked.
                                                                                    IdPhoto.Image = IdPhotoImage;
                                                                                }
                                                                                // The flag is cleared only after the server call has
                                                                                // finished, so a throw above leaves it set and the
                                                                                // next save tries the photo again.
                                                                                IsPhotoDirty = false;
                                                                            }

                                                                            // Signature
                                                                            if (IsSignatureDirty)
                                                                            {
                                                                                // The signature follows the same three-way rule as
                                                                                // the ID photo: delete when the image was cleared,
                                                                                // update an existing record, or create one with the
                                                                                // Signature category.
                                                                                if (SignatureImage == null && Signature != null)
                                                                                {
                                                                                    await GlobalContext.Client.DeleteImageAsync(Signature);
                                                                                    Signature = null;
                                                                                }
                                                                                else if (Signature != null)
                                                                                {
                                                                                    Signature.Image = SignatureImage;
                                                                                    await GlobalContext.Client.UpdateImageAsync(Signature);
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The created record is named from the Signature_for
                                                                                    // resource and the CommonName, like the photo, and
                                                                                    // the local image is then set on the returned
                                                                                    // record.
                                                                                    Signature = await GlobalContext.Client.AddImageToObjectAsync(Item, new ImageInfo()
                                                                                    {
                                                                                        CommonName = Resources.Signature_for + " " + Item.CommonName,
                                                                                        Image = SignatureImage,
                                                                                        Category = "Signature"
                                                                                    }, useMongo: false);
                                                                                    Signature.Image = SignatureImage;
                                                                                }
                                                                                // As with the photo, a failure before this line
                                                                                // keeps IsSignatureDirty set.
                                                                                IsSignatureDirty = false;
                                                                            }

                                                                            #region Update Change Tracker
                                                                            // Update Change Tracker
                                                                            if (Item.Key != null)
                                                                            {
                                                                                #region Address
                                                                                // Address
                                                                                if (!IsCreate)
                                                                                {
                                                                                    // The replay below runs only once Item has a server
                                                                                    // Key. For an existing person, addresses are saved
                                                                                    // by the address view model, which is first pointed
                                                                                    // at this view model. A new person's addresses were
                                                                                    // sent with AddPersonAsync.
                                                                                    AddressViewModel.PersonViewModel = this;
                                                                                    await AddressViewModel.Saving();
                                                                                }
                                                                                #endregion Address

                                                                                #region User
                                                                                // User
                                                                                await this.UserViewModel.Saving();
                                                                                #endregion User

                                                                                // Both refresh commands run before the trackers are
                                                                                // replayed; a null command is skipped by the
                                                                                // null-conditional call.
                                                                                RefreshAccessLevelAssociationsCommand?.Execute(null);
                                                                                RefreshAreaAssignmentAssociationsCommand?.Execute(null);

                                                                                // ToList takes a snapshot, because trackers are
                                                                                // removed from ChangeTrackers inside the loop, both
                                                                                // in the card error paths and at the end of each
                                                                                // pass. The loop walks the fixed copy while
                                                                                // ChangeTrackers itself shrinks.
                                                                                foreach (var changeTracker in ChangeTrackers.ToList())
                                                                                {
                                                                                    // Each tracker is matched to one branch by the type
                                                                                    // of its object, then dispatched on ChangeType
                                                                                    // Create, Update or Delete. This first test compares
                                                                                    // exact types, so subclasses of AssociationViewModel
                                                                                    // do not enter this branch.
                                                                                    if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                                                                                    {
                                                                                        AssociationViewModel association = (AssociationViewModel)changeTracker.KeepObject;
                                                                                        if (association != null)
                                                                                        {
                                                                                            // An association that has only a Key is completed
                                                                                            // from the server: the first object GetByIdsAsync
                                                                                            // returns is wrapped in a new AssociationViewModel.
                                                                                            // Only the local variable is replaced; the tracker
                                                                                            // still holds its original object. The PreviousItem
                                                                                            // reset at the end of this branch therefore applies
                                                                                            // to the new wrapper.
                                                                                            if (association.Item == null && association.Key != null)
                                                                                            {
                                                                                                var results = await GlobalContext.Client.GetByIdsAsync(association.Key);
                                                                                                association = new AssociationViewModel(results.FirstOrDefault(), true);
                                                                                            }

                                                                                            #region Scheduled Access Level
                                                                                            // Scheduled levels are tested before plain access
                                                                                            // levels. The access level branch is an else, so it
                                                                                            // never receives a ScheduledAccessLevelInfo. Both
                                                                                            // branches are skipped while IsCreate is set,
                                                                                            // because a new person had its levels sent right
                                                                                            // after AddPersonAsync.
                                                                                            if (!IsCreate && association.Item is ScheduledAccessLevelInfo)
                                                                                            {
                                                                                                ScheduledAccessLevelInfo newScheduledAccessLevelObject = (ScheduledAccessLevelInfo)association.Item;
                                                                                                // Dates go out in UTC here, as in the create path.
                                                                                                DateTime? activeOn = newScheduledAccessLevelObject.ActiveOn?.ToUniversalTime();
                                                                                                DateTime expiresOn = newScheduledAccessLevelObject.ExpiresOn.ToUniversalTime();
                                                                                                if (changeTracker.ChangeType == ChangeType.Create)
                                                                                                {
                                                                                                    // Create links the level with the
                                                                                                    // ScheduledAccessLevel relation and its dates as
                                                                                                    // metadata. If the level has already started, it is
                                                                                                    // then also assigned as a regular level, as in the
                                                                                                    // create path.
                                                                                                    await GlobalContext.Client.AssignConnectedObjectAsync(
                                                                                                            Item,
                                                                                                            newScheduledAccessLevelObject,
                                                                                                            "ScheduledAccessLevel",
                                                                                                            useMongo: false,
                                                                                                            metaData: new
                                                                                                            {
                                                                                                                ActiveOn = activeOn,
                                                                                                                ExpiresOn = expiresOn
                                                                                                            });
                                                                                                    // Also assign regular access level
                                                                                                    if (newScheduledAccessLevelObject.ActiveOn <= DateTime.Now || newScheduledAccessLevelObject.ActiveOn is null)
                                                                                                    {
                                                                                                        if (!AssignedAccessLevels.Any(z => z.Key == newScheduledAccessLevelObject.Key))
                                                                                                        {
                                                                                                            await GlobalContext.Client.SetAccessLevelForPersonAsync(Item, (AccessLevelInfo)association.Item);
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                                else if (changeTracker.ChangeType == ChangeType.Update)
                                                                                                {
                                                                                                    // The link to remove is found through the previous
                                                                                                    // item's Key. With no PreviousItem, the code falls
                                                                                                    // back to the person's ScheduledAccessLevel link
                                                                                                    // whose linked key equals this association's Key.
                                                                                                    // SingleOrDefault throws if more than one such link
                                                                                                    // exists.
                                                                                                    string oldScheduledAccessLevelKey = ((ScheduledAccessLevelInfo)association.PreviousItem)?.Key
                                                                                                            ?? Item.ObjectLinks.SingleOrDefault(x => x.LinkedObjectKey == association.Key && x.Relation == "ScheduledAccessLevel").LinkedObjectKey;
                                                                                                    // An update is replayed as a remove followed by an
                                                                                                    // assign, so the new dates replace the old link
                                                                                                    // rather than being merged into it.
                                                                                                    await GlobalContext.Client.RemoveConnectedObjectAsync(
                                                                                                        Item,
                                                                                                        oldScheduledAccessLevelKey,
                                                                                                        "ScheduledAccessLevel");
                                                                                                    await GlobalContext.Client.AssignConnectedObjectAsync(
                                                                                                            Item,
                                                                                                            newScheduledAccessLevelObject,
                                                                                                            "ScheduledAccessLevel",
                                                                                                            useMongo: false,
                                                                                                            metaData: new
                                                                                                            {
                                                                                                                ActiveOn = activeOn,
                                                                                                                ExpiresOn = expiresOn
                                                                                                            });
                                                                                                    // Also assign regular access level
                                                                                                    if (newScheduledAccessLevelObject.ActiveOn <= DateTime.Now || newScheduledAccessLevelObject.ActiveOn is null)
                                                                                                    {
                                                                                                        if (!AssignedAccessLevels.Any(z => z.Key == newScheduledAccessLevelObject.Key))
                                                                                                        {
                                                                                                            await GlobalContext.Client.SetAccessLevelForPersonAsync(Item, (AccessLevelInfo)association.Item);
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                                else if (changeTracker.ChangeType == ChangeType.Delete)
                                                                                                {
                                                                                                    // Delete removes the scheduled link on the server
                                                                                                    // and drops it from Item.ObjectLinks at once, so the
                                                                                                    // local links stop listing it before LoadItem runs.
                                                                                                    await GlobalContext.Client.RemoveConnectedObjectAsync(
                                                                                                        Item,
                                                                                                        newScheduledAccessLevelObject,
                                                                                                        "ScheduledAccessLevel");
                                                                                                    // Wipeout objectLink immediately
                                                                                                    Item.ObjectLinks = Item.ObjectLinks.Where(x => x.LinkedObjectKey != newScheduledAccessLevelObject.Key).ToArray();
                                                                                                    // A regular assignment of the same level, found by
                                                                                                    // Key in AssignedAccessLevels, is also removed,
                                                                                                    // under the AccessLevel relation.
                                                                                                    if (AssignedAccessLevels.Any(x => x.Item.Key == newScheduledAccessLevelObject.Key))
                                                                                                    {
                                                                                                        await GlobalContext.Client.RemoveConnectedObjectAsync(
                                                                                                        Item,
                                                                                                        AssignedAccessLevels.SingleOrDefault(x => x.Item.Key == newScheduledAccessLevelObject.Key).Item,
                                                                                                        "AccessLevel");
                                                                                                    }
                                                                                                }

                                                                                                // This runs after every scheduled level tracker,
                                                                                                // whatever its ChangeType. A save with three such
                                                                                                // trackers reloads the item and broadcasts the
                                                                                                // refresh three times.
                                                                                                await LoadItem();
                                                                                                // Let other components know to refresh
                                                                                                Messenger.Default.Send(new RefreshRequired()
                                                                                                {
                                                                                                    FolderKey = Folder.Key,
                                                                                                    ForType = typeof(ScheduledAccessLevelInfo),
                                                                                                    Action = "UpdatedScheduledAccessLevel"
                                                                                                });
                                                                                            }
                                                                                            #endregion Scheduled Access Level
                                                                                            #region Access Level
                                                                                            else if (!IsCreate && association.Item is AccessLevelInfo)
                                                                                            {
                                                                                                // Plain access levels go through the dedicated set
                                                                                                // and remove calls. An update removes PreviousItem
                                                                                                // and then sets the new Item, so switching level A
                                                                                                // to B sends remove A, then set B.
                                                                                                if (changeTracker.ChangeType == ChangeType.Create)
                                                                                                {
                                                                                                    await GlobalContext.Client.SetAccessLevelForPersonAsync(Item, (AccessLevelInfo)association.Item);
                                                                                                }
                                                                                                else if (changeTracker.ChangeType == ChangeType.Update)
                                                                                                {
                                                                                                    await GlobalContext.Client.RemoveAccessLevelFromPersonAsync(Item, (AccessLevelInfo)association.PreviousItem);
                                                                                                    await GlobalContext.Client.SetAccessLevelForPersonAsync(Item, (AccessLevelInfo)association.Item);
                                                                                                }
                                                                                                else if (changeTracker.ChangeType == ChangeType.Delete)
                                                                                                {
                                                                                                    await GlobalContext.Client.RemoveAccessLevelFromPersonAsync(Item, (AccessLevelInfo)association.Item);
                                                                                                }
                                                                                            }
                                                                                            #endregion Access Level
                                                                                            #region Area Assignment
                                                                                            else if (association.Item is AreaAssignmentInfo)
                                                                                            {
                                                                                                // Area assignments have no IsCreate test, so they
                                                                                                // are replayed for new and existing persons alike.
                                                                                                // An update is a remove of PreviousItem followed by
                                                                                                // an assign of Item.
                                                                                                if (changeTracker.ChangeType == ChangeType.Create)
                                                                                                {
                                                                                                    await GlobalContext.Client.AssignConnectedObjectAsync(
                                                                                                            Item,
                                                                                                            (AreaAssignmentInfo)association.Item,
                                                                                                            "AreaAssignment");
                                                                                                }
                                                                                                else if (changeTracker.ChangeType == ChangeType.Update)
                                                                                                {
                                                                                                    // Server behaves as though it is a new assignment
                                                                                                    await GlobalContext.Client.RemoveConnectedObjectAsync(
                                                                                                        Item,
                                                                                                        (AreaAssignmentInfo)association.PreviousItem,
                                                                                                        "AreaAssignment");

                                                                                                    await GlobalContext.Client.AssignConnectedObjectAsync(
                                                                                                            Item,
                                                                                                            (AreaAssignmentInfo)association.Item,
                                                                                                            "AreaAssignment");
                                                                                                }
                                                                                                else if (changeTracker.ChangeType == ChangeType.Delete)
                                                                                                {
                                                                                                    await GlobalContext.Client.RemoveConnectedObjectAsync(
                                                                                                            Item,
                                                                                                            (AreaAssignmentInfo)association.Item,
                                                                                                            "AreaAssignment");

                                                                                                }
                                                                                            }
                                                                                            #endregion Area Assignment

                                                                                            // Blank out previous item that we just worked on
                                                                                            association.PreviousItem = null;
                                                                                        }
                                                                                    }
                                                                                    else if (!IsCreate && changeTracker.KeepObject is CardAssignmentViewModel)
                                                                                    {
                                                                                        CardAssignmentInfo cardAssignment = ((CardAssignmentViewModel)changeTracker.KeepObject).Item;
                                                                                        // Card trackers are replayed only for an existing
                                                                                        // person, because a new one sent its cards in the
                                                                                        // create request. CardError keeps the card being
                                                                                        // processed, so the outer catch can name its encoded
                                                                                        // number if a duplicate card error escapes from
                                                                                        // here.
                                                                                        CardError = cardAssignment;
                                                                                        if (cardAssignment != null)
                                                                                        {
                                                                                            PersonInfo person;

                                                                                            #region New Card assignment
                                                                                            // For a new card, the result of
                                                                                            // AddCardAssignmentAsync replaces the view model's
                                                                                            // Item, and HasHref is raised so that bindings read
                                                                                            // it again.
                                                                                            if (changeTracker.ChangeType == ChangeType.Create)
                                                                                            {
                                                                                                try
                                                                                                {
                                                                                                    var newItem = (CardAssignmentViewModel)changeTracker.KeepObject;
                                                                                                    newItem.Item = await GlobalContext.Client.AddCardAssignmentAsync(Item, cardAssignment);
                                                                                                    ((CardAssignmentViewModel)changeTracker.KeepObject).RaisePropertyChanged(x => x.HasHref);
                                                                                                }
                                                                                                catch (FailedOutcomeException foe)
                                                                                                {
                                                                                                    // The failure body is read as an ExpandoObject, and
                                                                                                    // Json.NET turns JSON integers into long, which is
                                                                                                    // why the Error value is tested as long. Its string
                                                                                                    // form is checked as well. An Error of 33 or
                                                                                                    // CardIsAlreadyAssigned leads to the reassign
                                                                                                    // prompt. The PIN message removes the card, and
                                                                                                    // anything else is rethrown to the outer catch.
                                                                                                    var failResponse = JsonConvert.DeserializeObject<ExpandoObject>(foe.ResponseString);
                                                                                                    if (failResponse.Any(x => x.Key == "Error" && x.Value is long && (long)x.Value == 33) || failResponse.Any(x => x.Key == "Error" && x.Value is string && (string)x.Value == "CardIsAlreadyAssigned"))
                                                                                                    {
                                                                                                        // The current holder is looked up by encoded number
                                                                                                        // in this folder. Commas are stripped from both
                                                                                                        // names in the prompt, so Last, First shows as Last
                                                                                                        // First. Only Yes reassigns the card; No and Cancel
                                                                                                        // both drop the new card.
                                                                                                        person = await GlobalContext.Client.GetPersonByActiveCardAsync(Folder, cardAssignment.EncodedCardNumber);
                                                                                                        if (DXMessageBox.Show(Resources.This_card_is_already_assigned_to + " " + person.CommonName.Replace(",", "") + ", " + Resources.Would_you_like_to_reassign_the_card_to + " " + Item.CommonName.Replace(",", "") + Resources.Question_Mark, Resources.Notification, MessageBoxButton.YesNoCancel, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                                                                                        {
                                                                                                            // A note dialog opens before the move, and its text
                                                                                                            // is put on the card view model.
                                                                                                            AddNoteViewModel note = AddNoteViewModel.ShowDialog(Resources.Add_Note_to_Card + " " + cardAssignment.DisplayCardNumber);
                                                                                                            ((CardAssignmentViewModel)changeTracker.KeepObject).Note = note.Text;
                                                                                                            // The conflicting card is the last of the other
                                                                                                            // person's assignments that has the same encoded
                                                                                                            // number and has not yet expired. It is deleted,
                                                                                                            // that person's views are told to refresh, and the
                                                                                                            // add is retried once for this person. A second
                                                                                                            // failure goes to the outer catch.
                                                                                                            var conflictCard = person.CardAssignments.Where(x => x.EncodedCardNumber == cardAssignment.EncodedCardNumber && x.ExpiresOn > DateTime.Now).LastOrDefault();
                                                                                                            await GlobalContext.Client.DeleteCardAssignmentAsync(conflictCard);
                                                                                                            // The message names the other person by Key and
                                                                                                            // CommonName, so that views showing that person can
                                                                                                            // reload.
                                                                                                            Messenger.Default.Send(new RefreshRequired()
                                                                                                            {
                                                                                                                FolderKey = Folder.Key,
                                                                                                                ForType = typeof(PersonInfo),
                                                                                                                ItemKey = person.Key,
                                                                                                                CommonName = person.CommonName
                                                                                                            });
                                                                                                            var newItem = (CardAssignmentViewModel)changeTracker.KeepObject;
                                                                                                            newItem.Item = await GlobalContext.Client.AddCardAssignmentAsync(Item, cardAssignment);
                                                                                                            ((CardAssignmentViewModel)changeTracker.KeepObject).RaisePropertyChanged(x => x.HasHref);
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // Get rid of this record of card assignment
                                                                                                            CurrentlyAssignedCards.Remove((CardAssignmentViewModel)changeTracker.KeepObject);
                                                                                                            // Declining removes the card from
                                                                                                            // CurrentlyAssignedCards and its tracker from
                                                                                                            // ChangeTrackers, so the card is not sent again. The
                                                                                                            // loop carries on over its snapshot.
                                                                                                            ChangeTrackers.Remove(changeTracker);
                                                                                                            // The message names the encoded number and the
                                                                                                            // holder, and falls back to Unknown_Person when no
                                                                                                            // name is available.
                                                                                                            DXMessageBox.Show(String.Format(Resources.Unable_to_assign_card_Encoded_card_number_already_in_use, cardAssignment.EncodedCardNumber, person?.CommonName ?? Resources.Unknown_Person),
                                                                                                                    Resources.Error,
                                                                                                                    MessageBoxButton.OK,
                                                                                                                    MessageBoxImage.Error,
                                                                                                                    MessageBoxResult.OK);
                                                                                                        }
                                                                                                    }
                                                                                                    else if (failResponse.Any(x => x.Key == "Message" && x.Value as string == "PIN Code already in use"))
                                                                                                    {
                                                                                                        // A PIN conflict drops the card in the same way and
                                                                                                        // clears its PinCode before the error is shown; the
                                                                                                        // remaining trackers are still replayed.
                                                                                                        CurrentlyAssignedCards.Remove((CardAssignmentViewModel)changeTracker.KeepObject);
                                                                                                        ChangeTrackers.Remove(changeTracker);
                                                                                                        ((CardAssignmentViewModel)changeTracker.KeepObject).PinCode = null;
                                                                                                        DXMessageBox.Show(
                                                                                                            Resources.PIN_Code_already_in_use,
                                                                                                            Resources.Error,
                                                                                                            MessageBoxButton.OK,
                                                                                                            MessageBoxImage.Error,
                                                                                                            MessageBoxResult.OK);
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // The exception is rethrown to the outer catch, and
                                                                                                        // the trackers after this one are then not replayed.
                                                                                                        throw foe;
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                            #endregion New Card assignment
                                                                                            #region Modified or revoked access assignment
                                                                                            else if (changeTracker.ChangeType == ChangeType.Update
                                                                                                || changeTracker.ChangeType == ChangeType.Delete)
                                                                                            {
                                                                                                // Update and Delete both open the note dialog before
                                                                                                // any server call, so the user is asked for a note
                                                                                                // even if the call then fails. The note text goes
                                                                                                // onto the card view model.
                                                                                                AddNoteViewModel note = AddNoteViewModel.ShowDialog(Resources.Add_Note_to_Card + " " + cardAssignment.DisplayCardNumber);
                                                                                                ((CardAssignmentViewModel)changeTracker.KeepObject).Note = note.Text;
                                                                                                try
                                                                                                {
                                                                                                    // The assignment is updated first in both cases. A
                                                                                                    // Delete then also calls DeleteCardAssignmentAsync
                                                                                                    // and sets ExpiresOn to now locally, so the row
                                                                                                    // shows the new expiry without a reload.
                                                                                                    await GlobalContext.Client.UpdateCardAssignmentAsync(cardAssignment);
                                                                                                    // If change type is delete it will delete the cardAssignment, otherwise don't delete, DeleteCard Assignment expires the Access
                                                                                                    if (changeTracker.ChangeType == ChangeType.Delete)
                                                                                                    {
                                                                                                        await GlobalContext.Client.DeleteCardAssignmentAsync(cardAssignment);
                                                                                                        ((CardAssignmentViewModel)changeTracker.KeepObject).ExpiresOn = DateTime.Now;
                                                                                                    }
                                                                                                }
                                                                                                catch (FailedOutcomeException foe)
                                                                                                {
                                                                                                    // The body is parsed only when IsValidJson accepts
                                                                                                    // it; any other failure is rethrown at once.
                                                                                                    if (GlobalContext.IsValidJson(foe.ResponseString))
                                                                                                    {
                                                                                                        var failResponse = JsonConvert.DeserializeObject<ExpandoObject>(foe.ResponseString);
                                                                                                        // Here a duplicate is recognised by its Message
                                                                                                        // text, not by an Error code. The Yes path matches
                                                                                                        // the create path, without a second note dialog
                                                                                                        // because one already ran. Declining also moves the
                                                                                                        // card to PreviouslyAssignedCards.
                                                                                                        if (failResponse.Any(x => x.Key == "Message" && x.Value as string == "Encoded card number already in use"))
                                                                                                        {
                                                                                                            person = await GlobalContext.Client.GetPersonByActiveCardAsync(Folder, cardAssignment.EncodedCardNumber);
                                                                                                            if (DXMessageBox.Show(Resources.This_card_is_already_assigned_to + " " + person.CommonName.Replace(",", "") + ", " + Resources.Would_you_like_to_reassign_the_card_to + " " + Item.CommonName.Replace(",", "") + Resources.Question_Mark, Resources.Notification, MessageBoxButton.YesNoCancel, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                                                                                            {
                                                                                                                var conflictCard = person.CardAssignments.Where(x => x.EncodedCardNumber == cardAssignment.EncodedCardNumber && x.ExpiresOn > DateTime.Now).LastOrDefault();
                                                                                                                await GlobalContext.Client.DeleteCardAssignmentAsync(conflictCard);

                                                                                                                Messenger.Default.Send(new RefreshRequired()
                                                                                                                {
                                                                                                                    FolderKey = Folder.Key,
                                                                                                                    ForType = typeof(PersonInfo),
                                                                                                                    ItemKey = person.Key,
                                                                                                                    CommonName = person.CommonName
                                                                                                                });
                                                                                                                var newItem = (CardAssignmentViewModel)changeTracker.KeepObject;
                                                                                                                // The card is added again for this person through
                                                                                                                // AddCardAssignmentAsync rather than updated, and
                                                                                                                // the result replaces the tracked item.
                                                                                                                newItem.Item = await GlobalContext.Client.AddCardAssignmentAsync(Item, cardAssignment);
                                                                                                                ((CardAssignmentViewModel)changeTracker.KeepObject).RaisePropertyChanged(x => x.HasHref);
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                // Get rid of this record of card assignment
                                                                                                                CurrentlyAssignedCards.Remove((CardAssignmentViewModel)changeTracker.KeepObject);
                                                                                                                ChangeTrackers.Remove(changeTracker);
                                                                                                                // Unlike in the create path, the declined card is
                                                                                                                // added to PreviouslyAssignedCards, so it is listed
                                                                                                                // there instead.
                                                                                                                PreviouslyAssignedCards.Add((CardAssignmentViewModel)changeTracker.KeepObject);
                                                                                                                DXMessageBox.Show(String.Format(Resources.Unable_to_assign_card_Encoded_card_number_already_in_use, cardAssignment.EncodedCardNumber, person?.CommonName ?? Resources.Unknown_Person),
                                                                                                                    Resources.Error,
                                                                                                                    MessageBoxButton.OK,
                                                                                                                    MessageBoxImage.Error,
                                                                                                                    MessageBoxResult.OK);
                                                                                                            }
                                                                                                        }
                                                                                                        else if (failResponse.Any(x => x.Key == "Message" && x.Value as string == "PIN Code already in use"))
                                                                                                        {
                                                                                                            ((CardAssignmentViewModel)changeTracker.KeepObject).PinCode = null;
                                                                                                            // A PIN conflict on update clears PinCode and shows
                                                                                                            // the error. The card stays in
                                                                                                            // CurrentlyAssignedCards, and its tracker is removed
                                                                                                            // at the end of this pass like any other.
                                                                                                            DXMessageBox.Show(
                                                                                                                Resources.PIN_Code_already_in_use,
                                                                                                                Resources.Error,
                                                                                                                MessageBoxButton.OK,
                                                                                                                MessageBoxImage.Error,
                                                                                                                MessageBoxResult.OK);
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            throw foe;
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // A failure body that is not JSON goes to the outer
                                                                                                        // catch, which shows the text returned by
                                                                                                        // HandleException.
                                                                                                        throw foe;
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                            #endregion Modified or revoked access assignment
                                                                                        }
                                                                                    }
                                                                                    else if (changeTracker.KeepObject is UserItemViewModel)
                                                                                    {
                                                                                        // For intrusion user rows, the tracked item is used
                                                                                        // directly. A Create needs a panel found in Panels
                                                                                        // by the row's PanelKey. With no match, the row is
                                                                                        // skipped without a message and its tracker is still
                                                                                        // removed.
                                                                                        BoschUserInfo intrusionUser = ((UserItemViewModel)changeTracker.KeepObject).Item;
                                                                                        if (changeTracker.ChangeType == ChangeType.Create)
                                                                                        {
                                                                                            BaseViewModel<BoschPanelInfo> panel = Panels.SingleOrDefault(x => x.Key == ((UserItemViewModel)changeTracker.KeepObject).PanelKey);
                                                                                            if (panel != null)
                                                                                            {
                                                                                                #region Verify User Name
                                                                                                try
                                                                                                {
                                                                                                    // The user name comes from the user form when one is
                                                                                                    // entered, and from this person's CommonName
                                                                                                    // otherwise; CommonName is set in both cases.
                                                                                                    // Example: an empty Username with CommonName Last,
                                                                                                    // First gives UserName Last, First.
                                                                                                    if (!string.IsNullOrEmpty(UserViewModel.Username))
                                                                                                    {
                                                                                                        intrusionUser.CommonName = CommonName;
                                                                                                        intrusionUser.UserName = UserViewModel.Username;
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        intrusionUser.CommonName = CommonName;
                                                                                                        intrusionUser.UserName = CommonName;
                                                                                                    }
                                                                                                }
                                                                                                catch (FailedOutcomeException foe)
                                                                                                {
                                                                                                    if (foe.HttpStatus == System.Net.HttpStatusCode.NotFound)
                                                                                                    {
                                                                                                        if (string.IsNullOrEmpty(UserViewModel.Username))
                                                                                                        {
                                                                                                            intrusionUser.CommonName = CommonName;
                                                                                                            intrusionUser.UserName = CommonName;
                                                                                                            return;
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        throw foe;
                                                                                                    }
                                                                                                }
                                                                                                #endregion

                                                                                                // An Index of 0 means no slot was chosen, so a free
                                                                                                // one is picked: the first value in the panel's
                                                                                                // range list that no intrusion user on this panel
                                                                                                // uses. Example: a range list of 1,2,3,4 with 1 and
                                                                                                // 2 taken gives 3. With no range, the lowest
                                                                                                // positive integer not taken is used, so 1 and 3
                                                                                                // taken gives 2. If every value in the range is
                                                                                                // taken, First throws and the outer catch reports
                                                                                                // it.
                                                                                                if (intrusionUser.Index == 0)
                                                                                                {
                                                                                                    List<int> range = GetUserRangeList(panel.Item.UserRange);
                                                                                                    // Get an open slot
                                                                                                    if (range.Any())
                                                                                                    {
                                                                                                        intrusionUser.Index = range.Except(IntrusionUsers.Where(y => y.PanelKey == panel.Key).Select(x => x.Index)).First();
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // Enumerable.Range is lazy and Except streams its
                                                                                                        // first sequence, so First stops at the first gap
                                                                                                        // instead of producing all Int32.MaxValue values.
                                                                                                        intrusionUser.Index = Enumerable.Range(1, Int32.MaxValue).Except(IntrusionUsers.Where(y => y.PanelKey == panel.Key).Select(x => x.Index)).First();
                                                                                                    }
                                                                                                }

                                                                                                var newItem = (UserItemViewModel)changeTracker.KeepObject;
                                                                                                // The server's copy replaces the row's Item. The
                                                                                                // panel, the user and this person all go into the
                                                                                                // call.
                                                                                                newItem.Item = await GlobalContext.Client.AddBoschUserAsync(panel.Item, intrusionUser, Item);
                                                                                            }
                                                                                        }
                                                                                        else if (changeTracker.ChangeType == ChangeType.Update)
                                                                                        {
                                                                                            // An update sends the user, then links it again,
                                                                                            // through SetConnectedObject, to the panel chosen in
                                                                                            // the row, so a change of PanelKey is replayed.
                                                                                            await GlobalContext.Client.UpdateBoschUserAsync(intrusionUser);
                                                                                            await SetConnectedObject<BoschPanelInfo>(
                                                                                                intrusionUser,
                                                                                                "BoschPanel",
                                                                                                ((UserItemViewModel)changeTracker.KeepObject).PanelKey,
                                                                                                Panels);
                                                                                        }
                                                                                        else if (changeTracker.ChangeType == ChangeType.Delete)
                                                                                        {
                                                                                            // Delete removes the user on the server; nothing
                                                                                            // local is changed here.
                                                                                            await GlobalContext.Client.DeleteBoschUserAsync(intrusionUser);
                                                                                        }
                                                                                    }
                                                                                    else if (changeTracker.KeepObject is ElevatorSettingViewModel)
                                                                                    {
                                                                                        // SetFlags is applied to an elevator setting row
                                                                                        // before it is created or updated. On create, the
                                                                                        // server's copy is appended to
                                                                                        // Item.ElevatorUserSettings and put back into the
                                                                                        // AssignedUserSettings row with the same
                                                                                        // ControllerKey. SingleOrDefault throws if two rows
                                                                                        // share that key.
                                                                                        if (changeTracker.ChangeType == ChangeType.Create)
                                                                                        {
                                                                                            SetFlags(((ElevatorSettingViewModel)changeTracker.KeepObject));
                                                                                            var newItem = await GlobalContext.Client.AddElevatorUserSettingsAsync(Item, ((ElevatorSettingViewModel)changeTracker.KeepObject).Item);
                                                                                            Item.ElevatorUserSettings = Item.ElevatorUserSettings.Concat(new[] { newItem }).ToArray();
                                                                                            AssignedUserSettings.SingleOrDefault(x => x.Item.ControllerKey == newItem.ControllerKey).Item = newItem;
                                                                                        }
                                                                                        else if (changeTracker.ChangeType == ChangeType.Update)
                                                                                        {
                                                                                            SetFlags(((ElevatorSettingViewModel)changeTracker.KeepObject));
                                                                                            await GlobalContext.Client.UpdateElevatorUserSettingsAsync(((ElevatorSettingViewModel)changeTracker.KeepObject).Item);
                                                                                        }
                                                                                        else if (changeTracker.ChangeType == ChangeType.Delete)
                                                                                        {
                                                                                            // Delete removes the setting on the server, then
                                                                                            // filters it out of Item.ElevatorUserSettings by
                                                                                            // ControllerKey.
                                                                                            await GlobalContext.Client.DeleteElevatorUserSettingsAsync(((ElevatorSettingViewModel)changeTracker.KeepObject).Item);
                                                                                            Item.ElevatorUserSettings = Item.ElevatorUserSettings.Where(x => x.ControllerKey != ((ElevatorSettingViewModel)changeTracker.KeepObject).Item.ControllerKey).ToArray();
                                                                                        }
                                                                                    }

                                                                                    // Reader trackers stay: the reader links below are read from them.
                                                                                    if (changeTracker.KeepObject is not EngageAccessItemViewModel)
                                                                                        ChangeTrackers.Remove(changeTracker);
                                                                                }

                                                                                // Reader access edits are sent per reader, not per
                                                                                // tracker: the trackers kept by the loop are grouped
                                                                                // by ReaderKey, so several edits on one reader
                                                                                // become one call. Example: two tracked rows for
                                                                                // reader R, while the AssignedAccesses rows on R
                                                                                // carry schedule indexes 2 and 5, give one assign
                                                                                // with Schedules 2 and 5.
                                                                                var readerGroups = ChangeTrackers
                                                                                    .Where(x => x.KeepObject is EngageAccessItemViewModel)
                                                                                    .GroupBy(x => ((EngageAccessItemViewModel)x.KeepObject).ReaderKey);

                                                                                foreach (var changeTracker in readerGroups)
                                                                                {
                                                                                    // In these calls the reader owns the link and the
                                                                                    // person is the connected object, under the Person
                                                                                    // relation. That is the reverse of the other
                                                                                    // AssignConnectedObjectAsync calls in this method.
                                                                                    var association = EngageReaders.FirstOrDefault(x => x.Key == changeTracker.Key);
                                                                                    // The schedule list is rebuilt from all current
                                                                                    // AssignedAccesses rows on the reader, not from the
                                                                                    // trackers, so the assign sends the full set.
                                                                                    // ScheduleIndex.Value throws for a row on this
                                                                                    // reader that has no index.
                                                                                    var metadata = AssignedAccesses
                                                                                        .Where(x => x.ReaderKey == changeTracker.Key)
                                                                                        .Select(x => x.ScheduleIndex.Value)
                                                                                        .ToArray();
                                                                                    // When no schedules are left on the reader, the
                                                                                    // person's link to it is removed instead of being
                                                                                    // sent with an empty list.
                                                                                    if (metadata.Any())
                                                                                    {
                                                                                        await GlobalContext.Client.AssignConnectedObjectAsync(
                                                                                            association.Item,
                                                                                            Item,
                                                                                            "Person",
                                                                                            useMongo: false,
                                                                                            metaData: new AccessMetadata
                                                                                            {
                                                                                                Schedules = metadata
                                                                                            });
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        await GlobalContext.Client.RemoveConnectedObjectAsync(
                                                                                            association.Item,
                                                                                            Item,
                                                                                            "Person");
                                                                                    }
                                                                                }

                                                                                // Trackers are cleared only after every change has
                                                                                // been replayed. A throw before this point leaves
                                                                                // the unsent ones set for a retry.
                                                                                ChangeTrackers.Clear();

                                                                                #region Update Custom Form
                                                                                // Update Custom Form
                                                                                if (IsCustomFormDirty && Item != null && Item.Key != null && CustomFormItems != null)
                                                                                {
                                                                                    // Custom form data is written only when the form is
                                                                                    // dirty and the person has a Key. LoadItem runs
                                                                                    // first, so the Metadata comparison reads Item as it
                                                                                    // stands after that call.
                                                                                    await LoadItem();
                                                                                    foreach (var customFormItem in CustomFormItems)
                                                                                    {
                                                                                        if (customFormItem.CustomData != null && customFormItem.CustomData.Count() > 0)
                                                                                        {
                                                                                            // An entry is sent unless Item.Metadata already
                                                                                            // holds one with the same Application name and the
                                                                                            // same Values string, compared against
                                                                                            // CustomData.ToString(). With no Metadata at all,
                                                                                            // every non-empty entry is sent. Rows with null or
                                                                                            // empty CustomData are skipped.
                                                                                            if (Item.Metadata == null || Item.Metadata != null && !Item.Metadata.Any(x => x.Application == customFormItem.ApplicationName.ToString() && x.Values == customFormItem.CustomData.ToString()))
                                                                                            {                                                                                            
                                                                                                // The ShouldPublishUpdateEvents value of each form
                                                                                                // item is passed along with its write.
                                                                                                await GlobalContext.Client.SetMetadataAsync(Item, customFormItem.ApplicationName, customFormItem.CustomData, customFormItem.Item.ShouldPublishUpdateEvents);
                                                                                            }

                                                                                        }
                                                                                    }
                                                                                    // The flag is cleared after the loop, so a failing
                                                                                    // write leaves it set for the next save.
                                                                                    IsCustomFormDirty = false;
                                                                                }
                                                                                #endregion Update Custom Form

                                                                                if (!IsCreate)
                                                                                {
                                                                                    // For an existing person, the badge type is set
                                                                                    // through SetConnectedObject from
                                                                                    // AssignedBadgeTypeKey and the BadgeTypes list. A
                                                                                    // new person already carried it as a link in the
                                                                                    // create request.
                                                                                    await this.SetConnectedObject<BadgeTypeInfo>(
                                                                                        Item,
                                                                                        "BadgeType",
                                                                                        AssignedBadgeTypeKey,
                                                                                        BadgeTypes);
                                                                                }

                                                                                // DefaultAccessLevels is emptied only after a
                                                                                // replay; it is left alone when Item has no Key.
                                                                                DefaultAccessLevels.Clear();
                                                                            }
                                                                            #endregion Update Change Tracker

                                                                            // This point is reached only when every check
                                                                            // passed. The person now counts as stored and clean,
                                                                            // and the following RefreshRequired carries its Key
                                                                            // and CommonName to other views. The return skips
                                                                            // the View flags below.
                                                                            IsCreate = false;
                                                                            IsDirty = false;

                                                                            Messenger.Default.Send(new RefreshRequired()
                                                                            {
                                                                                FolderKey = Folder.Key,
                                                                                ForType = typeof(PersonInfo),
                                                                                ItemKey = Item.Key,
                                                                                CommonName = Item.CommonName
                                                                            });
                                                                            return;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Invalid reason - email addresses 
                    if (HasErrors || !HasEmailForUser())
                    {
                        // This point is reached when a nested check failed. Only three failures
                        // open a view: errors on this view model or a missing email open the
                        // person view, card row errors open the card view, and user form errors
                        // open the user view. A failure of any other check, on its own, sets no
                        // flag.
                        ViewPerson = true;
                    }

                    // Invalid reason - cards 
                    if (CurrentlyAssignedCards.Any(x => x.HasErrors))
                    {
                        ViewCardAssignments = true;
                    }

                    // Invalid reason - Intrusion Users
                    if (this.UserViewModel.HasErrors)
                    {
                        ViewUser = true;
                    }
                }
            }
            catch(Exception ex )
            {
                // Only a FailedOutcomeException with a JSON body is decoded. Everything else,
                // including such a failure with a non-JSON body, falls to HandleException at the
                // end.
                if (ex is FailedOutcomeException foe && GlobalContext.IsValidJson(foe.ResponseString))
                {
                    var failResponse = JsonConvert.DeserializeObject<ExpandoObject>(foe.ResponseString);
                    // This is the same duplicate card test as in the card create path. It catches
                    // failures that escape the replay, such as a card rejected inside the create
                    // request.
                    if (failResponse.Any(x => x.Key == "Error" && x.Value is long && (long)x.Value == 33) || failResponse.Any(x => x.Key == "Error" && x.Value is string && (string)x.Value == "CardIsAlreadyAssigned"))
                    {
                        try
                        {
                            // The number comes from CardError when a card tracker set it.
                            // Otherwise it comes from the first entry of the Duplicates array,
                            // which Json.NET gives as List<object>, so its string form is parsed
                            // as a long. Example: Duplicates [12345] gives 12345.
                            long duplicateCardNumber = (CardError != null) 
                                ? CardError.EncodedCardNumber
                                : long.Parse((failResponse.SingleOrDefault(x => x.Key == "Duplicates").Value as List<object>).FirstOrDefault()?.ToString());
                            // The current holder is looked up, and the message names the number
                            // and the holder, or Unknown_Person.
                            var duplicatePerson = await GlobalContext.Client.GetPersonByActiveCardAsync(Folder, duplicateCardNumber);
                            DXMessageBox.Show(String.Format(Resources.Unable_to_assign_card_Encoded_card_number_already_in_use, duplicateCardNumber, duplicatePerson?.CommonName ?? Resources.Unknown_Person),
                                Resources.Error,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error,
                                MessageBoxResult.OK);
                        }
                        catch(Exception innerEx)
                        {
                            // If finding the number or the holder throws, the server's own Message
                            // is shown and innerEx is passed to HandleException.
                            DXMessageBox.Show((string)((IDictionary<string, object>)failResponse)["Message"],
                                Resources.Error,
                                MessageBoxButton.OK,
                                MessageBoxImage.Error,
                                MessageBoxResult.OK);
                            GlobalContext.HandleException(innerEx, "PersonViewModel", "Saving");
                        }
                    }
                    else if (failResponse.Any(x => x.Key == "Message" && x.Value as string == "Secure PIN is already assigned"))
                    {
                        // A secure PIN conflict gets its own localized text.
                        DXMessageBox.Show(
                        Resources.SecurePIN_Code_already_in_use,
                        Resources.Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.OK);
                    }
                    else if (failResponse.Any(x => x.Key == "Message"))
                    {
                        // Any other body with a Message shows that message, except the PIN Code
                        // message, which is replaced by the localized text. A JSON body with
                        // neither a known Error nor a Message shows nothing.
                        DXMessageBox.Show(
                            failResponse.Any(x => x.Key == "Message" && x.Value as string == "PIN Code already in use") ? Resources.PIN_Code_already_in_use : (string)((IDictionary<string, object>)failResponse)["Message"],
                            Resources.Error,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);
                    }
                }
                else
                {
                    // HandleException returns the text that is shown here; the two context strings
                    // passed to it are the class name and the method name.
                    DXMessageBox.Show(GlobalContext.HandleException(ex, "PersonViewModel", "Saving"),
                            Resources.Error,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error,
                            MessageBoxResult.OK);

                }
            }
        }
    }
}
