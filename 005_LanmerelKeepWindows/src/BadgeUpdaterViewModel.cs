/*
 * Lets a user copy a badge type's access levels onto the people listed for it, in a modal dialog.
 * ShowDialog builds the view model as a DevExpress POCO proxy and blocks on the window. Initialize
 * loads two things in parallel: the people that reference the badge type, and the folder's access
 * levels, narrowed to those linked to the badge type. Syncing walks People and adds each missing
 * badge access level. When add-only is off and the user confirms, it also removes the person's
 * other access levels, then broadcasts a RefreshRequired message. The constructor's messenger
 * handler answers such messages, including that one, by reloading the affected lists.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class BadgeUpdaterViewModel : DocumentViewModel<BadgeTypeInfo>
    {
        #region Properties
        /// <summary>
        /// Set only by ShowDialog and used by Close to shut the window.
        /// </summary>
        private BadgeUpdaterView BadgeUpdaterView { get; set; }
        public virtual string Title { get; set; }
        public virtual bool IsSyncing { get; set; }
        public virtual DelegateCommand RefreshAccessLevelAssociationsCommand { get; set; }

        private BadgeUpdaterItemViewModel selectedPerson;

        /// <summary>
        /// Setting a person also raises PersonsAccessLevels, because that header text is built from
        /// the selection.
        /// </summary>
        public BadgeUpdaterItemViewModel SelectedPerson
        {
            get { return selectedPerson; }
            set
            {
                selectedPerson = value;
                RaisePropertyChanged(() => SelectedPerson);
                RaisePropertyChanged(() => PersonsAccessLevels);
            }
        }

        /// <summary>
        /// Header for the person's access-level list: the resource prefix plus the person's
        /// CommonName, or the no-selection text when SelectedPerson is null.
        /// </summary>
        public string PersonsAccessLevels
        {
            get
            {
                if (SelectedPerson != null)
                    return Resources.Access_Levels_for + SelectedPerson.CommonName;
                return Resources.No_Selected_Person;
            }
        }

        public string BadgeTypeAccessLevels
        {
            get
            {
                return Resources.Access_Levels_for + Item.CommonName;
            }
        }

        public virtual bool IsAddOnly { get; set; }
        /// <summary>
        /// The loaders replace these collections instead of filling them. As virtual properties on
        /// the ViewModelSource proxy, their setters raise the change notice.
        /// </summary>
        public virtual ObservableCollection<BadgeUpdaterItemViewModel> People { get; set; } = new ObservableCollection<BadgeUpdaterItemViewModel>();
        /// <summary>
        /// AllAssignedAccessLevels holds every access level found in the folder.
        /// BadgeAssignedAccessLevels and PersonAccessLevels are subsets of it, chosen by object
        /// links.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AllAssignedAccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> BadgeAssignedAccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> PersonAccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedAccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();

        /// <summary>
        /// Raw access levels from the folder search, kept so Syncing can map a link key to the
        /// AccessLevelInfo the client calls need. It is null until LoadBadgeAccessLevels has run.
        /// </summary>
        IEnumerable<AccessLevelInfo> allAccessLevels;

        #endregion Properties

        #region Constructors
        public BadgeUpdaterViewModel(BadgeTypeInfo item = null) : base(item)
        {
            // Handles RefreshRequired messages for this dialog's folder. The three type checks are
            // independent of each other. An async Action cannot hand exceptions back to the
            // sender, so any failure, including from the awaited loads, is passed to
            // GlobalContext.HandleException.
            MessengerExtensions.Register(Messenger.Default, this, new Action<RefreshRequired>(async x =>
            {
                try
                {
                    if (x.FolderKey == Folder.Key)
                    {
                        if (x.ForType == typeof(BadgeTypeInfo) && x.ItemKey == Item.Key)
                        {
                            // The badge type itself changed, so it is refetched. Each listed
                            // person is then rewrapped, because every wrapper is constructed with
                            // the badge type, and the badge's access levels are recomputed.
                            var badgeType = await GlobalContext.Client.GetByIdsAsync(new[] { Item.Key });
                            // FirstOrDefault leaves Item null if the fetch returns no
                            // BadgeTypeInfo.
                            this.Item = badgeType.OfType<BadgeTypeInfo>().FirstOrDefault();
                            this.People = new ObservableCollection<BadgeUpdaterItemViewModel>(
                                People.Select(y => new BadgeUpdaterItemViewModel(y.Item, this.Item)));
                            await LoadBadgeAccessLevels();
                        }

                        if (x.ForType == typeof(PersonInfo) && People.Any(y => y.Item.Key == x.ItemKey))
                        {
                            // A refreshed selected person is deselected and its list emptied,
                            // because LoadPeople builds new wrapper objects and the old selection
                            // would not be among them.
                            if (SelectedPerson?.Key == x.ItemKey)
                            {
                                SelectedPerson = null;
                                this.PersonAccessLevels.Clear();
                            }
                            await LoadPeople();
                        }

                        if (x.ForType == typeof(AccessLevelInfo))
                        {
                            // Only a list that shows the changed access level is reloaded. The
                            // person list is recomputed locally from AllAssignedAccessLevels
                            // without a server call.
                            if (this.BadgeAssignedAccessLevels.Any(y => y.Item.Key == x.ItemKey))
                            {
                                await LoadBadgeAccessLevels();
                            }
                            if (this.PersonAccessLevels.Any(y => y.Item.Key == x.ItemKey))
                            {
                                LoadPersonAccessLevels(SelectedPerson);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(BadgeUpdaterViewModel), nameof(RefreshRequired));
                }
            }));
        }


        #endregion Constructors

        #region Methods

        public static BadgeUpdaterViewModel ShowDialog(FolderInfo folder, BadgeTypeInfo badgeType)
        {
            // ViewModelSource.Create returns a generated subclass, so the virtual properties above
            // raise PropertyChanged when set.
            var viewModel = ViewModelSource.Create(() => new BadgeUpdaterViewModel(badgeType));
            viewModel.Title = Resources.Sync_Access_Levels_for + badgeType.CommonName;
            viewModel.Folder = folder;

            viewModel.BadgeUpdaterView = new BadgeUpdaterView { Owner = GlobalContext.MainView };
            viewModel.BadgeUpdaterView.DataContext = viewModel;
            // Window.ShowDialog blocks until the window closes, so the view model is returned only
            // after the dialog ends.
            viewModel.BadgeUpdaterView.ShowDialog();

            return viewModel;
        }

        protected override async Task Initialize()
        {
            // Both loads run concurrently. Each one rethrows while IsInitialized is false, so a
            // failure surfaces from Initialize instead of being reported.
            await Task.WhenAll(LoadPeople(), LoadBadgeAccessLevels());
            // Every dialog starts in add-only mode, so Syncing removes nothing until the user
            // turns it off.
            IsAddOnly = true;
            RaisePropertyChanged(() => IsAddOnly);
        }

        private async Task LoadPeople()
        {
            try
            {
                // A badge type without a key has no referencing people to query, and the list is
                // left as it is.
                if (Item.Key != null)
                {
                    // People are the PersonInfo objects that point to this badge type through the
                    // BadgeType relation, sorted by CommonName.
                    var people = await GlobalContext.Client.GetReferencingObjectsAsync<PersonInfo>(Item, "BadgeType");
                    this.People = new ObservableCollection<BadgeUpdaterItemViewModel>(people.OrderBy(z => z.CommonName).Select(x => new BadgeUpdaterItemViewModel(x, Item)));
                }
            }
            catch (Exception ex)
            {
                // During a later messenger refresh the error is reported and the old list stays in
                // place.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(BadgeUpdaterViewModel), nameof(LoadPeople));
            }

        }

        /// <summary>
        /// Fire-and-forget entry point for the view; Syncing does its own error handling once
        /// initialized.
        /// </summary>
        public async void Sync()
        {
            await Syncing();
        }

        public virtual async Task Syncing()
        {
            try
            {
                IsSyncing = true;
                // In add-only mode the prompt is skipped and the answer counts as Yes.
                var continueAnswer = IsAddOnly ? System.Windows.MessageBoxResult.Yes : DXMessageBox.Show(
                    Resources.The_option_add_remove_is_currently_selected_and_some_people_may_have_access_levels_removed_Would_you_like_to_continue,
                    Resources.Continue_Syncing,
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question,
                    System.Windows.MessageBoxResult.Cancel);
                foreach (var person in People)
                {
                   // Badge access levels the person has no AccessLevel link to. The query is lazy,
                   // so it is evaluated at toAdd.Any() and again in the foreach, after any
                   // removals for this person.
                   var toAdd = BadgeAssignedAccessLevels.Where(t => !person.Item.ObjectLinks.Any(l => l.Relation == "AccessLevel" && l.LinkedObjectKey == t.Key));

                    //Only remove access levels if the option is set
                    if (!IsAddOnly)
                    {
                        // The confirmation is asked once before the run. Answering No stops the
                        // run before any change is made. No refresh is sent in that case.
                        if (continueAnswer == System.Windows.MessageBoxResult.Yes)
                        {
                            // Links to access levels outside the badge type's set. Example: badge
                            // levels {A,B} and person links {B,C} give toRemove {C} and toAdd {A}.
                            var toRemove = person.Item.ObjectLinks.Where(l => l.Relation == "AccessLevel" && !BadgeAssignedAccessLevels.Any(t => t.Key == l.LinkedObjectKey));
                            if (toRemove.Any())
                            {
                                foreach (var item in toRemove)
                                {
                                    // Links whose key is not among the folder's access levels are
                                    // skipped. SingleOrDefault throws if two loaded access levels
                                    // share the key, and that lands in the catch below.
                                    AccessLevelInfo accessLevelInfo = allAccessLevels.SingleOrDefault(a => a.Key == item.LinkedObjectKey);
                                    if (accessLevelInfo != null) await GlobalContext.Client.RemoveAccessLevelFromPersonAsync(person.Item, accessLevelInfo);
                                }
                            }
                        }
                        else
                        {
                            IsSyncing = false;
                            return;
                        }
                    }

                    if (toAdd.Any())
                    {
                        foreach (var item in toAdd)
                        {
                            AccessLevelInfo accessLevelInfo = allAccessLevels.SingleOrDefault(a => a.Key == item.Key);
                            if (accessLevelInfo != null) await GlobalContext.Client.SetAccessLevelForPersonAsync(person.Item, accessLevelInfo);
                        }
                    }

                }

                // The key falls back from the selected person, to the first listed person, to the
                // badge type. This instance is registered for RefreshRequired, so it receives the
                // message too. With a listed person's key, the handler clears a matching selection
                // and reloads People. With the badge type's key, the PersonInfo check does not
                // match.
                Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(PersonInfo), ItemKey = SelectedPerson?.Key ?? People.FirstOrDefault()?.Key ?? Item.Key });
                IsSyncing = false;
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                // Resetting here keeps a failed run from leaving IsSyncing true.
                IsSyncing = false;
                GlobalContext.HandleException(ex, nameof(BadgeUpdaterViewModel), nameof(Syncing));
             }

        }

        private async Task LoadBadgeAccessLevels()
        {
            try
            {
                if (Item.Key != null)
                {
                    // All access levels in the folder are fetched, and the filter to the badge
                    // type is done locally.
                    var items = await GlobalContext.Client.SearchAsync(Folder, "type:AccessLevel");
                    // allAccessLevels stays a lazy OfType view over the search result.
                    // BadgeAssignedAccessLevels below keeps entries that any object link of the
                    // badge type points to, whatever the link's relation.
                    allAccessLevels = items.OfType<AccessLevelInfo>();

                    //Get all available access levels
                    this.AllAssignedAccessLevels = new ObservableCollection<AssociationViewModel>( allAccessLevels.Select(x => new AssociationViewModel(x, true)));
                    //Get access levels already attached to the badge type
                    this.BadgeAssignedAccessLevels = new ObservableCollection<AssociationViewModel>(AllAssignedAccessLevels.Where(x => Item.ObjectLinks.Any(y => y.LinkedObjectKey == x.Item.Key)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(BadgeUpdaterViewModel), nameof(LoadBadgeAccessLevels));
            }
        }

        /// <summary>
        /// Recomputes the person's list from AllAssignedAccessLevels and the person's object links
        /// without a server call. A null person makes the filter throw, which is reported once
        /// initialized.
        /// </summary>
        public void LoadPersonAccessLevels(BadgeUpdaterItemViewModel person)
        {
            try
            {
                //Get all access levels assigned to the person
                this.PersonAccessLevels = new ObservableCollection<AssociationViewModel>(AllAssignedAccessLevels.Where(x => person.Item.ObjectLinks.Any(y => y.LinkedObjectKey == x.Item.Key)));
                RaisePropertyChanged(() => PersonAccessLevels);
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadPersonAccessLevels));
            }
        }

        /// <summary>
        /// Only drops the person from this dialog's list, so Syncing skips them; no client call is
        /// made. The access-level list is cleared when the last person goes.
        /// </summary>
        public void RemovePerson(BadgeUpdaterItemViewModel person)
        {
            People.Remove(person);
            if (!People.Any())
            {
                PersonAccessLevels.Clear();
            }
        }

        public override void Close()
        {
            // Depends on ShowDialog having created BadgeUpdaterView.
            this.BadgeUpdaterView.Close();
        }

        #endregion Methods

        /// <summary>
        /// Builds the view model without a window, with its caption text, icon and folder, and
        /// returns it as an already completed task. BadgeUpdaterView stays null here, so Close has
        /// no window to act on.
        /// </summary>
        public static Task<BadgeUpdaterViewModel> Create(FolderInfo folder, BadgeTypeInfo badgeTypeInfo)
        {
            var viewModel = ViewModelSource.Create(() => new BadgeUpdaterViewModel(badgeTypeInfo));
            viewModel.Caption = Resources.Saml_Configurations;
            viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/EncryptDocument_16x16.png"));
            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }
    }
}
