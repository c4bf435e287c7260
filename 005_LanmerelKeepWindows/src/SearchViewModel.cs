/*
 * Runs a modal picker for one item of a given type and hands the finished view model back to the
 * caller. ShowDialog fills the POCO view model, binds it to a SearchView and blocks until the
 * window closes, after which the caller reads ButtonResult and ItemKey. Validation goes through
 * INotifyDataErrorInfo: Ok turns on IsSubmitting, which makes the binding ask GetErrors about
 * ItemKey again, and the window closes only when no error comes back.
 */
using System;
using System.Linq;
using System.Collections;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModule;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Properties;
using System.ComponentModel;
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
	public class SearchViewModel : PanelViewModel, INotifyDataErrorInfo
	{
		public virtual Type SearchType { get; set; }
		public virtual string Title { get; set; }
		public virtual ImageSource Icon { get; set; }
		public virtual ObservableCollection<AssociationViewModel> SearchResults { get; set; } = new ObservableCollection<AssociationViewModel>();
		public virtual IEnumerable<IInfoViewModel> Items { get; set; }
		public virtual bool UseSearch { get; set; }
		public virtual string ItemKey { get; set; }
		public virtual bool HasMultipleTypes { get; set; }
		public virtual string NullText { get; set; }
		public virtual string Tooltip { get; set; }
		public virtual bool HasTooltip { get; set; }

		/// <summary>
		/// Starts as Cancel, so closing the window any way other than a successful Ok reports
		/// Cancel.
		/// </summary>
		public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

		private SearchView SearchView { get; set; }
		private LoginViewModel LoginViewModel { get; set; }

		public static SearchViewModel ShowDialog(Type searchType, string title, IEnumerable<IInfoViewModel> items = null, string itemKey = null, Window owner = null, string toolTip = null, FolderInfo folder = null)
		{
			SearchViewModel view = ViewModelSource.Create<SearchViewModel>(() => new SearchViewModel());
			view.SearchType = searchType;
			view.Title = title;
			view.Folder = folder;
			// searchType is instantiated only to look up its icon, so it needs a public
			// parameterless constructor and must derive from BaseInfo, or this line throws.
			view.Icon = GlobalContext.GetImageForType((BaseInfo)Activator.CreateInstance(searchType));
			view.Items = items;
			view.UseSearch = items == null;
			view.ItemKey = itemKey;
			// True only for two or more items: null or one item gives false, three items give
			// true.
			view.HasMultipleTypes = items != null ? items.Count() >= 2 : false;
			view.NullText = Resources.No + " " + view.Title;
			view.Tooltip = toolTip;
			view.HasTooltip = toolTip != null;

			view.SearchView = new SearchView { Owner = owner == null ? GlobalContext.MainView : owner };
			view.SearchView.DataContext = view;
			view.SearchView.ShowDialog();

			return view;
		}

		protected override Task Initialize()
		{
			return Task.CompletedTask;
		}

		public void Ok()
		{
			IsSubmitting = true;

			// Nothing in this class sets IsSubmitting back to false, so after the first press the
			// empty-selection check keeps applying.
			if (HasErrors == false)
			{
				ButtonResult = PromptButtons.Ok;
				SearchView.Close();
			}
		}

		public void Cancel()
		{
			SearchView.Close();
		}

		private bool isSubmitting;

		public bool IsSubmitting
		{
			get { return isSubmitting; }
			set
			{
				isSubmitting = value;

				RaisePropertyChanged(() => IsSubmitting);
				// ItemKey is raised too, so its binding queries GetErrors again and the
				// empty-selection message shows once Ok has been pressed.
				RaisePropertyChanged(() => ItemKey);
			}
		}

		#region INotifyDataErrorInfo Support


		public IEnumerable GetErrors(string propertyName)
		{
			// A null name asks for object-level errors, which lets HasErrors reuse this same
			// ItemKey check.
			if (propertyName == null || propertyName == nameof(ItemKey))
			{
				if (IsSubmitting && string.IsNullOrEmpty(ItemKey))
				{
					return new[] { Resources.Please_select_an_item };
				}
			}

			return null;
		}

		public bool HasErrors => GetErrors(null) != null;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		private void RaiseErrorsChanged(string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}

		#endregion
	}
}
