/*
 * Builds the welcome panel for a folder. Create sets the caption, icon, folder and document host
 * target. Initialize then fetches the folder's "WelcomePage" metadata and fills Favorites from
 * GlobalContext. If no welcome page is stored (HTTP 404), an empty model is used instead of an
 * error. Favorites are rebuilt each time a UserInfo message arrives on the Favorites token. Any
 * error that escapes initialization is shown in a message box and the panel closes.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class WelcomePageViewModel : PanelViewModel
    {
        #region Properties
        public virtual WelcomePageModel WelcomePage { get; set; }
        public virtual BitmapImage BannerImage { get; set; }
        public virtual DelegateCommand DefaultCommand { get; set; }
        public virtual ObservableCollection<InfoViewModel<BaseInfo>> Favorites { get; set; }
        #endregion

        public WelcomePageViewModel()
        {
            // Starts empty so bindings have a collection before Initialize runs; GetFavorites
            // later replaces the whole collection rather than filling this one.
            Favorites = new ObservableCollection<InfoViewModel<BaseInfo>>();

            // favorites service
            Messenger.Default.Register<UserInfo>(this, Tokens.Favorites, x => { GetFavorites(); });
        }

        public static Task<WelcomePageViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, so the virtual properties
            // raise change notifications when assigned.
            WelcomePageViewModel welcomePageViewModel = ViewModelSource.Create(() => new WelcomePageViewModel());

            welcomePageViewModel.Caption = Properties.Resources.Welcome_Page;
            welcomePageViewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/keep.png"));
            welcomePageViewModel.Folder = folder;
            welcomePageViewModel.TargetName = DocumentHostKey;

            // Nothing is awaited here; the view model is returned as a completed task and the data
            // loading is left to Initialize.
            return Task.FromResult(welcomePageViewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // If LoadWelcomePage rethrows, GetFavorites is skipped and the catch below reports
                // the error and closes the panel.
                await LoadWelcomePage();
                GetFavorites();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    messageBoxText: GlobalContext.HandleException(ex, "WelcomePageModel", "WelcomePageViewModel"),
                    caption: Properties.Resources.Error,
                    button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Error
                );

                Close();
            }
        }

        private async Task LoadWelcomePage()
        {
            try
            {
                WelcomePage = await GlobalContext.Client.GetMetadataAsync<WelcomePageModel>(Folder, "WelcomePage");
            }
            catch (Exception ex)
            {
                // A 404 means the folder has no stored welcome page, so an empty model is used and
                // loading counts as successful.
                if (ex is FailedOutcomeException && ((FailedOutcomeException)ex).HttpStatus == HttpStatusCode.NotFound)
                {
                    WelcomePage = new WelcomePageModel();
                    return;
                }

                // A UriFormatException is ignored and leaves WelcomePage unchanged. Other errors
                // are rethrown during initialization, so Initialize closes the panel; after that
                // they are only handled, and the panel stays open.
                if (!(ex is UriFormatException))
                {
                    if (!IsInitialized)
                    {
                        throw ex;
                    }
                    GlobalContext.HandleException(ex, "WelcomePageViewModel", "LoadWelcomePage");
                }
            }
        }

        private void GetFavorites()
        {
            try
            {
                // Assigning a new collection goes through the proxy setter, which notifies the
                // view. A failure is handled here and leaves the previous list in place.
                Favorites = new ObservableCollection<InfoViewModel<BaseInfo>>(
                    GlobalContext.Favorites.Select(x => { return new InfoViewModel<BaseInfo>(x); })
                );
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, "WelcomePageViewModel", "GetFavorites");
            }
        }
    }
}
