/*
 * Drives the invite-team-member dialog: ShowDialog blocks on the modal window, and Ok validates
 * the email, sends the invitation through the shared client and closes the window only on success.
 * Validation is deferred, because GetErrors reports nothing until IsSubmitting is set. Setting
 * IsSubmitting re-raises the EmailAddress notification so the bound field asks for its errors
 * again. Failed requests leave the window open and show a message box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using System.Text.RegularExpressions;
using System.Dynamic;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class InviteTeamMemberViewModel : ViewModel, INotifyDataErrorInfo
    {
        private InviteTeamMemberView InviteTeamMemberView { get; set; }
        private bool isSubmitting;

        public virtual EngageSiteInfo EngageSite { get; set; }
        public virtual string EmailAddress { get; set; }

        public static InviteTeamMemberViewModel ShowDialog(EngageSiteInfo engageSite)
        {
            InviteTeamMemberViewModel viewmodel = ViewModelSource.Create(() => new InviteTeamMemberViewModel());
            viewmodel.EngageSite = engageSite;
            viewmodel.InviteTeamMemberView = new InviteTeamMemberView() { Owner = GlobalContext.MainView };
            viewmodel.InviteTeamMemberView.DataContext = viewmodel;
            viewmodel.InviteTeamMemberView.ShowDialog();
            return viewmodel;
        }

        public async Task Ok()
        {
            try
            {
                // Submission mode has to be on first, or HasErrors would skip the address checks.
                // It stays on afterwards, so errors keep updating as the user edits.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    await GlobalContext.Client.InviteUserToEngageSiteAsync(EngageSite, EmailAddress);
                    InviteTeamMemberView.Close();
                }
            }
            catch (FlurlHttpException exception)
            {
                // Display a message for invalid request
                if (GlobalContext.IsValidJson(await exception.GetResponseStringAsync()) && JsonConvert.DeserializeObject<ExpandoObject>(await exception.GetResponseStringAsync()).Any(x => x.Key == "Error" && (x.Value as string) == "BadRequest"))
                    DXMessageBox.Show(Resources.Unable_to_invite_team_member_Invitation_has_already_been_sent_to_this_email_address, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    DXMessageBox.Show(GlobalContext.HandleException(exception, "InviteTeamMemberViewModel", "Ok"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception exception)
            {
                // Any other failure shows the text HandleException returns for it, tagged with
                // this class and method name.
                DXMessageBox.Show(GlobalContext.HandleException(exception, "InviteTeamMemberViewModel", "Ok"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Re-raising EmailAddress makes the bound field call GetErrors again, so it shows
                // or clears its message.
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        /// <summary>
        /// Returns at most one message, checking for an empty address first and the format second;
        /// null means no errors. A null property name asks for every property, which is how
        /// HasErrors calls it.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "EmailAddress")
            {
                if (IsSubmitting && String.IsNullOrEmpty(EmailAddress))
                    return new[] { Resources.Please_enter_an_email_address };
            }
            if (propertyName == null || propertyName == "EmailAddress")
            {
                if (IsSubmitting && Regex.IsMatch(EmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase) == false)
                    return new[] { Resources.Please_enter_a_valid_email_address };
            }

            return null;
        }

        /// <summary>
        /// Always false while IsSubmitting is false, so Ok sets it before checking.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
