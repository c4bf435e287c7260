/*
 * Drives a non-modal permissions window for one object. ShowDialog builds the view model through
 * the DevExpress POCO factory, sets the object and folder, and shows a window owned by the main
 * view. Initialize hooks change tracking onto the assigned list, and a messenger subscription
 * renames matching assigned entries when a RefreshRequired message arrives. Saving runs the
 * refresh command, asks about child objects when the object is a folder, and closes on Yes or No.
 * Cancel drops the messenger subscription before closing the window.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class PermissionsViewModel : DocumentViewModel<BaseInfo>
    {
        /// <summary>
        /// Virtual so the POCO proxy made by ViewModelSource raises change notifications when the
        /// collection instance is replaced.
        /// </summary>
        public virtual ObservableCollection<PermissionItemViewModel> GroupsAndUsers { get; set; } = new ObservableCollection<PermissionItemViewModel>();
        public virtual ObservableCollection<PermissionItemViewModel> AssignedGroupsAndUsers { get; set; } = new ObservableCollection<PermissionItemViewModel>();

        public PermissionsView PermissionsView { get; set; }

        public BaseInfo KeepObject
        {
            get
            {
                return GetProperty(() => KeepObject);
            }
            set
            {
                // The caption embeds the object's name, so a real change must also refresh
                // Caption.
                if (SetProperty(() => KeepObject, value))
                    RaisePropertyChanged(() => Caption);
            }
        }

        public PermissionItemViewModel SelectedItem
        {
            get
            {
                return GetProperty(() => SelectedItem);
            }
            set
            {
                // GroupOrUserName is derived from the selection, so it is re-announced only when
                // SelectedItem actually changes.
                if (SetProperty(() => SelectedItem, value))
                    RaisePropertyChanged(() => GroupOrUserName);
            }
        }

        public string GroupOrUserName
        {
            get
            {
                return SelectedItem?.CommonName;
            }
        }

        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to the selection, the derived name and the GroupsAndUsers list never reach
            // the base handler; every other property change is passed on.
            if (e.PropertyName != "SelectedItem" && e.PropertyName != "GroupOrUserName" && e.PropertyName != "GroupsAndUsers")
                base.OnPropertyChanged(sender, e);
        }

        protected override void CollectionChanged(object sender, EventArgs e)
        {
            // Renames of assigned entries, such as those made by the messenger handler, are not
            // forwarded; any other event, including one that is not a property change, goes to the
            // base handler.
            if (!(e is PropertyChangedEventArgs) || ((PropertyChangedEventArgs)e).PropertyName != "CommonName")
                base.CollectionChanged(sender, e);
        }

        public override string Caption
        {
            get
            {
                // An asterisk is appended while IsDirty is set or any change tracker exists. With
                // KeepObject named "Reports" and one tracker, the caption is the resource text, a
                // space, then "Reports*". A null KeepObject leaves the name empty.
                return $"{Windows.Properties.Resources.Permissions_for} {KeepObject?.CommonName}{(IsDirty || ChangeTrackers.Any() ? "*" : string.Empty)}";
            }
        }

        protected PermissionsViewModel()
            : base(null)
        {
            // Registered on this instance, so Unregister must run to remove the subscription.
            Messenger.Default.Register<RefreshRequired>(
                    this,
                    x =>
                    {
                        // Messages without a key or a name are ignored; every assigned entry whose
                        // key matches takes the new name.
                        if (x.ItemKey != null && x.CommonName != null)
                        {
                            foreach (var item in AssignedGroupsAndUsers.Where(y => y.Key == x.ItemKey))
                                item.CommonName = x.CommonName;
                        }
                    }
                );
        }

        public static Task<PermissionsViewModel> ShowDialog(BaseInfo keepObject, FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create<PermissionsViewModel>(() => new PermissionsViewModel());
            viewModel.KeepObject = keepObject;
            viewModel.Folder = folder;
            viewModel.PermissionsView = new PermissionsView { Owner = GlobalContext.MainView, DataContext = viewModel };
            // Show is non-modal, so the returned task is already complete while the window is
            // still open.
            viewModel.PermissionsView.Show();
            return Task.FromResult(viewModel);
        }

        protected override Task Initialize()
        {
            try
            {
                // If attaching the handler fails, the error is reported and the window is closed
                // through Cancel.
                AddCollectionChangedEventHandler(AssignedGroupsAndUsers);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PermissionsViewModel), nameof(Initialize)), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Cancel();
            }
            return Task.CompletedTask;
        }

        bool ValidatePermissions()
        {
            // Always true, so Saving never stops at this check.
            return true;
        }

        public override Task Saving()
        {
            // Runs first so the associations are current; without a command, this step is skipped.
            RefreshAssociationsCommand?.Execute(null);
            if (ValidatePermissions())
            {
                try
                {
                    var result = MessageBoxResult.Yes;
                    // Only folders prompt; any other object keeps the Yes default. Cancel, which
                    // is also the prompt's default, leaves the window open and still dirty.
                    if (KeepObject is FolderInfo)
                        result = DXMessageBox.Show(Windows.Properties.Resources.You_are_changing_the_permissions_on_a_folder_or_instance_Do_you_want_these_permissions_to_be_applied_to_all_objects_that_are_contained_in_this_folder, Windows.Properties.Resources.Include_Children,
                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Information,
                                    MessageBoxResult.Cancel);
                    if (result == MessageBoxResult.Yes || result == MessageBoxResult.No)
                    {
                        // Cleared before closing, so the caption loses its asterisk.
                        IsDirty = false;
                        Cancel();
                    }
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PermissionsViewModel), nameof(Saving)), Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return Task.CompletedTask;
        }

        public void Cancel()
        {
            // Unregisters before the window closes, so no rename messages reach a closed view
            // model.
            Unregister();
            PermissionsView.Close();
        }

        public void Unregister()
        {
            Messenger.Default.Unregister(this);
        }

    }
}
