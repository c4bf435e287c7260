/*
 * Lists one folder's generic objects whose type name is Company. Create builds a DevExpress proxy
 * and assigns the folder, Initialize performs the first LoadData, and matching RefreshRequired
 * messages reload the list. Each load replaces the items with wrappers around the client's
 * results. An error in the first load is shown in a message box and closes the panel, while errors
 * in later reloads only reach GlobalContext.HandleException. AddCompany requests, through the
 * messenger, a document for a new company view model.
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

namespace Lanmerel.Keep.Windows
{
    public class CompaniesListViewModel : ListViewModel<CompaniesListItemViewModel>
    {
        #region Constructor

        public CompaniesListViewModel()
            : base()
        {
            
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // Many business object kinds share GenericInfo, so the generic type name must also
                // equal Company. Otherwise refreshes for other kinds in the same folder would
                // reload this list.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == Constants.BusinessObjects.Company)
                {
                    await LoadData();
                }
            });
        }
        

        #endregion

        #region Factory

        public static Task<CompaniesListViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new CompaniesListViewModel()
            {
                Caption = Resources.Companies,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Business Objects/BODepartment_16x16.png")
            });

            result.Folder = folder;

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
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(CompaniesListViewModel), "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                base.Close();
            }
        }

        #endregion

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetGenericsAsync(Folder, Constants.BusinessObjects.Company);

                // Clearing first makes every reload a full replacement instead of an append.
                ItemsCollection.Clear();

                ItemsCollection.AddRange(items.Select(x => new CompaniesListItemViewModel(x)));
            }
            catch (Exception e)
            {
                // While not initialized, the exception goes back to Initialize for the message box
                // and close. After that, a failed reload is logged and the current items remain.
                if (!IsInitialized)
                {
                    throw e;
                }
                else
                {
                    GlobalContext.HandleException(e, nameof(CompaniesListViewModel), "LoadData");
                }
            }
        }

        public void AddCompany()
        {
            // The factory runs only when the request's receiver calls it, creating a
            // CompanyViewModel for this folder with null as its second argument.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () =>
                {
                    return await CompanyViewModel.Create(Folder, null);
                }
            });
        }
    }
}
