/*
 * Lists the card formats of one folder. Create builds a DevExpress proxy with caption, icon and
 * folder, and Initialize runs the first LoadData. RefreshRequired messages for CardFormatInfo in
 * the same folder trigger a reload, and each load replaces the list with item view models built
 * from the client's results. A failure in the first load closes the panel after a message box; a
 * later failure is only passed to GlobalContext.HandleException. AddCardFormat asks, through the
 * messenger, for a document to be opened.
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
    public class CardFormatsListViewModel : ListViewModel<CardFormatsListItemViewModel>
    {
        #region Constructor

        public CardFormatsListViewModel()
            : base()
        {
            
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                // Folder is read here, and Create assigns it right after construction. Messages
                // for another folder or another object type are ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(CardFormatInfo))
                {
                    await LoadData();
                }
            });
        }
        

        #endregion

        #region Factory

        public static Task<CardFormatsListViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new CardFormatsListViewModel()
            {
                Caption = Resources.Card_Formats,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Analysis/LineStyle_16x16.png")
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
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(CardFormatsListViewModel), "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                base.Close();
            }
        }

        #endregion

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetCardFormatsAsync(Folder);

                // Clearing before adding makes a reload replace the items rather than duplicate
                // them.
                ItemsCollection.Clear();

                ItemsCollection.AddRange(items.Select(x => new CardFormatsListItemViewModel(x)));
            }
            catch (Exception e)
            {
                // Rethrowing while not yet initialized lets Initialize show the error and close.
                // After that, refresh failures are logged and the old items stay.
                if (!IsInitialized)
                {
                    throw e;
                }
                else
                {
                    GlobalContext.HandleException(e, nameof(CardFormatsListViewModel), "LoadData");
                }
            }
        }

        public void AddCardFormat()
        {
            // The factory is a deferred lambda: the CardFormatViewModel for this folder, with null
            // as the second argument, is built only when the receiver of the request invokes it.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = null,
                ViewModelFactory = async () =>
                {
                    return await CardFormatViewModel.Create(Folder, null);
                }
            });
        }
    }
}
