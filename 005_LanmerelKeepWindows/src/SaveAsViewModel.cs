using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Asks for the name a grid layout is saved under (GridLayoutManager's Save As).
    /// </summary>
    public class SaveAsViewModel : ViewModel
    {
        public ObservableCollection<GridLayoutsItemViewModel> Items { get; set; }

        public string DisplayName { get; set; }

        public bool IsSaving { get; set; }

        public static SaveAsViewModel ShowDialog(string displayName, ObservableCollection<GridLayoutsItemViewModel> items, ImageSource icon)
        {
            var viewModel = new SaveAsViewModel() { DisplayName = displayName, Items = items };
            var view = new SaveAsView { Owner = GlobalContext.MainView, DataContext = viewModel, Icon = icon };
            view.DisplayName.EditValue = displayName;
            view.ShowDialog();
            // Closing the dialog with a name given saves under that name.
            viewModel.DisplayName = view.DisplayName.EditValue?.ToString();
            viewModel.IsSaving = !string.IsNullOrWhiteSpace(viewModel.DisplayName);
            return viewModel;
        }
    }
}
