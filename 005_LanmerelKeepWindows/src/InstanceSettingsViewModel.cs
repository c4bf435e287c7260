/*
 * Edits one site's instance settings in a document tab, along with its welcome page metadata and,
 * when ShowVarInfo is set, a contact record. Create builds a DevExpress POCO proxy bound to an
 * InstanceInfo. Initialize then runs four loaders in parallel that fill Item, WelcomePage, the
 * floor and reader lists and the Var* fields, falling back to empty or default models on 404. Most
 * settings properties read and write Item directly. Saving validates through INotifyDataErrorInfo,
 * which reports errors only while IsSubmitting is true. It then unlinks floors above a lowered
 * maximum, writes settings and metadata, and broadcasts a refresh message.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Wrapper;
using System.ComponentModel;
using System.Windows;
using System.Net;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.ComponentModel.DataAnnotations;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Item holds the InstanceSettingsInfo being edited. Most settings properties below forward to
    /// it, and GetErrors supplies per-field range checks for the bound editors.
    /// </summary>
    public class InstanceSettingsViewModel : DocumentViewModel<InstanceSettingsInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting. While it is false, GetErrors reports nothing, so fields
        /// show no errors before the first save attempt.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Passes null to the base constructor; Create assigns Folder after construction.
        /// </summary>
        public InstanceSettingsViewModel() : base(null)
        {
        }

        #region Settings Main View
        /// <summary>
        /// Each setting in this region, except IssueCodeSize and DuressMode, reads and writes the
        /// same-named member of Item through GetItemProperty and SetItemProperty, so edits land
        /// straight in the object that Saving sends.
        /// </summary>
        public SecurityLevels SecurityLevel { get => GetItemProperty(() => SecurityLevel); set => SetItemProperty(() => SecurityLevel, value); }

        public int MaxCardHolders
        {
            get => GetItemProperty(() => MaxCardHolders);
            set => SetItemProperty(() => MaxCardHolders, value);
        }

        public int MaxAccessLevelsPerCardHolder
        {
            get => GetItemProperty(() => MaxAccessLevelsPerCardHolder);
            set => SetItemProperty(() => MaxAccessLevelsPerCardHolder, value);
        }

        public int MaxAccessLevels
        {
            get => GetItemProperty(() => MaxAccessLevels);
            set => SetItemProperty(() => MaxAccessLevels, value);
        }

        public int MaxElevatorAccessLevels
        {
            get => GetItemProperty(() => MaxElevatorAccessLevels);
            set => SetItemProperty(() => MaxElevatorAccessLevels, value);
        }

        public int MaxElevatorFloors
        {
            get => GetItemProperty(() => MaxElevatorFloors);
            set => SetItemProperty(() => MaxElevatorFloors, value);
        }

        public int TransactionNumber
        {
            get => GetItemProperty(() => TransactionNumber);
            set => SetItemProperty(() => TransactionNumber, value);
        }

        public int? DisconnectTimeout
        {
            get => GetItemProperty(() => DisconnectTimeout);
            set => SetItemProperty(() => DisconnectTimeout, value);
        }

        /// <summary>
        /// Item stores the code size as a byte, so this property casts between the byte and the
        /// enum and raises its own change notification instead of going through SetItemProperty.
        /// </summary>
        public IssueCodeSize IssueCodeSize
        {
            get => (IssueCodeSize)Item.IssueCodeSize;
            set
            {
                Item.IssueCodeSize = (byte)value;
                RaisePropertyChanged(() => IssueCodeSize);
            }
        }

        public bool UseCountIsEnabled
        {
            get => GetItemProperty(() => UseCountIsEnabled);
            set => SetItemProperty(() => UseCountIsEnabled, value);
        }

        public bool AllowDuplicatePins
        {
            get => GetItemProperty(() => AllowDuplicatePins);
            set => SetItemProperty(() => AllowDuplicatePins, value);
        }

        public bool EnforceBoschDuressCodes
        {
            get => GetItemProperty(() => EnforceBoschDuressCodes);
            set => SetItemProperty(() => EnforceBoschDuressCodes, value);
        }

        public bool CleanExpiredCards
        {
            get => GetItemProperty(() => CleanExpiredCards);
            set => SetItemProperty(() => CleanExpiredCards, value);
        }

        public int ElevatorRelayTime
        {
            get => GetItemProperty(() => ElevatorRelayTime);
            set => SetItemProperty(() => ElevatorRelayTime, value);
        }

        public int ElevatorPushButtonTime
        {
            get => GetItemProperty(() => ElevatorPushButtonTime);
            set => SetItemProperty(() => ElevatorPushButtonTime, value);
        }

        public int PinLength
        {
            get => GetItemProperty(() => PinLength);
            set => SetItemProperty(() => PinLength, value);
        }

        public int CharacterMask
        {
            get => GetItemProperty(() => CharacterMask);
            set => SetItemProperty(() => CharacterMask, value);
        }

        /// <summary>
        /// Same pattern as IssueCodeSize, with Item storing the mode as an int.
        /// </summary>
        public DuressMode DuressMode
        {
            get => (DuressMode)Item.DuressMode;
            set
            {
                Item.DuressMode = (int)value;
                RaisePropertyChanged(() => DuressMode);
            }
        }

        public string AdminEmailAddress
        {
            get => GetItemProperty(() => AdminEmailAddress);
            set => SetItemProperty(() => AdminEmailAddress, value);
        }

        public bool MasterHolidayOptIn
        {
            get => GetItemProperty(() => MasterHolidayOptIn);
            set => SetItemProperty(() => MasterHolidayOptIn, value);
        }

        /// <summary>
        /// A cleared editor yields null, which this setter stores as 0, so clearing the field sends
        /// 0 on save.
        /// </summary>
        public int? HostResponseTimeout
        {
            get => GetItemProperty(() => HostResponseTimeout);
            set
            {
                if (!value.HasValue) value = 0;
                SetItemProperty(() => HostResponseTimeout, value);
            }
        }

        /// <summary>
        /// Filled by LoadFloors. Saving scans these floors for ElevatorReader links when the floor
        /// maximum is lowered.
        /// </summary>
        public IEnumerable<FloorInfo> AllElevatorFloors { get; set; }
        /// <summary>
        /// Holds only readers of the three elevator types that LoadFloors keeps.
        /// </summary>
        public IEnumerable<DorveviaReaderInfo> DestinationDispatchReaders { get; set; }
        /// <summary>
        /// Snapshot of MaxElevatorFloors as loaded. Saving compares it with the edited value to
        /// detect a reduction; for example, loading 128 and entering 64 triggers the
        /// floor-unlinking prompt.
        /// </summary>
        public int StartingFloorNumber { get; set; }

        /// <summary>
        /// Declared virtual so the ViewModelSource proxy raises PropertyChanged for it; the other
        /// virtual auto-properties work the same way.
        /// </summary>
        public virtual WelcomePageModel WelcomePage { get; set; }

        /// <summary>
        /// Saving sets ViewUserInterface or ViewHardware to bring the page with a failing field
        /// into view. OnPropertyChanged keeps changes to these two flags from reaching the base
        /// handler.
        /// </summary>
        public virtual bool ViewUserInterface { get; set; }

        /// <summary>
        /// Set in Create from the license. It is true when no requesting component has the private
        /// product code VARInstance.
        /// </summary>
        public virtual bool IsEnterpriseOrStandard { get; set; }

        /// <summary>
        /// Reads the InstanceInfo passed to Create, not Item.
        /// </summary>
        public virtual bool OptedIntoNewHolidays => Instance.Holiday2OptIn;

        public virtual bool ViewHardware { get; set; } = true;

        #endregion

        #region Var Info
        /// <summary>
        /// Set in Initialize from GlobalContext.IsCurrentInstanceVar. When it is false, LoadVarInfo
        /// loads nothing and Saving does not write the VarInfo metadata.
        /// </summary>
        public virtual bool ShowVarInfo { get; set; }

        /// <summary>
        /// The Var* strings are flat, editable copies of VarInfo. LoadVarInfo fills them, and
        /// Saving rebuilds VarInfo from them.
        /// </summary>
        public virtual string VarCompanyName { get; set; }
        
        public virtual string VarPhoneNumber { get; set; }

        public virtual string VarEmailAddress { get; set; }

        public virtual string VarStreet { get; set; }

        public virtual string VarCity { get; set; }

        public virtual string VarProvince { get; set; }

        public virtual string VarPostalCode { get; set; }

        public virtual string VarCountry { get; set; }

        /// <summary>
        /// Holds the loaded contact, an empty ContactModel after a 404, or the one Saving builds
        /// from the Var* fields.
        /// </summary>
        public virtual ContactModel VarInfo { get; set; }

        /// <summary>
        /// When true, GetErrors skips the phone and email checks on the Var* fields.
        /// </summary>
        public virtual bool IsVarInfoDisabled { get; set; }
        #endregion

        /// <summary>
        /// The instance whose settings are edited, set by Create. Settings and VarInfo calls use
        /// it, while floors, readers and the welcome page load through Folder; Create sets both to
        /// the same object.
        /// </summary>
        InstanceInfo Instance { get; set; }

        /// <summary>
        /// Combines the type name with the folder key, giving one key per folder.
        /// </summary>
        public override string Key => $"{nameof(InstanceSettingsViewModel)}{Folder.Key}";
        /// <summary>
        /// Appends an asterisk while IsDirty is true, marking unsaved changes in the tab title.
        /// </summary>
        public override string Caption => $"{Resources.Instance_Settings_for} {Folder.CommonName}" + (IsDirty ? "*" : string.Empty);
        /// <summary>
        /// Shows the loading indicator only while the tab is active and initialization has not
        /// finished.
        /// </summary>
        public override bool ShowLoading => IsActive && !IsInitialized;

        /// <summary>
        /// Builds the proxy through ViewModelSource so virtual properties raise notifications.
        /// Nothing is awaited, so the returned task is already complete.
        /// </summary>
        public static Task<InstanceSettingsViewModel> Create(InstanceInfo instanceInfo)
        {
            var instanceSettingsViewModel = ViewModelSource.Create<InstanceSettingsViewModel>(() => new InstanceSettingsViewModel
            {
                Caption = $"{Resources.Instance_Settings_for} {instanceInfo.CommonName}",
                CaptionImage = DXImageHelper.GetImageSource("/Images/Data/ManageDatasource_16x16.png"),
                Instance = instanceInfo,
                IsEnterpriseOrStandard = !GlobalContext.GetLicense(instanceInfo).RequestingComponents.Any(y => y.PrivateProductCode == "VARInstance")
            });

            // Key and Caption both read Folder, so it must be set before they are used.
            instanceSettingsViewModel.Folder = instanceInfo;
            return Task.FromResult(instanceSettingsViewModel);
        }

        /// <summary>
        /// Runs the four loaders concurrently. Each loader rethrows while IsInitialized is false,
        /// so Task.WhenAll surfaces a failure here, where it is shown in a message box and the
        /// document closes.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // Must be set before the loaders start, because LoadVarInfo checks it.
                ShowVarInfo = GlobalContext.IsCurrentInstanceVar();

                await Task.WhenAll(LoadData(), LoadWelcomePage(), LoadFloors(), LoadVarInfo());

                // Clears IsDirty after all loaders finish, so the document starts out unchanged
                // even though loaders assign through setters, such as the TransactionNumber
                // default.
                IsDirty = false;
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(InstanceSettingsViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// LoadWelcomePage also subscribes this handler to WelcomePage.PropertyChanged, so welcome
        /// page edits pass through here too. The two navigation flags are dropped; every other
        /// change goes to the base handler.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ViewHardware) && e.PropertyName != nameof(ViewUserInterface))
            {
                base.OnPropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Loads the settings into Item. A 404 substitutes a default settings object; other errors
        /// rethrow before initialization and are only passed to HandleException after it.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                Item = await GlobalContext.Client.GetSettingsForInstance(Instance);
                // Snapshot used by Saving's floor-reduction check. The 404 branch does not set it,
                // so it stays 0 and no reduction prompt can occur.
                StartingFloorNumber = Item.MaxElevatorFloors;
                // A stored transaction number of 0 is replaced with 10000 through the setter. The
                // new value goes into Item and is saved with it.
                if (Item.TransactionNumber == 0) { TransactionNumber = 10000; }
            }
            catch (FailedOutcomeException f) when (f.HttpStatus == HttpStatusCode.NotFound)
            {
                // A site with no saved settings gets these defaults instead of an error. Any other
                // failed outcome goes to the general catch below.
                Item = new InstanceSettingsInfo()
                {
                    SecurityLevel = SecurityLevels.High,
                    ElevatorRelayTime = 3,
                    ElevatorPushButtonTime = 3,
                    MaxCardHolders = 10000,
                    MaxAccessLevelsPerCardHolder = 8,
                    MaxAccessLevels = 128,
                    MaxElevatorAccessLevels = 256,
                    MaxElevatorFloors = 128,
                    TransactionNumber = 10000,
                    DisconnectTimeout = 60,
                    IssueCodeSize = 0,
                    PinLength = 4,
                    DuressMode = 0,
                    CharacterMask = 1
                };
            }
            catch (Exception e)
            {
                // During Initialize the error propagates so the document closes; afterwards it is
                // only handed to HandleException.
                if (!IsInitialized)
                {
                    throw e;
                }

                GlobalContext.HandleException(e, nameof(InstanceSettingsViewModel), nameof(LoadData));
            }
        }

        /// <summary>
        /// Loads the welcome page metadata through Folder. A 404 yields an empty WelcomePageModel.
        /// </summary>
        private async Task LoadWelcomePage()
        {
            try
            {
                WelcomePage = await GlobalContext.Client.GetMetadataAsync<WelcomePageModel>(Folder, "WelcomePage");
            }
            catch (Exception e)
            {
                if (e is FailedOutcomeException f && f.HttpStatus == HttpStatusCode.NotFound)
                {
                    WelcomePage = new WelcomePageModel();
                }
                else
                {
                    if (!IsInitialized)
                    {
                        throw e;
                    }

                    GlobalContext.HandleException(e, nameof(InstanceSettingsViewModel), nameof(LoadWelcomePage));
                }
            }

            // Subscribes after both the success and the 404 paths, so a loaded model and a new one
            // both forward their edits to OnPropertyChanged.
            WelcomePage.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Loads the contact only when ShowVarInfo is set, then copies its fields into the Var*
        /// properties for editing.
        /// </summary>
        private async Task LoadVarInfo()
        {
            try
            {
                if (ShowVarInfo)
                {
                    VarInfo = await GlobalContext.Client.GetMetadataAsync<ContactModel>(Instance, "VarInfo");
                    IsVarInfoDisabled = VarInfo.IsVarInfoDisabled.Value;
                    VarCompanyName = VarInfo.CompanyName;
                    VarCompanyName = VarInfo.CompanyName;
                    VarPhoneNumber = VarInfo.PhoneNumber;
                    VarEmailAddress = VarInfo.EmailAddress;
                    VarStreet = VarInfo.MailingAddress.Street;
                    VarCity = VarInfo.MailingAddress.City;
                    VarProvince = VarInfo.MailingAddress.Province;
                    VarPostalCode = VarInfo.MailingAddress.PostalCode;
                    VarCountry = VarInfo.MailingAddress.Country;
                }
            }
            catch (Exception e)
            {
                // A 404 leaves an empty ContactModel and unset Var* fields, so Saving writes
                // whatever the user enters.
                if (e is FailedOutcomeException f && f.HttpStatus == HttpStatusCode.NotFound)
                {
                    VarInfo = new ContactModel();
                }
                else
                {
                    if (!IsInitialized)
                    {
                        throw e;
                    }

                    GlobalContext.HandleException(e, nameof(InstanceSettingsViewModel), nameof(LoadVarInfo));
                }
            }
        }

        /// <summary>
        /// Loads floors and then readers through Folder. Only readers of the Sonitrol, alternative
        /// control panel or OTIS destination dispatching types are kept.
        /// </summary>
        private async Task LoadFloors()
        {
            try
            {
                AllElevatorFloors = await GlobalContext.Client.GetFloorsAsync(Folder);
                var readers = await GlobalContext.Client.GetDorveviaReadersAsync(Folder);
                DestinationDispatchReaders = readers.Where(x => x.ElevatorType == DorveviaElevatorType.Sonitrol || x.ElevatorType == DorveviaElevatorType.AlternativeControlPanel || x.ElevatorType == DorveviaElevatorType.OTISDestinationDispatching);
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw e;
                }

                GlobalContext.HandleException(e, nameof(InstanceSettingsViewModel), nameof(LoadData));
            }
        }

        /// <summary>
        /// Saves only when GetErrors reports nothing while IsSubmitting is on; otherwise it
        /// switches the view to the page holding a failing field. Any exception is shown in a
        /// message box, and the document stays open.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            try
            {
                // Must come before HasErrors, because GetErrors returns nothing while IsSubmitting
                // is false. The setter also re-raises PropertyChanged for the validated fields so
                // their error state refreshes.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    // Only a reduction of the floor maximum enters this branch, for example 128
                    // loaded and 100 entered. Raising the maximum or leaving it unchanged goes
                    // straight to the save.
                    if (StartingFloorNumber > MaxElevatorFloors)
                    {
                        if (DXMessageBox.Show(Resources.Changing_the_max_elevator_floors_may_affect_some_destination_dispatch_readers, Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                        {
                            // Cancel abandons the whole save: no links are removed and nothing is
                            // written.
                            return;
                        }

                        // For each kept reader, finds floors linked to it by an ElevatorReader
                        // relation. It removes the link when the floor number stored in the link
                        // exceeds the new maximum. With a maximum of 100, a link recorded at floor
                        // 110 is removed and one at floor 90 is kept.
                        foreach (var reader in DestinationDispatchReaders)
                        {
                            foreach (var floor in AllElevatorFloors.Where(x => x.ObjectLinks.Any(y => y.Relation == "ElevatorReader" && y.LinkedObjectKey == reader.Key)))
                            {
                                // Reads the floor number from the link's BSON metadata as
                                // FloorStatus. When no matching link is found it falls back to 0,
                                // which is never above the maximum.
                                int floorNumber = floor.ObjectLinks.SingleOrDefault(z => z.Relation == "ElevatorReader" && z.LinkedObjectKey == reader.Key)?.MetaDataBson.FromBson<FloorStatus>().Floor ?? 0;
                                if (floorNumber > MaxElevatorFloors)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(floor, reader, "ElevatorReader");
                                }
                            }
                        }

                        // Moves the snapshot to the new maximum, so a later save in the same
                        // session does not prompt again.
                        StartingFloorNumber = Item.MaxElevatorFloors;
                    }

                    // Replaces the loaded VarInfo with a new object built from the edited Var*
                    // fields.
                    VarInfo = new ContactModel
                    {
                        IsVarInfoDisabled = IsVarInfoDisabled,
                        CompanyName = VarCompanyName,
                        PhoneNumber = VarPhoneNumber,
                        EmailAddress = VarEmailAddress,
                        MailingAddress = new AddressModel
                        {
                            Street = VarStreet,
                            City = VarCity,
                            Province = VarProvince,
                            PostalCode = VarPostalCode,
                            Country = VarCountry
                        }
                    };


                    // Settings are written first, then the welcome page, then VarInfo. If a later
                    // call throws, the earlier writes stay saved and the error is shown by the
                    // catch below.
                    await GlobalContext.Client.SaveSettingsForInstanceAsync(Instance, Item);
                    await GlobalContext.Client.SetMetadataAsync(Instance, "WelcomePage", WelcomePage);
                    if (ShowVarInfo) await GlobalContext.Client.SetMetadataAsync(Instance, "VarInfo", VarInfo);

                    // Broadcasts a RefreshRequired message for this folder and settings item, then
                    // clears the dirty flag so the caption drops its asterisk.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(InstanceSettingsInfo), ItemKey = Item.Key });
                    IsDirty = false;
                }
                else
                {
                    // Repeats the email and phone checks from GetErrors. If any of these three
                    // fields fails, the user interface page is shown; otherwise the failure is
                    // taken to be in a hardware setting, and that page is shown.
                    if ((!string.IsNullOrEmpty(AdminEmailAddress) && !Regex.IsMatch(AdminEmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase)) || 
                        (!string.IsNullOrEmpty(VarPhoneNumber) && !Regex.IsMatch(VarPhoneNumber, @"(?:(\+?\d{1,3}) )?(?:([\(]?\d+[\)]?)[ -])?(\d{1,5}[\- ]?\d{1,5})")) ||
                        (!string.IsNullOrEmpty(VarEmailAddress) && !Regex.IsMatch(VarEmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase)))
                    {
                        ViewUserInterface = true;
                    }
                    else
                    {
                        ViewHardware = true;
                    }
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(InstanceSettingsViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Setting this flag re-raises PropertyChanged for the validated fields listed below, so
        /// the bound editors re-query their errors under the new value.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => VarPhoneNumber);
                RaisePropertyChanged(() => VarEmailAddress);
                RaisePropertyChanged(() => IsVarInfoDisabled);
                RaisePropertyChanged(() => CharacterMask);
                RaisePropertyChanged(() => DisconnectTimeout);
                RaisePropertyChanged(() => ElevatorPushButtonTime);
                RaisePropertyChanged(() => ElevatorRelayTime);
                RaisePropertyChanged(() => MaxAccessLevels);
                RaisePropertyChanged(() => MaxAccessLevelsPerCardHolder);
                RaisePropertyChanged(() => MaxCardHolders);
                RaisePropertyChanged(() => MaxElevatorAccessLevels);
                RaisePropertyChanged(() => MaxElevatorFloors);
                RaisePropertyChanged(() => PinLength);
                RaisePropertyChanged(() => AdminEmailAddress);
            }
        }

        /// <summary>
        /// Returns a list of validation errors
        /// Currently not supporting multiple errors for the same property
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            // With a null name every rule is checked in order and the first failure is returned;
            // HasErrors relies on this. For example, PinLength 20 with every other field valid
            // yields the 0 to 15 message. All ranges are inclusive.
            if (propertyName is null || propertyName == nameof(CharacterMask))
            {
                if (IsSubmitting && (CharacterMask < 0 || CharacterMask > 9))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_9 };
                }
            }

            if (propertyName is null || propertyName == nameof(DisconnectTimeout))
            {
                // DisconnectTimeout is nullable, and null < 0 is false, so an empty timeout
                // passes.
                if (IsSubmitting && (DisconnectTimeout < 0))
                {
                    return new[] { Resources.Please_enter_a_value_greater_than_0 };
                }
            }

            if (propertyName is null || propertyName == nameof(ElevatorPushButtonTime))
            {
                if (IsSubmitting && (ElevatorPushButtonTime < 0 || ElevatorPushButtonTime > 255))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_255 };
                }
            }

            if (propertyName is null || propertyName == nameof(ElevatorRelayTime))
            {
                if (IsSubmitting && (ElevatorRelayTime < 0 || ElevatorRelayTime > 255))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_255 };
                }
            }

            if (propertyName is null || propertyName == nameof(MaxAccessLevels))
            {
                if (IsSubmitting && (MaxAccessLevels < 0 || MaxAccessLevels > 32000))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_32000 };
                }
            }

            if (propertyName is null || propertyName == nameof(MaxAccessLevelsPerCardHolder))
            {
                if (IsSubmitting && (MaxAccessLevelsPerCardHolder < 0 || MaxAccessLevelsPerCardHolder > 255))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_255 };
                }
            }

            if (propertyName is null || propertyName == nameof(MaxCardHolders))
            {
                // Checks only a lower bound, so any non-negative count passes.
                if (IsSubmitting && MaxCardHolders < 0)
                {
                    return new[] { Resources.Please_enter_a_value_greater_than_0 };
                }
            }

            if (propertyName is null || propertyName == nameof(MaxElevatorAccessLevels))
            {
                if (IsSubmitting && (MaxElevatorAccessLevels < 0 || MaxElevatorAccessLevels > 256))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_and_256 };
                }
            }

            if (propertyName is null || propertyName == nameof(MaxElevatorFloors))
            {
                if (IsSubmitting && (MaxElevatorFloors < 0 || MaxElevatorFloors > 128))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_128 };
                }
            }

            if (propertyName is null || propertyName == nameof(PinLength))
            {
                if (IsSubmitting && (PinLength < 0 || PinLength > 15))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_15 };
                }
            }

            if (propertyName is null || propertyName == nameof(TransactionNumber))
            {
                if (IsSubmitting && TransactionNumber < 0)
                {
                    return new[] { Resources.Please_enter_a_value_greater_than_0 };
                }
            }

            if (propertyName is null || propertyName == nameof(AdminEmailAddress))
            {
                // A null or empty address passes. Otherwise the whole text must match the
                // anchored, case-insensitive email pattern.
                if (IsSubmitting && !string.IsNullOrEmpty(AdminEmailAddress) && !Regex.IsMatch(AdminEmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    return new[] { Resources.Please_enter_a_valid_email_address };
                }
            }

            if (propertyName is null || propertyName == nameof(VarPhoneNumber))
            {
                // The Var* phone and email checks are skipped while IsVarInfoDisabled is set.
                if (!IsVarInfoDisabled && IsSubmitting && !string.IsNullOrEmpty(VarPhoneNumber) && !Regex.IsMatch(VarPhoneNumber, @"(?:(\+?\d{1,3}) )?(?:([\(]?\d+[\)]?)[ -])?(\d{1,5}[\- ]?\d{1,5})"))
                {
                    return new[] { Resources.Please_enter_a_valid_phone_number };
                }
            }

            if (propertyName is null || propertyName == nameof(VarEmailAddress))
            {
                if (!IsVarInfoDisabled && IsSubmitting && !string.IsNullOrEmpty(VarEmailAddress) && !Regex.IsMatch(VarEmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    return new[] { Resources.Please_enter_a_valid_email_address };
                }
            }

            // Null means no error for the requested property, or for any property when
            // propertyName is null.
            return null;
        }

        /// <summary>
        /// False whenever IsSubmitting is false, since every rule in GetErrors requires it.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Raises ErrorsChanged for the given property; the event is null until a binding
        /// subscribes.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
