/*
 * Edits one Bosch service record in a modal window. Its properties read and write the wrapped
 * BoschServiceInfo, and Initialize loads the record. Saving adds the record to the folder when it
 * has no Href yet or updates it otherwise, then broadcasts RefreshRequired and closes. Delete
 * wraps the removal in an action handed to the base class. Validation requires a display name, and
 * only once a save has been attempted, through IsSubmitting and INotifyDataErrorInfo.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class BoschServiceViewModel : DocumentViewModel<BoschServiceInfo>, INotifyDataErrorInfo
    {
        public BoschServiceView BoschServiceView { get; set; }

        public string SerialNumber
        {
            get { return GetItemProperty(() => SerialNumber); }
            set { SetItemProperty(() => SerialNumber, value); }
        }

        public DateTime? LastPing
        {
            // Reads convert the stored value with ToLocalTime; writes store it as given, without
            // converting back.
            get { var localTime = GetItemProperty(() => LastPing); return localTime == null ? (DateTime?)null : localTime.Value.ToLocalTime(); }
            set { SetItemProperty(() => LastPing, value); }
        }
        public bool IsGlobal
        {
            get { return GetItemProperty(() => IsGlobal); }
            set { SetItemProperty(() => IsGlobal, value); }
        }

        public BoschServiceViewModel(BoschServiceInfo item) : base(item)
        {
        }

        /// <summary>
        /// The window is modal, so the returned task is already complete and holds the view model
        /// after the user has closed the window.
        /// </summary>
        public static Task<BoschServiceViewModel> ShowDialog(FolderInfo folder, BoschServiceInfo item)
        {
            var viewModel = ViewModelSource.Create<BoschServiceViewModel>(() => new BoschServiceViewModel(item));
            viewModel.Caption = item?.CommonName ?? Properties.Resources.New_Bosch_Service;
            viewModel.Folder = folder;

            viewModel.BoschServiceView = new BoschServiceView()
            {
                Owner = GlobalContext.MainView
            };
            viewModel.BoschServiceView.DataContext = viewModel;
            viewModel.BoschServiceView.ShowDialog();

            return Task.FromResult<BoschServiceViewModel>(viewModel);
        }

        protected override async Task Initialize()
        {
            await LoadItem();
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            // Keeps the window caption in step with the name, falling back to the new-item text
            // when the name is blank.
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Bosch_Service;
            }
        }

        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            try
            {
                // Set first so GetErrors starts reporting a blank name; on the early return below
                // it stays set, which keeps the error shown.
                IsSubmitting = true;

                if (HasErrors)
                    return;

                // An empty Href marks a record that is not yet stored on the server.
                if (string.IsNullOrEmpty(Href))
                {
                    await GlobalContext.Client.AddBoschServiceAsync(Folder, Item);
                }
                else
                {
                    await GlobalContext.Client.UpdateBoschServiceAsync(Item);
                }

                // Cleared before the refresh broadcast and closing; on an exception the window
                // stays open with its changes.
                IsDirty = false;

                Messenger.Default.Send(new RefreshRequired()
                {
                    FolderKey = Folder.Key,
                    ForType = typeof(BoschServiceInfo),
                    ItemKey = Item.Key,
                    CommonName = Item.CommonName
                });

                Close();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(BoschServiceViewModel), nameof(Saving)),
                    Properties.Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // Any action passed in is replaced. The async lambda runs as an async void delegate,
            // so its failures are caught and shown inside it rather than reaching base.Delete.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteBoschServiceAsync(Item);

                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(BoschServiceInfo),
                        ItemKey = Item.Key
                    });

                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(BoschServiceViewModel), nameof(Delete)),
                        Properties.Resources.Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error,
                        MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        public override void Close()
        {
            this.BoschServiceView.Close();
        }

        private bool isSubmitting;

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;

                // CommonName is raised as well because its validity, as reported by GetErrors,
                // depends on this flag.
                this.RaisePropertyChanged(() => IsSubmitting);
                this.RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// A null name asks for errors on the whole object. Example: a blank name gives no error
        /// while editing but one message after Save is pressed; any other property name gets null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] { Properties.Resources.Please_enter_a_display_name };
            }

            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors
        {
            // True exactly when the name check above fails, so Saving stops before calling the
            // server.
            get { return GetErrors(null) != null; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
