/*
 * Backs the editor for one iStar reader on a controller. The editor also holds the reader's door
 * and that door's REX input, door contact input and strike output, each as its own child view
 * model. Initialize loads the reader, the folder's reader-scoped custom forms and the door
 * concurrently, and the door load then fetches the three peripherals, which need Door set first.
 * The Add and Delete methods build or remove children locally and on the server, and five command
 * methods publish controller events. Saving validates everything, writes the reader and its
 * custom-form metadata, and then saves the door before its peripherals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Validation is exposed through INotifyDataErrorInfo, with GetErrors as the single source of
    /// messages and HasErrors derived from it.
    /// </summary>
    public class IstarReaderViewModel : DocumentViewModel<iStarReaderInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// SelectedTabIndex casts these values to and from an int, so the declared order gives the
        /// tab indexes 0 to 3.
        /// </summary>
        public enum Tab
        {
            Default,
            DoorContact,
            REX,
            Strike
        }
        /// <summary>
        /// Set by Create and read when creating peripherals, when targeting commands and when
        /// writing the connected-object links on the first save; while it is null the refresh
        /// handler ignores every message.
        /// </summary>
        public iStarControllerInfo Controller { get; set; }
        /// <summary>
        /// Starts as an empty list, so the first LoadCustomForms has no data to carry over and
        /// Close can iterate it before any load has run.
        /// </summary>
        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; } = new List<CustomFormItemViewModel>();
        /// <summary>
        /// Stored on the underlying item rather than on the view model; a value of -1 is reported
        /// by GetErrors once a save has been attempted.
        /// </summary>
        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }

        /// <summary>
        /// The reader gets a key only once the server has stored it, so this stays false for a new
        /// reader until Saving adds it and raises the change.
        /// </summary>
        public virtual bool IsReaderAdded => Item.Key != null;
        public virtual bool IsDoorAdded => Door != null;
        /// <summary>
        /// Each Can flag negates its Is flag, and the three peripheral Is flags also require a
        /// door. With no door, all three CanAdd flags are true while AddRex, AddContact and
        /// AddStrike still refuse.
        /// </summary>
        public virtual bool CanAddDoor => !IsDoorAdded;
        public virtual bool CanDeleteDoor => Door != null;
        public virtual bool IsRexAdded => Door != null && Rex != null;
        public virtual bool CanAddRex => !IsRexAdded;
        public virtual bool IsContactAdded => Door != null && Contact != null;
        public virtual bool CanAddContact => !IsContactAdded;
        public virtual bool IsStrikeAdded => Door != null && Strike != null;
        public virtual bool CanAddStrike => !IsStrikeAdded;

        /// <summary>
        /// Set by the ReaderType and ReaderMode setters and cleared after a successful reader save.
        /// </summary>
        private bool IsReaderModeChanged { get; set; }
        private bool IsReaderTypeChanged { get; set; }

        public iStarReaderTypes ReaderType
        {
            get => GetItemProperty(() => ReaderType); 
            set
            {
                SetItemProperty(() => ReaderType, value);
                IsReaderTypeChanged = true;
            }
        }

        public iStarReaderModes ReaderMode
        {
            get => GetItemProperty(() => ReaderMode);
            set
            {
                SetItemProperty(() => ReaderMode, value);
                IsReaderModeChanged = true;
            }
        }

        private int MaxReaders { get; set; }

        /// <summary>
        /// Dependent flags are raised only when SetProperty reports an actual change, so assigning
        /// the same view model again raises nothing.
        /// </summary>
        public DoorViewModel Door
        {
            get => GetProperty(() => Door);
            set
            {
                if (SetProperty(() => Door, value))
                {
                    RaisePropertyChanged(() => IsDoorAdded);
                    RaisePropertyChanged(() => CanAddDoor);
                    RaisePropertyChanged(() => CanDeleteDoor);
                }
            }
        }
        /// <summary>
        /// Rex, Contact and Strike follow one pattern: each setter raises only its own Is and
        /// CanAdd flags, and only on a real change.
        /// </summary>
        public IstarInputViewModel Rex
        {
            get => GetProperty(() => Rex);
            set
            {
                if (SetProperty(() => Rex, value))
                {
                    RaisePropertyChanged(() => IsRexAdded);
                    RaisePropertyChanged(() => CanAddRex);
                }
            }
        }
        public IstarInputViewModel Contact
        {
            get => GetProperty(() => Contact);
            set
            {
                if (SetProperty(() => Contact, value))
                {
                    RaisePropertyChanged(() => IsContactAdded);
                    RaisePropertyChanged(() => CanAddContact);
                }
            }
        }
        public IstarOutputViewModel Strike
        {
            get => GetProperty(() => Strike);
            set
            {
                if (SetProperty(() => Strike, value))
                {
                    RaisePropertyChanged(() => IsStrikeAdded);
                    RaisePropertyChanged(() => CanAddStrike);
                }
            }
        }

        /// <summary>
        /// Kept private; SelectedTabIndex exposes it as an int, and this setter raises that index
        /// after every assignment.
        /// </summary>
        private Tab SelectedTab
        {
            get => GetProperty(() => SelectedTab);
            set
            {
                SetProperty(() => SelectedTab, value);
                RaisePropertyChanged(() => SelectedTabIndex);
            }
        }
        /// <summary>
        /// Enum.Parse accepts the number's text, so 2 becomes "2" and then Tab.REX.
        /// </summary>
        public virtual int SelectedTabIndex
        {
            get => (int)SelectedTab;
            set => SetProperty(() => SelectedTab, (Tab)Enum.Parse(typeof(Tab), value.ToString()));
        }
        public virtual bool HasCustomForm { get; set; }
        /// <summary>
        /// Set by the handlers that LoadCustomForms attaches to each form's data once the editor is
        /// initialized, and cleared after Saving writes the metadata.
        /// </summary>
        public virtual bool IsCustomFormDirty { get; set; }

        public virtual DelegateCommand RefreshCameraAssociationsCommand { get; set; }
        public virtual DelegateCommand RefreshViewAssociationsCommand { get; set; }
        public virtual ObservableCollection<AssociationViewModel> Views { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// Stays true while there is no door; LoadDoor and AddDoor clear it, and DeleteDoor sets it
        /// again.
        /// </summary>
        public virtual bool IsReadOnly { get; set; } = true;

        /// <summary>
        /// Section toggles. The reader section starts shown, and Saving turns it back on when the
        /// reader itself has validation errors.
        /// </summary>
        public virtual bool ViewReader { get; set; } = true;
        public virtual bool ViewDoor { get; set; }
        public virtual bool ViewRex { get; set; }
        public virtual bool ViewContact { get; set; }
        public virtual bool ViewStrike { get; set; }

        /// <summary>
        /// Shows the loading indicator only while the document is active and has not finished
        /// initializing.
        /// </summary>
        public override bool ShowLoading => IsActive && !IsInitialized;

        /// <summary>
        /// Protected so that instances come from Create through the DevExpress POCO factory. The
        /// messenger subscription made here lives as long as the registration for this instance.
        /// </summary>
        protected IstarReaderViewModel(iStarReaderInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (Controller == null) return;

                if (x.ItemKey == Controller.Key || x.ItemKey == Controller.Key)
                {
                    // A Delete message naming this reader's controller closes the editor without
                    // saving.
                    if (x.Action == "Delete")
                    {
                        CloseWithoutSaving();
                    }
                }

                // Reloads the custom forms when a CustomForm generic in this folder changes,
                // keeping the data already typed into each form.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm")
                {
                    await LoadCustomForms();
                }
            });
        }

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO subclass that adds change notification
        /// to the virtual properties, which constructing the class directly would not do. Folder
        /// and Controller are assigned here because every load and save reads them, and SelectedTab
        /// chooses the tab shown first.
        /// </summary>
        public static async Task<IstarReaderViewModel> Create(FolderInfo folder, iStarControllerInfo controller, iStarReaderInfo reader, Tab selectedTab = Tab.Default)
        {
            var iStarReaderViewModel = ViewModelSource.Create(() => new IstarReaderViewModel(reader));

            iStarReaderViewModel.CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,/Images/16/reader.png"));
            iStarReaderViewModel.Folder = folder;
            iStarReaderViewModel.Controller = controller;
            iStarReaderViewModel.SelectedTab = selectedTab;
            return iStarReaderViewModel;
        }

        /// <summary>
        /// The three loads run concurrently. LoadCustomForms and LoadDoor handle their own
        /// exceptions, so a failure reaching the catch comes from LoadItem or from the lines after
        /// the loads, and it shows the error and closes the editor.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // When CommonName is null the caption falls back to the New Reader resource.
                Caption = CommonName ?? Properties.Resources.New_Reader;

                await Task.WhenAll(
                    LoadItem(),
                    LoadCustomForms(),
                    LoadDoor()
                );

                GlobalContext.SetCustomFormData(Item, CustomFormItems);

                // The loads set properties along the way, so the dirty flag is cleared here to
                // open the editor unchanged.
                IsDirty = false;
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(Initialize)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                Close();
            }
        }

        /// <summary>
        /// Only a reader with a key can have a door. Errors are reported through HandleException
        /// without closing the editor, and this includes non-404 failures that the peripheral loads
        /// rethrow during initialization.
        /// </summary>
        private async Task LoadDoor()
        {
            try
            {
                if (Item.Key != null)
                {
                    // Takes the first door referencing this reader through InReader and ignores
                    // any further ones.
                    var door = (await GlobalContext.Client.GetReferencingObjectsAsync<iStarDoorInfo>(Item, "InReader")).FirstOrDefault();
                    if (door != null)
                    {
                        Door = await DoorViewModel.Create(Folder, Controller, Item, door);
                        IsReadOnly = false;
                        await Door.Loaded();
                    }
                    
                    // Runs only after Door is set and loaded, because each of these loads reads
                    // Door.Item and returns at once when Door is null.
                    await Task.WhenAll(
                        LoadRex(),
                        LoadContact(),
                        LoadStrike()
                    );
                }
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(LoadDoor));
            }
        }

        /// <summary>
        /// Loads the folder's CustomForm generics and keeps only those for the reader editor;
        /// without Generic read permission nothing changes. If two existing forms share an
        /// ApplicationName, SingleOrDefault throws, the catch reports it and the old list stays in
        /// place.
        /// </summary>
        private async Task LoadCustomForms()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var formItems = (await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm")).Select(CustomFormItemViewModel.Create).Where(x => x.Editor == Editor.Reader).ToList();

                    if (CustomFormItems != null)
                    {
                        foreach (var customFormItem in formItems)
                        {
                            // On a reload, a form whose ApplicationName matches an existing form
                            // reuses that form's data object, so values typed so far survive. A
                            // form new to the list gets an empty ExpandoObject.
                            customFormItem.CustomData = CustomFormItems.SingleOrDefault(x => x.ApplicationName == customFormItem.ApplicationName)?.CustomData ?? new ExpandoObject();
                        }
                    }
                    
                    // HasCustomForm follows the filtered list, so a folder holding only forms for
                    // other editors shows none.
                    CustomFormItems = formItems;
                    HasCustomForm = CustomFormItems.Any();

                    // ExpandoObject implements INotifyPropertyChanged, which the cast below
                    // depends on. Edits mark the forms dirty only after initialization, so filling
                    // in loaded values does not.
                    foreach (var customFormItem in CustomFormItems)
                    {
                        ((INotifyPropertyChanged)customFormItem.CustomData).PropertyChanged += (sender, e) =>
                        {
                            if(IsInitialized)
                                IsCustomFormDirty = true;
                        };
                    }
                }
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(LoadCustomForms));
            }
        }

        /// <summary>
        /// Looks up the input connected to the saved door under Rex. SingleOrDefault yields null
        /// when there is none and throws when there is more than one. A 404 means nothing is bound
        /// and is not an error. Other failures are rethrown while the editor is still initializing,
        /// so they reach LoadDoor's handler, and afterwards they are reported here.
        /// </summary>
        private async Task LoadRex()
        {
            try
            {
                if (Item.Key != null && Door != null && Door.Key != null)
                {
                    var rex = (await GlobalContext.Client.GetConnectedObjectsAsync(Door.Item, "Rex")).OfType<iStarInputInfo>().SingleOrDefault();
                    if (rex != null)
                    {
                        Rex = await IstarInputViewModel.Create(Folder, Door.Item, Controller, rex, ReaderPeripheralTypes.Rex);
                        await Rex.Loaded();
                    }
                }
            }
            catch (Exception e)
            {
                if (e is FailedOutcomeException && ((FailedOutcomeException) e).HttpStatus == HttpStatusCode.NotFound)
                {
                    return; //Not bound
                }

                if (!IsInitialized)
                {
                    throw e;
                }

                GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(LoadRex));
            }
        }

        /// <summary>
        /// Same lookup and error handling as LoadRex, for the input connected to the door under
        /// Contact.
        /// </summary>
        private async Task LoadContact()
        {
            try
            {
                if (Item.Key != null && Door != null && Door.Key != null)
                {
                    var contact = (await GlobalContext.Client.GetConnectedObjectsAsync(Door.Item, "Contact")).OfType<iStarInputInfo>().SingleOrDefault();
                    if (contact != null)
                    {
                        Contact = await IstarInputViewModel.Create(Folder, Door.Item, Controller, contact, ReaderPeripheralTypes.Contact);
                        await Contact.Loaded();
                    }
                }
            }
            catch (Exception e)
            {
                if (e is FailedOutcomeException && ((FailedOutcomeException) e).HttpStatus == HttpStatusCode.NotFound)
                {
                    return; //Not bound
                }

                if (!IsInitialized)
                {
                    throw e;
                }

                GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(LoadContact));
            }
        }

        /// <summary>
        /// Same as LoadRex, but for the output connected under Strike, which is wrapped in an
        /// output view model.
        /// </summary>
        private async Task LoadStrike()
        {
            try
            {
                if (Item.Key != null && Door != null && Door.Key != null)
                {
                    var strike = (await GlobalContext.Client.GetConnectedObjectsAsync(Door.Item, "Strike")).OfType<iStarOutputInfo>().SingleOrDefault();
                    if (strike != null)
                    {
                        Strike = await IstarOutputViewModel.Create(Folder, Door.Item, Controller, strike, ReaderPeripheralTypes.Strike);
                        await Strike.Loaded();
                    }
                }
            }
            catch (Exception e)
            {
                if (e is FailedOutcomeException && ((FailedOutcomeException)e).HttpStatus == HttpStatusCode.NotFound)
                {
                    return; //Not bound
                }

                if (!IsInitialized)
                {
                    throw e;
                }

                GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(LoadStrike));
            }
        }

        /// <summary>
        /// Only names outside this list are forwarded to the base handler. Changes of the child
        /// view models, their Is flags, the tab, the section toggles, Views and the custom-form
        /// state stay out of the base handling.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Door) && e.PropertyName != nameof(Rex) && e.PropertyName != nameof(IsRexAdded) && e.PropertyName != nameof(Contact) && e.PropertyName != nameof(IsContactAdded) && e.PropertyName != nameof(Strike) && e.PropertyName != nameof(IsStrikeAdded) && e.PropertyName != nameof(IsDoorAdded) && e.PropertyName != nameof(SelectedTab) && e.PropertyName != nameof(Views) && e.PropertyName != nameof(CustomFormItems) && e.PropertyName != nameof(HasCustomForm) && e.PropertyName != nameof(IsCustomFormDirty) && e.PropertyName != nameof(ViewReader) && e.PropertyName != nameof(ViewRex) && e.PropertyName != nameof(ViewContact) && e.PropertyName != nameof(ViewStrike) && e.PropertyName != nameof(ViewDoor))
            {
                base.OnPropertyChanged(sender, e);
            }

            // A CommonName change is always reflected in the caption, and blank or whitespace
            // names show as New Reader.
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Reader;
            }
        }

        /// <summary>
        /// Publishes a pulse command event in the folder, but only when IsValidTarget returns true
        /// for the controller; otherwise nothing is sent. The payload carries the names and keys of
        /// the reader and controller, and the event links both objects under the Controller and
        /// Reader roles. Errors are shown in a message box.
        /// </summary>
        public async Task Pulse()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "pulse" }, DateTime.UtcNow, new
                    {
                        ReaderName = Item.CommonName,
                        ReaderKey = Item.Key,
                        ControllerName = Controller.CommonName,
                        ControllerKey = Controller.Key
                    }, new[]
                    {
                        Controller.AsObjectLink("Controller"),
                        Item.AsObjectLink("Reader")
                    });
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(Pulse)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Sends the onlineMode command exactly as Pulse sends pulse.
        /// </summary>
        public async Task OnlineMode()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "onlineMode" }, DateTime.UtcNow, new
                    {
                        ReaderName = Item.CommonName,
                        ReaderKey = Item.Key,
                        ControllerName = Controller.CommonName,
                        ControllerKey = Controller.Key
                    }, new[]
                    {
                        Controller.AsObjectLink("Controller"),
                        Item.AsObjectLink("Reader")
                    });
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(OnlineMode)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Sends the unlock command the same way as Pulse.
        /// </summary>
        public async Task Unlock()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "unlock" }, DateTime.UtcNow, new
                    {
                        ReaderName = Item.CommonName,
                        ReaderKey = Item.Key,
                        ControllerName = Controller.CommonName,
                        ControllerKey = Controller.Key
                    }, new[]
                    {
                        Controller.AsObjectLink("Controller"),
                        Item.AsObjectLink("Reader")
                    });
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(Unlock)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Sends the lockDown command the same way as Pulse.
        /// </summary>
        public async Task LockDown()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "lockDown" }, DateTime.UtcNow, new
                    {
                        ReaderName = Item.CommonName,
                        ReaderKey = Item.Key,
                        ControllerName = Controller.CommonName,
                        ControllerKey = Controller.Key
                    }, new[]
                    {
                        Controller.AsObjectLink("Controller"),
                        Item.AsObjectLink("Reader")
                    });
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(LockDown)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Sends the reset command the same way as Pulse.
        /// </summary>
        public async Task Reset()
        {
            try
            {
                if (await GlobalContext.IsValidTarget(Controller))
                {
                    await GlobalContext.Client.PublishEventAsync(Folder, "com.lanmerel.ac.commands", new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "reset" }, DateTime.UtcNow, new
                    {
                        ReaderName = Item.CommonName,
                        ReaderKey = Item.Key,
                        ControllerName = Controller.CommonName,
                        ControllerKey = Controller.Key
                    }, new[]
                    {
                        Controller.AsObjectLink("Controller"),
                        Item.AsObjectLink("Reader")
                    });
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(Reset)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Creates a view model for a new, unsaved door and loads it before assigning it, so Door
        /// never exposes a half-loaded door. Marking it dirty makes CanSave true. When this runs
        /// before initialization finishes, the flag is cleared again so the editor does not open as
        /// changed.
        /// </summary>
        public async Task AddDoor()
        {
            var newDoor = await DoorViewModel.Create(Folder, Controller, Item, new iStarDoorInfo());
            await newDoor.Loaded();
            Door = newDoor;
            Door.IsDirty = true;

            IsReadOnly = false;

            RaisePropertyChanged(() => CanAddDoor);
            if (IsInitialized)
            {
                // Only after initialization does adding a door switch to the Default tab.
                SelectedTab = Tab.Default;
            }
            else
            {
                Door.IsDirty = false;
            }
        }
        /// <summary>
        /// Needs a door because the input is tied to Door.Item; without one an error message is
        /// shown and nothing is added. Otherwise it follows AddDoor's sequence: create, load,
        /// assign and mark dirty. After initialization it switches to the REX tab, and before
        /// initialization it clears the flag.
        /// </summary>
        public async Task AddRex()
        {
            if (Door == null)
            {
                DXMessageBox.Show(Properties.Resources.Add_Istar_Peripherals_Error, Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            else
            {
                var newRex = await IstarInputViewModel.Create(Folder, Door?.Item, Controller, new iStarInputInfo(), ReaderPeripheralTypes.Rex);
                await newRex.Loaded();
                RaisePropertyChanged(() => CanAddRex);
                Rex = newRex;
                Rex.IsDirty = true;
                if (IsInitialized)
                {
                    SelectedTab = Tab.REX;
                }
                else
                {
                    Rex.IsDirty = false;
                }
            }
        }
        /// <summary>
        /// Same as AddRex, for the door contact input, switching to the DoorContact tab.
        /// </summary>
        public async Task AddContact()
        {
            if (Door == null)
            {
                DXMessageBox.Show(Properties.Resources.Add_Istar_Peripherals_Error, Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            else
            {
                var newContact = await IstarInputViewModel.Create(Folder, Door?.Item, Controller, new iStarInputInfo(), ReaderPeripheralTypes.Contact);
                await newContact.Loaded();
                RaisePropertyChanged(() => CanAddContact);
                Contact = newContact;
                Contact.IsDirty = true;
                if (IsInitialized)
                {
                    SelectedTab = Tab.DoorContact;
                }
                else
                {
                    Contact.IsDirty = false;
                }
            }
        }
        /// <summary>
        /// Same as AddRex, for the strike output, switching to the Strike tab.
        /// </summary>
        public async Task AddStrike()
        {
            if (Door == null)
            {
                DXMessageBox.Show(Properties.Resources.Add_Istar_Peripherals_Error, Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            else
            {
                var newStrike = await IstarOutputViewModel.Create(Folder, Door?.Item, Controller, new iStarOutputInfo(), ReaderPeripheralTypes.Strike);
                await newStrike.Loaded();
                RaisePropertyChanged(() => CanAddStrike);
                Strike = newStrike;
                Strike.IsDirty = true;
                if (IsInitialized)
                {
                    SelectedTab = Tab.Strike;
                }
                else
                {
                    Strike.IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Deletes the input on the server only when it has a key; an unsaved contact is simply
        /// dropped. Either way the child is cleared and the Default tab selected, but a server
        /// failure is shown and leaves Contact in place.
        /// </summary>
        public async void DeleteContact(bool hideWarning = true)
        {
            try
            {
                if (Contact != null && Contact.Item.Key != null)
                {
                    await GlobalContext.Client.DeleteInputAsync(Contact.Item);
                }

                Contact = null;
                SelectedTab = Tab.Default;

                RaisePropertyChanged(() => Contact);
                RaisePropertyChanged(() => IsContactAdded);
                RaisePropertyChanged(() => CanAddContact);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(DeleteContact)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Same as DeleteContact, for the REX input.
        /// </summary>
        public async void DeleteRex(bool hideWarning = true)
        {
            try
            {
                if (Rex != null && Rex.Item.Key != null)
                {
                    await GlobalContext.Client.DeleteInputAsync(Rex.Item);
                }

                Rex = null;
                SelectedTab = Tab.Default;

                RaisePropertyChanged(() => Rex);
                RaisePropertyChanged(() => IsRexAdded);
                RaisePropertyChanged(() => CanAddRex);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(DeleteRex)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Same as DeleteContact, but removes the strike through the output delete call.
        /// </summary>
        public async void DeleteStrike(bool hideWarning = true)
        {
            try
            {
                if (Strike != null && Strike.Item.Key != null)
                {
                    await GlobalContext.Client.DeleteOutputAsync(Strike.Item);
                }

                Strike = null;
                SelectedTab = Tab.Default;

                RaisePropertyChanged(() => Strike);
                RaisePropertyChanged(() => IsStrikeAdded);
                RaisePropertyChanged(() => CanAddStrike);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(DeleteStrike)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// With hideWarning false the user must confirm, and No is the default button, so anything
        /// other than Yes cancels. The peripherals are removed before the door, and the door is
        /// deleted on the server only if it has a key. The editor then returns to read-only, with
        /// every flag that depends on the door or its peripherals raised.
        /// </summary>
        public async void DeleteDoor(bool hideWarning = true)
        {
            try
            {
                if (!hideWarning && DXMessageBox.Show(Properties.Resources.Are_you_sure_you_want_to_delete_the_Door, Properties.Resources.Delete, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }

                DeleteRex(true);
                DeleteContact(true);
                DeleteStrike(true);

                if (Door != null && !string.IsNullOrEmpty(Door.Item.Key))
                {
                    await GlobalContext.Client.DeleteDoorAsync(Door.Item);
                }

                Door = null;
                IsReadOnly = true;
                SelectedTab = Tab.Default;

                RaisePropertyChanged(() => Door);
                RaisePropertyChanged(() => IsReadOnly);
                RaisePropertyChanged(() => CanDeleteDoor);
                RaisePropertyChanged(() => CanAddDoor);
                RaisePropertyChanged(() => CanAddRex);
                RaisePropertyChanged(() => CanAddContact);
                RaisePropertyChanged(() => CanAddStrike);
                RaisePropertyChanged(() => IsDoorAdded);
                RaisePropertyChanged(() => IsContactAdded);
                RaisePropertyChanged(() => IsRexAdded);
                RaisePropertyChanged(() => IsStrikeAdded);
                RaisePropertyChanged(() => SelectedTab);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(DeleteDoor)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Setting IsSubmitting first turns on the name and Index checks in GetErrors and passes
        /// the flag to the door and reader-mode trackers, so the error checks that follow see them.
        /// Nothing is saved while the reader or any child has errors. The reader is written only
        /// when it or its custom forms changed, but the children are saved either way.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors && Door?.HasErrors != true && Rex?.HasErrors != true && Contact?.HasErrors != true && Strike?.HasErrors != true)
                {
                    if (IsDirty || IsCustomFormDirty)
                    {
                        // A reader without Href is treated as new. It is added, and the returned
                        // item replaces Item so that it carries its key. Controller and reader are
                        // then linked to each other in both directions. A reader with Href is
                        // updated in place.
                        if (string.IsNullOrEmpty(Href))
                        {
                            Item = (iStarReaderInfo) await GlobalContext.Client.AddReaderAsync(Folder, Item);
                            await GlobalContext.Client.AssignConnectedObjectAsync(Controller, Item, "Reader");
                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, Controller, "Controller");

                            RaisePropertyChanged(() => IsReaderAdded);
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateReaderAsync(Item);
                        }

                        if (IsCustomFormDirty && Item != null && Item.Key != null && CustomFormItems != null)
                        {
                            // The item is reloaded so its Metadata is current before comparing.
                            // Metadata is written only for forms that hold data and have no
                            // matching entry for their application.
                            await LoadItem();

                            foreach (var customFormItem in CustomFormItems)
                            {
                                if (customFormItem.CustomData?.Count() > 0)
                                {
                                    if (Item.Metadata == null || Item.Metadata != null && !Item.Metadata.Any(x => x.Application == customFormItem.ApplicationName.ToString() && x.Values == customFormItem.CustomData.ToString()))
                                    {
                                        await GlobalContext.Client.SetMetadataAsync(Item, customFormItem.ApplicationName, customFormItem.CustomData, customFormItem.Item.ShouldPublishUpdateEvents);
                                    }
                                }
                            }

                            IsCustomFormDirty = false;
                        }

                        // Announces the change through the messenger. The change flags are reset
                        // only after the reader and its metadata have been written, so a failure
                        // above leaves them set.
                        Messenger.Default.Send(new RefreshRequired {FolderKey = Folder.Key, ForType = typeof(iStarReaderInfo), ItemKey = Item.Key, CommonName = Item.CommonName});

                        IsReaderModeChanged = false;
                        IsReaderTypeChanged = false;
                        IsDirty = false;
                    }

                    // The door is saved before its peripherals because they are pointed at
                    // Door.Item. It receives the reader and controller first, so a newly added
                    // reader is linked by its key. Each child has IsSaving set only around its own
                    // save.
                    if (Door != null)
                    {
                        Door.Reader = Item;
                        Door.Controller = Controller;
                        Door.IsSaving = true;
                        await Door.Saving();
                        Door.IsSaving = false;
                    }
                    if (Rex != null)
                    {
                        // Peripheral names are rebuilt on every save from resources and the door's
                        // name; for a door named Main this is the Rex-for text, the Door text and
                        // Main, joined with spaces.
                        Rex.CommonName = Lanmerel.Keep.Windows.Properties.Resources.Rex_for + " " + Lanmerel.Keep.Windows.Properties.Resources.Door + " " + Door.CommonName;
                        Rex.Door = Door.Item;
                        Rex.IsSaving = true;
                        await Rex.Saving();
                        Rex.IsSaving = false;
                    }
                    if (Contact != null)
                    {
                        Contact.CommonName = Lanmerel.Keep.Windows.Properties.Resources.Door_Contact_for + " " + Lanmerel.Keep.Windows.Properties.Resources.Door + " " + Door.CommonName;
                        Contact.Door = Door.Item;
                        Contact.IsSaving = true;
                        await Contact.Saving();
                        Contact.IsSaving = false;
                    }
                    if (Strike != null)
                    {
                        Strike.CommonName = Lanmerel.Keep.Windows.Properties.Resources.Strike_for + " " + Lanmerel.Keep.Windows.Properties.Resources.Door + " " + Door.CommonName;
                        Strike.Door = Door.Item;
                        Strike.IsSaving = true;
                        await Strike.Saving();
                        Strike.IsSaving = false;
                    }
                }
                else if(HasErrors)
                {
                    // Only the reader's own errors bring back the reader section; errors in a
                    // child leave the sections as they are.
                    ViewReader = true;
                }
            }
            catch (FailedOutcomeException e)
            {
                if (GlobalContext.IsValidJson(e.ResponseString))
                {
                    JsonConvert.DeserializeAnonymousType(e.ResponseString, new { Cause = "" });
                }
                // Server-side failures are shown through DisplayError; any other exception goes to
                // the generic message box below.
                GlobalContext.DisplayError(nameof(IstarReaderViewModel), nameof(Saving), e);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(Saving)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The action passed in is replaced with one that removes the door and its peripherals,
        /// deletes the reader on the server, announces the deletion and closes the editor;
        /// base.Delete receives this replacement. An error leaves the editor open and is shown in a
        /// message box.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    if (Door != null)
                    {
                        // Called with true, so no confirmation is asked during the reader delete.
                        DeleteDoor(true);
                    }
                    await GlobalContext.Client.DeleteReaderAsync(Item);
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(iStarReaderInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(IstarReaderViewModel), nameof(Delete)), Lanmerel.Keep.Windows.Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            };
            base.Delete(action);
        }

        /// <summary>
        /// Closes each custom form view model before closing the document itself.
        /// </summary>
        public override void Close()
        {
            foreach (var customFormItem in CustomFormItems)
            {
                customFormItem.Close();
            }

            base.Close();
        }

        /// <summary>
        /// True when the reader, any child, the tags, the custom forms or a change tracker has
        /// changes, and no save or delete is running. It also needs iStarReader create permission
        /// for a reader without a key, or update permission for one with a key. For example, a new
        /// reader whose only change is a dirty door needs create permission.
        /// </summary>
        public override bool CanSave()
        {
            return (IsDirty || Door?.IsDirty == true || Rex?.IsDirty == true || Contact?.IsDirty == true || Strike?.IsDirty == true || IsTagsDirty || IsCustomFormDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting && ((Key == null && GlobalContext.HasCreatePermission("iStarReader")) || (Key != null && GlobalContext.HasUpdatePermission("iStarReader")));
        }
        /// <summary>
        /// Uses the same conditions as CanSave.
        /// </summary>
        public override bool CanSaveClose()
        {
            return (IsDirty || Door?.IsDirty == true || Rex?.IsDirty == true || Contact?.IsDirty == true || Strike?.IsDirty == true || IsTagsDirty || IsCustomFormDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting && ((Key == null && GlobalContext.HasCreatePermission("iStarReader")) || (Key != null && GlobalContext.HasUpdatePermission("iStarReader")));
        }

        private bool isSubmitting;
        /// <summary>
        /// Mirrors the flag onto the door and onto each ReaderModeViewModel among the change
        /// trackers, so their validation switches together with this one. It also raises CommonName
        /// and Door so bindings on them are refreshed with the new state.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                if (Door != null)
                {
                    Door.IsSubmitting = value;
                }
                foreach (var changeTracker in ChangeTrackers.Select(x => x.KeepObject).OfType<ReaderModeViewModel>())
                {
                    changeTracker.IsSubmitting = value;
                }

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => Door);
            }
        }
        /// <summary>
        /// A null name asks about the whole object. At most one message is returned, with the name
        /// check taking precedence over the Index check, and null means no errors, which HasErrors
        /// relies on. Both checks apply only while IsSubmitting is true; for example, an empty
        /// CommonName gives the display-name message only once a save has started.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new List<string> { Lanmerel.Keep.Windows.Properties.Resources.Please_enter_a_display_name };
                }
            }

            if (propertyName == null || propertyName == nameof(Index))
            {
                // An Index of -1 gives the all-addresses-in-use message.
                if (IsSubmitting && Index == -1)
                {
                    return new List<string> { Lanmerel.Keep.Windows.Properties.Resources.All_available_addresses_are_in_use };
                }
            }

            return null;
        }

        /// <summary>
        /// Calls GetErrors with null, so it becomes true as soon as either check fails.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// Required by INotifyDataErrorInfo.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName) =>
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }
}
