/*
 * Edits a folder's SAML service-provider and identity-provider settings in one document and writes
 * them back through GlobalContext.Client. Initialize loads the SP settings, then the folder's
 * groups, then the IdP settings, because the IdP step filters and builds rows from the groups the
 * middle step loaded. Property changes raised by the two child view models mark which section
 * needs saving. Collection events on the assigned groups and mapping rows are folded back into the
 * IdP view model's DefaultUserGroupIds and GroupMappings. Saving checks both children and this
 * document's own rules, then posts only the marked sections.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using System.IO;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Also implements INotifyDataErrorInfo so the group attribute names and group mapping rows can
    /// be checked, but only once IsSubmitting is set.
    /// </summary>
    public class SamlConfigViewModel : DocumentViewModel<SamlCredentialInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Every group of the folder, as filled by LoadGroups; LoadIdpConfiguration picks
        /// AssignedGroups out of this list by key.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Groups { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedGroups { get; set; } = new ObservableCollection<AssociationViewModel>();

        /// <summary>
        /// Holds one template row built by LoadGroups, whose AvailableValues supplies the
        /// selectable groups for each row in AssignedMappings.
        /// </summary>
        public virtual ObservableCollection<KeyMultiValueAssociationViewModel> Mappings { get; set; } = new ObservableCollection<KeyMultiValueAssociationViewModel>();

        /// <summary>
        /// One row per group mapping key; rows that share a key are merged by
        /// UpdateIdpGroupMappings.
        /// </summary>
        public virtual ObservableCollection<KeyMultiValueAssociationViewModel> AssignedMappings { get; set; } = new ObservableCollection<KeyMultiValueAssociationViewModel>();

        /// <summary>
        /// Items are treated as strings: the code that reads them casts each one with
        /// Cast&lt;string&gt;().
        /// </summary>
        List<object> _groupAttributeNames = new List<object>();

        public List<object> GroupAttributeNames
        {
            get => _groupAttributeNames;
            // A null value is replaced by an empty list, so the getter never returns null and the
            // Count() calls in GetErrors have a list to work on.
            set
            {
                _groupAttributeNames = value ?? new List<object>();
                RaisePropertyChanged(() => GroupAttributeNames);
            }
        }

        /// <summary>
        /// Set by Saving from the AssignedMappings rule and cleared whenever IsSubmitting is
        /// assigned.
        /// </summary>
        public virtual bool HasMappingError { get; set; }

        public SamlSpConfiguration SpConfiguration
        {
            // Read and written through the base class's item property helpers rather than a field
            // of this class.
            get => GetItemProperty(() => SpConfiguration);
            set
            {
                SetItemProperty(() => SpConfiguration, value);
                RaisePropertyChanged(() => SpConfiguration);
            }
        }

        public SamlIdPConfiguration IdPConfiguration
        {
            get => GetItemProperty(() => IdPConfiguration);
            set
            {
                SetItemProperty(() => IdPConfiguration, value);
                RaisePropertyChanged(() => IdPConfiguration);
            }
        }

        public virtual ServiceProviderConfigurationViewModel ServiceProviderConfiguration { get; set; }

        public virtual IdentityProviderConfigurationViewModel IdentityProviderConfiguration { get; set; }

        /// <summary>
        /// Backing field of IsSubmitting; the property setter also pushes the value to the child
        /// view models.
        /// </summary>
        public bool isSubmitting;

        /// <summary>
        /// True when the server had no IdP configuration at load time, so the next save posts it
        /// without deleting an old one first.
        /// </summary>
        public bool IsCreate { get; set; }

        public virtual bool IsRootInstance { get; set; }

        public virtual bool ShowPassword { get; set; }

        public virtual bool EditServiceUrl { get; set; }

        public virtual bool CanDeleteSpConfig { get; set; }

        public virtual bool CanDeleteIdpConfig { get; set; }

        public virtual bool SavingSpConfig { get; set; }
        
        public virtual bool SavingIdpConfig { get; set; }
        
        public virtual bool ViewIdP { get; set; }

        public virtual bool ViewSp { get; set; }
        
        /// <summary>
        /// Built once, at construction, from the type name and the key of
        /// GlobalContext.CurrentFolder at that moment.
        /// </summary>
        public override string Key { get; set; } = $"{nameof(SamlConfigViewModel)}{GlobalContext.CurrentFolder.Key}";

        public SamlConfigViewModel(SamlCredentialInfo item) : base(item)
        {
        }

        /// <summary>
        /// Saves the sections flagged by SavingSpConfig and SavingIdpConfig and clears each flag
        /// once its post succeeds; any exception from a post is shown in a message box and leaves
        /// the document dirty.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                if (SavingIdpConfig)
                {
                    // All() is also true for an empty collection, so an IdP save with no groups,
                    // or with only blank rows, stops here and switches to the IdP view.
                    if (AssignedGroups.All(x => string.IsNullOrWhiteSpace(x.Key)))
                    {
                        DXMessageBox.Show(Resources.identity_provider_configuration_with_no_assigned_user_groups,
                            Resources.No_Groups, MessageBoxButton.OK, MessageBoxImage.Hand,
                            MessageBoxResult.OK);

                        ViewIdP = true;
                        return;
                    }
                }

                // Setting this turns on the GetErrors rules and the child view models' submit-time
                // checks before HasErrors is read below.
                IsSubmitting = true;

                // IsSubmitting's setter has just reset HasMappingError, so it is computed again
                // here from the mapping rule alone.
                HasMappingError = GetErrors(nameof(AssignedMappings)) != null;

                if (!ServiceProviderConfiguration.HasErrors && !IdentityProviderConfiguration.HasErrors && !HasErrors)
                {
                    if (SavingSpConfig)
                    {
                        await GlobalContext.Client.SetSamlServiceProviderConfiguration(new SamlSpConfiguration
                        {
                            Name = ServiceProviderConfiguration.Name,
                            Description = ServiceProviderConfiguration.Description,
                            AssertionConsumerServiceUrl = ServiceProviderConfiguration.AssertionConsumerServiceUrl,
                            LocalCertificates = ServiceProviderConfiguration.IsNullCert ? Array.Empty<Certificate>() : (new[] {ServiceProviderConfiguration.LocalCertificate}),
                        });

                        CanDeleteSpConfig = true;
                        SavingSpConfig = false;
                    }

                    if (SavingIdpConfig)
                    {
                        var newIdPConfig = new SamlIdPConfiguration
                        {
                            PartnerName = IdentityProviderConfiguration.PartnerName,
                            CertificatesBase64Encoded = new[] { IdentityProviderConfiguration.CertificateBase64Encoded },
                            SignAuthnRequest = IdentityProviderConfiguration.SignAuthnRequest,
                            DefaultUserGroupIds = IdentityProviderConfiguration.DefaultUserGroupIds,
                            Description = IdentityProviderConfiguration.Description,
                            SingleSignOnServiceUrl = IdentityProviderConfiguration.SingleSignOnServiceUrl,
                            GroupAttributeNames = IdentityProviderConfiguration.GroupAttributeNames.Select(v => v.Trim()).Where(v => !string.IsNullOrEmpty(v)).ToArray(),
                            GroupMappings = IdentityProviderConfiguration.GroupMappings?.ToDictionary(k => k.Key.Trim(), v => v.Value) ?? new Dictionary<string, string[]>()
                        };

                        if (IsCreate)
                        {
                            await GlobalContext.Client.SetSamlIdentityProviderConfiguration(newIdPConfig);
                            IsCreate = false;
                            RaisePropertyChanged(() => IsCreate);
                        }
                        else
                        {
                            // An existing IdP configuration is deleted first and the new one
                            // posted after it.
                            await GlobalContext.Client.DeleteIdPConfigurationAsync();
                            await GlobalContext.Client.SetSamlIdentityProviderConfiguration(newIdPConfig);
                        }
                        CanDeleteIdpConfig = true;
                        SavingIdpConfig = false;
                    }
                    // Reached only when every check passed; a save with no flagged section still
                    // clears the dirty state here.
                    IsDirty = false;

                    ChangeTrackers.Clear();
                }
                else
                {
                    // On a failed check, switch to each view that has errors and was meant to be
                    // saved.
                    if (ServiceProviderConfiguration.HasErrors && SavingSpConfig)
                    {
                        ViewSp = true;
                    }

                    if (IdentityProviderConfiguration.HasErrors && SavingIdpConfig)
                    {
                        ViewIdP = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SamlConfigViewModel), "Saving"), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        protected override async Task Initialize()
        {
            // A folder whose instance has no InFolderKey counts as the root instance; the root
            // opens on the SP view and any other folder on the IdP view.
            var instance = await GlobalContext.GetInstanceForFolder(Folder);
            IsRootInstance = string.IsNullOrEmpty(instance?.InFolderKey);
            ViewSp = IsRootInstance;
            ViewIdP = !IsRootInstance;
            // The order matters: LoadIdpConfiguration reads Groups and Mappings[0], which
            // LoadGroups fills.
            await LoadSpConfiguration();
            await LoadGroups();
            await LoadIdpConfiguration();

            // Registered after the loads because LoadGroups and LoadIdpConfiguration replace these
            // collections, and handlers on the old instances would no longer fire.
            this.AddCollectionChangedEventHandler(AssignedGroups);
            this.AddCollectionChangedEventHandler(AssignedMappings);
        }

        public static Task<SamlConfigViewModel> Create(FolderInfo folder, SamlCredentialInfo samlCredentialInfo)
        {
            // ViewModelSource.Create builds the POCO proxy that raises change notifications for
            // the virtual properties.
            var result = ViewModelSource.Create(() => new SamlConfigViewModel( samlCredentialInfo));
            result.Caption = Resources.Saml_Configurations;
            result.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/EncryptDocument_16x16.png"));
            result.Folder = folder;
            result.ViewSp = true;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Loads the SP configuration into a new ServiceProviderConfigurationViewModel. A null
        /// maintainIsDirty clears IsDirty; a passed value is kept, so RemoveSP can reload without
        /// losing unsaved IdP edits.
        /// </summary>
        public async Task LoadSpConfiguration(bool? maintainIsDirty = null)
        {
            // Stub shown when the server has no SP configuration; its consumer URL is derived from
            // the client base address, e.g. base address plus "/saml/assertionconsumerservice".
            var samlSpInfo = new SamlSpInfo();
            samlSpInfo.LocalCertificate = new Certificate();
            samlSpInfo.AssertionConsumerServiceUrl = GlobalContext.Client.BaseAddress + "/saml/assertionconsumerservice";

            try
            {
                SpConfiguration = await GlobalContext.Client.GetSamlServiceProviderConfigurationAsync();

                ServiceProviderConfiguration = new ServiceProviderConfigurationViewModel(new SamlSpInfo
                {
                    Name = SpConfiguration.Name,
                    Description = SpConfiguration.Description,
                    AssertionConsumerServiceUrl = SpConfiguration.AssertionConsumerServiceUrl,
                    LocalCertificate = SpConfiguration.LocalCertificates.FirstOrDefault() ?? new Certificate()
                });

                CanDeleteSpConfig = true;
                // Subscribing marks SavingSpConfig on any later edit in the child (see
                // OnPropertyChanged).
                ServiceProviderConfiguration.PropertyChanged += OnPropertyChanged;
                IsDirty = maintainIsDirty ?? false;
            }
            catch (FailedOutcomeException ex)
            {
                // NotFound and Forbidden both mean "nothing to show yet"; any other failed outcome
                // shows the error and closes the document.
                if (ex.HttpStatus is HttpStatusCode.NotFound or HttpStatusCode.Forbidden)
                {
                    //If there is no service provider configuration, use a stub one for showing in the div.
                    SpConfiguration = new SamlSpConfiguration();
          
                    ServiceProviderConfiguration = new ServiceProviderConfigurationViewModel(samlSpInfo);
                    ServiceProviderConfiguration.PropertyChanged += OnPropertyChanged;
                    IsDirty = maintainIsDirty ?? false;
                }
                else
                {
                    GlobalContext.DisplayError(nameof(SamlConfigViewModel), nameof(LoadSpConfiguration), ex);
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are reported but leave the document open.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SamlConfigViewModel), nameof(LoadSpConfiguration)), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Maps the server IdP configuration into an IdentityProviderConfigurationViewModel and
        /// rebuilds AssignedGroups and AssignedMappings from it. When there is none, it sets up an
        /// empty one and sets IsCreate.
        /// </summary>
        public async Task LoadIdpConfiguration(bool? maintainIsDirty = null)
        {
            try
            {
                IdPConfiguration = await GlobalContext.Client.GetIdPConfigurationAsync();
                var result = new SamlIdpInfo
                {
                    PartnerName = IdPConfiguration.PartnerName,
                    Description = IdPConfiguration.Description,
                    SingleLogoutServiceUrl = IdPConfiguration.SingleLogoutServiceUrl,
                    SingleSignOnServiceUrl = IdPConfiguration.SingleSignOnServiceUrl,
                    CertificateBase64Encoded = IdPConfiguration.CertificatesBase64Encoded.FirstOrDefault(),
                    DefaultUserGroupIds = IdPConfiguration.DefaultUserGroupIds,
                    SignAuthnRequest = IdPConfiguration.SignAuthnRequest,
                    GroupAttributeNames = IdPConfiguration.GroupAttributeNames ?? new string[0],
                    GroupMappings = IdPConfiguration.GroupMappings ?? new Dictionary<string, string[]>()
                };

                IdentityProviderConfiguration = new IdentityProviderConfigurationViewModel(result);

                // Keeps the order of Groups and drops default group ids that are not among the
                // loaded groups.
                AssignedGroups = new ObservableCollection<AssociationViewModel>(Groups.Where(x => IdPConfiguration.DefaultUserGroupIds.Any(y => y == x.Key)));


                GroupAttributeNames = IdPConfiguration.GroupAttributeNames?.Cast<object>().ToList() ?? new List<object>();

                // Each stored mapping becomes a row over the full group list from Mappings[0]. For
                // example "admins" -> ["g1","gX"] with only g1 loaded gives a row for "admins"
                // with g1 selected.
                AssignedMappings = new ObservableCollection<KeyMultiValueAssociationViewModel>((IdPConfiguration.GroupMappings ?? new Dictionary<string, string[]>()).Select(m => new KeyMultiValueAssociationViewModel(Mappings[0].AvailableValues, m.Key, Mappings[0].AvailableValues.Where(v => m.Value.Contains(v.Key)).ToList(), true )));

                CanDeleteIdpConfig = true;
                IdentityProviderConfiguration.PropertyChanged += OnPropertyChanged;
                IsDirty = maintainIsDirty ?? false;
            }
            catch (FailedOutcomeException ex)
            {
                if (ex.HttpStatus is HttpStatusCode.NotFound or HttpStatusCode.Forbidden)
                {
                    IdPConfiguration = new SamlIdPConfiguration();

                    IdentityProviderConfiguration = new IdentityProviderConfigurationViewModel(new SamlIdpInfo
                    {
                        DefaultUserGroupIds = Array.Empty<string>()
                    });

                    // The empty-configuration path hooks the collection handlers here as well.
                    this.AddCollectionChangedEventHandler(AssignedGroups);
                    this.AddCollectionChangedEventHandler(AssignedMappings); 
                    // Marks the next IdP save as a first creation, so Saving posts without the
                    // delete call.
                    IsCreate = true;
                    RaisePropertyChanged(() => IsCreate);
                    IdentityProviderConfiguration.PropertyChanged += OnPropertyChanged;
                    IsDirty = maintainIsDirty ?? false;
                }
                else
                {
                    GlobalContext.DisplayError(nameof(OrigoConfigurationViewModel), nameof(LoadIdpConfiguration), ex);
                    Close();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(OrigoConfigurationViewModel), nameof(LoadIdpConfiguration)), Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Loads the folder's groups into Groups and builds the single template row in Mappings. It
        /// does nothing when Folder is null, and only FailedOutcomeException is caught here.
        /// </summary>
        public async Task LoadGroups()
        {
            if (Folder != null)
            {
                try
                {
                    var groups = new List<GroupInfo>();
                    // Cleared here because the assigned rows refer to the group list being
                    // replaced.
                    AssignedGroups = new ObservableCollection<AssociationViewModel>();
                    AssignedMappings = new ObservableCollection<KeyMultiValueAssociationViewModel>();

                    if (GlobalContext.IsEnterpriseInstance(Folder))
                    {
                        var page = 0;
                        IEnumerable<BaseInfo> users;
                        // Pages through search results until a page has no GroupInfo or yields
                        // fewer than 1000 results once those without an InFolderKey are removed.
                        do
                        {
                            users = (await GlobalContext.Client.SearchAsync(Folder, "type:Group", page++)).Where(x=> x.InFolderKey!=null);
                            if (!users.OfType<GroupInfo>().Any())
                                break;
                            groups.AddRange(users.OfType<GroupInfo>().ToList());
                        } while (users.Count() >= 1000);
                    }
                    else
                    {
                        groups = (await GlobalContext.Client.GetGroupsAsync(Folder)).ToList();
                    }

                    Groups = new ObservableCollection<AssociationViewModel>(groups.Select(x => new AssociationViewModel(x, true)));
                    // Template row with an empty key whose available and selected values both hold
                    // every loaded group.
                    Mappings = new ObservableCollection<KeyMultiValueAssociationViewModel>(new List<KeyMultiValueAssociationViewModel> { new (groups.Cast<BaseInfo>().ToList(), "", groups.Cast<BaseInfo>().ToList(), true)});
                       
                }
                catch (FailedOutcomeException ex)
                {
                    GlobalContext.DisplayError(nameof(SamlConfigViewModel), nameof(LoadGroups), ex);
                }
            }
        }

        /// <summary>
        /// Keeps the IdP view model in step with the editable collections. A changed group key or a
        /// removed row recomputes DefaultUserGroupIds, ignoring blank keys, and a removal also
        /// rebuilds GroupMappings.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (e is PropertyChangedEventArgs pe && pe.PropertyName.Equals(nameof(AssociationViewModel.Key)))
            {
                IdentityProviderConfiguration.DefaultUserGroupIds = AssignedGroups.Where(x=> !string.IsNullOrWhiteSpace(x.Key)).Select(y=> y.Key).ToArray();
            }

            if (e is NotifyCollectionChangedEventArgs ce && ce.Action == NotifyCollectionChangedAction.Remove)
            {
                IdentityProviderConfiguration.DefaultUserGroupIds = AssignedGroups.Where(x => !string.IsNullOrWhiteSpace(x.Key)).Select(y => y.Key).ToArray();
                UpdateIdpGroupMappings();
            }

            if (sender is KeyMultiValueAssociationViewModel model)
            {
                var key = model.Key;
                var gpIds = model.Items.Select(g => g.Key).ToArray();

                // Rebuild only on a real difference: missing mappings, a different row count, or a
                // key that is absent or holds a different set of ids. The set comparison ignores
                // order, so [g2,g1] equals [g1,g2] and triggers no rebuild.
                if ((IdentityProviderConfiguration.GroupMappings == null) || (IdentityProviderConfiguration.GroupMappings?.Count != AssignedMappings?.Count) ||
                    ((key != null) && ((!IdentityProviderConfiguration.GroupMappings.ContainsKey(key)) || (!IdentityProviderConfiguration.GroupMappings[key].OrderBy(v => v).SequenceEqual(gpIds.OrderBy(v=>v))))))
                {
                    UpdateIdpGroupMappings();
                }
            }

            base.CollectionChanged(sender, e);
        }

        /// <summary>
        /// Turns AssignedMappings into the key-to-ids dictionary of the IdP view model. Rows with
        /// the same key are merged by union: ("admins",[g1]) and ("admins",[g1,g2]) give "admins"
        /// -&gt; [g1,g2].
        /// </summary>
        void UpdateIdpGroupMappings()
        {
            var groupMappings = new Dictionary<string, string[]>();

            foreach (var item in AssignedMappings)
            {
                if (groupMappings.ContainsKey(item.Key))
                {
                    var mappedGrp = groupMappings[item.Key];
                    var gpIds = item.Items.Select(g => g.Key).ToArray();

                    groupMappings[item.Key] = mappedGrp.Union(gpIds).ToArray();
                }
                else
                {
                    groupMappings.Add(item.Key, item.Items.Select(g => g.Key).ToArray());
                }
            }

            IdentityProviderConfiguration.GroupMappings = groupMappings;
        }

        /// <summary>
        /// Any change raised by a child view model flags its section for saving; for the listed UI
        /// and state properties it returns before the base handler.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!SavingIdpConfig && sender is IdentityProviderConfigurationViewModel)
            {
                SavingIdpConfig = true;
            }

            if (!SavingSpConfig && sender is ServiceProviderConfigurationViewModel)
            {
                SavingSpConfig = true;
            }

            if (e.PropertyName is nameof(SavingIdpConfig) or nameof(SavingSpConfig) or nameof(CanDeleteIdpConfig) or nameof(ShowPassword) or nameof(CanDeleteSpConfig) or nameof(IsRootInstance) or nameof(IsCreate) or nameof(ViewSp) or nameof(ViewIdP))
                return;

            if (e.PropertyName == nameof(GroupAttributeNames))
            {
                // Copies the names into the IdP view model only when they differ as a set:
                // ["b","a"] against ["a","b"] is equal, so nothing is copied.
                if (IdentityProviderConfiguration != null && !(IdentityProviderConfiguration.GroupAttributeNames?.Count() == GroupAttributeNames?.Count && (IdentityProviderConfiguration.GroupAttributeNames?.OrderBy(v => v).SequenceEqual(GroupAttributeNames?.Cast<string>().OrderBy(v => v)) ?? false)))
                    IdentityProviderConfiguration.GroupAttributeNames = GroupAttributeNames.Cast<string>().ToArray();
            }
            base.OnPropertyChanged(sender, e);
        }

        public override bool CanSave()
        {
            // Save and Save-and-close are enabled only while the document is dirty.
            return IsDirty;
        }

        public override bool CanSaveClose()
        {
            return IsDirty;
        }

        public override void Close()
        {
            // Unhooks the child view models so their changes no longer reach this document.
            if (ServiceProviderConfiguration != null)
                ServiceProviderConfiguration.PropertyChanged -= OnPropertyChanged;
            if (IdentityProviderConfiguration != null)
                IdentityProviderConfiguration.PropertyChanged -= OnPropertyChanged;

            base.Close();
        }

        public void ToggleShowPassword()
        {
            ShowPassword = !ShowPassword;
        }

        public void AllowEditing()
        {
            EditServiceUrl = !EditServiceUrl;
        }

        public async Task RemoveSP()
        {
            try
            {
                // Asks for confirmation with No as the default; nothing happens unless the user
                // picks Yes.
                if (DXMessageBox.Show(Resources.This_action_will_remove_the_Saml_Service_Provider_configuration_doing_so_may_cause_problems_for_other_configurations, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    await GlobalContext.Client.DeleteSamlServiceProviderConfigurationAsync();
                    // Reloads with the current dirty state, which normally takes the not-found
                    // path and shows the stub.
                    await LoadSpConfiguration(IsDirty);
                    // Set after the reload because a successful reload sets it back to true.
                    CanDeleteSpConfig = false;
                }

            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(SamlConfigViewModel), nameof(RemoveSP), ex);
            }
        }

        public async Task RemoveIdp()
        {
            try
            {
                if (DXMessageBox.Show(Resources.This_action_will_remove_the_Saml_Identity_Provider_configuration_doing_so_may_cause_problems_for_some_users, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    await GlobalContext.Client.DeleteIdPConfigurationAsync();
                    // Captured before the collections are cleared, so the reload keeps unsaved
                    // changes marked.
                    var maintainDirty = IsDirty;
                    AssignedGroups = new ObservableCollection<AssociationViewModel>();
                    AssignedMappings = new ObservableCollection<KeyMultiValueAssociationViewModel>();
                    await LoadIdpConfiguration(maintainDirty);
                    CanDeleteIdpConfig = false;
                }

            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(SamlConfigViewModel), nameof(RemoveIdp), ex);
            }
        }

        /// <summary>
        /// Reads a PEM file and stores only the base64 body. All whitespace is removed first, so
        /// "-----BEGIN CERTIFICATE-----\nMIIB...\n-----END CERTIFICATE-----" becomes "MIIB..." once
        /// the hyphen-bounded header and footer runs are stripped.
        /// </summary>
        public void Import()
        {
            var dialog = new OpenFileDialog { Filter = Resources.Base64_Encoded_Certificate + " (*.pem )|*.pem;" };

            if (dialog.ShowDialog() == true)
            {
                using (var streamReader = new StreamReader(dialog.OpenFile()))
                {
                    var certContent = streamReader.ReadToEnd();
                    IdentityProviderConfiguration.CertificateBase64Encoded = Regex.Replace(Regex.Replace(certContent, @"\s+", string.Empty), "-+[^-]+-+", string.Empty);
                }
            }
        }

        /// <summary>
        /// Raising GroupAttributeNames makes bound editors ask GetErrors again now that the
        /// submit-time rules apply.
        /// </summary>
        public virtual bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;

                // Only the sections being saved get the flag, so their own submit-time checks
                // apply.
                if (SavingIdpConfig)
                    IdentityProviderConfiguration.IsSubmitting = value;

                if (SavingSpConfig)
                    ServiceProviderConfiguration.IsSubmitting = value;

                RaisePropertyChanged(() => GroupAttributeNames);
                RaisePropertyChanged(() => IsSubmitting);
                HasMappingError = false;
            }
        }

        /// <summary>
        /// Returns the first failing message, or null when the rules pass; a null propertyName
        /// checks both rules. Nothing is reported until IsSubmitting is true.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName is null or nameof(GroupAttributeNames))
            {
                // Attribute names are required only when at least one mapping row exists; with no
                // names and no rows the document passes.
                if (IsSubmitting && (GroupAttributeNames != null && GroupAttributeNames.Count() == 0))
                {
                    if(AssignedMappings?.Count>0)
                        return new[] { Resources.Please_enter_Group_Attribute_Names };
                }
            }

            if (propertyName is null or nameof(AssignedMappings))
            {
                // Once any attribute name is given, mappings are required: at least one row, every
                // key non-blank, and every row with at least one selected group that has a
                // non-blank key.
                if (IsSubmitting && GroupAttributeNames?.Count() != 0)
                {
                    if (AssignedMappings?.Count == 0)
                        return new[] { Resources.Please_enter_Group_Mappings };

                    if (AssignedMappings.Any(m => string.IsNullOrWhiteSpace(m.Key)))
                        return new[] { Resources.Please_enter_non_empty_Group_Mappings_key };

                    if (AssignedMappings.Any(m => m.Items?.Count == 0 || m.Items.Any(group => group == null || string.IsNullOrWhiteSpace(group.Key))))
                        return new[] { Resources.Please_select_valid_mapping_values };
                }
            }

            return null;
        }

        /// <summary>
        /// True when either rule fails; Saving checks it together with the two child view models.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
