using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a view model for message template list
    /// </summary>
    public class MessageTemplatesListViewModel : ListViewModel<MessageTemplatesListItemViewModel>
    {
        /// <summary>
        /// Sets up messenger to refresh when data is changed
        /// </summary>
        public MessageTemplatesListViewModel() : base()
        {
            // Reloads when a RefreshRequired message names this folder and message templates;
            // messages for other folders or types are ignored.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                //refreshes the list when any message template is modified
                try
                {
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(MessageTemplateInfo)) await LoadData();
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(MessageTemplatesListViewModel), nameof(LoadData));
                }
            });            
        }

        /// <summary>
        /// Creates the list of message templates
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static Task<MessageTemplatesListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource creates the POCO proxy that raises change notifications for virtual
            // properties.
            var vm = ViewModelSource.Create(() => new MessageTemplatesListViewModel
            {
                Caption = Resources.Message_Templates,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Mail/EmailTemplate_16x16.png")
            });

            // Folder must be set before Initialize runs, because LoadData and the refresh handler
            // use it.
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        /// <summary>
        /// Displays the message templates list
        /// </summary>
        protected override async Task Initialize()
        {
            // If the first load fails, the error is shown and the panel closes.
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(MessageTemplatesListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Loads the message templates of the folder
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                var messageTemplates = await GlobalContext.Client.GetMessageTemplatesAsync(Folder);
                // Rows are cleared only after the templates arrive, so a failed request keeps the
                // current list.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(
                    messageTemplates
                        .Select(x => new MessageTemplatesListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Rethrows before initialization so Initialize reports and closes; later failures
                // are only handled and the old rows stay.
                if (!IsInitialized) throw ex;

                GlobalContext.HandleException(ex, nameof(MessageTemplatesListViewModel), nameof(LoadData));
            }
        }

        /// <summary>
        /// Adds an email template
        /// </summary>
        public void AddEmail()
        {
            // A null key and a null template make the editor open a new email template in its own
            // document.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = null, ViewModelFactory = async () => await EmailTemplateViewModel.Create(Folder, null) });
        }

        /// <summary>
        /// Adds a text message template
        /// </summary>
        public void AddTextMessage()
        {
            // Passing null opens the dialog for a new text message template rather than an
            // existing one.
            TextMessageTemplateViewModel.ShowDialog(Folder, null);
        }
    }
}
