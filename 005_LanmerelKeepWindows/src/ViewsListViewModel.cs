/*
 * Lists the View generic items stored in a folder. Create builds the instance through the
 * DevExpress POCO factory and then assigns Folder, which LoadData and the refresh handler both
 * read. Initialize runs the first load. A RefreshRequired message for View generics in the same
 * folder triggers a reload. LoadData replaces the whole collection each time.
 */
namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;
    using Lanmerel.Keep.WebApi.Model;
    using Properties;

    public class ViewsListViewModel : ListViewModel<ViewListItemViewModel>
    {
        public static Task<ViewsListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create builds a DevExpress POCO proxy of this class rather than a
            // plain instance, so caption and image are set inside the factory expression.
            var viewModel = ViewModelSource.Create(() => new ViewsListViewModel
            {
                Caption = Resources.Views,
                CaptionImage = new BitmapImage(new Uri($"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/view.png"))
            });
            // Folder must be set before Initialize or any refresh message runs, because both use
            // Folder and Folder.Key.
            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }

        public ViewsListViewModel()
        {
            this.Messenger().Register<RefreshRequired>(this, async x =>
            {
                // All three conditions must match: for example, a Person refresh in the same
                // folder, or a View refresh in another folder, is ignored.
                if (x.FolderKey == this.Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "View")
                {
                    await this.LoadData();
                }
            });
        }

        protected override async Task Initialize()
        {
            try
            {
                await this.LoadData();
            }
            catch (Exception ex)
            {
                // The handled exception text is shown, and then the panel closes, because a list
                // that failed its first load has no data to show.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ViewsListViewModel), nameof(Initialize)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                this.Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var data = await GlobalContext.Client.GetGenericsAsync(this.Folder, "View");

                // Clearing before adding makes each load a full replacement, so items removed on
                // the server disappear from the list.
                this.ItemsCollection.Clear();
                this.ItemsCollection.AddRange(data.Select(x => new ViewListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization, the error propagates to Initialize, which shows it and
                // closes; later refresh failures are only passed to the handler and leave the
                // current items in place.
                if (this.IsInitialized)
                {
                    GlobalContext.HandleException(ex, nameof(ViewsListViewModel), nameof(LoadData));
                }
                else
                {
                    throw ex;
                }
            }
        }

        public void AddView(string type)
        {
            // Opening a new view document is delegated through the messenger, and the factory
            // creates the view model for this list's folder.
            this.Messenger().Send(new ShowDocumentRequest
            {
                ViewModelFactory = async () => await ViewViewModel.Create(this.Folder)
            });
        }
    }
}
