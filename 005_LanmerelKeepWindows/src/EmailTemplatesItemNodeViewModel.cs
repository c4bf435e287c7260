/*
 * Leaf node for one message template of a folder. The e-mail templates container creates one from
 * each fetched MessageTemplateInfo. Double-clicking sends a ShowDocumentRequest whose factory
 * builds an editor view model for this folder and this item.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using Lanmerel.Keep.WebApi.Model;

using System;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// EmailTemplatesItemNodeViewModel
    /// </summary>
    public class EmailTemplatesItemNodeViewModel : ItemNodeViewModel<MessageTemplateInfo>
    {
        public EmailTemplatesItemNodeViewModel(FolderInfo folder, MessageTemplateInfo item)
            : base(folder, item)
        {
        }

        public static EmailTemplatesItemNodeViewModel Create(FolderInfo folder, MessageTemplateInfo item)
        {
            return ViewModelSource.Create(() => new EmailTemplatesItemNodeViewModel(folder, item));
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public virtual void DoubleClick()
        {
            // The request is keyed by this node's Id, so repeated double-clicks on one item send
            // the same key. The view model is created only when the factory delegate runs.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await EmailTemplateViewModel.Create(Folder, Item);
                }
            });
        }
        #endregion
    }
}
