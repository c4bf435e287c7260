/*
 * Lists a folder's web hooks as a branch of the tree that loads when expanded. Construction adds a
 * DummyNodeViewModel and subscribes to RefreshRequired for WebHookInfo in this folder, which
 * expands the node and reloads it. ExpandingAsync clears the placeholder, fetches the folder's
 * alarm actions and rebuilds Nodes from the web hooks among them. Failures show the error,
 * collapse the node and restore a DummyNodeViewModel. AddWebHook requests a WebHookViewModel
 * document with a null item.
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
    public class WebHooksContainerNodeViewModel : ContainerNodeViewModel
    {
        public WebHooksContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Web_Hooks;
            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(WebHookInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static WebHooksContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<WebHooksContainerNodeViewModel>(() => new WebHooksContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // Alarm actions of other kinds are dropped by OfType, and the WebHookInfo entries
                // left are ordered by CommonName.
                var items = await GlobalContext.Client.GetAlarmActionsAsync(Folder);
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OfType<WebHookInfo>().OrderBy(x => x.CommonName)
                    .Select(x => WebHooksItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public void AddWebHook()
        {
            // Keyed by this container node's Id, with null in place of an existing web hook.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () => await WebHookViewModel.Create(Folder, null)
            });
        }
    }
}
