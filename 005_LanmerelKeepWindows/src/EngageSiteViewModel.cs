/*
 * Wraps an Engage site for editing and holds a Devices list of device view models imported from
 * the server. Inviting a team member, importing devices and saving all need the site stored on the
 * server first, so each adds it when Item has no Key. ImportDevices fetches the site's devices and
 * flags those already present in the folder by SerialNumberShort. Saving then adds only the
 * unflagged devices, clears the list and sends refresh messages for gateway and reader types.
 * Validation works as in the other document view models: setting IsSubmitting turns on the
 * required-name rule that HasErrors reads.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    // Wrapped EngageSite for display/edit in the engage site document window and (eventually) engage site panel.
    public class EngageSiteViewModel : DocumentViewModel<EngageSiteInfo>, INotifyDataErrorInfo
    {
        private bool isSubmitting;

        /// <summary>
        /// The key depends only on the folder, so two sites in the same folder share one document
        /// key. Folder must be set before the key is read.
        /// </summary>
        public override string Key => $"EngageSiteViewModel{Folder.Key}";

        /// <summary>
        /// Declared virtual so the POCO subclass raises change notification when ImportDevices
        /// replaces the whole collection.
        /// </summary>
        public virtual ObservableCollection<EngageDeviceItemViewModel> Devices { get; set; } = new ObservableCollection<EngageDeviceItemViewModel>();

        #region Factory and presentation methods

        public EngageSiteViewModel(EngageSiteInfo item) : base(item)
        {
        }

        // Factory method - makes a new viewmodel instance, configures it, and returns it in a task.
        public static Task<EngageSiteViewModel> Create(FolderInfo folder, EngageSiteInfo engageSite)
        {
            var viewModel = ViewModelSource.Create(() => new EngageSiteViewModel(engageSite));
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Engage_Site;
            viewModel.CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/server.png"));
            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }

        #endregion

        #region Initialization and change tracking

        protected override Task Initialize()
        {
            // Nothing to load, because the factory already supplied the item.
            return Task.CompletedTask;
        }

        // Track array changes so we only save them if the view has made a change.
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsSubmitting, CommonName and Devices changes are kept from the base handler.
            // Dirtiness for the name is set in OnCommonNameChanged instead, and for devices in
            // ImportDevices.
            if (e.PropertyName != nameof(IsSubmitting) && e.PropertyName != nameof(CommonName) && e.PropertyName != nameof(Devices))
            {
                base.OnPropertyChanged(sender, e);
            }
            if (e.PropertyName == nameof(CommonName))
            {
                // The fallback is the new-site caption, even for a stored site whose name was
                // blanked.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Engage_Site;
            }
        }

        protected override void OnCommonNameChanged()
        {
            // Every name change marks the document dirty, because OnPropertyChanged keeps
            // CommonName from the base handler.
            IsDirty = true;
            base.OnCommonNameChanged();
        }

        #endregion

        #region Menu operations

        public async Task InviteTeamMember()
        {
            // Unlike ImportDevices and Saving, this method has no catch, so a failed add reaches
            // the caller.
            IsSubmitting = true;
            if (!HasErrors)
            {
                // The site is stored first so the invite dialog gets an item that has a Key.
                if (Item.Key == null)
                {
                    Item = await GlobalContext.Client.AddEngageSiteAsync(Folder, Item);
                }

                InviteTeamMemberViewModel.ShowDialog(Item);
            }
        }

        public async Task ImportDevices()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (Item.Key == null)
                    {
                        Item = await GlobalContext.Client.AddEngageSiteAsync(Folder, Item);
                    }

                    var devicesToCheck = await GlobalContext.Client.SearchAsync(Folder, "type:EngageDevice");
                    // OfType keeps only device results. The sequence is re-filtered for each
                    // imported device in the Any below.
                    var existingDevices = devicesToCheck.OfType<EngageDeviceInfo>();

                    var devices = await GlobalContext.Client.ImportEngageDevicesAsync(Item);
                    // Example: imported serials "A1" and "B2" with "A1" already in the folder give
                    // A1 IsAdded true and B2 false, so Saving later adds only B2.
                    Devices = new ObservableCollection<EngageDeviceItemViewModel>(devices.Select(x =>
                        new EngageDeviceItemViewModel(x) { IsAdded = existingDevices.Any(y => y.SerialNumberShort == x.SerialNumberShort) }));

                    // Mark the document dirty if this is the first set of devices we load.
                    if (!IsDirty)
                    {
                        // A document that is already dirty stays dirty; otherwise it turns dirty
                        // only when at least one device was imported.
                        IsDirty = Devices.Any();
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EngageSiteViewModel), nameof(ImportDevices)), Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        public void DeleteDevice(EngageDeviceItemViewModel engageDevice)
        {
            // A removed device is not added on save. Removing it leaves IsDirty unchanged.
            Devices.Remove(engageDevice);
        }

        #endregion

        #region Panel mehods

        #region Saving and Validation

        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // A site with no Key is added and the returned item replaces Item; a stored
                    // site is updated in place.
                    if (Item.Key == null)
                    {
                        Item = await GlobalContext.Client.AddEngageSiteAsync(Folder, Item);
                    }
                    else
                    {
                        await GlobalContext.Client.UpdateEngageSiteAsync(Item);
                    }

                    var devicesToCheck = await GlobalContext.Client.SearchAsync(Folder, "type:EngageDevice");
                    var existingDevices = devicesToCheck.OfType<EngageDeviceInfo>();

                    // Devices are added one at a time. A failure stops the loop and skips the
                    // clear, the refresh messages and the IsDirty reset.
                    foreach (var item in Devices.Where(x => !x.IsAdded))
                    {
                        await GlobalContext.AddEngageDevice(Folder, item.Item);
                    }

                    // Clearing keeps a later save from adding the same devices again.
                    Devices.Clear();

                    // Send out a message to refresh the grid on parent folder.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key, ForType = typeof(EngageIpGatewayInfo)
                    });
                    // Refreshes are sent for the gateway and reader types the devices become; no
                    // refresh for the site type is sent here.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key, ForType = typeof(EngageReaderInfo)
                    });
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EngageSiteViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        public override void Delete(Action action)
        {
            // The incoming action is replaced, so base Delete always receives this
            // delete-and-close routine.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteEngageSiteAsync(Item);
                    // Carries the site's Key so the parent folder can drop that row.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(EngageSiteInfo),
                        ItemKey = Item.Key
                    });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EngageSiteViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            };

            base.Delete(action);
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // Raising CommonName as well makes bound editors re-query GetErrors for the name.
                RaisePropertyChanged(() => IsSubmitting);
                // Since CommonName can be null with no name but is valid, need to update error state.
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// Returns the single required-name message only while submitting and only when the name is
        /// null or empty; otherwise it returns null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        /// <summary>
        /// Recomputed on each read, so it follows IsSubmitting and CommonName without stored state.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

        #endregion
    }
}
