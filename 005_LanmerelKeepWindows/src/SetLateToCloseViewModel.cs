/*
 * Backs a modal dialog for choosing a start and end time, which open at 12:00 and 13:00 today.
 * ShowDialog blocks until the window closes, and the caller then reads Start, End and
 * ButtonResult. Ok closes the window only when validation passes, and validation only rejects
 * spans longer than four hours, and only after a submit attempt.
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
    public class SetLateToCloseViewModel : PanelViewModel, INotifyDataErrorInfo {
        bool isSubmitting;
        SetLateToCloseView SetLateToCloseView { get; set; }
        public PromptButtons ButtonResult { get; set; }
        public virtual DateTime Start { get; set; } = DateTime.Today.AddHours(12);
        public virtual DateTime End { get; set; } = DateTime.Today.AddHours(13);
        public static SetLateToCloseViewModel ShowDialog() {
            var result = ViewModelSource.Create(() => new SetLateToCloseViewModel());
            result.SetLateToCloseView = new SetLateToCloseView { Owner = GlobalContext.MainView };
            result.SetLateToCloseView.DataContext = result;
            result.SetLateToCloseView.ShowDialog();
            return result;
        }

        protected override Task Initialize() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The new modifier hides the base class's Ok, so a call through a PanelViewModel reference
        /// reaches the base version, not this one. If HasErrors is true, the window stays open.
        /// </summary>
        public new void Ok() {
            IsSubmitting = true;
            if (!HasErrors) {
                ButtonResult = PromptButtons.Ok;
                SetLateToCloseView.Close();
            }            
        }

        public new void Cancel() {
            ButtonResult = PromptButtons.Cancel;
            SetLateToCloseView.Close();
        }

        /// <summary>
        /// Raising End as well makes bindings on End re-read it, so the duration error can show as
        /// soon as Ok is pressed.
        /// </summary>
        public bool IsSubmitting {
            get { return isSubmitting; }
            set {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => End);
            }
        }

        /// <summary>
        /// The span is End minus Start in minutes, and only values above 240 fail. For example,
        /// 12:00 to 17:00 is 300 and fails, while 12:00 to 16:00 is exactly 240 and passes.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName) {
            
            if (propertyName == null || propertyName == "End") {
                if (IsSubmitting) {
                    if (End.Subtract(Start).TotalMinutes > 240) // greater then 4 hours
                        return new[] { Properties.Resources.End_time_cannot_be_greater_than_4_hours };
                }                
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
