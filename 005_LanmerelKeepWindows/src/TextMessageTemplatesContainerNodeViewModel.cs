/*
 * Lists a folder's plain-text message templates as a branch of the tree that loads when expanded.
 * Construction adds a DummyNodeViewModel and subscribes to RefreshRequired for MessageTemplateInfo
 * in this folder, which expands the node and reloads it. ExpandingAsync clears the placeholder,
 * fetches the folder's templates and rebuilds Nodes. On failure it shows the error, collapses the
 * node and restores a DummyNodeViewModel. AddTextMessageTemplate opens the template dialog with a
 * null item.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class TextMessageTemplatesContainerNodeViewModel : ContainerNodeViewModel
    {
        public TextMessageTemplatesContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Text_Message_Templates;
            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(MessageTemplateInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static TextMessageTemplatesContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<TextMessageTemplatesContainerNodeViewModel>(() => new TextMessageTemplatesContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // Only templates whose IsHtml is false become children, sorted by CommonName, so
                // HTML templates never appear under this node.
                var items = await GlobalContext.Client.GetMessageTemplatesAsync(Folder);
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.Where(x => !x.IsHtml).OrderBy(x => x.CommonName)
                    .Select(x => TextMessageTemplatesItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public void AddTextMessageTemplate()
        {
            // Null item, where the item node passes its own template.
            TextMessageTemplateViewModel.ShowDialog(Folder, null);
        }
    }
}
