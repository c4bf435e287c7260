/*
 * Edits a folder's display name in a dialog and, for an existing folder, deletes it after password
 * and agreement prompts. Saving turns on IsSubmitting, which makes GetErrors report an empty name.
 * Only when there are no errors does it create a child of Folder or rename the item, broadcast
 * RefreshRequired and close. Delete asks the server for instance counts, sets the KeepApiInstance
 * metadata, and then posts an obliterate request that carries those counts.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class FolderViewModel : DocumentViewModel<FolderInfo>, INotifyDataErrorInfo
    {
        private FolderView FolderView;
        private bool isSubmitting;

        public DateTime? CreatedOn
        {
            get
            {
                // this should be converted to teh local time from utc
                DateTime? created = Item.CreatedOn();
                // ToLocalTime returns a value of kind Local unchanged and treats a value of kind
                // Unspecified as UTC.
                return created == null ? (DateTime?)null : created.Value.ToLocalTime();
            }
        }

        public FolderViewModel(FolderInfo item) : base(item) { }

        /// <summary>
        /// Task.FromResult wraps the view model in an already completed task once the view's
        /// ShowDialog call returns.
        /// </summary>
        public static Task<FolderViewModel> ShowDialog(FolderInfo folder, FolderInfo item)
        {
            var viewModel = ViewModelSource.Create(() => new FolderViewModel(item));
            viewModel.Caption = item?.CommonName ?? Properties.Resources.New_Folder;
            // Folder is the parent: Saving adds a new folder under it, and refresh messages carry
            // its key.
            viewModel.Folder = folder;

            viewModel.FolderView = new FolderView
            {
                Owner = GlobalContext.MainView
            };
            viewModel.FolderView.DataContext = viewModel;
            viewModel.FolderView.ShowDialog();

            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            await LoadItem();
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            if (e.PropertyName == "CommonName")
            {
                // Keeps the window caption in step with the name; an empty or whitespace-only name
                // shows the New_Folder text instead.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Folder;
            }
        }

        public override async Task Saving()
        {
            try
            {
                // Turned on before the check because GetErrors reports nothing until IsSubmitting
                // is true; Saving does not reset it, so later edits are validated as they are
                // made.
                IsSubmitting = true;
                
                // With errors present, nothing is sent and the window stays open showing the
                // validation message.
                if (!HasErrors)
                {
                    // An empty Key means the item was never stored, so it is created under Folder;
                    // otherwise the existing item is renamed.
                    if (string.IsNullOrEmpty(Item.Key))
                        await GlobalContext.Client.AddChildFolderAsync(Folder, CommonName);
                    else
                        await GlobalContext.Client.SetCommonName(Item, CommonName);

                    // tell everyone to refresh
                    Messenger.Default.Send(new RefreshRequired {FolderKey = Folder.Key, ForType = typeof(FolderInfo), ItemKey = Item.Key, CommonName = Item.CommonName});
                    Close();
                }
            }
            catch (Exception e)
            {
                // Any failure from the client calls is shown in a message box, and the window
                // stays open for another attempt.
                DXMessageBox.Show(GlobalContext.HandleException(e, "FolderViewModel", "Save"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// The editor window closes before the password and agreement prompts, so those prompts are
        /// not stacked over it. Being async void, any exception from the HTTP calls below is
        /// caught and shown here.
        /// </summary>
        public override async void Delete(Action action)
        {
            FolderView.Close();

            var passwordViewModel = PasswordViewModel.ShowDialog();

            if (passwordViewModel.IsPasswordValid)
            {
                var deleteAgreementViewModel = DeleteAgreementViewModel.ShowDialog(Item);

                // Nothing is deleted unless both the password check and the agreement succeed; the
                // editor window is already closed in every case.
                if (deleteAgreementViewModel.IsAccepted)
                {
                    try
                    {
                    // if any instances are running, unregister them and mark as in the process of being deleted
                    var numbers = await GlobalContext.Client.BaseAddress
                        .AppendPathSegment(Item.Href)
                        .AppendPathSegment("instanceStatus")
                        .WithClient(GlobalContext.Client.FlurlClient)
                        .GetJsonAsync();

                    // The counts were read before this metadata change and before the obliterate
                    // call.
                    await GlobalContext.Client.SetMetadataAsync(Item, "KeepApiInstance", new { CanObliterate = true });

                    await GlobalContext.Client.BaseAddress
                        .AppendPathSegment(Item.Href)
                        .AppendPathSegment("obliterate")
                        .SetQueryParam("objectCount", (long)numbers.ObjectCount, NullValueHandling.Remove)
                        .SetQueryParam("eventCount", (long)numbers.EventCount, NullValueHandling.Remove)
                        .WithClient(GlobalContext.Client.FlurlClient)
                        .PostJsonAsync(new { });

                    // tell everyone to refresh
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(InstanceInfo), ItemKey = Item.Key });

                    FolderView.Close();
                    }
                    catch (Exception e)
                    {
                        GlobalContext.DisplayError("FolderViewModel", "Delete", e);
                    }
                }
            }
        }

        public override void Close()
        {
            FolderView.Close();
        }

        #region Validation Properties & Methods

        /// <summary>
        /// The setter also raises CommonName, so bindings on the name re-read it when submitting
        /// switches validation on.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for entity-level errors, which is how HasErrors calls it. Example:
            // while submitting, "" yields one message, but "  " passes, because only null or empty
            // text is rejected.
            if (propertyName == null || propertyName == "CommonName")
            {
                if (IsSubmitting)
                {
                    if (string.IsNullOrEmpty(CommonName))
                        return new string[] { Properties.Resources.Please_enter_a_display_name };
                }
            }

            return null;
        }

        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
