/*
 * Prompts for a new passcode in a modal window and reports the user's choice through ButtonResult.
 * Validation through INotifyDataErrorInfo stays inactive until Ok sets IsSubmitting. After that,
 * the window closes only if GetErrors finds no problem, while Cancel closes it without validating.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Emit;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class UpdateAllPasscodesViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        private bool isSubmitting;
        private UpdateAllPasscodesView UpdateAllPasscodesView { get; set; }

        public virtual string PassCode { get; set; }
        public virtual bool ShowPassword { get; set; }

        /// <summary>
        /// Starts as Cancel, so a window closed by any route other than Ok reads as cancelled.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static UpdateAllPasscodesViewModel ShowDialog()
        {
            var viewModel = ViewModelSource.Create<UpdateAllPasscodesViewModel>(() => new UpdateAllPasscodesViewModel
            {
                UpdateAllPasscodesView = new UpdateAllPasscodesView()
                {
                    Owner = GlobalContext.MainView
                }
            });
            viewModel.UpdateAllPasscodesView.DataContext = viewModel;
            viewModel.UpdateAllPasscodesView.ShowDialog();

            return viewModel;
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public void ToggleShowPassword()
        {
            // ShowPassword is virtual, so the POCO proxy notifies bindings of each toggle.
            ShowPassword = !ShowPassword;
        }
        public void Ok()
        {
            // Turning on IsSubmitting also notifies for PassCode, so validation errors can appear
            // only after the first Ok.
            IsSubmitting = true;
            if (!HasErrors)
            {
                ButtonResult = PromptButtons.Ok;
                UpdateAllPasscodesView.Close();
            }
        }
        public void Cancel()
        {
            ButtonResult = PromptButtons.Cancel;
            UpdateAllPasscodesView.Close();
        }

        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }

            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => PassCode);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(PassCode))
            {
                // The checks run in order and the first failure wins. For example, "" gives the
                // empty message, "12a" fails parsing, "12" parses but has two characters,
                // "1234567" has seven, and "0123" passes with four.
                if (IsSubmitting && string.IsNullOrEmpty(PassCode)) return new[] { Properties.Resources.Please_enter_a_passcode };
                if (IsSubmitting && !int.TryParse(PassCode, out int i)) return new[] { Properties.Resources.Passcode_must_be_numeric };
                if (IsSubmitting && (PassCode.Count() < 3 || PassCode.Count() > 6)) return new[] { Properties.Resources.Passcode_must_be_between_3_to_6_digits };
            }
            return null;
        }
        /// <summary>
        /// True exactly when GetErrors(null) returns a message.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return GetErrors(null) != null;
            }
        }


        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
