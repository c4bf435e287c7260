/*
 * Edits the display name and subject line template of an email message template in a modal dialog
 * that carries a mail icon. ShowDialog fills in the fields, blocks until the view closes, and
 * returns the view model so the caller can read the edited values and ButtonResult. Ok turns on
 * validation and closes the dialog only when the display name is non-empty. The subject line
 * template is never validated.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public class EmailMessageTemplateDialogViewModel : ViewModel, INotifyDataErrorInfo
	{
		EmailMessageTemplateDialogView EmailMessageTemplateDialogView { get; set; }

		public virtual string Title { get; set; }
		public virtual string DisplayName { get; set; }
		public virtual string SubjectLineTemplate { get; set; }
		/// <summary>
		/// Has no initializer, so until Ok succeeds it holds the default value of PromptButtons.
		/// </summary>
		public PromptButtons ButtonResult { get; set; }

		public static EmailMessageTemplateDialogViewModel ShowDialog(string title, string displayName, string subjectLineTemplate)
		{
			var vm = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new EmailMessageTemplateDialogViewModel());
			vm.Title = title;
			vm.DisplayName = displayName;
			vm.SubjectLineTemplate = subjectLineTemplate;
			vm.EmailMessageTemplateDialogView = new EmailMessageTemplateDialogView() { Owner = GlobalContext.MainView, Title = title };
			vm.EmailMessageTemplateDialogView.Icon = DXImageHelper.GetImageSource("/Images/Mail/Mail_16x16.png");
			vm.EmailMessageTemplateDialogView.DataContext = vm;
			vm.EmailMessageTemplateDialogView.ShowDialog();
			return vm;
		}

		public void Ok()
		{
			IsSubmitting = true;
			if (!HasErrors)
			{
				ButtonResult = PromptButtons.Ok;
				this.EmailMessageTemplateDialogView.Close();
			}
		}

		#region Validation
		/// <summary>
		/// Setting it re-raises DisplayName so that its binding refreshes with validation now
		/// active.
		/// </summary>
		public Boolean IsSubmitting
		{
			get { return _isSubmitting; }
			set
			{
				_isSubmitting = value;
				this.RaisePropertyChanged(() => IsSubmitting);
				this.RaisePropertyChanged(() => DisplayName);
			}
		}
		private Boolean _isSubmitting = false;

		public IEnumerable GetErrors(string propertyName)
		{
			if (propertyName == null || propertyName == "DisplayName")
			{
				// An empty or null name fails only once IsSubmitting is true; whitespace passes.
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
