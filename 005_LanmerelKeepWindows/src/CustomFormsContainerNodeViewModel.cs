/*
 * Lists a folder's custom forms, fetched as generic records of kind CustomForm, as a tree branch
 * that loads on demand. The node starts with one DummyNodeViewModel, fetches and sorts the forms
 * on expand, and reloads when a RefreshRequired for GenericInfo in this folder arrives. IsEnabled
 * asks GlobalContext.HasCustomForms, and the triggers open either the folder's list or a new form
 * editor.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormsContainerNodeViewModel : ContainerNodeViewModel
    {
        public CustomFormsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Custom_Forms;

            Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // The filter checks GenericInfo alone, so a refresh for any generic type in this
                // folder reloads this branch.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static CustomFormsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new CustomFormsContainerNodeViewModel(folder));
        }

        /// <summary>
        /// This is evaluated on every read from GlobalContext.HasCustomForms(Folder) and is not
        /// cached.
        /// </summary>
        public bool IsEnabled => GlobalContext.HasCustomForms(Folder);

        #region ExpandingAsync

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();

                // The string argument selects which kind of generic record is fetched.
                var customFormInfo = await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm");
                Nodes = new ObservableCollection<NodeViewModel>(customFormInfo.OrderBy(x => x.CommonName).Select(x => CustomFormsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                IsExpanded = false;
                // Restores the placeholder child after an error, alongside the collapsed state.
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        #endregion

        #region Event Triggers

        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = "CustomFormsListViewModel" + Folder.Key,
                ViewModelFactory = async () => await CustomFormsListViewModel.Create(Folder)
            });
        }

        public void AddCustomForm()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Id,
                ViewModelFactory = async () => await CustomFormViewModel.Create(Folder)
            });
        }

        #endregion
    }
}
