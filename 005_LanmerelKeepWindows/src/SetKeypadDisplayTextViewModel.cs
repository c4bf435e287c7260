/*
 * Backs a modal dialog that asks for display text for a keypad. The caller gets the view model
 * back after the window closes and reads DisplayText and ButtonResult. Ok refuses to close while
 * the text is empty. That check only reports an error once a submit has been attempted, so the
 * empty field is not flagged when the dialog first opens.
 */
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows {
    public class SetKeypadDisplayTextViewModel : PanelViewModel, INotifyDataErrorInfo {
        bool isSubmitting;
        SetKeypadDisplayTextView SetKeypadDisplayTextView { get; set; }

        public virtual string DisplayText { get; set; }
        /// <summary>
        /// Stays Cancel unless Ok passes validation, so closing from the title bar counts as
        /// cancelled.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;
        public static SetKeypadDisplayTextViewModel ShowDialog() {
            var result = ViewModelSource.Create(() => new SetKeypadDisplayTextViewModel());
            result.SetKeypadDisplayTextView = new SetKeypadDisplayTextView { Owner = GlobalContext.MainView };
            result.SetKeypadDisplayTextView.DataContext = result;
            result.SetKeypadDisplayTextView.ShowDialog();
            return result;
        }

        protected override Task Initialize() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// IsSubmitting must be set before HasErrors is read, because GetErrors reports nothing
        /// until then. With empty text, the window stays open.
        /// </summary>
        public void Ok() {
            IsSubmitting = true;
            if (!HasErrors) {
                ButtonResult = PromptButtons.Ok;
                SetKeypadDisplayTextView.Close();
            }
        }

        public void Cancel() {
            ButtonResult = PromptButtons.Cancel;
            SetKeypadDisplayTextView.Close();
        }

        public bool IsSubmitting {
            get { return isSubmitting; }
            set {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
            }
        }

        /// <summary>
        /// Only DisplayText is checked, both for a null whole-object query and for its own name.
        /// For example, a submit with "" returns one message, while "A" returns null.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName) {

            if (propertyName == null || propertyName == "DisplayText") {
                if (IsSubmitting && string.IsNullOrEmpty(DisplayText))
                    return new[] { Properties.Resources.Please_enter_a_display_text };
            }

            return null;
        }

        public bool HasErrors { get { return GetErrors(null) != null; } }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName) {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
