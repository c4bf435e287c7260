/*
 * Backs the mobile-credential dialog for one person. ShowDialog fills in the caption, the person
 * and a default activation and expiry range, then blocks on the modal window and returns an
 * already-completed task. IssueMobileCredential switches on validation, and only when expiry is
 * not before activation does it send the invitation with both times in UTC, report success or the
 * error, and close the window. GetErrors stays silent until IsSubmitting is set.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class IssueCredentialViewModel : ViewModel, INotifyDataErrorInfo
    {
        public IssueCredentialView IssueCredentialView { get; set; }
        public string Caption { get; set; }

        public DateTime ActiveOn { get; set; }
        public DateTime ExpiresOn { get; set; }
        public PersonInfo Person { get; set; }

        private bool isSubmitting;

        public static Task<IssueCredentialViewModel> ShowDialog(FolderInfo folder, PersonInfo person, BadgeTypeInfo badge = null)
        {
            var viewmodel = ViewModelSource.Create(() => new IssueCredentialViewModel());
            viewmodel.IssueCredentialView = new IssueCredentialView() { Owner = GlobalContext.MainView, DataContext = viewmodel };
            viewmodel.Caption = Resources.Issue_Mobile_Credential + " for " + person.CommonName;
            viewmodel.Person = person;
            viewmodel.ActiveOn = DateTime.Today;
            viewmodel.ExpiresOn = viewmodel.SetDefaultTime(badge);
            viewmodel.IssueCredentialView.ShowDialog();
            return Task.FromResult(viewmodel);
        }

        public async Task IssueMobileCredential()
        {
            IsSubmitting = true;

            if (!HasErrors)
            {
                try
                {
                    // The picker values are local times, so both are converted to UTC for the
                    // request.
                    await GlobalContext.Client.SendInvitation(Person, ActiveOn.ToUniversalTime(), ExpiresOn.ToUniversalTime());
                    DevExpress.Xpf.Core.DXMessageBox.Show(Resources.Invitation_Sent_to + " " + Person.CommonName + ". " + Resources.Please_confirm_that_the_email,
                        Resources.Invitation_Sent);
                }
                catch (Exception exception)
                {
                    // The error is shown, but the window still closes below, so the user cannot
                    // retry from this dialog.
                    GlobalContext.DisplayError("IssueCredentialViewModel", "IssueCredentialViewModel", exception);
                }

                IssueCredentialView.Close();
            }
        }

        /// <summary>
        /// Picks the default expiry and also stores it in ExpiresOn. A sliding span wins over an
        /// absolute date; with neither, or with no badge, expiry is one year from now. A 30-day
        /// span gives today's midnight plus 30 days. A span that would pass DateTime.MaxValue
        /// throws ArgumentOutOfRangeException and is clamped to MaxValue.
        /// </summary>
        public DateTime SetDefaultTime(BadgeTypeInfo badge)
        {
            if (badge?.SlidingExpirySpan != null)
            {
                try
                {
                    return ExpiresOn = DateTime.Today.Add(badge.SlidingExpirySpan.Value).ToLocalTime();
                }
                catch (ArgumentOutOfRangeException)
                {
                    return ExpiresOn = DateTime.MaxValue;
                }
            } else if (badge?.AbsoluteExpiryDate != null)
            {
                return ExpiresOn = badge.AbsoluteExpiryDate.Value.ToLocalTime();
            }

            return ExpiresOn = DateTime.Now.AddYears(1);
        }

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged<bool>(() => IsSubmitting);
                // Both dates are re-raised so their bound editors call GetErrors again.
                RaisePropertyChanged<DateTime>(() => ActiveOn);
                RaisePropertyChanged<DateTime>(() => ExpiresOn);
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "ExpiresOn")
            {
                // For example, activation today with expiry yesterday fails, while equal dates
                // pass.
                if (IsSubmitting && ExpiresOn < ActiveOn)
                    return new[] { Resources.The_card_expiration_cannot_occur_before_the_activation };
            }

            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors => (GetErrors(null) != null);
    }
}
