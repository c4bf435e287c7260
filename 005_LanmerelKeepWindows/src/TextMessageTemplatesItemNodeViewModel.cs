/*
 * Leaf node for one text message template. Double-clicking opens the TextMessageTemplateViewModel
 * dialog for this folder and template.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class TextMessageTemplatesItemNodeViewModel : ItemNodeViewModel<MessageTemplateInfo>
    {
        public TextMessageTemplatesItemNodeViewModel(FolderInfo folder, MessageTemplateInfo item) : base(folder, item)
        {
        }

        public static TextMessageTemplatesItemNodeViewModel Create(FolderInfo folder, MessageTemplateInfo item)
        {
            return ViewModelSource.Create<TextMessageTemplatesItemNodeViewModel>(() => new TextMessageTemplatesItemNodeViewModel(folder, item));
        }

        public virtual void DoubleClick()
        {
            // Same dialog as the container's add command, but given the existing template instead
            // of null.
            TextMessageTemplateViewModel.ShowDialog(Folder, Item);
        }
    }
}
