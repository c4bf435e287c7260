/*
 * Shows a folder's companies as a tree branch that loads on demand. The constructor adds a
 * placeholder child. ExpandingAsync swaps that placeholder for one item node per company generic
 * fetched from GlobalContext.Client, sorted by name. A matching RefreshRequired message expands
 * the branch and reloads it. Double-click and AddCompany only send ShowDocumentRequest messages
 * and open nothing themselves.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Lanmerel.Keep.Windows
{
    public class CompaniesContainerNodeViewModel : ContainerNodeViewModel
    {
        public bool IsEnabled { get { return GlobalContext.HasVisitorManagement(Folder); } }

        public CompaniesContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Companies;
            // The placeholder gives the collapsed node an expander before any company has been
            // fetched.
            Nodes.Add(new DummyNodeViewModel());
            DevExpress.Mvvm.Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                // Folder key, type and generic name must all match, so refreshes for other folders
                // or for "Project" or "View" generics are ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "Company")
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static CompaniesContainerNodeViewModel Create(FolderInfo folder)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new CompaniesContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();
                var genericInfos = await GlobalContext.Client.GetGenericsAsync(Folder, "Company");
                // Nodes is replaced rather than filled, so each reload drops earlier items; names
                // "Beta", "Alpha" end up listed as Alpha, Beta.
                Nodes = new ObservableCollection<NodeViewModel>(genericInfos.OrderBy(x => x.CommonName).Select(x => CompaniesItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // Collapsing and restoring the placeholder lets the user expand again to retry the
                // fetch.
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // The key joins a fixed prefix with the folder key, so each folder's company list has
            // its own key.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = "CompaniesListViewModel" + Folder.Key, ViewModelFactory = async () => await CompaniesListViewModel.Create(Folder) });
        }

        public void AddCompany()
        {
            // Passing null instead of an item asks for a company document with no existing
            // company; the node's Id serves as the key.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await CompanyViewModel.Create(Folder, null) });
        }
    }
}
