/*
 * Lists one folder's generic objects of the configuration template kind. Create builds a
 * DevExpress proxy with a caption, a packed image and the folder, and Initialize runs the first
 * LoadData. RefreshRequired messages that match the folder, GenericInfo and the template type name
 * trigger a reload, which replaces the items with wrappers around the client's results. If the
 * first load fails, the panel shows a message box and closes; later failures only reach
 * GlobalContext.HandleException. AddConfigurationTemplate sends a messenger request to open a
 * document for a new template.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class ConfigurationTemplatesListViewModel : ListViewModel<ConfigurationTemplatesListItemViewModel>
    {
        #region Constructor

        public ConfigurationTemplatesListViewModel()
            : base()
        {
            
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // All three tests must pass. Generic objects of other kinds, or objects in other
                // folders, leave this list alone.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == Constants.BusinessObjects.ConfigurationTemplate)
                {
                    await LoadData();
                }
            });
        }
        

        #endregion

        #region Factory

        public static Task<ConfigurationTemplatesListViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new ConfigurationTemplatesListViewModel()
            {
                Caption = Resources.Configuration_Templates,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/blueprint.png"))
            });

            result.Folder = folder;

            // Nothing is awaited, so the returned task is already complete.
            return Task.FromResult(result);
        }

        #endregion

        #region Initialize

        protected async override Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ConfigurationTemplatesListViewModel), "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                base.Close();
            }
        }

        #endregion

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetGenericsAsync(Folder, Constants.BusinessObjects.ConfigurationTemplate);

                // Clearing before AddRange means a reload replaces the items rather than adding a
                // second copy.
                ItemsCollection.Clear();

                ItemsCollection.AddRange(items.Select(x => new ConfigurationTemplatesListItemViewModel(x)));
            }
            catch (Exception e)
            {
                // During the first load the error is rethrown for Initialize to display before it
                // closes the panel. Later refresh errors are logged, and a failed fetch leaves the
                // existing items.
                if (!IsInitialized)
                {
                    throw e;
                }
                else
                {
                    GlobalContext.HandleException(e, nameof(ConfigurationTemplatesListViewModel), "LoadData");
                }
            }
        }

        public void AddConfigurationTemplate()
        {
            // The view model is built lazily: ConfigurationTemplateViewModel.Create runs with this
            // folder and null only when the receiver invokes the factory.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () =>
                {
                    return await ConfigurationTemplateViewModel.Create(Folder, null);
                }
            });
        }
    }
}
