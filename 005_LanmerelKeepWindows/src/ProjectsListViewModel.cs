/*
 * Lists the "Project" generic items of one folder. Create builds the view model through the
 * DevExpress POCO ViewModelSource and then sets Folder. Initialize runs the first load; if that
 * load fails, it shows an error box and closes the panel. Later loads are started by a
 * RefreshRequired message that targets this folder's Project generics. AddProject asks whoever
 * handles ShowDocumentRequest to open a project editor for the same folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ProjectsListViewModel : ListViewModel<ProjectsListItemViewModel>
    {
        public static Task<ProjectsListViewModel> Create(FolderInfo folder)
        {
            var vm = ViewModelSource.Create(() => new ProjectsListViewModel
            {
                Caption = Resources.Projects,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Actions/zoom.svg")
            });
            // Folder is set after construction, but the messenger handler reads Folder.Key only
            // when a message arrives, so it sees this value.
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        public ProjectsListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                try
                {
                    // All three tests must pass. A refresh for another folder, another type, or
                    // another generic type name is ignored.
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "Project")
                        await LoadData();
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(ProjectsListViewModel), nameof(LoadData));
                }
            });
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ProjectsListViewModel), nameof(Initialize)), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetGenericsAsync(Folder, "Project");

                // The list is cleared only after the fetch succeeds, so a failed request leaves
                // the old rows in place.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(items.Select(x => new ProjectsListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // During the first load the exception goes back to Initialize, which shows it and
                // closes the panel. After that it is only reported, and the panel stays open.
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, nameof(ProjectsListViewModel), nameof(LoadData));
            }
        }

        public void AddProject()
        {
            // The factory is not run here; it runs only when the receiver calls it to build the
            // document's view model.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = null, ViewModelFactory = async () => await ProjectViewModel.Create(Folder) });
        }
    }
}
