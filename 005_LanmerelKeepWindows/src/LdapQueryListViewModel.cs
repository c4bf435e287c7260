/*
 * Shows the LDAP queries of one LDAP agent in a document, with the user assigned to that agent,
 * and saves, deletes or refreshes them through GlobalContext.Client. Create builds the view model,
 * Initialize calls LoadData, and LoadData fills Users, AssignedUserKey and the item list. Editing
 * CommonName or AssignedUserKey marks the document dirty, which enables saving. Saving turns on
 * validation through IsSubmitting, relinks the agent's user and updates the agent. RefreshRequired
 * messages for this folder reload the list, and the dirty state is carried across the reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class LdapQueryListViewModel: DocumentViewModel<LdapAgentInfo>, INotifyDataErrorInfo
    {
        private ReadOnlyObservableCollection<LdapQueryListItemViewModel> readonlyItems;

        public virtual ObservableCollection<UserInfo> Users { get; set; } = new ObservableCollection<UserInfo>();

        public IEnumerable<LdapQueryInfo> LdapQuerys;

        private bool isSubmitting;

        public ReadOnlyObservableCollection<LdapQueryListItemViewModel> Items
        {
            get
            {
                // Built on first read and then reused, this read-only view follows every change to
                // ItemsCollection, so reloads show up without replacing the collection.
                return readonlyItems ?? (readonlyItems = new ReadOnlyObservableCollection<LdapQueryListItemViewModel>(ItemsCollection));
            }
        }

        public override string Key { get; set; }

        public override string Caption
        {
            // With a folder set and an agent named Agent1, a stored caption of "LDAP Queries"
            // reads "LDAP Queries in Agent1".
            get { return GetProperty(() => Caption) + " " + (Folder != null ? "in" : string.Empty) + " " + Item?.CommonName; }
            set { SetProperty(() => Caption, value); }
        }

        protected readonly ObservableCollection<LdapQueryListItemViewModel> ItemsCollection = new ObservableCollection<LdapQueryListItemViewModel>();

        public virtual string AssignedUserKey { get; set; }

        /// <summary>
        /// Converts the agent's last ping to local time, or gives null when there is none; Item
        /// must be set before this is read.
        /// </summary>
        public virtual DateTime? LastPing => Item.LastPing?.ToLocalTime();

        public LdapQueryListViewModel()
            : base(null)
        {
            // Only refreshes for LdapQueryInfo in this document's folder are handled. Assigning
            // AssignedUserKey during the load can mark the document dirty, so the earlier dirty
            // flag and the user picked before the load are put back afterwards.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(LdapQueryInfo))
                {
                    var wasDirty = IsDirty;
                    var pendingUserKey = AssignedUserKey;
                    await LoadData();
                    if (wasDirty)
                        AssignedUserKey = pendingUserKey;
                    IsDirty = wasDirty;
                }
            });
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
                // Values assigned while loading count as edits, so the flag is cleared here to
                // start clean.
                IsDirty = false;
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "LdapQueryListViewModel", "Initialize"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        public static Task<LdapQueryListViewModel> Create(FolderInfo folder, LdapAgentInfo item)
        {
            var result = ViewModelSource.Create(() => new LdapQueryListViewModel
            {
                Item = item,
                Key = $"{nameof(LdapQueryListViewModel)}{folder.Key}{item.Key}",
                Folder = folder,
                CommonName = item.CommonName,
                Caption = Properties.Resources.LDAP_Queries,
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Actions/OpenHyperlink_16x16.png")
            });

            result.Folder = folder;
            return Task.FromResult(result);
        }

        private async Task LoadData()
        {
            try
            {
                LdapQuerys = await GlobalContext.Client.GetLdapQueriesForLdapAgentAsync(Item);
                // Keeps every user except Administrator who is either linked to this agent or has
                // no LdapAgent link yet. SingleOrDefault throws if a user has more than one
                // matching link, and that exception goes to the catch below.
                var users = (await GlobalContext.Client.GetUsersAsync(Folder))
                    .Where(x => x.CommonName != "Administrator")
                    .Where(x => 
                    x.ObjectLinks.SingleOrDefault(z => z.LinkedObjectKey == Item.Key) != null ||
                    x.ObjectLinks.SingleOrDefault(y => y.Relation == "LdapAgent") == null);
                Users = new ObservableCollection<UserInfo>(users);

                users = await GlobalContext.Client.GetReferencingObjectsAsync<UserInfo>(Item, "LdapAgent");
                // An agent with no referencing user gets a null key. More than one referencing
                // user throws.
                AssignedUserKey = users.SingleOrDefault()?.Key;
                ItemsCollection.Clear();
                ItemsCollection.AddRange(LdapQuerys.Select(x => new LdapQueryListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Errors during the first load are rethrown so Initialize can report them and
                // close. Later loads only log them.
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, "AccessLevelsListViewModel", "LoadData");
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Once the document is dirty, later changes leave the flag as it is.
            if (!IsDirty)
            {
                if (e.PropertyName == "CommonName" ||
                    e.PropertyName == "AssignedUserKey")
                    IsDirty = true;
            }
            base.OnPropertyChanged(sender, e);
        }

        /// <summary>
        /// Asking with a null property name checks both fields at once.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising change notices for the two validated fields makes bound editors ask for
                // their errors again once submitting starts.
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => AssignedUserKey);
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            // Errors appear only while IsSubmitting is true. With a null name, the display-name
            // error is returned first, and only that one.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (string.IsNullOrEmpty(CommonName) && IsSubmitting)
                    return new[]
                        {
                            Properties.Resources.Please_enter_a_display_name
                        };
            }

            if (propertyName == null || propertyName == nameof(AssignedUserKey))
            {
                if (AssignedUserKey == null && IsSubmitting)
                    return new[]
                        {
                            Properties.Resources.Please_enter_a_user_name
                        };
            }

            return null;
        }

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // the reason we deviate from what is done elsewhere is because CreateConnectedObjectAsync 
                    // updates the GUI immediatly.
                    var user = Users.SingleOrDefault(x => x.Key == AssignedUserKey);
                    if (user != null)
                    {
                        // Example: links to A and B with B chosen removes A, and the count goes
                        // from 2 to 1, so nothing is added. A link to A alone with C chosen
                        // removes A, the count goes from 1 to 0, and C is assigned.
                        var connectedUsers = await GlobalContext.Client.GetReferencingObjectsAsync<UserInfo>(Item, "LdapAgent");
                        var connectedCount = connectedUsers.Count();
                        if (connectedCount >= 1)
                        {
                            foreach (var connectedUser in connectedUsers)
                            {
                                if (connectedUser.Key != user.Key)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(connectedUser, Item, "LdapAgent");
                                    connectedCount--;
                                }
                            }
                        }
                        if (connectedCount == 0)
                            await GlobalContext.Client.AssignConnectedObjectAsync(user, Item, "LdapAgent");
                    }
                    else
                    {
                        // With no user chosen, the current link is removed. SingleOrDefault throws
                        // if more than one user is linked.
                        var connectedUsers = await GlobalContext.Client.GetReferencingObjectsAsync<UserInfo>(Item, "LdapAgent");
                        user = connectedUsers.SingleOrDefault();
                        if (user != null)
                            await GlobalContext.Client.RemoveConnectedObjectAsync(user, Item, "LdapAgent");
                    }

                    await GlobalContext.Client.UpdateLdapAgentAsync(Item);
                    // Other views listening for LdapAgentInfo refreshes get the agent's key and
                    // new name.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(LdapAgentInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                    // Cleared only after a successful save, so the save commands stay disabled
                    // until the next edit.
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "LdapQueryListView", "Saving"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public override bool CanSave()
        {
            return IsDirty || IsTagsDirty;
        }

        public override bool CanSaveClose()
        {
            return IsDirty || IsTagsDirty;
        }

        public async Task AddLdapQuery()
        {
            // Opens a new query document prefilled with Frequency 15000 and Port 389, the standard
            // LDAP port. The null key marks it as a new document.
            Messenger.Default.Send(new ShowDocumentRequest { Key = default(string), ViewModelFactory = async () => await LdapQueryDocumentViewModel.Create(Folder, new LdapQueryInfo { Frequency = 15000, Port = 389}, Item) });
            await Task.CompletedTask;
        }

        public override void Delete(Action action)
        {
            // All queries of the agent are deleted before the agent itself. A failure stops the
            // sequence, shows the error, and leaves the document open.
            action = async () =>
            {
                try
                {
                    foreach (var ldapQuery in LdapQuerys)
                    {
                        await GlobalContext.Client.DeleteLdapQueryAsync(ldapQuery);
                    }

                    await GlobalContext.Client.DeleteLdapAgentAsync(Item);

                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(LdapAgentInfo), ItemKey = Item.Key });

                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, "LdapQueryListViewModel", "Delete"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            };

            if (DXMessageBox.Show(Properties.Resources.Are_you_sure_you_want_to_delete_this_LDAP_agent, Properties.Resources.Delete_LDAP_Agent, System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
            {
                // Cancelling resets IsDeleting so deletion can be started again.
                IsDeleting = false;
                return;
            }

            IsDirty = false; // prevents the CloseHandler from prompting

            action();

            // force rebuild of the treeview
            Messenger.Default.Send(GlobalContext.CurrentUser, Tokens.Favorites);
        }

        public async Task DeleteLdapQuery(LdapQueryListItemViewModel item)
        {
            await GlobalContext.Client.DeleteLdapQueryAsync(item.Item);
            // The constructor's handler receives this message and reloads the list, so the deleted
            // query disappears.
            Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(LdapQueryInfo) });
        }
    }
}
