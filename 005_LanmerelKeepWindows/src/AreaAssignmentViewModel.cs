/*
 * Edits one area assignment. It loads the item, its assigned people, the folder's areas and
 * authority levels, and its area authority rows; it lets the user add, remove and edit rows; and
 * on save it writes everything back. Initialize runs the four independent loads together and only
 * then loads the rows, because each row's authority list is filtered using Areas and Authorities.
 * Edits are collected as change trackers. Saving first stores the assignment itself, then replays
 * each tracker as server calls, and finally broadcasts RefreshRequired. IsSubmitting drives
 * validation, so a missing name is reported only once a save has been attempted.
 */
using DevExpress.Mvvm;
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
    public class AreaAssignmentViewModel : DocumentViewModel<AreaAssignmentInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// The constructor is protected because instances come from ViewModelSource.Create in
        /// Create, which builds a generated subclass. That subclass raises change notifications for
        /// the virtual properties below.
        /// </summary>
        protected AreaAssignmentViewModel(AreaAssignmentInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, x =>
            {
                if (x.FolderKey == Folder.Key)
                {

                }
            });
        }

        /// <summary>
        /// Create sets Folder after construction, so nothing in the constructor can read it. The
        /// caption falls back to the new-assignment text when CommonName is null, and the method
        /// returns an already completed task.
        /// </summary>
        public static Task<AreaAssignmentViewModel> Create(FolderInfo folder, AreaAssignmentInfo areaAssignment)
        {
            var viewModel = ViewModelSource.Create(() => new AreaAssignmentViewModel(areaAssignment));
            viewModel.Caption = viewModel.CommonName ?? Properties.Resources.New_Area_Assignment;
            viewModel.CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Spreadsheet/AllowUsersToEditRanges_16x16.png");
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Runs the load sequence. It attaches the change handlers only after loading and then
        /// clears IsDirty, so filling the collections is not counted as a user edit.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // LoadAssignedAreaAuthorities must wait for this step: its per-row filtering reads
                // Areas and Authorities, and they would still be empty if it ran in parallel.
                await Task.WhenAll(LoadItem(), LoadAssignedPeople(), LoadAreas(), LoadAuthorities());
                await LoadAssignedAreaAuthorities();
                AddCollectionChangedEventHandler(AssignedPeople);
                AddCollectionChangedEventHandler(AssignedAreaAuthorities);
                IsDirty = false;
            }
            catch (Exception ex)
            {
                // Any failure while loading lands here, because the loaders rethrow while
                // IsInitialized is false. The error is shown and the document is closed rather
                // than left half-filled.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AreaAssignmentViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Skipped when Item.Key is null, which leaves the empty initial collection. Each person is
        /// wrapped as an association flagged true.
        /// </summary>
        public async Task LoadAssignedPeople()
        {
            try
            {
                if (Item.Key != null)
                {
                    var people = await GlobalContext.Client.GetReferencingObjectsAsync<PersonInfo>(Item);
                    AssignedPeople = new ObservableCollection<AssociationViewModel>(people.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                // During initialization the error is passed up to Initialize. Afterwards it is
                // only handed to HandleException and no message box is shown.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(AreaAssignmentViewModel), nameof(LoadAssignedPeople));
            }
        }

        /// <summary>
        /// Builds one row per connected AreaAuthorityInfo and ignores other connected types. It
        /// then reads each row's area and authority keys from its object links and filters the
        /// authority choices for that row.
        /// </summary>
        public async Task LoadAssignedAreaAuthorities()
        {
            try
            {
                if (Item.Key != null)
                {
                    var authorities = await GlobalContext.Client.GetConnectedObjectsAsync(Item);
                    AssignedAreaAuthorities = new ObservableCollection<AreaAuthorityItemViewModel>(authorities.OfType<AreaAuthorityInfo>().Select(x => AreaAuthorityItemViewModel.Create(x)));
                    RaisePropertyChanged(() => HasAssignedAreaAuthorities);
                    foreach (var authority in AssignedAreaAuthorities)
                    {
                        // SingleOrDefault yields null when the link is absent and throws if a row
                        // has two links with the same relation.
                        authority.AreaKey = authority.Item.ObjectLinks.SingleOrDefault(x => x.Relation == "BoschArea")?.LinkedObjectKey;
                        authority.AuthorityKey = authority.Item.ObjectLinks.SingleOrDefault(x => x.Relation == "BoschAuthorityLevel")?.LinkedObjectKey;
                        GetAuthoritiesForAreaAuthority(authority);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(AreaAssignmentViewModel), nameof(LoadAssignedAreaAuthorities));
            }
        }

        /// <summary>
        /// Fills Areas from a folder search. Only results that are BoschAreaInfo are kept, even if
        /// the search returns other types.
        /// </summary>
        public async Task LoadAreas()
        {
            try
            {
                var items = await GlobalContext.Client.SearchAsync(Folder, "type:BoschArea");
                Areas = new ObservableCollection<BaseViewModel<BoschAreaInfo>>(items.OfType<BoschAreaInfo>().Select(x => new BaseViewModel<BoschAreaInfo>(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(AreaAssignmentViewModel), nameof(LoadAreas));
            }
        }

        /// <summary>
        /// Same pattern as LoadAreas, for authority levels. Both lists act as the lookup tables for
        /// row keys in GetAuthoritiesForAreaAuthority and Saving.
        /// </summary>
        public async Task LoadAuthorities()
        {
            try
            {
                var items = await GlobalContext.Client.SearchAsync(Folder, "type:BoschAuthorityLevel");
                Authorities = new ObservableCollection<BaseViewModel<BoschAuthorityLevelInfo>>(items.OfType<BoschAuthorityLevelInfo>().Select(x => new BaseViewModel<BoschAuthorityLevelInfo>(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(AreaAssignmentViewModel), nameof(LoadAuthorities));
            }
        }

        /// <summary>
        /// Changes to AssignedPeople and HasAssignedAreaAuthorities are not passed to the base
        /// handler; every other property is. Separately, Caption follows CommonName, so a blank or
        /// whitespace-only name shows the new-assignment text.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AssignedPeople) && e.PropertyName != nameof(HasAssignedAreaAuthorities))
            {
                base.OnPropertyChanged(sender, e);
            }
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Area_Assignment;
            }
        }

        /// <summary>
        /// This handler receives both collection changes and property changes from items. When a
        /// row's AreaKey changes, that row's authority choices are rebuilt.
        /// HasAssignedAreaAuthorities is raised on every event, because it is computed and has no
        /// setter of its own.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (e is PropertyChangedEventArgs args && args.PropertyName == nameof(AreaAuthorityItemViewModel.AreaKey))
            {
                GetAuthoritiesForAreaAuthority((AreaAuthorityItemViewModel)sender);
            }
            RaisePropertyChanged(() => HasAssignedAreaAuthorities);
            base.CollectionChanged(sender, e);
        }

        /// <summary>
        /// Resolves the row's area, takes that area's panel link, and keeps only authority levels
        /// that have any link to the same key. Example: if area A links to panel P, the row offers
        /// only authorities whose links include P. SingleOrDefault throws if two areas share the
        /// key.
        /// </summary>
        private void GetAuthoritiesForAreaAuthority(AreaAuthorityItemViewModel areaAuthority)
        {
            var area = Areas.SingleOrDefault(x => x.Key == areaAuthority.AreaKey);
            // An area with no BoschPanel link also leaves panelKey null.
            var panelKey = area?.Item.ObjectLinks.SingleOrDefault(x => x.Relation == "BoschPanel")?.LinkedObjectKey;
            // When panelKey is null, this keeps only authorities that have a link whose
            // LinkedObjectKey is null.
            areaAuthority.Authorities = new ObservableCollection<BaseViewModel<BoschAuthorityLevelInfo>>(Authorities.Where(x => x.Item.ObjectLinks.Select(y => y.LinkedObjectKey).Contains(panelKey)));
        }

        public void AddAreaAuthority()
        {
            // The new row wraps no server object. Saving's Add branch creates that object and
            // stores it in the row's Item.
            AssignedAreaAuthorities.Add(AreaAuthorityItemViewModel.Create(null));
        }

        public void DeleteAreaAuthority(AreaAuthorityItemViewModel areaAuthority)
        {
            AssignedAreaAuthorities.Remove(areaAuthority);
        }

        /// <summary>
        /// If the name or any row has validation errors, the method returns without saving.
        /// IsSubmitting then stays set, so GetErrors keeps reporting the missing name. The
        /// assignment itself is written only when IsDirty, but trackers are replayed in either
        /// case.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (!AssignedAreaAuthorities.Any(x => x.HasErrors))
                    {
                        if (IsDirty)
                        {
                            // An empty Href is treated as not yet stored. The add call's result
                            // replaces Item, so the Key used by the link calls below comes from
                            // the server.
                            if (String.IsNullOrEmpty(Href))
                            {
                                Item = await GlobalContext.Client.AddAreaAssignmentInfoAsync(Folder, Item);
                            }
                            else
                            {
                                await GlobalContext.Client.UpdateAreaAssignmentInfoAsync(Item);
                            }
                        }
                        RefreshAssociationsCommand?.Execute(null);
                        // The loop walks a ToList snapshot because it removes trackers from
                        // ChangeTrackers while iterating.
                        foreach (var changeTracker in ChangeTrackers.ToList())
                        {
                            // This is an exact type match, so subclasses of AssociationViewModel
                            // fall through to the area authority check.
                            if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                            {
                                var association = changeTracker.KeepObject as AssociationViewModel;
                                if (association != null)
                                {
                                    if (association.Item is PersonInfo)
                                    {
                                        if (changeTracker.ChangeType == ChangeType.Add)
                                        {
                                            await GlobalContext.Client.AssignConnectedObjectAsync((PersonInfo)association.Item, Item, "AreaAssignment");
                                        }
                                        else if (changeTracker.ChangeType == ChangeType.Update)
                                        {
                                            // An update is replayed as unlinking the previous
                                            // person and then linking the new one; PreviousItem
                                            // must still hold the old person at this point.
                                            await GlobalContext.Client.RemoveConnectedObjectAsync((PersonInfo)association.PreviousItem, Item, "AreaAssignment");
                                            await GlobalContext.Client.AssignConnectedObjectAsync((PersonInfo)association.Item, Item, "AreaAssignment");
                                        }
                                        else if (changeTracker.ChangeType == ChangeType.Delete)
                                        {
                                            await GlobalContext.Client.RemoveConnectedObjectAsync((PersonInfo)association.Item, Item, "AreaAssignment");
                                        }
                                    }
                                    association.PreviousItem = null;
                                }
                            }
                            else if (changeTracker.KeepObject is AreaAuthorityItemViewModel)
                            {
                                var areaAuthority = ((AreaAuthorityItemViewModel)changeTracker.KeepObject).Item;
                                if (changeTracker.ChangeType == ChangeType.Add)
                                {
                                    // Looks up the chosen area and authority by key. Either can be
                                    // null when the row's key is unset or unmatched, and both are
                                    // passed as they are to AddAreaAuthorityAsync.
                                    var area = Areas.SingleOrDefault(x => x.Key == ((AreaAuthorityItemViewModel)changeTracker.KeepObject).AreaKey)?.Item;
                                    var authority = Authorities.SingleOrDefault(x => x.Key == ((AreaAuthorityItemViewModel)changeTracker.KeepObject).AuthorityKey)?.Item;
                                    var authorityViewModel = (AreaAuthorityItemViewModel)changeTracker.KeepObject;
                                    var result = await GlobalContext.Client.AddAreaAuthorityAsync(Folder, Item.CommonName, area, authority);
                                    // The created object is stored back in the row before the
                                    // following calls, which read the row's Item to link it to
                                    // this assignment and to its area and authority.
                                    authorityViewModel.Item = result;
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, ((AreaAuthorityItemViewModel)changeTracker.KeepObject).Item, "AreaAuthority");
                                    await SetConnectedObject(((AreaAuthorityItemViewModel)changeTracker.KeepObject).Item, "BoschArea", ((AreaAuthorityItemViewModel)changeTracker.KeepObject).AreaKey, Areas);
                                    await SetConnectedObject(((AreaAuthorityItemViewModel)changeTracker.KeepObject).Item, "BoschAuthorityLevel", ((AreaAuthorityItemViewModel)changeTracker.KeepObject).AuthorityKey, Authorities);
                                }
                                else if (changeTracker.ChangeType == ChangeType.Update)
                                {
                                    // An updated row keeps its server object, and only its area
                                    // and authority links are set again from the row's current
                                    // keys.
                                    await SetConnectedObject(areaAuthority, "BoschArea", ((AreaAuthorityItemViewModel)changeTracker.KeepObject).AreaKey, Areas);
                                    await SetConnectedObject(areaAuthority, "BoschAuthorityLevel", ((AreaAuthorityItemViewModel)changeTracker.KeepObject).AuthorityKey, Authorities);
                                }
                                else if (changeTracker.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.DeleteAreaAuthorityAsync(areaAuthority);
                                }
                            }
                            ChangeTrackers.Remove(changeTracker);
                        }
                        // Other views matching this folder and type are told to refresh, with the
                        // saved key and name.
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(AreaAssignmentInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                        // Each tracker is removed once stored; if a call throws, the remaining
                        // ones stay and a later save sends only those again.
                        ChangeTrackers.Clear();
                        IsDirty = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AreaAssignmentViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// The action passed in is replaced by one that deletes the assignment, broadcasts
        /// RefreshRequired without a name, and closes. base.Delete receives the replacement.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteAreaAssignmentInfoAsync(Item);
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(AreaAssignmentInfo), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception ex)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AreaAssignmentViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AreaAuthorityItemViewModel> AssignedAreaAuthorities { get; set; } = new ObservableCollection<AreaAuthorityItemViewModel>();
        /// <summary>
        /// Computed from AssignedAreaAuthorities, so it is raised by hand from
        /// LoadAssignedAreaAuthorities and CollectionChanged.
        /// </summary>
        public virtual bool HasAssignedAreaAuthorities => AssignedAreaAuthorities.Any();
        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }
        public virtual ObservableCollection<BaseViewModel<BoschAreaInfo>> Areas { get; set; } = new ObservableCollection<BaseViewModel<BoschAreaInfo>>();
        public virtual ObservableCollection<BaseViewModel<BoschAuthorityLevelInfo>> Authorities { get; set; } = new ObservableCollection<BaseViewModel<BoschAuthorityLevelInfo>>();

        private bool isSubmitting;
        /// <summary>
        /// The setter copies the flag to rows that have a change tracker, so those rows can
        /// validate too. It then raises CommonName so bindings query GetErrors again and show or
        /// clear the name error.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                foreach (var changeTracker in ChangeTrackers.Select(x => x.KeepObject).OfType<AreaAuthorityItemViewModel>())
                {
                    changeTracker.IsSubmitting = value;
                }
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
            }
        }

        /// <summary>
        /// A null name means whole-object errors and includes the name check, which HasErrors
        /// relies on. The result is null when the name is valid or no save has been attempted.
        /// Example: with IsSubmitting true and CommonName "", one message is returned.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && String.IsNullOrEmpty(CommonName))
                {
                    return new string[] { Properties.Resources.Please_enter_a_display_name };
                }
            }
            return null;
        }
        public bool HasErrors => GetErrors(null) != null;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
