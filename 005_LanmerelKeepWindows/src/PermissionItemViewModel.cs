/*
 * Edits one operation right by splitting its Actions array into separate flags for Create, Read,
 * Update, Delete and Publish, a list of linking actions and a list of advanced actions. Every
 * setter of these calls SetActions, which rebuilds Item.Actions from the current parts. The
 * constructor loads these parts, the AppliesTo objects and the application key from an existing
 * right. For any application other than GlobalContext.KeepApiApp it forces the object type to
 * EventType and turns Publish on. Validation through INotifyDataErrorInfo reports nothing until
 * IsSubmitting is true, and UpdateTags syncs Item.Tags with the server.
 */
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using static Lanmerel.Keep.WebApi.Model.BaseInfo;

namespace Lanmerel.Keep.Windows
{
    public class PermissionItemViewModel : BaseViewModel<OperationRightInfo>, INotifyDataErrorInfo
    {
        public bool IsUnlocked
        {
            get => GetProperty(() => IsUnlocked);
            set => SetProperty(() => IsUnlocked, value);
        }

        /// <summary>
        /// Changing the object type empties Linking, and through SetActions this drops the link
        /// actions from Item.Actions; the two derived flags are refreshed because both depend on
        /// System.
        /// </summary>
        public string System
        {
            get => GetItemProperty(() => System);
            set
            {
                SetItemProperty(() => System, value);
                RaisePropertyChanged(() => IsSystemSelected);
                RaisePropertyChanged(() => HasLinking);
                Linking = new string[] { };
            }
        }

        /// <summary>
        /// Each action flag setter rebuilds Item.Actions, so the flags and the stored array stay in
        /// step after every single change.
        /// </summary>
        public bool Create
        {
            get => GetProperty(() => Create);
            set
            {
                SetProperty(() => Create, value);
                SetActions();
            }
        }

        public bool Read
        {
            get => GetProperty(() => Read);
            set
            {
                SetProperty(() => Read, value);
                SetActions();
            }
        }

        public bool Update
        {
            get => GetProperty(() => Update);
            set
            {
                SetProperty(() => Update, value);
                SetActions();
            }
        }

        public bool Delete
        {
            get => GetProperty(() => Delete);
            set
            {
                SetProperty(() => Delete, value);
                SetActions();
            }
        }

        public bool Publish
        {
            get => GetProperty(() => Publish);
            set
            {
                SetProperty(() => Publish, value);
                SetActions();
            }
        }

        public System.Collections.Generic.List<object> AdvancedActions
        {
            get => GetProperty(() => AdvancedActions);
            set
            {
                SetProperty(() => AdvancedActions, value);
                SetActions();
            }
        }

        public string[] Linking
        {
            get => GetProperty(() => Linking);
            set
            {
                SetProperty(() => Linking, value);
                SetActions();
            }
        }

