/*
 * Runs a modal dialog for picking several AssociationViewModel entries. ShowDialog binds the
 * caller's collections to a SelectItemsView, blocks until the window closes, and returns the view
 * model. ButtonResult alone records whether Ok ended it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
	public class SelectItemsViewModel : BindableBase
	{
		public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

		public virtual ObservableCollection<AssociationViewModel> Items { get; set; }
		public virtual ObservableCollection<AssociationViewModel> AssignedItems { get; set; }
		public virtual bool UseSearch { get; set; }
		public virtual string ButtonText { get; set; }
		public virtual ImageSource Icon { get; set; }

		private SelectItemsView SelectItemsView { get; set; }

		public static SelectItemsViewModel ShowDialog(ObservableCollection<AssociationViewModel> items, ObservableCollection<AssociationViewModel> assignedItems, string title, string buttonText, Type type)
		{
			SelectItemsViewModel selectItemsViewModel = ViewModelSource.Create<SelectItemsViewModel>(() => new SelectItemsViewModel());

			// A null items list becomes an empty collection and switches UseSearch on, so the view
			// always has a collection to bind.
			selectItemsViewModel.Items = items ?? new ObservableCollection<AssociationViewModel>();
			// The caller's collection object is kept, not copied, so edits made to it while the
			// dialog is open reach the caller whichever way the window closes.
			selectItemsViewModel.AssignedItems = assignedItems;
			selectItemsViewModel.UseSearch = items == null;
			selectItemsViewModel.ButtonText = buttonText;
			// type is created only to look up its icon, so it needs a public parameterless
			// constructor and must derive from BaseInfo.
			selectItemsViewModel.Icon = GlobalContext.GetImageForType((Lanmerel.Keep.WebApi.Model.BaseInfo)Activator.CreateInstance(type));

			selectItemsViewModel.SelectItemsView = new SelectItemsView { Owner = GlobalContext.MainView, Title = title };
			selectItemsViewModel.SelectItemsView.DataContext = selectItemsViewModel;
			selectItemsViewModel.SelectItemsView.ShowDialog();

			return selectItemsViewModel;
		}

		public void Ok()
		{
			ButtonResult = PromptButtons.Ok;
			SelectItemsView.Close();
		}

		public void Cancel()
		{
			SelectItemsView.Close();
		}
	}
}
