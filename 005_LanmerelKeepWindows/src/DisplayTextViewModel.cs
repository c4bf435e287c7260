/*
 * Prompts for a display name in a modal dialog and reports whether it was confirmed. ShowDialog
 * fills in the title and the starting name, blocks until the view closes, and then returns the
 * view model. Ok turns on validation, so an empty name keeps the dialog open and shows an error
 * instead of closing it.
 */
using DevExpress.Mvvm.DataAnnotations;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public class DisplayTextViewModel : ViewModel, INotifyDataErrorInfo
	{
		DisplayTextView DisplayTextView { get; set; }

		public virtual string Title { get; set; }
		public virtual string DisplayName { get; set; }
		/// <summary>
		/// Starts as Cancel, so closing the window any way other than a valid Ok reads as
		/// cancelled.
		/// </summary>
		public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

		public static DisplayTextViewModel ShowDialog(string title, string displayName)
		{
			var vm = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new DisplayTextViewModel());
			vm.Title = title;
			vm.DisplayName = displayName;
			vm.DisplayTextView = new DisplayTextView() { Owner = GlobalContext.MainView, Title = title };
			vm.DisplayTextView.DataContext = vm;
			vm.DisplayTextView.ShowDialog();
			return vm;
		}

		public void Ok()
		{
			IsSubmitting = true;
			if (!HasErrors)
			{
				ButtonResult = PromptButtons.Ok;
				this.DisplayTextView.Close();
			}
		}

		#region Validation
		public Boolean IsSubmitting
		{
			get { return _isSubmitting; }
			set
			{
				_isSubmitting = value;
				this.RaisePropertyChanged(() => IsSubmitting);
				// Re-raising DisplayName lets its binding refresh once validation is active.
				this.RaisePropertyChanged(() => DisplayName);
			}
		}
		private Boolean _isSubmitting = false;

		public IEnumerable GetErrors(string propertyName)
		{
			if (propertyName == null || propertyName == "DisplayName")
			{
				// Fails only after an Ok attempt, and only for a null or empty name; whitespace
				// passes.
				if (IsSubmitting && String.IsNullOrEmpty(DisplayName))
					return new List<string>() { Resources.Please_enter_a_display_name };
			}
			return null;
		}

		public bool HasErrors { get { return GetErrors(null) != null; } }
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		void RaiseErrorsChanged(string propertyName)
		{
			if (ErrorsChanged != null)
				ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
		}
		#endregion
	}
}