        public System.Collections.Generic.List<object> Tags
        {
            // An empty or missing tag array reads as null, not as an empty list; the setter keeps
            // only string elements.
            get => Item.Tags?.Any() != true ? null : Item.Tags.OfType<object>().ToList();
            set
            {
                Item.Tags = value != null ? value.OfType<string>().ToArray() : null;
                RaisePropertyChanged(() => Tags);
            }
        }
        /// <summary>
        /// Holds the tags last synced with the server; UpdateTags removes these before adding the
        /// current ones.
        /// </summary>
        public string[] PreviousTags { get; set; }
        public ObservableCollection<string> AvailableTags => GlobalContext.AvailableTags;
        /// <summary>
        /// Server calls happen only when Key is set; if Key is null, only PreviousTags is replaced.
        /// Removals run at the same time, additions run one after another, and then the shared tag
        /// list is reloaded. On an exception a message box is shown and PreviousTags keeps its old
        /// value.
        /// </summary>
        public async Task UpdateTags()
        {
            try
            {
                if (Key != null)
                {
                    //detach old
                    if (PreviousTags != null)
                    {
                        await Task.WhenAll(PreviousTags.Select(x =>
                        {
                            return GlobalContext.Client.RemoveTag2Async(Item, x);
                        }));
                    }
                    if(Item.Tags != null)
                    {
                        foreach(var tag in Item.Tags)
                        {
                            await GlobalContext.Client.AddTagAsync(Item, tag);
                        }
                    }
                    
                    //reload
                    await GlobalContext.LoadAvailableTags();
                }
                PreviousTags = Item.Tags;
            }
            catch (Exception x)
            {
                DXMessageBox.Show(GlobalContext.HandleException(x, nameof(BaseViewModel<BaseInfo>), nameof(UpdateTags)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }

        }

        public GrantTypes GrantType
        {
            get => GetItemProperty(() => GrantType);
            set => SetItemProperty(() => GrantType, value);
        }

        public bool IsSystemSelected => System != null;
        /// <summary>
        /// Evaluated on every read by asking GlobalContext for the links that apply to this
        /// permission.
        /// </summary>
        public bool HasLinking => GlobalContext.GetLinksForPermission(this).Any();
        public string LinkingText
        {
            get
            {
                // Returns the None resource unless some entry is an AddLink or RemoveLink action
                // or "*". Otherwise the prefixes are stripped and names are joined with commas,
                // AddLink names first, then RemoveLink names, then "*". Distinct merges
                // duplicates, so "AddLink:X" and "RemoveLink:X" produce one entry.
                return Linking.Any(x => x.StartsWith("AddLink:") || x.StartsWith("RemoveLink:") || x == "*") != true ? Properties.Resources.None : string.Join(", ",
                    (Linking.Where(x => x.StartsWith("AddLink:")).Select(x => x.Replace("AddLink:", "").AddSpacesToSentence(allowEndNumbers: true))
                    .Concat(Linking.Where(x => x.StartsWith("RemoveLink:")).Select(x => x.Replace("RemoveLink:", "").AddSpacesToSentence(allowEndNumbers: true)))
                    .Concat(Linking.Where(x => x == "*"))
                        ).Distinct());
            }
        }


        public string AppliesToText
        {
            get
            {
                // No objects gives the All resource and exactly one gives its CommonName. Three
                // objects give "3 " followed by the Objects resource.
                if (!AppliesTo.Any()) return Properties.Resources.All;
                if (AppliesTo.Count() <= 1) return AppliesTo.Single().CommonName;
                return $"{AppliesTo.Count()} {Properties.Resources.Objects}";
            }
        }

        public BaseInfo[] AppliesTo
        {
            get => GetProperty(() => AppliesTo);
            set
            {
                SetProperty(() => AppliesTo, value);
                RaisePropertyChanged(() => AppliesToText);
            }
        }

        public string ApplicationKey
        {
            get => GetProperty(() => ApplicationKey);
            set
            {
                // Only replacing an existing key empties AppliesTo. The constructor's first
                // assignment comes from null, so the AppliesTo objects it loaded are kept.
                if (ApplicationKey != null) AppliesTo = new BaseInfo[] { }; //remove applies to property
                SetProperty(() => ApplicationKey, value);
                RaisePropertyChanged(() => IsApplicationKeySelected);
            }
        }
        public bool IsApplicationKeySelected => ApplicationKey != null;

        public PermissionItemViewModel(OperationRightInfo operationRight = null, string applicationKey = null) : base(operationRight)
        {
            var operationRightActions = operationRight?.Actions ?? new string[] { };
            // A "*" action turns on all five flags. Each assignment also runs SetActions while
            // Linking and AdvancedActions are still unset.
            Create = operationRightActions.Any(x => x == "*" || x == "Create");
            Read = operationRightActions.Any(x => x == "*" || x == "Read");
            Update = operationRightActions.Any(x => x == "*" || x == "Update");
            Delete = operationRightActions.Any(x => x == "*" || x == "Delete");
            Publish = operationRightActions.Any(x => x == "*" || x == "Publish");
            // Any action that is neither a named flag nor a link action is kept here, and that
            // includes "*" itself.
            AdvancedActions = operationRightActions.Where(x => x != "Create" && x != "Read" && x != "Update" && x != "Delete" && x != "Publish" && !x.Contains("AddLink") && !x.Contains("RemoveLink")).OfType<object>().ToList();
            // A "*" action expands to the wildcard pair "AddLink:*" and "RemoveLink:*". Otherwise
            // Linking keeps only the AddLink and RemoveLink actions. Assigning it
            // rebuilds Item.Actions through SetActions.
            Linking = operationRightActions.Any(x => x == "*") ? new string[] { "AddLink:*", "RemoveLink:*" } : operationRightActions.Where(x => x.Contains("AddLink") || x.Contains("RemoveLink")).ToArray();
            // Only object links with the relation "AppliesTo" are taken; without an operation
            // right the array is empty.
            AppliesTo = operationRight?.ObjectLinks.Where(x => x.Relation == nameof(AppliesTo)).Select(x => new BaseInfo
            {
                Key = x.LinkedObjectKey,
                CommonName = x.CommonName
            }).ToArray() ?? new BaseInfo[] { };
            // An explicit applicationKey wins over the right's link with the relation
            // "Application".
            ApplicationKey = applicationKey ?? operationRight?.ObjectLinks?.SingleOrDefault(x => x.Relation == "Application")?.LinkedObjectKey;

            // A null key also differs from the Keep API app key and takes this branch. Setting
            // System here clears the Linking that was just loaded.
            if (ApplicationKey != GlobalContext.KeepApiApp.Key)
            {
                System = "EventType"; //only allow about event types for external apps
                Publish = true;
            }

            // Taking this snapshot means the first UpdateTags call removes the tags the right was
            // loaded with before adding the edited ones.
            PreviousTags = Item.Tags;

            // Each construction marks the item enabled, whatever value it was loaded with.
            Item.Enabled = true;
        }

        public void SetActions()
        {
            // Builds the flags in fixed order, then Linking, then the string entries of
            // AdvancedActions; a null part counts as empty. Example: Create and Read on, Linking
            // ["AddLink:X"], AdvancedActions ["Y"] gives ["Create", "Read", "AddLink:X", "Y"].
            Item.Actions = new string[] { Create ? "Create" : null, Read ? "Read" : null, Update ? "Update" : null, Delete ? "Delete" : null, Publish ? "Publish" : null }.Where(x => x != null).Concat(Linking ?? new string[] { }).Concat(AdvancedActions?.OfType<string>().ToArray() ?? new string[] { }).ToArray();
            RaisePropertyChanged(() => LinkingText);
        }

        bool isSubmitting = false;
        /// <summary>
        /// Setting this re-raises change notifications for the three validated properties, since
        /// what GetErrors returns for them depends on this flag.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => System);
                RaisePropertyChanged(() => ApplicationKey);
                RaisePropertyChanged(() => AdvancedActions);
            }
        }

        /// <summary>
        /// Before submission there are never errors. For a null name the checks run in order and
        /// only the first failing message is returned. The link check ignores case.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if ((propertyName == null || propertyName == nameof(System)))
            {
                if (IsSubmitting && string.IsNullOrEmpty(System))
                    return new string[] { Properties.Resources.Please_select_an_object_type };
            }
            if ((propertyName == null || propertyName == nameof(ApplicationKey)))
            {
                if (IsSubmitting && string.IsNullOrEmpty(ApplicationKey))
                    return new string[] { Properties.Resources.Please_select_an_application };
            }
            if ((propertyName == null || propertyName == nameof(AdvancedActions)))
            {
                if (IsSubmitting && AdvancedActions?.Any(x => x.ToString().ToLower().Contains("addlink:") || x.ToString().ToLower().Contains("removelink:")) == true)
                    return new string[] { Properties.Resources.Linking_Actions_Should_Be_Assigned_In_The_Linking_Section };
            }
            return null;
        }
        /// <summary>
        /// True when any of the three checks fails for the current state.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
