/*
 * Runs a modal dialog for creating or editing a service container and saving or deleting it
 * through the shared web client. ShowDialog wraps the item in a view model, binds it to a new
 * window and blocks until that window closes. Saving and the delete action call the client,
 * broadcast a RefreshRequired message so other views reload, then close the window. Validation
 * runs through INotifyDataErrorInfo, and the missing-name error appears only once IsSubmitting has
 * been set by a save attempt. The window caption follows CommonName as it is edited.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.ComponentModel;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using Lanmerel.Keep.WebApi.Model;
using Model = Lanmerel.Keep.WebApi.Model;
using System.ComponentModel.DataAnnotations;
using System.Collections;
using System.Collections.Generic;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Close and the save and delete paths use ServiceContainerView, so instances must come from
    /// ShowDialog, which sets it.
    /// </summary>
    public class ServiceContainerViewModel : DocumentViewModel<ServiceContainerInfo>, INotifyDataErrorInfo {
        bool isSubmitting;
        public ServiceContainerView ServiceContainerView { get; set; }

        public string MacAddress {
            get { return GetItemProperty(() => MacAddress); }
            set { SetItemProperty(() => MacAddress, value); }
        }

        public bool IsAuthenticated {
            get { return GetItemProperty(() => IsAuthenticated); }
            set { SetItemProperty(() => IsAuthenticated, value); }
        }

        public ServiceContainerViewModel(ServiceContainerInfo item) : base(item) { }

        /// <summary>
        /// A null item means a new container, and the caption falls back to the new-container
        /// resource text. ViewModelSource.Create builds the DevExpress POCO proxy rather than a
        /// plain instance. ShowDialog on the window blocks until it closes, so the returned task
        /// has already completed.
        /// </summary>
        public static Task<ServiceContainerViewModel> ShowDialog(FolderInfo folder, ServiceContainerInfo item = null) {
            var result = ViewModelSource.Create(() => new ServiceContainerViewModel(item));
            result.Caption = (item?.CommonName) ?? Properties.Resources.New_Service_Container;
            result.Folder = folder;
            result.ServiceContainerView = new ServiceContainerView { Owner = GlobalContext.MainView };
            result.ServiceContainerView.DataContext = result;
            result.ServiceContainerView.ShowDialog();
            return Task.FromResult(result);
        }

        protected override async Task Initialize() {
            await LoadItem();
        }

        /// <summary>
        /// Keeps the caption in step with the name, using the new-container text while the name is
        /// blank or whitespace.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == "CommonName") {
                this.Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Service_Container;
            }
        }

        [Display(AutoGenerateField = false)]
        public override async Task Saving() {
            // IsSubmitting is set first so that HasErrors, and any bound error display, report an
            // empty name. If errors remain, nothing is sent and the dialog stays open.
            try {
                IsSubmitting = true;
                if (!HasErrors) {
                    // An empty Href marks an item the server has not stored yet, so it is added
                    // under Folder. Otherwise the existing item is updated.
                    if (string.IsNullOrEmpty(Href)) {
                        await GlobalContext.Client.AddServiceContainerAsync(Folder, Item);
                    } else {
                        await GlobalContext.Client.UpdateServiceContainerAsync(Item);
                    }

                    // Clearing IsDirty and broadcasting only happen after the server call
                    // succeeds. If the call throws, the catch below shows the error and the dialog
                    // stays open with its edits.
                    IsDirty = false;
                    Messenger.Default.Send(new RefreshRequired() {
                        FolderKey = Folder.Key,
                        ForType = typeof(ServiceContainerInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName
                    });
                    this.Close();
                }
            } catch (System.Exception ex) {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ServiceContainerViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }

        }

        public override void Delete(Action action) {
            // The deletion is packaged as the action handed to the base Delete. The action deletes
            // on the server, broadcasts a refresh without a CommonName, and closes the dialog. A
            // failure shows an error box and leaves the dialog open.
            action = async () => {
                try {
                    await GlobalContext.Client.DeleteServiceContainerAsync(Item);
                    Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(ServiceContainerInfo), ItemKey = Item.Key });
                    this.Close();
                } catch (System.Exception ex) {
                    DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ServiceContainerViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        public override void Close() {
            this.ServiceContainerView.Close();
        }

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting {
            get { return isSubmitting; }
            // Raising CommonName as well makes bindings to the name re-read it, so the submit-only
            // error can appear or clear at once.
            set {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// A null propertyName asks for errors on the whole object. Only CommonName is checked, and
        /// only during a submit. For example, with IsSubmitting true and CommonName "", one message
        /// is returned; otherwise null.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName) {
            if (propertyName == null || propertyName == "CommonName") {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] { Properties.Resources.Please_enter_a_display_name };
            }

            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors { get { return GetErrors(null) != null; } }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName) {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
