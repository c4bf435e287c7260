using System;
using System.Threading.Tasks;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public class LdapQueryDocumentViewModel : DocumentViewModel<LdapQueryInfo>, INotifyDataErrorInfo
    {
        bool isSubmitting;
        public virtual ObservableCollection<AssociationViewModel> CustomForms { get; set; }
        public virtual ObservableCollection<AssociationViewModel> AssignedCustomForms { get; set; }
        public virtual FolderInfo TargetInstance { get; set; }
        public virtual ObservableCollection<FolderInfo> ChildFolders { get; set; } = new ObservableCollection<FolderInfo>();
        public bool SettingTargetInstanceEnabled { get; set; }
        public LdapAgentInfo Agent { get; set; }

        public string HostName
        {
            get { return GetItemProperty(() => HostName); }
            set { SetItemProperty(() => HostName, value); }
        }
        public string BindPath
        {
            get { return GetItemProperty(() => BindPath); }
            set { SetItemProperty(() => BindPath, value); }
        }
        public int Port
        {
            get { return GetItemProperty(() => Port); }
            set { SetItemProperty(() => Port, value); }
        }
        public bool UseSsl
        {
            get { return GetItemProperty(() => UseSsl); }
            set
            {
                SetItemProperty(() => UseSsl, value);
                // Changing UseSsl always resets Port to the standard port for the mode, 636 with
                // SSL and 389 without, so a custom port must be re-entered after toggling SSL.
                if (UseSsl)
                    Port = 636;
                else
                    Port = 389;
            }
        }
        public bool? DirSync
        {
            // A null stored flag reads as false; Saving relies on this when it calls
            // DirSync.Value.
            get { return GetItemProperty(() => DirSync) ?? false; }
            set { SetItemProperty(() => DirSync, value); }
        }
        public bool? Disabled
        {
            get { return GetItemProperty(() => Disabled) ?? false; }
            set { SetItemProperty(() => Disabled, value); }
        }
        public bool? PreserveCards
        {
            get { return GetItemProperty(() => PreserveCards) ?? false; }
            set { SetItemProperty(() => PreserveCards, value); }
        }
        public bool IsQueryAdded => Agent == null;
        public string UserName
        {
            get { return GetItemProperty(() => UserName); }
            set { SetItemProperty(() => UserName, value); }
        }
        public string Password
        {
            get { return GetItemProperty(() => Password); }
            set { SetItemProperty(() => Password, value); }
        }
        public bool ShowPassword
        {
            get { return GetProperty(() => ShowPassword); }
            set { SetProperty(() => ShowPassword, value); }
        }
        public int Frequency
        {
            // Frequency is edited in seconds but stored in milliseconds: entering 30 stores 30000,
            // and a stored 45500 reads back as 45 because integer division drops the remainder.
            get { return GetItemProperty(() => Frequency) / 1000; }
            set { SetItemProperty(() => Frequency, value * 1000); }
        }
        public string Query
        {
            get { return GetItemProperty(() => Query); }
            set { SetItemProperty(() => Query, value); }
        }
        public Dictionary<string, string> PersonFieldsMapping
        {
            get { return GetItemProperty(() => PersonFieldsMapping); }
            set { SetItemProperty(() => PersonFieldsMapping, value); }
        }
        public DateTime? LastSyncTime
        {
            // The stored sync time is converted to local time for display; this property has no
            // setter.
            get { return GetItemProperty(() => LastSyncTime)?.ToLocalTime(); }
        }
        public long? LastUsnChanged
        {
            get { return GetItemProperty(() => LastUsnChanged); }
            set { SetItemProperty(() => LastUsnChanged, value); }
        }
        public string PersonCommonName
        {
            get
            {
                // Each mapping getter returns null for an absent key instead of letting the
                // dictionary indexer throw KeyNotFoundException. The mapping itself must not be
                // null, or Any throws.
                if (!PersonFieldsMapping.Any(x => x.Key == "CommonName")) return null;
                return PersonFieldsMapping["CommonName"];
            }
            set
            {
                // The indexer setter adds the key when absent and overwrites it when present, so
                // assigning null keeps the key with a null value.
                PersonFieldsMapping["CommonName"] = value;
                RaisePropertyChanged(() => PersonCommonName);
            }
        }
        public string GivenName
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "GivenName")) return null;
                return PersonFieldsMapping["GivenName"];
            }
            set
            {
                PersonFieldsMapping["GivenName"] = value;
                RaisePropertyChanged(() => GivenName);
            }
        }
        public string Surname
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "Surname")) return null;
                return PersonFieldsMapping["Surname"];
            }
            set
            {
                PersonFieldsMapping["Surname"] = value;
                RaisePropertyChanged(() => Surname);
            }
        }
        public string Email
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "Email")) return null;
                return PersonFieldsMapping["Email"];
            }
            set
            {
                PersonFieldsMapping["Email"] = value;
                RaisePropertyChanged(() => Email);
            }
        }
        public string HomeAddress
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "HomeAddress")) return null;
                return PersonFieldsMapping["HomeAddress"];
            }
            set
            {
                PersonFieldsMapping["HomeAddress"] = value;
                RaisePropertyChanged(() => HomeAddress);
            }
        }
        /// <summary>
        /// The checkbox drives HomeAddress: checked stores the marker value "true" in the mapping,
        /// unchecked stores null under the key.
        /// </summary>
        public virtual bool IsHomeAddressChecked
        {
            get { return GetProperty(() => IsHomeAddressChecked); }
            set
            {
                SetProperty(() => IsHomeAddressChecked, value);
                if (value)
                    HomeAddress = "true";
                else
                HomeAddress = null;
            }
        }
        public virtual string HomeAddressToolTip { get { return Properties.Resources.If_Home_Address_Selected + " \n- streetAddress \n- postalCode \n- co \n- st \n- l "; } }
        public string HomePhone
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "HomePhone")) return null;
                return PersonFieldsMapping["HomePhone"];
            }
            set
            {
                PersonFieldsMapping["HomePhone"] = value;
                RaisePropertyChanged(() => HomePhone);
            }
        }
        public string WorkPhone
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "WorkPhone")) return null;
                return PersonFieldsMapping["WorkPhone"];
            }
            set
            {
                PersonFieldsMapping["WorkPhone"] = value;
                RaisePropertyChanged(() => WorkPhone);
            }
        }
        public string Mobile
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "Mobile")) return null;
                return PersonFieldsMapping["Mobile"];
            }
            set
            {
                PersonFieldsMapping["Mobile"] = value;
                RaisePropertyChanged(() => Mobile);
            }
        }
        public string IdentificationPhoto
        {
            get
            {
                // The mapping key here is "ID Photo", which differs from the property name; keep
                // the two in step if either changes.
                if (!PersonFieldsMapping.Any(x => x.Key == "ID Photo")) return null;
                return PersonFieldsMapping["ID Photo"];
            }
            set
            {
                PersonFieldsMapping["ID Photo"] = value;
                RaisePropertyChanged(() => IdentificationPhoto);
            }
        }
        public string CardAssignments
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "CardAssignments")) return null;
                return PersonFieldsMapping["CardAssignments"];
            }
            set
            {
                PersonFieldsMapping["CardAssignments"] = value;
                RaisePropertyChanged(() => CardAssignments);
            }
        }
        public string BadgeType
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "BadgeType")) return null;
                return PersonFieldsMapping["BadgeType"];
            }
            set
            {
                PersonFieldsMapping["BadgeType"] = value;
                RaisePropertyChanged(() => BadgeType);
            }
        }
        public string Pin
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "Pin")) return null;
                return PersonFieldsMapping["Pin"];
            }
            set
            {
                PersonFieldsMapping["Pin"] = value;
                RaisePropertyChanged(() => Pin);
            }
        }
        public string AccessLevels
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "AccessLevels")) return null;
                return PersonFieldsMapping["AccessLevels"];
            }
            set
            {
                PersonFieldsMapping["AccessLevels"] = value;
                RaisePropertyChanged(() => AccessLevels);
            }
        }
        public string AccessLevelFilter
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "AccessLevelFilter")) return null;
                return PersonFieldsMapping["AccessLevelFilter"];
            }
            set
            {
                PersonFieldsMapping["AccessLevelFilter"] = value;
                RaisePropertyChanged(() => AccessLevelFilter);
                // ALFilter is computed from AccessLevelFilter, so it is raised here by hand. No
                // other setter raises it.
                RaisePropertyChanged(() => ALFilter);
            }
        }
        /// <summary>
        /// True when no access level filter is set, including when the key is absent.
        /// </summary>
        public bool ALFilter => string.IsNullOrEmpty(AccessLevelFilter);
        public string EnableCards
        {
            get
            {
                if (!PersonFieldsMapping.Any(x => x.Key == "EnableCards")) return null;
                return PersonFieldsMapping["EnableCards"];
            }
            set
            {
                PersonFieldsMapping["EnableCards"] = value;
                RaisePropertyChanged(() => EnableCards);
            }
        }

        protected LdapQueryDocumentViewModel(LdapQueryInfo item) : base(item)
        {
            // Only a new query, with no key yet, starts with an empty mapping and an empty
            // assigned-forms list; an existing query uses the mapping already on the item.
            if(item.Key == null)
            {
                PersonFieldsMapping = new Dictionary<string, string>();
                AssignedCustomForms = new ObservableCollection<AssociationViewModel>();
            }
        }

        protected override async Task Initialize()
        {
            try
            {
                // Custom forms must be loaded before the assigned list is built from them below.
                // Because IsInitialized is still false here, a load failure is rethrown and
                // reaches the catch that closes the editor.
                await LoadCustomForms();
                if (SettingTargetInstanceEnabled)
                {
                    var childFolders = await GlobalContext.Client.GetChildFoldersAsync(Folder);
                    // Breadth-first walk of the whole folder tree under Folder, one server call
                    // per folder, so every descendant is offered as a save target.
                    var folders = new Queue<FolderInfo>(childFolders); //breathe-first search algorithm
                    ChildFolders.AddRange(folders);
                    while (folders.Any())
                    {
                        var childrens = await GlobalContext.Client.GetChildFoldersAsync(folders.Dequeue());
                        folders.EnqueueRange(childrens);
                        ChildFolders.AddRange(childrens);
                    }
                    // The current folder is added last and preselected; the whole list is then
                    // sorted by name for display, replacing the collection instance.
                    ChildFolders.Add(this.Folder);
                    TargetInstance = this.Folder;
                    ChildFolders = new ObservableCollection<FolderInfo>(ChildFolders.OrderBy(x => x.CommonName));
                }
                else
                {
                    ChildFolders.Add(this.Folder);
                    TargetInstance = this.Folder;
                }

                // Assigned forms are those loaded forms linked to this query through a
                // "CustomForm" relation; a linked form that was not loaded, for lack of permission
                // or because its editor is not Person, is left out.
                if (Item.ObjectLinks != null)
                    AssignedCustomForms = new ObservableCollection<AssociationViewModel>(CustomForms.Where(x => Item.ObjectLinks.Where(y => y.Relation == "CustomForm").Any(z => z.LinkedObjectKey == x.Key)).OrderBy(n => n.CommonName));


                // The checkbox state comes from the stored mapping. IsDirty is cleared afterwards
                // because setting the checkbox and the mapping above both mark the document dirty.
                IsHomeAddressChecked = !string.IsNullOrEmpty(HomeAddress);
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "LdapQueryDocumentViewModel", "Initialize"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                                           System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                Close();
            }
        }
        public static Task<LdapQueryDocumentViewModel> Create(FolderInfo folder, LdapQueryInfo item, LdapAgentInfo ldapAgent = null)
        {
            // A target folder can be chosen only for a new query in an enterprise instance; an
            // existing query stays in its folder.
            return Task.FromResult(ViewModelSource.Create(() => new LdapQueryDocumentViewModel(item) { Folder = folder, Agent = ldapAgent, SettingTargetInstanceEnabled = GlobalContext.IsEnterpriseInstance(folder) && item.Key == null,
                Caption = item.CommonName ?? Properties.Resources.New_LDAP_Query,
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Setup/LoadPageSetup_16x16.png")
            }));
        }
        async Task LoadCustomForms()
        {
            try
            {
                // Starts empty so the list is never null when the user has no read permission for
                // generics or the load fails.
                CustomForms = new ObservableCollection<AssociationViewModel>();
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var customFormItems = await GlobalContext.Client.GetGenericsAsync(Folder, "CustomForm");
                    // Only forms whose editor is Person are offered, since the query imports
                    // people.
                    CustomForms = new ObservableCollection<AssociationViewModel>((customFormItems.Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Person)).Select(x => new AssociationViewModel(x.Item, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, "LdapAgentViewModel", "LoadCustomForms");
            }
        }
        public void OnAssignedCustomFormsChanged()
        {
            // Hooks collection changes on each newly assigned list so that adds and removals
            // create change trackers, which CanSave and Saving use.
            this.AddCollectionChangedEventHandler(AssignedCustomForms);
        }
        public override bool CanSave()
        {
            return IsDirty || IsTagsDirty || ChangeTrackers.Any();
        }
        public override bool CanSaveClose()
        {
            return IsDirty || IsTagsDirty || ChangeTrackers.Any();
        }
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CommonName")
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_LDAP_Query;
            // Only the listed properties mark the document dirty; a property added above must also
            // be added here to enable Save.
            if (!IsDirty)
            {
                if (e.PropertyName == "CommonName"
                    || e.PropertyName == "Password"
                    || e.PropertyName == "UserName"
                    || e.PropertyName == "HostName"
                    || e.PropertyName == "BindPath"
                    || e.PropertyName == "Port"
                    || e.PropertyName == "UseSsl"
                    || e.PropertyName == "DirSync"
                    || e.PropertyName == "Disabled"
                    || e.PropertyName == "PreserveCards"
                    || e.PropertyName == "UserName"
                    || e.PropertyName == "Password"
                    || e.PropertyName == "Frequency"
                    || e.PropertyName == "Query"
                    || e.PropertyName == "PersonCommonName"
                    || e.PropertyName == "GivenName"
                    || e.PropertyName == "Surname"
                    || e.PropertyName == "Email"
                    || e.PropertyName == "HomeAddress"
                    || e.PropertyName == "HomePhone"
                    || e.PropertyName == "WorkPhone"
                    || e.PropertyName == "Mobile"
                    || e.PropertyName == "IdentificationPhoto"
                    || e.PropertyName == "CardAssignments"
                    || e.PropertyName == "BadgeType"
                    || e.PropertyName == "Pin"
                    || e.PropertyName == "AccessLevels"
                    || e.PropertyName == "AccessLevelFilter"
                    || e.PropertyName == "EnableCards"
                    || e.PropertyName == "IsHomeAddressChecked")
                    IsDirty = true;

            }
            base.OnPropertyChanged(sender, e);
        }
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            // Raising the validated properties makes the bound controls call GetErrors again, so
            // the required-field errors appear only once submission starts.
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => PersonCommonName);
                RaisePropertyChanged(() => GivenName);
                RaisePropertyChanged(() => Surname);
            }
        }

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // Returns only the first failing field. A null property name asks about the whole
            // object, which HasErrors uses to block saving.
            if (propertyName == null || propertyName == "CommonName")
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] { Properties.Resources.Please_enter_a_display_name };
            if (propertyName == null || propertyName == "PersonCommonName")
                if (IsSubmitting && string.IsNullOrEmpty(PersonCommonName))
                    return new[] { Properties.Resources.Please_enter_a_name };
            if (propertyName == null || propertyName == "GivenName")
                if (IsSubmitting && string.IsNullOrEmpty(GivenName))
                    return new[] { Properties.Resources.Please_enter_a_first_name };
            if (propertyName == null || propertyName == "Surname")
                if (IsSubmitting && string.IsNullOrEmpty(Surname))
                    return new[] { Properties.Resources.Please_enter_a_last_name };
            return null;
        }
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            this.ErrorsChanged?
                .Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // With DirSync on, the bind path is cleared before the query is sent.
                    if(DirSync.Value)
                        BindPath = null;
                    // A new query is added only when an agent is given, and is then attached to
                    // that agent; a new query without an agent returns without saving anything.
                    if (string.IsNullOrEmpty(Item.Key) && Agent != null)
                    {
                        // The returned item replaces the local one so that it carries the server
                        // key used by the connected-object calls below.
                        Item = await GlobalContext.Client.AddLdapQueryAsync(TargetInstance, Item);
                        await GlobalContext.Client.AddLdapQueryToAgent(Agent, Item);
                        // After the first save the query exists in its folder, so the target
                        // folder can no longer be changed.
                        SettingTargetInstanceEnabled = false;
                        RaisePropertyChanged(() => SettingTargetInstanceEnabled);

                    }
                    else if (!string.IsNullOrEmpty(Item.Key))
                        await GlobalContext.Client.UpdateLdapQueryAsync(Item);
                    else return;


                    //------save ConnectedObject --------
                    foreach (var tracker in ChangeTrackers.ToList())
                    {
                        if (tracker.KeepObject is AssociationViewModel)
                        {
                            AssociationViewModel association = (AssociationViewModel)tracker.KeepObject;
                            if (tracker.ChangeType == ChangeType.Insert)
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item, "CustomForm");
                            else if (tracker.ChangeType == ChangeType.Update)
                            {
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.PreviousItem, "CustomForm");
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item, "CustomForm");
                            }
                            else if (tracker.ChangeType == ChangeType.Delete)
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.Item, "CustomForm");

                            // Cleared so a later update does not try to unlink a form that was
                            // already unlinked.
                            association.PreviousItem = null;
                            ChangeTrackers.Remove(tracker);


                        }
                    }

                    // Other views of this folder reload the query list so they show the saved
                    // changes.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(LdapQueryInfo)
                    });
                    ChangeTrackers.Clear();
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "ProjectViewModel", "Saving"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                                           System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }
        public override void Delete(Action action)
        {
            // The passed action is replaced by the server delete; base.Delete decides whether it
            // runs.
            action = async () =>
            {
                try
                {
                    // Cleared first so that the Close call below does not treat the deleted query
                    // as having unsaved edits.
                    IsDirty = false;
                    await GlobalContext.Client.DeleteLdapQueryAsync(Item);
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(LdapQueryInfo)
                    });
                    Close();
                }
                catch (Exception ex)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "ProjectViewModel", "Delete"), Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                                           System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }
        public override void Close()
        {
            // A refresh is sent when closing with unsaved edits.
            if (IsDirty)
                Messenger.Default.Send(new RefreshRequired()
                {
                    FolderKey = Folder.Key,
                    ForType = typeof(LdapQueryInfo)
                });
            base.Close();
        }
        public async Task ReSync()
        {
            try
            {
                // Looks up the single agent that references this query. With no agent, agent is
                // null and the link call below throws, which shows the no-agent message; more than
                // one agent also throws.
                var agent = (await GlobalContext.Client.GetReferencingObjectsAsync<LdapAgentInfo>(Item, "LdapQuery")).SingleOrDefault();
                await GlobalContext.Client.PublishEventAsync(this.Folder,
                     "LdapService",
                     new MonikerItem() { Namespace = "LdapServiceEvents", Nickname = "ldap:queryReSyncRecords" },
                     DateTime.UtcNow, new { Subject = Item.CommonName }, Item.AsObjectLink("LdapQuery"), agent.AsObjectLink("LdapAgent"));
            }
            catch
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.No_Agent_Re_Sync, Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                                           System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        public async Task DeleteRecord()
        {
            try
            {
                // Asks for confirmation first; Cancel publishes nothing.
                var result = DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.Are_you_sure_you_want_to_delete, Properties.Resources.Warning, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);
                if(result == System.Windows.MessageBoxResult.OK)
                {
                    // Same agent lookup as ReSync; a missing agent ends in the catch and its
                    // message.
                    var agent = (await GlobalContext.Client.GetReferencingObjectsAsync<LdapAgentInfo>(Item, "LdapQuery")).SingleOrDefault();
                    await GlobalContext.Client.PublishEventAsync(this.Folder,
                         "LdapService",
                         new MonikerItem() { Namespace = "LdapServiceEvents", Nickname = "ldap:queryDeleteRecords" },
                         DateTime.UtcNow, new { Subject = Item.CommonName }, Item.AsObjectLink("LdapQuery"), agent.AsObjectLink("LdapAgent"));
                }
            }
            catch
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.No_Agent_Remove, Properties.Resources.Error, System.Windows.MessageBoxButton.OK,
                                           System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        public void SetFilter()
        {
            // Only OK applies the result; the filter setter then refreshes ALFilter.
            var result = SetFilterViewModel.ShowDialog(Properties.Resources.Access_Level_Filter, AccessLevelFilter, Properties.Resources.Access_Level_Filter);
            if (result.ButtonResult == PromptButtons.Ok)
                AccessLevelFilter = result.Filter;
        }
    }
}
