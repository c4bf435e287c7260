/*
 * Edits one user account tied to a person record. It loads the account, the account's group
 * memberships and the folder's groups through the shared client, validates input, and writes
 * everything back in Saving. Create must be used to build it, because it sets Folder and
 * PersonViewModel before LoadData reads them. Most flags and the password policy live on the
 * underlying UserInfo item, and the policy's individual settings are exposed as pass-through
 * properties that raise their own change notices. Group membership edits pile up as change
 * trackers and are replayed against the server only once the account exists. Validation errors
 * appear through INotifyDataErrorInfo, and only while IsSubmitting is on.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class UserViewModel : DocumentViewModel<UserInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting, whose setter limits when it may be switched on.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Password and ConfirmPassword are held only on the view model, not on the item. Saving
        /// sends Password through ChangePasswordAsync and then clears both.
        /// </summary>
        public virtual string Password { get; set; }

        public virtual string ConfirmPassword { get; set; }

        public bool CannotChangePassword
        {
            get { return GetItemProperty(() => CannotChangePassword); }
            set { SetItemProperty(() => CannotChangePassword, value); }
        }

        public bool IsDisabled
        {
            get { return GetItemProperty(() => IsDisabled); }
            set { SetItemProperty(() => IsDisabled, value); }
        }

        public bool IsLockedOut
        {
            get { return GetItemProperty(() => IsLockedOut); }
            set { SetItemProperty(() => IsLockedOut, value); }
        }

        public bool MustChangePassword
        {
            get { return GetItemProperty(() => MustChangePassword); }
            set { SetItemProperty(() => MustChangePassword, value); }
        }

        public string Username
        {
            get { return GetItemProperty(() => Username); }
            set
            {
                // Also copies the name into CommonName, which OnPropertyChanged mirrors into
                // Caption, so the document title follows the user name.
                SetItemProperty(() => Username, value);
                CommonName = value;
            }
        }

        /// <summary>
        /// Kept on the view model rather than the item. It only affects Saving, where it decides
        /// the last ChangePasswordAsync argument and clears TwoFactorEnabled.
        /// </summary>
        public bool ResetTFA
        {
            get { return GetProperty(() => ResetTFA); }
            set { SetProperty(() => ResetTFA, value); }
        }

        public bool TwoFactorEnabled
        {
            get { return GetItemProperty(() => TwoFactorEnabled); }
            set { SetItemProperty(() => TwoFactorEnabled, value); }
        }

        /// <summary>
        /// Turning this on keeps any existing policy or creates an empty one. Turning it off drops
        /// the policy from the item, so Saving falls back to the policy of the folder's instance.
        /// </summary>
        public virtual bool HasPasswordPolicy
        {
            get { return GetProperty(() => HasPasswordPolicy); }
            set
            {
                SetProperty(() => HasPasswordPolicy, value);
                PasswordPolicy = value ? PasswordPolicy ?? new PasswordPolicy() : null;
            }
        }

        /// <summary>
        /// Setting the policy also raises change notices for each derived setting below, because
        /// their getters read through it and would otherwise show stale values.
        /// </summary>
        public virtual PasswordPolicy PasswordPolicy
        {
            get { return GetItemProperty(() => PasswordPolicy); }
            set
            {
                SetItemProperty(() => PasswordPolicy, value);
                RaisePropertyChanged(() => PasswordPolicy);
                RaisePropertyChanged(() => ForcePasswordChangeSpan);
                RaisePropertyChanged(() => PasswordHistoryTimeToKeep);
                RaisePropertyChanged(() => LockoutDuration);
                RaisePropertyChanged(() => MinimumPasswordLength);
                RaisePropertyChanged(() => PasswordComplexity);
                RaisePropertyChanged(() => MaximumFailedAttempts);
            }
        }

        /// <summary>
        /// These getters fall back to None, zero or null while no policy exists. The setters write
        /// straight into PasswordPolicy, so they expect HasPasswordPolicy to have created one
        /// first.
        /// </summary>
        public virtual PasswordComplexity PasswordComplexity
        {
            get { return PasswordPolicy?.PasswordComplexity ?? PasswordComplexity.None; }
            set
            {
                PasswordPolicy.PasswordComplexity = value;
                RaisePropertyChanged(() => PasswordComplexity);
            }
        }

        public virtual int MinimumPasswordLength
        {
            get { return PasswordPolicy?.MinimumPasswordLength ?? 0; }
            set
            {
                PasswordPolicy.MinimumPasswordLength = value;
                RaisePropertyChanged(() => MinimumPasswordLength);
            }
        }

        public virtual int MaximumFailedAttempts
        {
            get { return PasswordPolicy?.MaximumFailedAttempts ?? 0; }
            set
            {
                PasswordPolicy.MaximumFailedAttempts = value;
                RaisePropertyChanged(() => MaximumFailedAttempts);
            }
        }

        public virtual TimeSpan? ForcePasswordChangeSpan
        {
            get { return PasswordPolicy?.ForcePasswordChangeSpan; }
            set
            {
                PasswordPolicy.ForcePasswordChangeSpan = value;
                RaisePropertyChanged(() => ForcePasswordChangeSpan);
            }
        }

        public virtual TimeSpan? LockoutDuration
        {
            get { return PasswordPolicy?.LockoutDuration; }
            set
            {
                PasswordPolicy.LockoutDuration = value;
                RaisePropertyChanged(() => LockoutDuration);
            }
        }

        public virtual TimeSpan PasswordHistoryTimeToKeep
        {
            get { return PasswordPolicy?.PasswordHistoryTimeToKeep ?? TimeSpan.Zero; }
            set
            {
                PasswordPolicy.PasswordHistoryTimeToKeep = value;
                RaisePropertyChanged(() => PasswordHistoryTimeToKeep);
            }
        }

        public PersonViewModel PersonViewModel { get; set; }

        /// <summary>
        /// Compares the item's key with the signed-in user's key. LoadData raises the change notice
        /// for this once the real item is loaded.
        /// </summary>
        public bool IsCurrentUser => Item.Key == GlobalContext.CurrentUser.Key;

        /// <summary>
        /// True once the account has a server key; a fresh UserInfo has none.
        /// </summary>
        public bool IsUserAdded => Item.Key != null;

        /// <summary>
        /// Set by DeleteAccount to the account being removed. Saving deletes it on the server and
        /// then clears it.
        /// </summary>
        public UserInfo PreviousUser { get; set; }

        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        public virtual ObservableCollection<AssociationViewModel> Groups { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedGroups { get; set; } = new ObservableCollection<AssociationViewModel>();

        /// <summary>
        /// The base receives null, and Folder and PersonViewModel stay unset until Create fills
        /// them in.
        /// </summary>
        protected UserViewModel() : base(null)
        {
            // Reloads the selectable groups when groups in this folder change. When a refresh
            // message carries both an item key and a new name, it also renames the matching
            // assigned groups.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GroupInfo))
                    await LoadGroups();

                if (x.ItemKey != null && x.CommonName != null)
                    foreach (var association in AssignedGroups.Where(y => y.Key == x.ItemKey))
                        association.CommonName = x.CommonName;
            });
        }

        /// <summary>
        /// Builds the instance through ViewModelSource so its virtual properties get change
        /// notification, then awaits LoadData. The returned instance therefore already holds its
        /// account and groups.
        /// </summary>
        public static async Task<UserViewModel> Create(FolderInfo folder, PersonViewModel personViewModel)
        {
            var user = ViewModelSource.Create<UserViewModel>();
            user.Folder = folder;
            user.PersonViewModel = personViewModel;

            await user.LoadData();
            return user;
        }

        private async Task LoadData()
        {
            // A person without a key has no account to fetch, so the new account starts with
            // MustChangePassword set.
            if(PersonViewModel.Key != null)
            {
                try
                {
                    // A FailedOutcomeException from this call is swallowed and Item is left as it
                    // was, so the groups are still loaded below.
                    Item = await GlobalContext.Client.GetUserByPersonAsync(PersonViewModel.Item);
                    RaisePropertyChanged(() => IsCurrentUser);
                    // Syncs the checkbox with the loaded item. Because the setter keeps an
                    // existing policy, this does not replace the loaded one.
                    HasPasswordPolicy = PasswordPolicy != null;
                    PreviousTags = Item.Tags;
                }
                catch (FailedOutcomeException) { }
            }
            else
                MustChangePassword = true;

            await LoadAssignedGroups();
            await LoadGroups();
            // The handler is added only after LoadAssignedGroups, because that call swaps in a new
            // collection.
            AddCollectionChangedEventHandler(AssignedGroups);
            // Cleared after all the assignments above, which go through change-notifying setters.
            IsDirty = false;
            IsInitialized = true;
        }

        /// <summary>
        /// Does nothing; loading happens in LoadData, which Create calls.
        /// </summary>
        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public async Task LoadAssignedGroups()
        {
            // An unsaved account has no key and so no memberships to fetch, and AssignedGroups
            // keeps its current contents.
            if (Item.Key != null)
            {
                try
                {
                    var groups = await GlobalContext.Client.GetGroupsForUser(Item);
                    // Replaces the whole collection, sorted by common name.
                    AssignedGroups = new ObservableCollection<AssociationViewModel>(groups.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                }
                catch (FailedOutcomeException) { }
            }
        }

        public async Task LoadGroups()
        {
            if (Folder != null)
            {
                try
                {
                    var groups = new List<GroupInfo>();
                    // Enterprise instances are searched page by page, 1000 results at a time. For
                    // example, 2500 results take three calls: pages 0 and 1 are full, and page 2
                    // returns 500, which ends the loop. A page that contains no groups at all also
                    // stops the loop.
                    if (GlobalContext.IsEnterpriseInstance(Folder))
                    {
                        var page = 0;
                        IEnumerable<BaseInfo> objects;
                        do
                        {
                            objects = (await GlobalContext.Client.SearchAsync(Folder, "type:Group", page++, 1000, true, true)).ToList();
                            if (!objects.OfType<GroupInfo>().Any())
                                break;
                            // Only groups with a folder key are kept, here and in the other
                            // branch.
                            groups.AddRange(objects.OfType<GroupInfo>().Where(x => x.InFolderKey != null).ToList());

                        } while (objects.Count() >= 1000);
                    }
                    else
                    {
                        var g = await GlobalContext.Client.GetGroupsAsync(Folder);
                        groups = g.Where(x => x.InFolderKey != null).ToList();
                    }

                    // Replaced wholesale, like AssignedGroups. If a call fails, the previous list
                    // stays.
                    Groups = new ObservableCollection<AssociationViewModel>(groups.Select(x => new AssociationViewModel(x, true)));
                }
                catch (FailedOutcomeException) { }
            }
        }

        /// <summary>
        /// Returns true without checking the text when there is no policy, when an existing account
        /// has a blank password (meaning keep the current one), or when nothing was edited.
        /// Otherwise the password must reach the minimum length and contain each required character
        /// class. With a minimum of 8 and Lower plus Numbers, abc12345 passes and ABC12345 fails.
        /// The special-character test accepts anything that is not a digit or an ASCII letter,
        /// including a space.
        /// </summary>
        public bool IsPasswordValid(PasswordPolicy passwordPolicy)
        {
            return passwordPolicy == null ||
                !string.IsNullOrEmpty(Href) && string.IsNullOrWhiteSpace(Password) ||
                !IsDirty ||
                (passwordPolicy?.MinimumPasswordLength ?? 0) <= (Password?.Length ?? 0) &&
               (passwordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.Lower) == true ? !string.IsNullOrEmpty(Password) && Regex.IsMatch(Password, @"[a-z]") : true) &&
               (passwordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.UpperCase) == true ? !string.IsNullOrEmpty(Password) && Regex.IsMatch(Password, @"[A-Z]") : true) &&
               (passwordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.SpecialCharacters) == true ? !string.IsNullOrEmpty(Password) && Regex.IsMatch(Password, @"[^\da-zA-Z]") : true) &&
               (passwordPolicy?.PasswordComplexity.HasFlag(PasswordComplexity.Numbers) == true ? !string.IsNullOrEmpty(Password) && Regex.IsMatch(Password, @"[\d]") : true);
        }

        public void DeleteAccount()
        {
            // Nothing is deleted here. The old item is kept in PreviousUser and a blank UserInfo
            // takes its place, so the removal itself waits for Saving.
            PreviousUser = Item;
            Item = new UserInfo();
            Password = null;
            ConfirmPassword = null;
            AssignedGroups.Clear();
            // Dropping the pending trackers stops Saving from replaying group changes for the
            // removed account.
            ChangeTrackers.Clear();

            RefreshAssociationsCommand?.Execute(null);
            IsDirty = false;
            // Makes the person view refresh its caption, as CollectionChanged does.
            PersonViewModel.RaisePropertyChanged(x => x.Caption);
        }

        public void UserSettings()
        {
            // Opens the settings document for the current folder, not this view model's Folder.
            // The view model is built by the factory passed in the request, not here.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = nameof(UserSettingsViewModel), ViewModelFactory = async () => await UserSettingsViewModel.Create(GlobalContext.CurrentFolder) });
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the document caption equal to CommonName, which the Username setter updates.
            if (e.PropertyName == nameof(CommonName))
                Caption = CommonName;

            // Changes to the two group lists and to the command are not passed to the base
            // handler, so replacing them does not go through the processing other properties get.
            if(e.PropertyName != nameof(Groups) &&
               e.PropertyName != nameof(AssignedGroups) &&
               e.PropertyName != nameof(RefreshAssociationsCommand))
                base.OnPropertyChanged(sender, e);
        }

        protected override void CollectionChanged(object sender, EventArgs e)
        {
            // Name changes on an entry, such as those pushed by the constructor's messenger
            // handler, are kept from the base, and every other change is forwarded. The person's
            // caption is refreshed in either case.
            if (!(e is PropertyChangedEventArgs argument) || argument.PropertyName != nameof(CommonName))
                base.CollectionChanged(sender, e);

            PersonViewModel.RaisePropertyChanged(x => x.Caption);
        }

        public override async Task Saving()
        {
            try
            {
                // The account's own policy comes first. Without one, the folder instance's policy
                // applies, and if that is null too, IsPasswordValid accepts any password.
                var passwordPolicy = HasPasswordPolicy ? PasswordPolicy : (await GlobalContext.GetInstanceForFolder(Folder))?.PasswordPolicy;
                // A pending deletion from DeleteAccount takes priority. The old account is
                // deleted, listeners are told to refresh users, and nothing else is saved.
                if (PreviousUser != null)
                {
                    await GlobalContext.Client.DeleteUserAsync(PreviousUser);
                    PreviousUser = null;
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(UserInfo) });
                    return;
                }

                if (IsPasswordValid(passwordPolicy))
                {
                    // A policy allowing zero failed attempts needs explicit confirmation, and
                    // Cancel aborts the whole save. Only the account's own policy is checked here,
                    // not the folder fallback.
                    if (PasswordPolicy?.MaximumFailedAttempts == 0)
                        if (DXMessageBox.Show(Resources.You_are_about_to_save_a_password_policy_with_an_allowed_failed_login_of_zero_do_you_wish_to_proceed, Resources.Password_Policy, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                            return;

                    if (IsDirty)
                    {
                        // No Href means the account was never saved. It is created, given the
                        // person's tags, linked to the person and then given its password, in that
                        // order, since each later call uses the Item returned by AddUserAsync.
                        if (string.IsNullOrEmpty(Href))
                        {
                            Item = await GlobalContext.Client.AddUserAsync(Folder, Item);
                            Tags = PersonViewModel.Tags;
                            SetProperty(() => IsTagsDirty, true);
                            await UpdateTags();
                            await GlobalContext.Client.SetUserForPersonAsync(PersonViewModel.Item, Item);
                            await GlobalContext.Client.ChangePasswordAsync(Item, Password, true);
                        }
                        else
                        {
                            // For an existing account, a blank password keeps the current one.
                            // ResetTFA is passed negated as the last ChangePasswordAsync argument
                            // and also clears TwoFactorEnabled locally.
                            await GlobalContext.Client.UpdateUserAsync(Item);
                            if (!string.IsNullOrWhiteSpace(Password))
                                await GlobalContext.Client.ChangePasswordAsync(Item, Password, !ResetTFA);

                            if (ResetTFA)
                                TwoFactorEnabled = false;
                        }
                        // The passwords are cleared once sent, so a later save does not send them
                        // again.
                        IsSubmitting = false;
                        Password = null;
                        ConfirmPassword = null;
                    }

                    // Group changes are replayed only for accounts that exist on the server.
                    if (!string.IsNullOrEmpty(Href))
                    {
                        RefreshAssociationsCommand?.Execute(null);
                        // Iterates a copy because each tracker is removed as it is handled. If a
                        // call throws, the current tracker and those after it stay for the next
                        // save. Add joins the group, Update leaves the previous group and then
                        // joins the new one, and Delete leaves the group.
                        foreach (var previousItem in ChangeTrackers.ToList())
                        {
                            // An exact type match, so only AssociationViewModel trackers are
                            // replayed and any others are just removed.
                            if (previousItem.KeepObject.GetType() == typeof(AssociationViewModel))
                            {
                                var association = previousItem.KeepObject as AssociationViewModel;
                                if (association != null)
                                {
                                    if (association.Item is GroupInfo)
                                    {
                                        if (previousItem.ChangeType == ChangeType.Add)
                                            await GlobalContext.Client.AddUserToGroupAsync(Item, (GroupInfo)association.Item);
                                        else if (previousItem.ChangeType == ChangeType.Update)
                                        {
                                            await GlobalContext.Client.RemoveUserFromGroupAsync(Item, (GroupInfo)association.PreviousItem);
                                            await GlobalContext.Client.AddUserToGroupAsync(Item, (GroupInfo)association.Item);
                                        }
                                        else if (previousItem.ChangeType == ChangeType.Delete)
                                            await GlobalContext.Client.RemoveUserFromGroupAsync(Item, (GroupInfo)association.Item);
                                    }
                                    association.PreviousItem = null;
                                }
                            }

                            ChangeTrackers.Remove(previousItem);
                        }

                        SetProperty(() => IsTagsDirty, true);
                        await UpdateTags();
                        // Carries the key and the new name so other views, including the
                        // constructor handler of any UserViewModel, can rename the entry.
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(UserInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                        IsSubmitting = false;
                        ChangeTrackers.Clear();
                        IsDirty = false;
                        return;
                    }
                }
                else
                {
                    // Reached only when a policy applies, the account is dirty and the password
                    // fails that policy. IsSubmitting is switched off so the field errors stop
                    // showing.
                    DXMessageBox.Show(Resources.Please_enter_a_valid_password, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    IsSubmitting = false;
                }
            }
            catch (FailedOutcomeException exception)
            {
                // A JSON response whose Error field equals CannotInsertDuplicateUser gets a
                // specific message naming the user. Any other failure goes through the shared
                // exception handler, and IsSubmitting is left unchanged.
                if(exception != null && GlobalContext.IsValidJson(exception.ResponseString) && JsonConvert.DeserializeObject<ExpandoObject>(exception.ResponseString).Any(x => x.Key == "Error" && x.Value is string && (string)x.Value == "CannotInsertDuplicateUser"))
                    DXMessageBox.Show($"{Resources.Username} {Username} {Resources.already_exists}", Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                else
                    DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(UserViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get { return isSubmitting; } 
            set
            {
                // Submitting can only be switched on when there is something to save; switching
                // off is always allowed. ErrorsChanged makes the view re-query errors for those
                // fields without raising them as edits that would mark the account dirty.
                if (!value || IsDirty || ChangeTrackers.Any())
                {
                    isSubmitting = value;
                    RaiseErrorsChanged(nameof(Username));
                    RaiseErrorsChanged(nameof(Password));
                    RaiseErrorsChanged(nameof(ConfirmPassword));
                    RaisePropertyChanged(() => IsSubmitting);
                }
            }
        }

        #region INotifyDataErrorInfo
        /// <summary>
        /// A null name asks for errors on all fields. Only the first matching message is returned,
        /// in the order below, and null means none. Nothing is reported unless IsSubmitting is on.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if ((propertyName == null || propertyName == nameof(Username)) &&
                IsSubmitting && string.IsNullOrEmpty(Username))

                return new string[] { Resources.Please_enter_a_user_name };
            // Reached only with a non-empty Username, since an empty one returns above, so the
            // regex never sees null here.
            if ((propertyName == null || propertyName == nameof(Username)) &&
                IsSubmitting && !Regex.IsMatch(Username, @"^[a-zA-Z0-9._@\-\\]+$"))

                return new string[] { Resources.Username_can_only_include_alphanumeric_characters_periods_and_at_signs };
            // A password is required for a new account, or for an existing one once the
            // confirmation has been typed. The confirmation check below mirrors this.
            if ((propertyName == null || propertyName == nameof(Password)) &&
                IsSubmitting && IsDirty && string.IsNullOrEmpty(Password) && (string.IsNullOrEmpty(Href) || !string.IsNullOrEmpty(ConfirmPassword)))

                return new string[] { Resources.Please_enter_a_password };
            if ((propertyName == null || propertyName == nameof(ConfirmPassword)) &&
                IsSubmitting && IsDirty && string.IsNullOrEmpty(ConfirmPassword) && (string.IsNullOrEmpty(Href) || !string.IsNullOrEmpty(Password)))

                return new string[] { Resources.Please_confirm_your_password };
            // Two null fields compare equal, so an untouched pair raises no mismatch.
            if ((propertyName == null || propertyName == nameof(ConfirmPassword)) &&
                IsSubmitting && IsDirty && Password != ConfirmPassword)

                return new string[] { Resources.Password_doesnt_match_confirm_password };

            return null;
        }

        /// <summary>
        /// Reports errors on any field, evaluated afresh on each read.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Tells the view to re-query errors for one field. Callers pass names explicitly, and the
        /// CallerMemberName default applies only when the name is omitted.
        /// </summary>
        void RaiseErrorsChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
