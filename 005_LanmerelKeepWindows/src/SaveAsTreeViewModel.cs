using System.Collections.ObjectModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Lets the user pick the folder a new item is saved in (DocumentViewModel.SelectFolder).
    /// </summary>
    public class SaveAsTreeViewModel : ViewModel
    {
        public BaseInfo Item { get; set; }

        public ObservableCollection<FolderInfo> Folders { get; } = new ObservableCollection<FolderInfo>(GlobalContext.Folders);

        public FolderInfo SelectedFolder
        {
            get => GetProperty(() => SelectedFolder);
            set => SetProperty(() => SelectedFolder, value);
        }

        public static SaveAsTreeViewModel ShowDialog(BaseInfo item)
        {
            var viewModel = new SaveAsTreeViewModel { Item = item };
            var view = new SaveAsTreeView { Owner = GlobalContext.MainView, DataContext = viewModel, Title = item?.CommonName };
            view.FolderTreeView.DisplayMemberPath = nameof(FolderInfo.CommonName);
            view.FolderTreeView.ItemsSource = viewModel.Folders;
            view.FolderTreeView.SelectedItemChanged += (sender, e) => viewModel.SelectedFolder = e.NewValue as FolderInfo;
            view.ShowDialog();
            return viewModel;
        }
    }
}
