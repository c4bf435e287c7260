/*
 * Container node for the notification actions of one folder. It starts with a placeholder child,
 * and ExpandingAsync replaces that with one child per NotificationActionInfo found among the
 * folder's alarm actions, sorted by CommonName. A RefreshRequired message for this folder key and
 * that type expands the node and reloads it. AddNotification requests a document for a new
 * notification.
 */
using DevExpress.Mvvm;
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
    public class NotificationsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// NotificationsContainerNodeViewModel
        /// </summary>
        public NotificationsContainerNodeViewModel(FolderInfo folder)
            : base(folder)
        {
            CommonName = Lanmerel.Keep.Windows.Properties.Resources.Notifications;
            Nodes.Add(new DummyNodeViewModel()); // force the expander to show; will get replacedd upon expanding

            // register for a refresh message for our folder
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // Both the folder key and the type must match. A refresh for execute-procedure
                // actions in the same folder does not reload this node.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(NotificationActionInfo))
                {
                    // IsExpanded is set before the reload, so the node is open when the children
                    // are rebuilt.
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        /// <summary>
        /// Create method is used by the POCO VM's locator
        /// </summary>
        public static NotificationsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new NotificationsContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // get items
                var items = await GlobalContext.Client.GetAlarmActionsAsync(Folder);

                // The same GetAlarmActionsAsync list is filtered with OfType for notifications
                // only. For example, [procedure P, notification N2, notification N1] gives
                // children N1, N2.
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OfType<NotificationActionInfo>()
                        .OrderBy(x => x.CommonName)
                        .Select(x => NotificationsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                // Any failure shows the handled error, collapses the node, and re-adds the
                // constructor's placeholder child.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "FolderExplorerViewModel", "ExpandingAsync"), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public void AddNotification()
        {
            // The document is keyed by this container's Id. NotificationViewModel.Create(Folder)
            // runs only when ViewModelFactory is invoked.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await NotificationViewModel.Create(Folder);
                }
            });
        }
        #endregion
    }
}
