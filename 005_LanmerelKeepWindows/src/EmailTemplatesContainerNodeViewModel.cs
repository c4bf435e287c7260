/*
 * Container node for the HTML e-mail templates of one folder. It starts with a placeholder child,
 * and ExpandingAsync replaces that with one child node per HTML template fetched from
 * GlobalContext.Client, sorted by CommonName. A RefreshRequired message for the same folder key
 * and the MessageTemplateInfo type expands the node and reruns that load. AddEmailTemplate sends a
 * ShowDocumentRequest for a new template in this folder.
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
    public class EmailTemplatesContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// EmailTemplatesContainerNodeViewModel
        /// </summary>
        public EmailTemplatesContainerNodeViewModel(FolderInfo folder)
            : base(folder)
        {
            CommonName = Lanmerel.Keep.Windows.Properties.Resources.Email_Templates;
            Nodes.Add(new DummyNodeViewModel()); // force the expander to show; will get replacedd upon expanding

            // register for a refresh message for our folder
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // Both checks must hold. A refresh for another folder, or for another item type in
                // this folder, is ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(MessageTemplateInfo))
                {
                    // IsExpanded is set before the reload, so the node is already expanded when
                    // ExpandingAsync rebuilds Nodes.
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        /// <summary>
        /// Create method is used by the POCO VM's locator
        /// </summary>
        public static EmailTemplatesContainerNodeViewModel Create(FolderInfo folder)
        {
            // ViewModelSource builds a runtime subclass of this type that adds the DevExpress POCO
            // behaviour. Use this instead of calling the constructor directly.
            return ViewModelSource.Create(() => new EmailTemplatesContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // get items
                var items = await GlobalContext.Client.GetMessageTemplatesAsync(Folder);

                // Templates that are not HTML are dropped. For example, Zeta (HTML), Alpha (HTML)
                // and Beta (plain) give children Alpha, Zeta. Nodes is replaced by a new
                // collection, not filled in place.
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.Where(x => x.IsHtml)
                        .OrderBy(x => x.CommonName)
                        .Select(x => EmailTemplatesItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                // On any failure the text from HandleException is shown, the node collapses, and
                // the same placeholder child the constructor adds is put back.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "FolderExplorerViewModel", "ExpandingAsync"), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #region ModelCommands //////////////////////////////////////////////////////////////////////////////////////////
        public void AddEmailTemplate()
        {
            // The key is this container's Id. The editor view model is built only when the
            // receiver calls ViewModelFactory, not when the request is sent.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await EmailTemplateViewModel.Create(Folder);
                }
            });
        }
        #endregion
    }
}
