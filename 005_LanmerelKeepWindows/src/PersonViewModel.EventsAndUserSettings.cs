/*
 * Reacts to server change notifications for an open person document and manages the person's
 * cards, ID images, intrusion users, access entries and per-controller elevator settings. Each
 * incoming event is queued on the dispatcher and run under SemaphoreSlim while IsRefreshing is
 * true. It then either closes the window when the person is deleted, reloads only the affected
 * parts when CanSave() is false, or sets IsRefreshRequired. SetCardAssignments rebuilds the
 * current and previous card lists from the server and derives the use-card choices from them. The
 * elevator Add methods follow one pattern, which DeleteElevatorSettings reverses by brand.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Handles an event by queuing the work with BeginInvoke, so this method returns at once.
        /// Nothing is queued when DispatcherService is null.
        /// </summary>
        protected override void OnEventMessageReceived(EventMessageReceived message)
        {
            DispatcherService?.BeginInvoke(async () =>
            {
                // When the user setting ObjectModifiedEvents is set, it alone decides; only when
                // it is null must the event type key match ObjectModifiedEvent.Key. For example, a
                // setting of false ignores even a matching key.
                if (GlobalContext.UserSettings.ObjectModifiedEvents ?? (message.Data.EventTypeKey == GlobalContext.ObjectModifiedEvent.Key))
                {
                    // Waiting on the semaphore serializes overlapping messages, so two reloads of
                    // the same person never interleave. The semaphore is taken before IsRefreshing
                    // is raised and released only after it is cleared.
                    await SemaphoreSlim.WaitAsync();
                    IsRefreshing = true;
                    try
                    {
                        var change = new ObjectModifiedModel(message);
                        // Messages without a MessageKey are dropped. The next check keeps only
                        // those about this person, its ID photo or its signature.
                        if (change.MessageKey != null)
                        {
                            if (change.MessageKey == Key || change.MessageKey == IdPhoto?.Key || change.MessageKey == Signature?.Key)
                            {
                                // A delete of the person itself shows a warning, sets IsDeleting
                                // and then closes the window, with no reload attempted.
                                if (change.Key == Key && change.ChangeType == ChangeType.Delete)
                                {
                                    DXMessageBox.Show($"{Item.CommonName} {Lanmerel.Keep.Windows.Properties.Resources.has_been_deleted_by_another_user_The_window_will_now_close}", $"{Lanmerel.Keep.Windows.Properties.Resources.Object_Deleted}", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    IsDeleting = true;
                                    Close();
                                }
                                else if (!CanSave())
                                {
                                    // This chain runs only when CanSave() is false; when it is
                                    // true, the final else sets IsRefreshRequired instead of
                                    // reloading. An update to the person or any change to a phone,
                                    // e-mail, mailing address or card assignment reloads the whole
                                    // item.
                                    if (((change.Key == Key && change.ChangeType == ChangeType.Update)
                                        || change.Type == typeof(PhoneInfo)
                                        || change.Type == typeof(EmailAddressInfo)
                                        || change.Type == typeof(MailingAddressInfo)
                                        || change.Type == typeof(CardAssignmentInfo))
                                        ? true
                                        : false)
                                    {
                                        // LoadItem must run first, because the address and card
                                        // steps that follow read the freshly loaded Item.
                                        await LoadItem();
                                        AddressViewModel.SetAddressesForPerson(Item);
                                        await SetCardAssignments();
                                        // Badge type fields reload only when the BadgeType link's
                                        // key differs from AssignedBadgeTypeKey; if both are null
                                        // nothing happens. SingleOrDefault throws when two links
                                        // share that relation, and the catch below reports it.
                                        if (Item.ObjectLinks.SingleOrDefault(x => x.Relation == "BadgeType")?.LinkedObjectKey != AssignedBadgeTypeKey)
                                        {
                                            AssignedBadgeTypeKey = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "BadgeType")?.LinkedObjectKey;
                                            await LoadBadgeTypeFields(AssignedBadgeType);
                                        }
                                    }
                                    else if (change.Key == Key && change.MessageTypes.Any(x => x == "ImagePointer"))
                                    {
                                        // An ImagePointer change on the person may affect either
                                        // image, so the photo and the signature are reloaded at
                                        // the same time.
                                        await Task.WhenAll(LoadPhotoId(), LoadSignature());
                                    }
                                    else if (change.Type == typeof(ImageInfo))
                                    {
                                        // Only the image whose key matches is reloaded; if both
                                        // keys equal the changed key, both load in turn.
                                        if (change.Key == IdPhoto?.Key)
                                        {
                                            await LoadPhotoId();
                                        }
                                        if (change.Key == Signature?.Key)
                                        {
                                            await LoadSignature();
                                        }
                                    }
                                    else if (change.Type == typeof(AccessLevelInfo))
                                    {
                                        await LoadAssignedAccessLevels();
                                        // The handler is attached after the load, to whatever
                                        // collection AssignedAccessLevels then holds.
                                        this.AddCollectionChangedEventHandler(AssignedAccessLevels);
                                    }
                                    else if (change.Type == typeof(ScheduledAccessLevelInfo))
                                    {
                                        // Scheduled levels load before plain access levels, and
                                        // handlers are attached to both collections afterwards.
                                        await LoadAssignedScheduledAccessLevels();
                                        await LoadAssignedAccessLevels();
                                        this.AddCollectionChangedEventHandler(AssignedAccessLevels);
                                        this.AddCollectionChangedEventHandler(AssignedScheduledAccessLevels);
                                    }
                                    else
                                    {
                                        // Any other related change type is not reloaded here, only
                                        // flagged.
                                        IsRefreshRequired = true;
                                    }
                                }
                                else
                                {
                                    IsRefreshRequired = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are reported and not rethrown, so the flag reset and semaphore
                        // release below still run.
                        GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(OnEventMessageReceived));
                    }
                    IsRefreshing = false;
                    SemaphoreSlim.Release();
                }
            });
        }
        /// <summary>
        /// Mirrors the refresh state onto the address view model, when one exists, so both show the
        /// same busy state.
        /// </summary>
        public void OnIsRefreshingChanged()
        {
            if (AddressViewModel != null)
            {
                AddressViewModel.IsRefreshing = IsRefreshing;
            }
        }
        /// <summary>
        /// Fetches assignments only when the person has a key, and treats a null result as an empty
        /// list. Without a key, the existing CurrentlyAssignedCards still feeds the notification
        /// and the use-card lists below.
        /// </summary>
        public async Task SetCardAssignments()
        {
            try
            {
                if (Item.Key != null)
                {
                    Item.CardAssignments = await GlobalContext.Client.GetCardAssignmentsForPersonAsync(Item);
                    if (Item.CardAssignments == null) Item.CardAssignments = new List<CardAssignmentInfo>();
                    // Cards are split by ExpiresOn against DateTime.Now, read for each card: one
                    // expiring an hour from now is current, while one expiring now or earlier is
                    // previous. Each list builds its own view model instances.
                    CurrentlyAssignedCards = new ObservableCollection<CardAssignmentViewModel>(Item.CardAssignments.Select(x => CardAssignmentViewModel.Create(x)).Where(x => x.ExpiresOn > DateTime.Now));
                    PreviouslyAssignedCards = new ObservableCollection<CardAssignmentViewModel>(Item.CardAssignments.Select(x => CardAssignmentViewModel.Create(x)).Where(x => x.ExpiresOn <= DateTime.Now));
                }
                // Only CurrentlyAssignedCards is announced here, and its collection-changed
                // handler is attached to the new collection.
                RaisePropertyChanged(nameof(CurrentlyAssignedCards));
                this.AddCollectionChangedEventHandler<CardAssignmentViewModel>(CurrentlyAssignedCards);

                // No_Card always comes first. For example, current cards "123" and "456" give
                // [No_Card, "123", "456"], and the next line selects "123"; with no current cards
                // it selects No_Card.
                UseCards = new ObservableCollection<string>(new[] { Lanmerel.Keep.Windows.Properties.Resources.No_Card }.Concat(CurrentlyAssignedCards.Select(x => x.DisplayCardNumber)));
                AssignedUseCard = CurrentlyAssignedCards.Select(x => x.DisplayCardNumber).FirstOrDefault() ?? Lanmerel.Keep.Windows.Properties.Resources.No_Card;
            }
            catch (Exception ex)
            {
                // Before initialization the error goes to the caller; afterwards it is only
                // reported.
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(SetCardAssignments));
            }
        }
        /// <summary>
        /// Returns the stored bytes for "Photo" or "Signature", or a bundled placeholder image when
        /// none are stored. Any other category returns null.
        /// </summary>
        private byte[] GetIdentificationImage(string photoCategory)
        {
            switch (photoCategory)
            {
                case "Photo":
                    return IdPhotoImage ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png"));
                case "Signature":
                    return SignatureImage ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/signature.png"));
            }
            return null;
        }
        /// <summary>
        /// Adds a blank row for the user to fill in; the arguments are passed as they stand.
        /// </summary>
        public void AddIntrusionUser()
        {
            AssignedIntrusionUsers.Add(new UserItemViewModel(null, true));
        }
        /// <summary>
        /// Removes the row and raises HasAssignedElevatorUserSettings.
        /// </summary>
        public void DeleteIntrusionUser(UserItemViewModel user)
        {
            AssignedIntrusionUsers.Remove(user);
            RaisePropertyChanged(() => this.HasAssignedElevatorUserSettings);
        }

        public void AddOtisSetting()
        {
            // Offers only controllers with Otis dispatch settings that have no setting in
            // AssignedUserSettings and none tracked in ChangeTrackers. As a result, each
            // controller gets at most one setting through this dialog.
            var addElevatorViewModel = AddElevatorSettingViewModel.ShowDialog(new ObservableCollection<ControllerInfo>(Controllers
                                                                                                                   .Where(z => z.DestinationDispatchSettings is OtisDestinationDispatchSettings)
                                                                                                                   .Where(x => !AssignedUserSettings.Any(z => z.Item.ControllerKey == x.Key))
                                                                                                                   .Where(x => !ChangeTrackers.Where(y => y.KeepObject is ElevatorSettingViewModel).Any(z => ((ElevatorSettingViewModel)z.KeepObject).Item.ControllerKey == x.Key))));

            // A cancelled dialog or no chosen controller leaves everything unchanged.
            if (addElevatorViewModel?.SelectedController == null) return;

            var settings = new OtisElevatorUserSettingsInfo()
            {
                ControllerKey = addElevatorViewModel.SelectedController.Key,
            };

            // The new setting goes into both the shared AssignedUserSettings list and the Otis
            // list, so DeleteElevatorSettings can later remove it from both.
            var elevatorSetting = new OtisSettingViewModel(settings) { IsSet = true, DisplayName = addElevatorViewModel.SelectedController.CommonName };
            AssignedUserSettings.Add(elevatorSetting);
            OtisUserSettings.Add(elevatorSetting);
            HasAssignedOtisSettings = true;
            RaisePropertyChanged(() => this.HasAssignedElevatorUserSettings);
            RaisePropertyChanged(() => this.HasAssignedOtisSettings);
        }
        /// <summary>
        /// Follows the Otis pattern for Mitsubishi controllers: filter, show the dialog, then add
        /// the setting to both lists and set HasAssignedMitsubishiSettings.
        /// </summary>
        public void AddMitsubishiSetting()
        {
            var addElevatorViewModel = AddElevatorSettingViewModel.ShowDialog(new ObservableCollection<ControllerInfo>(Controllers
                                                                                                              .Where(z => z.DestinationDispatchSettings is MitsubishiDestinationDispatchSettings)
                                                                                                              .Where(x => !AssignedUserSettings.Any(z => z.Item.ControllerKey == x.Key))
                                                                                                              .Where(x => !ChangeTrackers.Where(y => y.KeepObject is ElevatorSettingViewModel).Any(z => ((ElevatorSettingViewModel)z.KeepObject).Item.ControllerKey == x.Key))));

            if (addElevatorViewModel?.SelectedController == null) return;

            var settings = new MitsubishiElevatorUserSettingsInfo()
            {
                ControllerKey = addElevatorViewModel.SelectedController.Key,
            };

            var elevatorSetting = new MitsubishiSettingViewModel(settings) { IsSet = true, DisplayName = addElevatorViewModel.SelectedController.CommonName };
            AssignedUserSettings.Add(elevatorSetting);
            MitsubishiUserSettings.Add(elevatorSetting);
            HasAssignedMitsubishiSettings = true;
        }
        /// <summary>
        /// Follows the Otis pattern for ThyssenKrupp controllers, including the two property
        /// notifications.
        /// </summary>
        public void AddThyssenKruppSetting()
        {
            var addElevatorViewModel = AddElevatorSettingViewModel.ShowDialog(new ObservableCollection<ControllerInfo>(Controllers
                                                                                                                .Where(z => z.DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings)
                                                                                                                .Where(x => !AssignedUserSettings.Any(z => z.Item.ControllerKey == x.Key))
                                                                                                                .Where(x => !ChangeTrackers.Where(y => y.KeepObject is ElevatorSettingViewModel).Any(z => ((ElevatorSettingViewModel)z.KeepObject).Item.ControllerKey == x.Key))));

            if (addElevatorViewModel?.SelectedController == null) return;

            var settings = new ThyssenKruppElevatorUserSettingsInfo()
            {
                ControllerKey = addElevatorViewModel.SelectedController.Key,
            };

            var elevatorSetting = new ThyssenKruppSettingViewModel(settings) { IsSet = true, DisplayName = addElevatorViewModel.SelectedController.CommonName };
            AssignedUserSettings.Add(elevatorSetting);
            ThyssenKruppUserSettings.Add(elevatorSetting);
            HasAssignedThyssenKruppSettings = true;
            RaisePropertyChanged(() => this.HasAssignedElevatorUserSettings);
            RaisePropertyChanged(() => this.HasAssignedThyssenKruppSettings);
        }
        /// <summary>
        /// Works like the Otis method but is asynchronous. After selection it also resolves the
        /// controller's instance and that instance's Kone cabin access objects, which the new
        /// setting needs.
        /// </summary>
        public async Task AddKoneSetting()
        {
            var addElevatorViewModel = AddElevatorSettingViewModel.ShowDialog(new ObservableCollection<ControllerInfo>(Controllers
                                                                                                             .Where(z => z.DestinationDispatchSettings is KoneDestinationDispatchSettings)
                                                                                                             .Where(x => !AssignedUserSettings.Any(z => z.Item.ControllerKey == x.Key))
                                                                                                             .Where(x => !ChangeTrackers.Where(y => y.KeepObject is ElevatorSettingViewModel).Any(z => ((ElevatorSettingViewModel)z.KeepObject).Item.ControllerKey == x.Key))));
            if (addElevatorViewModel?.SelectedController == null) return;
            var instance = await GlobalContext.Client.GetInstanceForController(addElevatorViewModel.SelectedController);
            var cabins = await GlobalContext.Client.GetKoneCabinAccessAsync(instance);

            // With no cabin access objects, a warning is shown and no setting is added, whichever
            // button is pressed.
            if (cabins == null)
            {
                DXMessageBox.Show($"{Lanmerel.Keep.Windows.Properties.Resources.This_instance_does_not_contain_any_Kone_Cabin_access_object_please_create_one}", $"{Lanmerel.Keep.Windows.Properties.Resources.Warning}", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            var settings = new KoneElevatorUserSettingsInfo()
            {
                ControllerKey = addElevatorViewModel.SelectedController.Key,
            };

            // The fetched cabins are copied into a new collection on the setting, and the second
            // constructor argument is passed as null.
            var elevatorSetting = new KoneSettingViewModel(settings, null) { IsSet = true, CabinAccessInInstance = new ObservableCollection<KoneCabinAccessInfo>(cabins), DisplayName = addElevatorViewModel.SelectedController.CommonName };
            AssignedUserSettings.Add(elevatorSetting);
            KoneUserSettings.Add(elevatorSetting);
            HasAssignedKoneSettings = true;
            RaisePropertyChanged(() => this.HasAssignedElevatorUserSettings);
            RaisePropertyChanged(() => this.HasAssignedKoneSettings);
        }
        /// <summary>
        /// Picks the brand list from the runtime type of Setting.Item. Each brand flag is
        /// recomputed with Any(), so it stays true while other settings of that brand remain. The
        /// setting always leaves AssignedUserSettings, even when its type matches no brand.
        /// </summary>
        public void DeleteElevatorSettings(ElevatorSettingViewModel Setting)
        {
            if (Setting.Item is OtisElevatorUserSettingsInfo)
            {
                OtisUserSettings.Remove(Setting);
                HasAssignedOtisSettings = OtisUserSettings.Any();
                RaisePropertyChanged(() => this.HasAssignedOtisSettings);
            }
            else if (Setting.Item is MitsubishiElevatorUserSettingsInfo)
            {
                MitsubishiUserSettings.Remove(Setting);
                HasAssignedMitsubishiSettings = MitsubishiUserSettings.Any();
                RaisePropertyChanged(() => this.HasAssignedMitsubishiSettings);
            }
            else if (Setting.Item is ThyssenKruppElevatorUserSettingsInfo)
            {
                ThyssenKruppUserSettings.Remove(Setting);
                HasAssignedThyssenKruppSettings = ThyssenKruppUserSettings.Any();
                RaisePropertyChanged(() => this.HasAssignedThyssenKruppSettings);
            }
            else if (Setting.Item is KoneElevatorUserSettingsInfo)
            {

                KoneUserSettings.Remove(Setting);
                HasAssignedKoneSettings = KoneUserSettings.Any();
                RaisePropertyChanged(() => this.HasAssignedKoneSettings);
            }

            AssignedUserSettings.Remove(Setting);
        }
        /// <summary>
        /// Appends a new access row.
        /// </summary>
        public void AddAccess()
        {
            AssignedAccesses.Add(new EngageAccessItemViewModel(true));
        }
        /// <summary>
        /// Removes the given access row.
        /// </summary>
        public void DeleteAccess(EngageAccessItemViewModel access)
        {
            AssignedAccesses.Remove(access);
        }
        /// <summary>
        /// When the dialog returns Ok, every intrusion user gets the same new passcode; any other
        /// result changes nothing.
        /// </summary>
        public void UpdateAllPasscodes()
        {
            var passCodeViewModel = UpdateAllPasscodesViewModel.ShowDialog();
            if (passCodeViewModel.ButtonResult == PromptButtons.Ok)
            {
                foreach (var user in AssignedIntrusionUsers)
                {
                    user.PassCode = passCodeViewModel.PassCode;
                }
            }
        }
        /// <summary>
        /// Offers only current cards that have a PIN. On Ok, the chosen card's PinCode becomes this
        /// user's passcode.
        /// </summary>
        public void CopyCardPin(UserItemViewModel user)
        {
            var passCodeViewModel = CopyCardPinViewModel.ShowDialog(CurrentlyAssignedCards.Where(x => x.HasPin));
            if (passCodeViewModel.ButtonResult == PromptButtons.Ok)
            {
                user.PassCode = passCodeViewModel.CardAssignment.PinCode;
            }
        }
    }
}
