/*
 * Shows a modal dialog that creates an LDAP agent in GlobalContext.CurrentFolder and links it to a
 * chosen user. ShowDialog loads the folder's users and keeps only those without an "LdapAgent"
 * link and not named "Administrator". It then binds a new view and blocks. Ok sets IsSubmitting,
 * which lets GetErrors start reporting empty fields. When nothing is missing, Ok creates the
 * agent, links it to User, and closes; an exception is shown in a message box and the dialog stays
 * open.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class AddLDAPAgentViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        public virtual string DisplayName { get; set; }
        public virtual UserInfo User { get; set; }
        private AddLDAPAgentView AddLDAPAgentView { get; set;}
        public virtual ObservableCollection<UserInfo> Users { get; set; } = new ObservableCollection<UserInfo>();
        public PromptButtons ButtonResult { get; set; }
        /// <summary>
        /// GetErrors(null) checks both fields and returns null only when neither is reported, so
        /// HasErrors is false until a submit finds a missing value.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;
        private bool isSubmitting;
        public bool IsSubmitting
        {
            get
            {
                return this.isSubmitting;
            }
            set
            {
                this.isSubmitting = value;
                this.RaisePropertyChanged(() => IsSubmitting);
                // Validation in GetErrors depends on IsSubmitting, so these notifications make
                // bindings to DisplayName and User refresh after the flag changes.
                this.RaisePropertyChanged(() => DisplayName);
                this.RaisePropertyChanged(() => User);
            }
        }

        #region INotifyDataErrorInfo
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion

        #region "小试牛刀"

        public static async Task ShowDialog()
        {
            //ViewModelSource.Create创建自动实现的POCO视图模型代理
            var vm = ViewModelSource.Create<AddLDAPAgentViewModel>();
            var userList = await GlobalContext.Client.GetUsersAsync(GlobalContext.CurrentFolder);
            // SingleOrDefault expects at most one "LdapAgent" link per user; users with no such
            // link yield null and are kept.
            vm.Users = new ObservableCollection<UserInfo>(userList.Where(x=>x.ObjectLinks.SingleOrDefault(y => y.Relation == "LdapAgent") == null && x.CommonName != "Administrator"));
            vm.AddLDAPAgentView = new AddLDAPAgentView();
            vm.AddLDAPAgentView.DataContext = vm;
            vm.AddLDAPAgentView.ShowDialog();
        }
        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public async Task Ok()
        {
            // IsSubmitting is never set back to false here, so after the first attempt empty
            // fields keep being reported.
            this.IsSubmitting = true;
            this.ButtonResult = PromptButtons.Ok;
            if (!this.HasErrors)
            {
                try
                {
                    var agentItem = await GlobalContext.Client.AddLdapAgentAsync(GlobalContext.CurrentFolder, new LdapAgentInfo() { CommonName = this.DisplayName });
                    // The agent is created before it is linked; an exception from either call
                    // skips Close and goes to the message box.
                    await GlobalContext.Client.AssignConnectedObjectAsync(this.User, agentItem, "LdapAgent", true);
                    this.AddLDAPAgentView.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }
        }
        public void Cancel()
        {
            this.ButtonResult = PromptButtons.Cancel;
            this.AddLDAPAgentView.Close();
        }
        public IEnumerable GetErrors(string propertyName)
        {
            // Returns at most one message. With propertyName null and both fields empty, only the
            // display-name message comes back because it is checked first.
            if (propertyName == null || propertyName == nameof(this.DisplayName))
            {
                if ((string.IsNullOrEmpty(this.DisplayName)) && IsSubmitting)
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }
            if (propertyName == null || propertyName == nameof(this.User))
            {
                if ((this.User == null) && IsSubmitting)
                {
                    return new[] { Properties.Resources.Please_enter_a_user_name };
                }
            }
            // Null means no error for the requested property, which HasErrors relies on.
            return null;
        }

        private void RaiseErrorsChanged(string propertyName)
        {
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion


    }
}
