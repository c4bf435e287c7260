/*
 * Container node holding the two message template kinds of one folder, e-mail templates and text
 * message templates, which are created in the constructor. Expanding loads nothing because the
 * children already exist. Double-clicking asks for a list document covering the folder's message
 * templates.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class MessageTemplatesContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// MessageTemplatesContainerNodeViewModel
        /// </summary>
        public MessageTemplatesContainerNodeViewModel(FolderInfo folder)
            : base(folder)
        {
            CommonName = Lanmerel.Keep.Windows.Properties.Resources.Message_Templates;

            // Both children get the same folder. They are added in this order, e-mail first, and
            // each child loads its own items.
            Nodes.Add(EmailTemplatesContainerNodeViewModel.Create(folder));
            Nodes.Add(TextMessageTemplatesContainerNodeViewModel.Create(folder));
        }

        /// <summary>
        /// Create method is used by the POCO VM's locator
        /// </summary>
        public static MessageTemplatesContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new MessageTemplatesContainerNodeViewModel(folder));
        }

        /// <summary>
        /// Returns a finished task; there is no fetch because the two children are built up front.
        /// </summary>
        public override Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The key joins the list type name and the folder key, so folder key 7 gives
            // MessageTemplatesListViewModel7.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(MessageTemplatesListViewModel)}{Folder.Key}", // key must be unique
                ViewModelFactory = async () =>
                {
                    return await MessageTemplatesListViewModel.Create(Folder);
                }
            });
        }
        #endregion
    }
}
