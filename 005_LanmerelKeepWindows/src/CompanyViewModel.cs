/*
 * Edits one company record in a document view. Initialize loads the item, its connected contact,
 * alternate contact, employees and projects, and all projects in the folder at the same time, then
 * watches the two assigned collections for edits. Saving adds or updates the company, rewrites
 * both contact links, replays recorded collection changes as Employee or Project link calls, and
 * broadcasts RefreshRequired. A Messenger handler registered in the constructor listens for such
 * broadcasts to reload projects or rename people shown here. The only validation rule is a
 * non-empty display name, and it applies only once a save has been attempted.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Document view model for a company; it implements INotifyDataErrorInfo itself so GetErrors
    /// can switch the display-name check on only after a save attempt.
    /// </summary>
    public class CompanyViewModel : GenericDocumentViewModel<GenericInfo, CompanyModel>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backs IsSubmitting; only Saving sets it, always to true, and nothing in this class
        /// resets it, so the name check stays on after the first save attempt.
        /// </summary>
        private bool isSubmitting;

        /// <summary>
        /// Virtual so the ViewModelSource proxy made in Create can raise change notifications;
        /// LoadContact fills it and Saving writes its Item back as the "Contact" link.
        /// </summary>
        public virtual AssociationViewModel Contact { get; set; }
        public virtual AssociationViewModel AlternateContact { get; set; }

        public string Notes
        {
            get => GetGenericProperty(() => Notes);
            set => SetGenericProperty(() => Notes, value);
        }

        /// <summary>
        /// Start empty so bindings have a collection before loading; the loaders replace the whole
        /// instance rather than adding to it.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedEmployees { get; set; } = new();
        public virtual ObservableCollection<AssociationViewModel> AssignedProjects { get; set; } = new();
        /// <summary>
        /// All Project generics in the folder, independent of this company, unlike AssignedProjects
        /// which holds only those connected to it.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Projects { get; set; } = new();

        /// <summary>
        /// Protected so instances come from Create, which wraps construction in a ViewModelSource
        /// proxy and sets Folder afterwards.
        /// </summary>
        protected CompanyViewModel(GenericInfo item) : base(item)
        {
            // The two checks below are independent, so one message can both reload Projects and
            // rename people.
            Messenger.Default.Register<RefreshRequired>(this, async delegate (RefreshRequired x)
            {
                // Reloads the folder's project list when a Project generic in the same folder was
                // changed elsewhere; failures are reported, not rethrown, because nothing awaits
                // this handler.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "Project")
                {
                    try
                    {
                        await LoadProjects();
                    }
                    catch (Exception ex)
                    {
                        GlobalContext.HandleException(ex, nameof(CompanyViewModel), nameof(LoadProjects));
                    }
                }

                // A message with a key and a name renames every matching person here: contact,
                // alternate contact and each matching employee entry, since no branch excludes the
                // others.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    IsRefreshing = true;

                    if (Contact?.Key == x.ItemKey)
                        Contact.CommonName = x.CommonName;

                    if (AlternateContact?.Key == x.ItemKey)
                        AlternateContact.CommonName = x.CommonName;

                    foreach (AssociationViewModel people in AssignedEmployees.Where(y => y.Key == x.ItemKey))
                        people.CommonName = x.CommonName;

                    IsRefreshing = false;
                }
            });
        }

        /// <summary>
        /// Returns an already completed task; for a new company CommonName is null, so the caption
        /// falls back to the New_Company resource until a name is typed.
        /// </summary>
        public static Task<CompanyViewModel> Create(FolderInfo folder, GenericInfo company)
        {
            var companyDocument = ViewModelSource.Create(() => new CompanyViewModel(company));
            companyDocument.Caption = companyDocument.CommonName ?? Properties.Resources.New_Company;
            companyDocument.CaptionImage = DXImageHelper.GetImageSource("/Images/Business Objects/BODepartment_16x16.png");
            companyDocument.Folder = folder;
            return Task.FromResult(companyDocument);
        }

        /// <summary>
        /// A failure in any loader reaches this catch, because loaders rethrow while IsInitialized
        /// is false; the error is shown and the document closes.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadItem(), LoadContact(), LoadAlternateContact(), LoadAssignedEmployees(), LoadAssignedProjects(), LoadProjects());

                // Attached only after the loads finish, because the loaders replace
                // AssignedEmployees and AssignedProjects; handlers attached earlier would sit on
                // the discarded empty collections.
                AddCollectionChangedEventHandler(AssignedEmployees);
                AddCollectionChangedEventHandler(AssignedProjects);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(CompanyViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// An unsaved company (null Key) has no links, so nothing is loaded and Contact stays null.
        /// </summary>
        private async Task LoadContact()
        {
            try
            {
                if (Item.Key != null)
                {
                    BaseInfo[] people = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Contact")).ToArray();
                    // OfType skips non-person results; SingleOrDefault gives null when no person
                    // is linked and throws when more than one is, and a null person still gets
                    // wrapped.
                    Contact = new AssociationViewModel(people.OfType<PersonInfo>().SingleOrDefault(), true);
                }
            }
            catch (Exception e)
            {
                // Before initialization the exception goes up to Initialize so the document
                // closes; afterwards it is only reported and the previous Contact is kept.
                if (!IsInitialized) throw e;
                GlobalContext.HandleException(e, nameof(PersonViewModel), nameof(LoadContact));
            }
        }

        private async Task LoadAlternateContact()
        {
            try
            {
                if (Item.Key != null)
                {
                    BaseInfo[] people = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "AlternateContact")).ToArray();
                    AlternateContact = new AssociationViewModel(people.OfType<PersonInfo>().SingleOrDefault(), true);
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw e;
                GlobalContext.HandleException(e, nameof(PersonViewModel), nameof(LoadAlternateContact));
            }
        }

        private async Task LoadAssignedEmployees()
        {
            try
            {
                if (Item.Key != null)
                {
                    BaseInfo[] people = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Employee")).ToArray();
                    // Every connected object becomes an entry, with no type filter, unlike
                    // LoadContact.
                    AssignedEmployees = new ObservableCollection<AssociationViewModel>(people.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw e;
                GlobalContext.HandleException(e, nameof(PersonViewModel), nameof(LoadAssignedEmployees));
            }
        }

        public async Task LoadAssignedProjects()
        {
            try
            {
                if (Item.Key != null)
                {
                    BaseInfo[] projects = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Project")).ToArray();
                    AssignedProjects = new ObservableCollection<AssociationViewModel>(projects.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw e;
                GlobalContext.HandleException(e, nameof(PersonViewModel), nameof(LoadAssignedProjects));
            }
        }

        public async Task LoadProjects()
        {
            try
            {
                // No Key check here, since the list comes from the folder rather than from this
                // company's links.
                GenericInfo[] projects = (await GlobalContext.Client.GetGenericsAsync(Folder, "Project")).ToArray();
                Projects = new ObservableCollection<AssociationViewModel>(projects.Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw e;
                GlobalContext.HandleException(e, nameof(PersonViewModel), nameof(LoadProjects));
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to Projects bypass the base handler, including the reload triggered by the
            // Messenger handler.
            if (e.PropertyName != nameof(Projects))
                base.OnPropertyChanged(sender, e);

            // Caption follows the name; a blank or whitespace name such as "  " shows New_Company
            // instead.
            if (e.PropertyName == nameof(CommonName))
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Company;
        }

        public override async Task Saving()
        {
            try
            {
                // Set before HasErrors so the display-name rule in GetErrors is active; with an
                // empty name nothing is saved and the binding shows the error.
                IsSubmitting = true;

                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // A null Key means the company was never stored, so it is added and Item
                        // is replaced by the server's copy, giving it a Key before any link calls
                        // below use it.
                        if (Item.Key == null)
                        {
                            Item.TypeName = "Company";
                            // An item with no values is sent as an empty JSON object.
                            if (Item.Values == null)
                                Item.Values = "{}";
                            Item = await GlobalContext.Client.AddGenericAsync(Folder, Item);
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateGenericAsync(Item);
                        }
                    }

                    // Make Contact and/or AlternateContact assignments.
                    await SetConnectedObject(Item, "Contact", Contact?.Item);
                    // Both contact links are written on every successful save, even when IsDirty
                    // is false.
                    await SetConnectedObject(Item, "AlternateContact", AlternateContact?.Item);

                    // Assign changes made AssignedEmployees and AssignedProjects collections
                    foreach (var changeTracker in ChangeTrackers.ToArray())
                    {
                        // Only trackers whose object is exactly AssociationViewModel make link
                        // calls; any other tracker is still removed below without a call.
                        if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                        {
                            if (changeTracker.KeepObject is AssociationViewModel association)
                            {
                                // The wrapped item's type selects the link: a PersonInfo is an
                                // Employee link, a GenericInfo a Project link.
                                switch (association.Item)
                                {
                                    case PersonInfo _:
                                        switch (changeTracker.ChangeType)
                                        {
                                            case ChangeType.Create:
                                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item, "Employee");
                                                break;

                                            case ChangeType.Update:
                                                // A replaced entry removes the link to the item it
                                                // held before and then links the new one.
                                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.PreviousItem, "Employee");
                                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item, "Employee");
                                                break;

                                            case ChangeType.Delete:
                                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.Item, "Employee");
                                                break;
                                        }
                                        break;

                                    case GenericInfo _:
                                        switch (changeTracker.ChangeType)
                                        {
                                            case ChangeType.Create:
                                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item, "Project");
                                                break;

                                            case ChangeType.Update:
                                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.PreviousItem, "Project");
                                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item, "Project");
                                                break;

                                            case ChangeType.Delete:
                                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.Item, "Project");
                                                break;
                                        }
                                        break;
                                }

                                // Cleared so a later replacement compares against the item now
                                // linked.
                                association.PreviousItem = null;
                            }
                        }

                        ChangeTrackers.Remove(changeTracker);
                    }

                    // Carries the saved name so other open documents can update captions and
                    // names; CommonName is read after the add, from the server's copy.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "Company", ItemKey = Item.Key, CommonName = Item.CommonName });
                    // Each tracker is removed once its link call has succeeded; if one throws,
                    // only the unsent ones are still pending for the next save.
                    ChangeTrackers.Clear();
                    // Reached only when every call succeeded; on an exception the document stays
                    // dirty and the error is shown.
                    IsDirty = false;
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(CompanyViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The incoming action is replaced by one that deletes on the server, broadcasts the
        /// removal and closes the document, and that action is handed to the base Delete.
        /// </summary>
        public override void Delete(Action action)
        {
            action = new Action(async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteGenericAsync(Item);
                    // CommonName is left null, so receivers of this message skip their rename
                    // branch.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "Company", ItemKey = Item.Key });
                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(CompanyViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });

            base.Delete(action);
        }

        #region INotifyDataErrorInfo

        /// <summary>
        /// Hidden from generated DevExpress layouts, as is HasErrors.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // Force RaisePropertyChanged for CommonName.
                RaisePropertyChanged(() => IsSubmitting);
                // Re-notifying CommonName makes its bindings query GetErrors again now that
                // IsSubmitting may have switched the rule on.
                RaisePropertyChanged(() => CommonName);
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// A null propertyName asks for entity-level errors, which HasErrors uses; only CommonName
        /// has a rule, and a whitespace-only name passes because IsNullOrEmpty is used.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                    return new[] { Properties.Resources.Please_enter_a_display_name };
            }

            // Null, not an empty sequence, means no errors, and HasErrors depends on that.
            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        private void RaiseErrorsChanged(string propertyName)
        {
            // Raise the ErrorsChanged event for the given property.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion
    }
}
