/*
 * Runs a modal single-item picker over a list of BaseInfo and returns the view model, with
 * ButtonResult and SelectedItem, once the window closes.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
	public class SelectItemViewModel : BindableBase
	{
		public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

		public virtual ImageSource Icon { get; set; }
		public virtual IEnumerable<BaseInfo> Items { get; set; }
		public virtual BaseInfo SelectedItem { get; set; }

		private SelectItemView SelectItemView { get; set; }

		public static SelectItemViewModel ShowDialog(IEnumerable<BaseInfo> items, string title, ImageSource icon)
		{
			SelectItemViewModel selectItemViewModel = ViewModelSource.Create<SelectItemViewModel>(() => new SelectItemViewModel());

			selectItemViewModel.SelectItemView = new SelectItemView { Owner = GlobalContext.MainView, Title = title };
			selectItemViewModel.SelectItemView.DataContext = selectItemViewModel;
			selectItemViewModel.Icon = icon;
			selectItemViewModel.Items = items;
			selectItemViewModel.SelectItemView.ShowDialog();

			return selectItemViewModel;
		}

		/// <summary>
		/// Ok does not check SelectedItem, so an Ok result can still carry a null selection.
		/// </summary>
		public void Ok()
		{
			ButtonResult = PromptButtons.Ok;
			SelectItemView.Close();
		}

		public void Cancel()
		{
			// The Cancel button clears the selection so the caller sees null. Closing the window
			// by other means keeps whatever was selected, while ButtonResult stays Cancel.
			SelectedItem = null;
			SelectItemView.Close();
		}
	}
}
