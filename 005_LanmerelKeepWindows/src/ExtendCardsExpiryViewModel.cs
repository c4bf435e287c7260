/*
 * Shows a modal dialog for choosing a new expiry date that must fall after a given cutoff, and
 * returns the view model so the caller can read ButtonResult and NewExpiryDate. The date starts
 * one year past the cutoff. Validation goes through INotifyDataErrorInfo but stays silent until Ok
 * first sets IsSubmitting. From then on, GetErrors reports a bad date and Ok closes the window
 * only when no error remains.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public class ExtendCardsExpiryViewModel : ViewModel, INotifyDataErrorInfo
    {
        private bool isSubmitting;
        
        private ExtendCardsExpiryView ExtendCardsExpiryView { get; set; }

        private DateTime ExpiresBefore { get; set; }
        
        public virtual DateTime NewExpiryDate { get; set; }
        
        /// <summary>
        /// Stays Cancel unless Ok passes validation, so closing the window any other way reads as a
        /// cancel.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static ExtendCardsExpiryViewModel ShowDialog(DateTime expiresBefore)
        {
            var vm = ViewModelSource.Create(() => new ExtendCardsExpiryViewModel());
            vm.ExpiresBefore = expiresBefore;
            vm.NewExpiryDate = expiresBefore.AddYears(1); // Automatically sets +1yr date.

            // Create/show dialog allowing user to choose the new expiry date.
            vm.ExtendCardsExpiryView = new ExtendCardsExpiryView { 
                Owner = GlobalContext.MainView, 
                DataContext = vm
            };
            vm.ExtendCardsExpiryView.ShowDialog();

            return vm;
        }

        public void Ok()
        {
            // Set before checking HasErrors, because GetErrors reports nothing while IsSubmitting
            // is false.
            IsSubmitting = true;

            if (!HasErrors)
            {
                ButtonResult = PromptButtons.Ok;
                ExtendCardsExpiryView.Close();
            }
        }
        
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising NewExpiryDate again makes its binding query GetErrors, so the error
                // shows as soon as submitting starts rather than on the next edit.
                RaisePropertyChanged(() => NewExpiryDate);
            }
        }

        /// <summary>
        /// INotifyDataErrorInfo interface implementation to do validation.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (propertyName == null || propertyName == nameof(NewExpiryDate))
            {
                // The check includes equality: a date equal to ExpiresBefore fails, and one day
                // later passes.
                if (IsSubmitting && NewExpiryDate <= ExpiresBefore)
                {
                    return new[] { Resources.New_expiry_date_cannot_be_less_than_or_equal_to_expires_before };
                }
            }

            return null;
        }

        /// <summary>
        /// Validity depends only on whether GetErrors returns null, not on how many messages it
        /// holds.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

    }
}
