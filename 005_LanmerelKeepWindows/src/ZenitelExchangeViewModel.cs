/*
 * Edits a Zenitel exchange stored as a GenericInfo whose Values JSON holds node data, exposing its
 * MAC address and the stations linked to it. Create builds the proxy and sets the folder, and
 * Initialize then loads the stations. The list is reloaded after an import and whenever another
 * view announces a station change in the same folder. Saving writes the MAC address back into the
 * JSON and broadcasts a refresh. Validation stays silent until a save first sets IsSubmitting, so
 * a fresh form shows no errors.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Implements INotifyDataErrorInfo itself, so field errors come from GetErrors below rather
    /// than from the base class.
    /// </summary>
    public class ZenitelExchangeViewModel : DocumentViewModel<GenericInfo>, INotifyDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// Backing field for IsSubmitting; false until the first save switches validation on.
        /// </summary>
        private bool isSubmitting;
        /// <summary>
        /// Maps onto the item's CommonName, so editing the name edits the stored generic directly.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return GetItemProperty(() => this.CommonName);
            }
            set
            {
                SetItemProperty(() => this.CommonName, value);
            }
        }

        /// <summary>
        /// Virtual so the ViewModelSource proxy raises change notifications for it; the value lives
        /// here and only reaches Item.Values in Saving.
        /// </summary>
        public virtual string MacAddress { get; set; }

        public virtual ObservableCollection<ZenitelStationItemViewModel> Stations { get; set; }

        #endregion

        #region Constructors

        protected ZenitelExchangeViewModel(GenericInfo item) : base(item)
        {
            // Only MacAddress is lifted out of the JSON; the other node fields stay in Item.Values
            // and are kept, because Saving parses Item.Values again.
            var exchange = JsonConvert.DeserializeObject<global::Keep.Zenitel.Model.ZenitelNodeInfo>(item.Values);

            MacAddress = exchange.MacAddress;

            // Folder is read when a message arrives, not now, so this relies on Create setting
            // Folder. Only station generics in the same folder trigger a reload; this class's own
            // ZenitelNodeInfo messages do not.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo")
                {
                    try
                    {
                        await LoadStations();
                    }
                    catch (Exception)
                    {
                        // Already reported by LoadStations; the current list is kept.
                    }
                }
            });
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Stations skips the base handler; every other change, CommonName included,
            // passes through it first.
            if (e.PropertyName != "Stations")
            {
                base.OnPropertyChanged(sender, e);
            }

            if (e.PropertyName == "CommonName")
            {
                // A blank or whitespace name, such as "  ", falls back to the localized
                // new-exchange caption.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Zenitel_Exchange;
            }
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadStations();
            }
            catch (Exception e)
            {
                // LoadStations has already logged and rethrown, so a failed first load shows the
                // message and closes the document instead of leaving it empty.
                DXMessageBox.Show(GlobalContext.HandleException(e, "ZenitelExchangeViewModel", "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public static Task<ZenitelExchangeViewModel> Create(FolderInfo folder, GenericInfo exchange)
        {

            // ViewModelSource.Create builds a runtime subclass, which is how the protected
            // constructor is reached and how the virtual properties get notifications.
            var viewModel = ViewModelSource.Create(() => new ZenitelExchangeViewModel(exchange));


            // Set directly because OnPropertyChanged only updates Caption when CommonName changes
            // later.
            viewModel.Caption = viewModel.CommonName;

            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Communication/Radio_16x16.png");
            // Must be set before any station load or refresh message, since both read Folder.
            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }

        #endregion

        #region Public methods

        public async Task LoadStations()
        {
            try
            {
                // Fetches every ZenitelStationInfo in the folder and keeps those with a ParentNode
                // link whose key equals this exchange's key. The collection is replaced as a whole
                // rather than changed in place.
                var stations = await GlobalContext.Client.GetGenericsAsync(Folder, "ZenitelStationInfo");
                Stations = new ObservableCollection<ZenitelStationItemViewModel>(stations.Where(s => s.ObjectLinks.Any(y => y.Relation == "ParentNode" && y.LinkedObjectKey == Item.Key))
                    .Select(z => new ZenitelStationItemViewModel(z)));
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, "ZenitelExchangeViewModel", "LoadStations");
                // Rethrown so each caller chooses the outcome: Initialize closes the document, and
                // the refresh handler keeps the old list.
                throw;
            }
        }

        public async Task ImportStations()
        {
            try
            {
                // Import needs a saved, valid exchange. Before the first save HasErrors is false,
                // because validation is off. If there are errors but no unsaved changes, nothing
                // is shown.
                if (!HasErrors && !IsDirty)
                {
                    await GlobalContext.ImportStationsAsync(Folder, Item);
                    await LoadStations();
                }
                else if (IsDirty)
                {
                    DXMessageBox.Show(Resources.All_unsaved_changes_must_be_saved_before_you_can_import_stations, Resources.Save_Changes, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "ZenitelExchangeViewModel", "ImportStations"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        public override async Task Saving()
        {
            try
            {

                // Switches validation on and, through the setter, notifies the validated fields
                // before HasErrors is checked.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    // Parsed again from Item.Values so the fields this form does not edit survive
                    // the round trip.
                    var exchange = JsonConvert.DeserializeObject<global::Keep.Zenitel.Model.ZenitelNodeInfo>(Item.Values);
                    exchange.MacAddress = MacAddress;
                    Item.Values = exchange.Values;

                    await GlobalContext.Client.UpdateGenericAsync(Item, false);
                    // Tells other open views the exchange changed. The ZenitelNodeInfo type name
                    // keeps this instance's own handler from reloading.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName,
                        GenericTypeName = "ZenitelNodeInfo",
                        Object = "ZenitelExchange"
                    });
                    // Reached only after a successful update; with errors, nothing is sent and the
                    // document stays dirty.
                    IsDirty = false;
                }


            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "ZenitelExchangeViewModel", "Saving"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        public override void Delete(Action action)
        {
            // base.Delete receives this routine in place of the argument it was given.
            action = async () =>
            {
                try
                {
                    // The exchange goes first, then each station in turn with its own refresh
                    // message. If any delete throws, the rest are skipped, the exchange message is
                    // not sent and the document stays open.
                    await GlobalContext.Client.DeleteGenericAsync(Item);
                    foreach(var station in Stations)
                    {
                        await GlobalContext.Client.DeleteGenericAsync(station.Item);
                        Messenger.Default.Send(new RefreshRequired()
                        {
                            FolderKey = Folder.Key,
                            ForType = typeof(GenericInfo),
                            ItemKey = station.Key,
                            CommonName = station.CommonName,
                            Object = "ZenitelStation",
                            GenericTypeName = "ZenitelStationInfo",
                            Action = "Delete"
                        });
                    }
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(GenericInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName,
                        Object = "ZenitelExchange",
                        GenericTypeName = "ZenitelNodeInfo",
                        Action = "Delete"
                    });
                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, "ZenitelExchangeViewModel", "Delete"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            base.Delete(action);
        }

        public override bool CanSave()
        {
            // Saving is offered when fields, tags or a change tracker are pending and no save or
            // delete is running; CanSaveClose uses the same rule.
            return (IsDirty || IsTagsDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting;
        }
        public override bool CanSaveClose()
        {
            return (IsDirty || IsTagsDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting;
        }

        public override async Task UpdateTags()
        {
            try
            {
                // Reloads the server copy by Href so the tag calls act on the current stored
                // object.
                GenericInfo generic = await GlobalContext.Client.GetByHrefAsync<GenericInfo>(Item.Href);

                generic.Values = JsonConvert.SerializeObject(Item);
                generic.Tags = Item.Tags;

                // Tags are sent only for an item that already has a key and whose tags changed.
                // All previous tags are removed in parallel, then the current ones are added one
                // by one. For example, {a,b} to {b,c} removes a and b, then adds b and c.
                if (Key != null && IsTagsDirty)
                {
                    if (PreviousTags != null)
                    {
                        await Task.WhenAll(PreviousTags.Select(x => GlobalContext.Client.RemoveTag2Async(generic, x)));
                    }

                    if (Item.Tags != null)
                    {
                        foreach (var tag in generic.Tags)
                        {
                            await GlobalContext.Client.AddTagAsync(generic, tag);
                        }
                    }

                    await GlobalContext.LoadAvailableTags();
                }

                // Recorded even when nothing was sent, so the next comparison starts from these
                // tags.
                PreviousTags = generic.Tags;
                IsTagsDirty = false;
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "ZenitelExchangeViewModel", "UpdateTags"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Raising DisplayName and MacAddress here makes their bindings update once validation
        /// switches on.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;

                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => MacAddress);
            }
        }

        /// <summary>
        /// Returns at most one message. A null name checks every field and reports the display name
        /// before the MAC address.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "DisplayName")
            {

                if (IsSubmitting && string.IsNullOrEmpty(DisplayName))
                {
                    return new string[] { Resources.Please_enter_a_display_name };
                }
            }
            if (propertyName == null || propertyName == "MacAddress")
            {
                // Accepts six uppercase hex pairs joined by colons, such as "00:1A:2B:3C:4D:5E".
                // Lowercase hex, hyphens or a missing pair fail.
                if (IsSubmitting && (string.IsNullOrEmpty(MacAddress) || !Regex.IsMatch(MacAddress, "^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$")))
                {
                    return new string[] { Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                }
            }
            return null;
        }

        /// <summary>
        /// Derived from GetErrors(null), so it is false whenever IsSubmitting is false.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
