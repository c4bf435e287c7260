/*
 * Exposes the shared error log collection as a document panel. Create builds the instance through
 * ViewModelSource with a caption and an icon. ClearErrorLogs deletes the stored log file and
 * empties the list, and ViewStackTrace opens a details dialog for one entry.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    public class ErrorLogsViewModel : PanelViewModel
    {
        public override string Key { get { return "ErrorLogsViewModel"; } }

        /// <summary>
        /// Returns the collection held by GlobalContext, so clearing it here empties the same
        /// instance that other code reads.
        /// </summary>
        public ObservableCollection<ErrorLog> ErrorLogs { get { return GlobalContext.ErrorLogs; } }

        public ErrorLogsViewModel() : base()
        {
            TargetName = DocumentHostKey;
        }

        public static Task<ErrorLogsViewModel> Create()
        {
            return Task.FromResult(ViewModelSource.Create(() => new ErrorLogsViewModel()
            {
                Caption = Properties.Resources.Error_Logs,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/computer_error.png"))
            }));
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public void ClearErrorLogs()
        {
            using (var userStoreForApplication = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // The in-memory list is cleared only when error.log exists in the assembly's user
                // store; if the file is missing, ErrorLogs keeps its entries.
                if (userStoreForApplication.FileExists("error.log"))
                {
                    userStoreForApplication.DeleteFile("error.log");
                    ErrorLogs.Clear();
                }
            }
        }


        public void ViewStackTrace(ErrorLog errorLog)
        {
            //View Stack trace error
            ErrorDetailsViewModel.ShowDialog(errorLog.StackTrace);
        }
    }
}
