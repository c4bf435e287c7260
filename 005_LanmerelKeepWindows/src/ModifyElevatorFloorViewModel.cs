using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Modify Floor View Model
    /// </summary>
    public class ModifyElevatorFloorViewModel : DocumentViewModel<FloorInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Flag indicating the user is submitting
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// The dialog view
        /// </summary>
        private ModifyElevatorFloorView ModifyElevatorFloorView { get; set; }

        /// <summary>
        /// Gets or sets the View Title
        /// </summary>
        public virtual string Title { get; set; }

        /// <summary>
        /// Gets or sets the floor name
        /// </summary>
        public virtual string Name
        {
            // Name is backed by the item's CommonName, so the validation and bindings use Name
            // while the floor stores CommonName.
            get { return GetItemProperty(() => CommonName); }
            set { SetItemProperty(() => CommonName, value); }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">The floor</param>
        public ModifyElevatorFloorViewModel(FloorInfo item)
            : base(item)
        { }
        
      

        #region Commands

        /// <summary>
        /// Shows the dialog
        /// </summary>
        /// <returns>a view model</returns>
        public static ModifyElevatorFloorViewModel ShowDialog(FolderInfo folder, FloorInfo floor)
        {
            var vm = ViewModelSource.Create(() => new ModifyElevatorFloorViewModel(floor));
            // The title uses the name before editing, so it does not follow later changes.
            vm.Title = Resources.Modify_Floor + " " + floor.CommonName;
            vm.Folder = folder;
            vm.ModifyElevatorFloorView = new ModifyElevatorFloorView { Owner = (Window)GlobalContext.MainView };
            vm.ModifyElevatorFloorView.DataContext = vm;
            // ShowDialog blocks until the window closes, so the lines after run only once the
            // dialog is gone.
            vm.ModifyElevatorFloorView.ShowDialog();
            
            // Cleared after closing so a cancelled edit is not reported as pending changes.
            vm.IsDirty = false;
            return vm;
        }

        /// <summary>
        /// Initializes the view model
        /// </summary>
        protected async override Task Initialize()
        {
            try
            {
                await LoadItem();
                
                // Loading the item sets properties, so the dirty flag is reset afterwards.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex, "ModifyElevatorFloorViewModel", "Initialize"),
                    Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Saving command
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // Once submitting, the name check is active and Name is re-raised so the error
                // appears; it is not reset afterwards.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    // The refresh message names the item key so only that floor is reloaded; the
                    // window closes only after the server accepted the change.
                    await GlobalContext.Client.UpdateFloorAsync(Item);
                    Messenger.Default.Send(
                        new RefreshRequired() { FolderKey = Folder.Key,  ForType = typeof(FloorInfo),  ItemKey = Item.Key, Action = "UpdateFloor" });
                    ModifyElevatorFloorView.Close();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex, "ModifyElevatorFloorViewModel", "Saving"),
                    Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Delete command
        /// </summary>
        public override void Delete(Action action = null)
        {
            // Any action passed in is replaced by this delete routine before the base class runs
            // it.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteFloorAsync(Item);
                    // The delete message has no item key, since the floor no longer exists.
                    Messenger.Default.Send(
                        new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(FloorInfo), Action = "DeleteFloor" });
                    ModifyElevatorFloorView.Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(
                        GlobalContext.HandleException(ex, "ModifyElevatorFloorViewModel", "Delete"),
                        Resources.Error,
                        MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public void Cancel()
        {
            ModifyElevatorFloorView.Close();
        }

        #endregion

        #region INotifyDataErrorInfo

        /// <summary>
        /// Gets or sets the flag indicating the user is submitting
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Re-raising Name makes bindings query GetErrors again under the new submitting
                // state.
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Gets validation error for a property
        /// </summary>
        /// <param name="propertyName">the property name</param>
        /// <returns>An enumerable of errors</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // Null returns errors for the whole object, which HasErrors relies on.
            if (propertyName == null || propertyName == "Name")
            {
                if (IsSubmitting && string.IsNullOrEmpty(Name))
                {
                    return new string[] { Resources.Please_Enter_a_Floor_Name };
                }
            }

            // Null rather than an empty list means no errors, and HasErrors checks for exactly
            // that.
            return null;
        }

        /// <summary>
        /// Gets a flag indicating if the model has errors
        /// </summary>
        public bool HasErrors { get { return GetErrors(null) != null; } }

        /// <summary>
        /// Error Changed event handler
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises the errors changed event
        /// </summary>
        /// <param name="propertyName">The property name</param>
        private void RaiseErrorsChanged(string propertyName)
        {
            // Nothing in this class calls this, so error changes surface only through property
            // change notifications.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
