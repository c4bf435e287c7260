/*
 * Holds a base view model for an editor window over one item of type TInfo, which is loaded from
 * and saved to the web API client reached through GlobalContext. Pending edits come in three
 * kinds: IsDirty, set by the PropertyChanged handler for most property names; IsTagsDirty, for tag
 * edits; and ChangeTrackers entries for child collections hooked up with
 * AddCollectionChangedEventHandler. Any of the three adds an asterisk to the caption and enables
 * saving. Save and SaveClose first push tag differences and then await the Saving hook that
 * subclasses override. Messenger messages either update name and tags in place, or close the
 * window or flag a refresh that RefreshDocument applies once the user agrees.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using FastMember;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// DispatcherService and MessageBoxService return null here, so subclasses must supply a
    /// dispatcher or remote object-modified events are silently ignored.
    /// </summary>
    public abstract class DocumentViewModel<TInfo> : PanelViewModel, IEditorViewModel where TInfo : BaseInfo, new()
    {
        private string caption;
        /// <summary>
        /// Holds keys of related objects whose modification events also flag this document for
        /// refresh. It is cleared only in RefreshDocument.
        /// </summary>
        private IEnumerable<string> ItemAssoicationKeys = new string[0];

        public List<ChangeTracker> ChangeTrackers { get; set; } = new List<ChangeTracker>();

        /// <summary>
        /// Raising with an empty name tells bindings that every property changed, because the
        /// item-backed properties below all read from the new Item.
        /// </summary>
        [Display(AutoGenerateField = false)] public TInfo Item { get => GetProperty(() => Item); set { SetProperty(() => Item, value); RaisePropertyChanged(string.Empty); } }
        /// <summary>
        /// OnCommonNameChanged runs after every assignment, even when SetItemProperty found the
        /// value equal and changed nothing.
        /// </summary>
        [Display(AutoGenerateField = false)]public virtual string CommonName { get => GetItemProperty(() => CommonName); set { SetItemProperty(() => CommonName, value); OnCommonNameChanged(); } }
        protected virtual void OnCommonNameChanged() { }

        [Display(AutoGenerateField = false)]
        public override string Key { get => GetItemProperty(() => Key); set => SetItemProperty(() => Key, value); }

        [Display(AutoGenerateField = false)]
        public string Href { get => GetItemProperty(() => Href); set => SetItemProperty(() => Href, value); }

        [Display(AutoGenerateField = false)]
        public List<Link> Links { get => GetItemProperty(() => Links); set => SetItemProperty(() => Links, value); }

        [Display(AutoGenerateField = false)]
        public List<object> Tags
        {
            // An empty tag array reads as null, the same as no tags.
            get => Item.Tags?.Any() == true ? Item.Tags.OfType<object>().ToList() : null;
            // Only string entries survive; for example, {"a", 3} is stored as {"a"}. Raising Tags
            // also reaches OnPropertyChanged, which marks the document dirty once it is
            // initialized.
            set { Item.Tags = value == null ? null : value?.OfType<string>().ToArray(); RaisePropertyChanged(() => Tags); }
        }

        public ObservableCollection<string> AvailableTags => GlobalContext.AvailableTags;

        /// <summary>
        /// The tag set as last loaded or saved. UpdateTags removes all of these tags before adding
        /// the current ones.
        /// </summary>
        [Display(AutoGenerateField = false)]protected string[] PreviousTags { get; set; }

        [Display(AutoGenerateField = false)]
        protected SemaphoreSlim SemaphoreSlim { get; set; } = new System.Threading.SemaphoreSlim(1);

        protected virtual TypeAccessor Accessor { get; } = TypeAccessor.Create(typeof(TInfo));

        [Display(AutoGenerateField = false)]public virtual IDispatcherService DispatcherService => null;

        /// <summary>
        /// Builds a deferred query: each call wraps the previous sequence in another Concat and
        /// Distinct. It is only evaluated when OnEventMessageReceived calls Contains.
        /// </summary>
        protected void SetItemAssoications(IEnumerable<string> keys)
        {
            ItemAssoicationKeys = keys.Concat(ItemAssoicationKeys).Distinct();
        }

        protected DocumentViewModel(TInfo item = null)
        {
            // Item is assigned before the PropertyChanged handler is attached, so the initial
            // assignment never reaches the dirtiness logic.
            Item = item ?? new TInfo();
            TargetName = DocumentHostKey;
            (this as INotifyPropertyChanged).PropertyChanged += OnPropertyChanged;

            // Subscribe to events
            Subscribe();

            // Register for RefreshRequired message to also update CommonName and Tags
            Messenger.Default.Register<RefreshRequired>(this, x =>
            {
                // Only messages carrying this item's key apply; a null message key is ignored even
                // if Key is also null.
                if (x.ItemKey != null && x.ItemKey == Key)
                {
                    if (x.CommonName != null || x.Tags != null)
                    {
                        // IsRefreshing makes OnPropertyChanged and CollectionChanged skip marking
                        // edits, so values pushed from elsewhere do not look like user changes.
                        IsRefreshing = true;
                        if (x.CommonName != null)
                        {
                            CommonName = x.CommonName;
                        }

                        if (x.Tags != null)
                        {
                            Tags = x.Tags;
                        }
                        IsRefreshing = false;
                    }
                }

                // This check runs for every message, whatever its key.
                if (x.Action == "AvailableTags")
                {
                    RaisePropertyChanged(() => AvailableTags);
                }
            });
        }

        [Display(AutoGenerateField = false)]
        public override async Task Loaded()
        {
            // The flag is read before base.Loaded runs, so the tag snapshot is taken only on a
            // first load or after RefreshDocument has reset IsInitialized.
            var isInitialized = IsInitialized;
            await base.Loaded();

            if (!isInitialized)
            {
                PreviousTags = Item.Tags;
            }
        }

        [Display(AutoGenerateField = false)]public virtual IMessageBoxService MessageBoxService => null;

        /// <summary>
        /// For example, caption "Report", folder "Q1" and a pending edit give "Report in Q1*". With
        /// no folder the result is "Report in ".
        /// </summary>
        [BindablePropertyAttribute(true)]public override string Caption { get => caption + " in " + Folder?.CommonName + (IsDirty || IsTagsDirty || ChangeTrackers.Any() ? "*" : string.Empty); set => caption = value; }

        [Display(AutoGenerateField = false)]public override bool IsInitialized { get; set; }

        [Display(AutoGenerateField = false)]
        public override bool ShowLoading => IsLoaded && !IsInitialized;

        [Display(AutoGenerateField = false)]
        public async Task LoadItem()
        {
            try
            {
                // An item without Href or InFolderKey, such as a new unsaved one, keeps its local
                // instance.
                if (Item.Href != null && Item.InFolderKey != null)
                {
                    Item = await GlobalContext.Client.GetByHrefAsync<TInfo>(Item.Href);
                }

            }
            catch (Exception e)
            {
                // A 404 means the object is gone, so the window reports this and closes instead of
                // showing stale data.
                if (e is FailedOutcomeException foe && foe.HttpStatus == HttpStatusCode.NotFound)
                {
                    DXMessageBox.Show(Properties.Resources.The_object_you_are_trying_to_open_has_been_deleted, Properties.Resources.Object_Deleted, MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                    return;
                }

                // Other failures go to the global handler, and Item keeps its previous value.
                GlobalContext.HandleException(e, GetType().Name, (nameof(LoadItem)));
            }
        }

        [Display(AutoGenerateField = false)] public virtual bool IsSaving { get; set; }

        [Display(AutoGenerateField = false)] public virtual bool IsDeleting { get; set; }

        [Display(AutoGenerateField = false)] public virtual bool IsRefreshing { get; set; }

        [Display(AutoGenerateField = false)] public virtual bool IsRefreshRequired { get; set; }

        public virtual Task Saving() => Task.CompletedTask;

        [Display(AutoGenerateField = false)]
        public override async void Save()
        {
            // Repeated invocations while a save or delete is in progress do nothing.
            if (CanSave() && !IsSaving && !IsDeleting)
            {
                IsSaving = true;
                // Tags are pushed before the subclass save. UpdateTags needs a Key, so tags of an
                // item without one are not sent at this step.
                await UpdateTags();
                await Saving();
                IsSaving = false;
                // Close and Delete depend on IsSaving, so their commands must re-query after it
                // drops.
                RaiseCanExecuteChanged(() => Close());
                RaiseCanExecuteChanged(() => Delete(null));
            }
        }

        [Display(AutoGenerateField = false)]
        public virtual async void SaveClose()
        {
            // There is no CanSave check here; the guard is CanSaveClose, which the DevExpress POCO
            // command pairs with this method.
            IsSaving = true;
            await UpdateTags();
            await Saving();
            IsSaving = false;
            // The window stays open if Saving left any pending edit behind, for example after a
            // failed request.
            if (!IsDirty && !IsTagsDirty && !ChangeTrackers.Any())
                Close();
        }

        [Display(AutoGenerateField = false)]
        public virtual async Task UpdateTags()
        {
            try
            {
                if (Key != null && IsTagsDirty)
                {
                    // Every previous tag is removed in parallel, and then the current tags are
                    // added one by one. For example, previous {a,b} and current {b,c} gives
                    // removals of a and b, then additions of b and c.
                    if (PreviousTags != null) await Task.WhenAll(PreviousTags.Select(async x => await GlobalContext.Client.RemoveTag2Async(Item, x)));
                    if (Item.Tags != null)
                        foreach (var item in Item.Tags)
                            await GlobalContext.Client.AddTagAsync(Item, item);

                    // The shared list behind AvailableTags is reloaded so new tags appear in every
                    // window.
                    await GlobalContext.LoadAvailableTags();
                }
                // The snapshot and flag are reset even when nothing was sent. The IsTagsDirty
                // setter allows clearing during a save because the flag is currently true.
                PreviousTags = Item.Tags;
                IsTagsDirty = false;
            }
            catch (Exception e)
            {
                // On failure PreviousTags and IsTagsDirty stay as they were, so the next save
                // retries the tag update.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(DocumentViewModel<TInfo>), nameof(UpdateTags)), Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Display(AutoGenerateField = false)]
        public virtual void Delete(Action action)
        {
            // IsDeleting is set before the prompt, so the save and delete checks stay false while
            // the dialog is open. It is reset only when the user answers No.
            IsDeleting = true;
            if (DXMessageBox.Show(Keep.Windows.Properties.Resources.Are_you_sure_you_want_to_delete, "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Clearing IsDirty first keeps the pending-edit marker from lingering while the
                // passed action performs the deletion.
                IsDirty = false;
                action();
                // Sends the current user on the Favorites token after the deletion action runs.
                Messenger.Default.Send(GlobalContext.CurrentUser, Tokens.Favorites);
            }
            else
                IsDeleting = false;
        }

        /// <summary>
        /// Asks for a folder only when none is set. It returns false when the dialog leaves
        /// SelectedFolder null.
        /// </summary>
        protected bool SelectFolder(BaseInfo baseInfo)
        {
            if (Folder == null)
            {
                var treeViewModel = SaveAsTreeViewModel.ShowDialog(baseInfo);
                Folder = treeViewModel.SelectedFolder;
            }

            return Folder != null;
        }

        [Display(AutoGenerateField = false)]
        public virtual bool IsDirty { get; set; }

        /// <summary>
        /// Before initialization, and outside a save, writes are ignored. During a save the flag
        /// can only be changed while it is true, so it can be cleared but not raised. For example,
        /// a save that starts with the flag false cannot set it.
        /// </summary>
        [Display(AutoGenerateField = false)] public virtual bool IsTagsDirty
        {
            get => GetProperty(() => IsTagsDirty);
            set
            {
                if (IsInitialized && !IsSaving) SetProperty(() => IsTagsDirty, value);
                else if (IsSaving && IsTagsDirty) SetProperty(() => IsTagsDirty, value);
            }
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Caption's asterisk depends on these three flags.
            if (e.PropertyName == nameof(IsDirty) || e.PropertyName == nameof(IsTagsDirty) || e.PropertyName == nameof(IsSaving))
            {
                this.RaisePropertyChanged(x => x.Caption);
            }

            // Any other property name marks the document dirty once it is initialized and not
            // saving or refreshing. The excluded names are bookkeeping properties, and a new one
            // needs to be added here or it will dirty every document.
            if (IsInitialized && !IsSaving && !IsRefreshing && e.PropertyName != nameof(IsRefreshing) && e.PropertyName != nameof(IsInitialized) && e.PropertyName != nameof(IsLoaded) && e.PropertyName != nameof(Caption) && e.PropertyName != nameof(IsDirty) && e.PropertyName != nameof(IsActive) && e.PropertyName != nameof(IsSaving) && e.PropertyName != nameof(ShowLoading) && e.PropertyName != "IsSubmitting"&& e.PropertyName != nameof(IsRefreshRequired) && e.PropertyName != nameof(IsDeleting) && e.PropertyName != nameof(AvailableTags) && e.PropertyName != nameof(OperationRights) && e.PropertyName != nameof(Key))
            {
                IsDirty = true;
            }
        }

        public virtual bool CanSave()
        {
            if (IsDirty || IsTagsDirty || ChangeTrackers.Any())
            {
                // Only an item whose exact type is BaseInfo skips the permission checks; derived
                // types do not.
                if (Item.GetType() == typeof(BaseInfo))
                    return true;

                // A new item, one with no Key, needs create permission on any of its type names;
                // an existing item needs update permission.
                if (Key == null && GlobalContext.GetTypeNames(Item.GetType()).Any(x => GlobalContext.HasCreatePermission(x)))
                    return true;

                if (Key != null && GlobalContext.GetTypeNames(Item.GetType()).Any(x => GlobalContext.HasUpdatePermission(x)))
                    return true;
            }

            // This repeats the first check, so it only adds a result in cases the first check
            // already returned true for. The saving and deleting flags never turn it false (a
            // refresh reads false as no pending edits); Save checks them itself.
            if ((IsDirty || IsTagsDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting && (Item.GetType() == typeof(BaseInfo) || (Key == null && GlobalContext.GetTypeNames(Item.GetType()).Any(x => GlobalContext.HasCreatePermission(x))) || (Key != null && GlobalContext.GetTypeNames(Item.GetType()).Any(x => GlobalContext.HasUpdatePermission(x)))))
            {
                return true;
            }

            return false;
        }

        public virtual bool CanSaveClose()
        {
            // Has the same conditions as CanSave, but a running save or delete disables it.
            if ((IsDirty || IsTagsDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting && (Item.GetType() == typeof(BaseInfo) || (Key == null && GlobalContext.GetTypeNames(Item.GetType()).Any(x => GlobalContext.HasCreatePermission(x))) || (Key != null && GlobalContext.GetTypeNames(Item.GetType()).Any(x => GlobalContext.HasUpdatePermission(x))))) return true;
            return false;
        }

        public virtual bool CanDelete(Action action)
        {
            // Only items that already have a key can be deleted.
            return !string.IsNullOrEmpty(Item?.Key) && !IsSaving && !IsDeleting;
        }

        public virtual bool CanClose()
        {
            return !IsSaving;
        }

        [Display(AutoGenerateField = false)]
        public void OnIsDirtyChanged()
        {
            this.RaisePropertyChanged(model => model.Caption);
        }

        protected void AddCollectionChangedEventHandler<VM>(ObservableCollection<VM> collection) where VM : INotifyPropertyChanged
        {
            // The collection and its existing members all report to CollectionChanged; members
            // added later are hooked there.
            collection.CollectionChanged += CollectionChanged;

            foreach (var item in collection)
            {
                item.PropertyChanged += CollectionChanged;
            }
        }

        /// <summary>
        /// Takes both collection and property notifications through the base EventArgs type.
        /// </summary>
        protected virtual void CollectionChanged(object sender, EventArgs e)
        {
            if (e is NotifyCollectionChangedEventArgs args)
            {
                // Added members are tracked as Create and watched for edits. Replace, Move and
                // Reset actions are not tracked.
                if (args.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (INotifyPropertyChanged newItem in args.NewItems)
                    {
                        newItem.PropertyChanged += CollectionChanged;
                        ChangeTrackers.Add(new ChangeTracker() { KeepObject = newItem, ChangeType = ChangeType.Create });
                    }

                }
                else if (args.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (INotifyPropertyChanged oldItem in args.OldItems)
                    {
                        var tracker = ChangeTrackers.FirstOrDefault(x => x.KeepObject == oldItem);
                        if (tracker != null)
                        {
                            // A removed Create entry disappears without a Delete, since that
                            // object was never saved. An Update entry is replaced by Delete.
                            if (tracker.ChangeType == ChangeType.Create || tracker.ChangeType == ChangeType.Update)
                            {
                                ChangeTrackers.Remove(tracker);
                            }
                        }

                        // An untracked member gets a Delete entry, while an existing Delete entry
                        // is left as is.
                        if (tracker == null || tracker.ChangeType == ChangeType.Update)
                        {
                            ChangeTrackers.Add(new ChangeTracker() { KeepObject = oldItem, ChangeType = ChangeType.Delete });
                        }

                    }
                }
            }

            // Only a member with no entry becomes Update, so a Create entry keeps its kind after
            // later edits.
            if (e is PropertyChangedEventArgs args2 && !ChangeTrackers.Any(x => x.KeepObject == sender) && !IsRefreshing)
            {
                ChangeTrackers.Add(new ChangeTracker() { KeepObject = (INotifyPropertyChanged)sender, ChangeType = ChangeType.Update });
            }

            // Save, SaveClose and Caption all read ChangeTrackers, so they are re-queried after
            // every change.
            RaiseCanExecuteChanged(() => Save());
            RaiseCanExecuteChanged(() => SaveClose());
            RaisePropertyChanged(() => Caption);
        }

        private void Subscribe() => Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);

        private void UnSubscribe() => Messenger.Default.Unregister<EventMessageReceived>(this);

        [Display(AutoGenerateField = false)]
        public override void Close()
        {
            // Close is ignored during a save. Only the EventMessageReceived registration is
            // removed here; the RefreshRequired one stays.
            if (!IsSaving)
            {
                UnSubscribe();
                base.Close();
            }
        }

        [Display(AutoGenerateField = false)]
        public virtual void CloseWithoutSaving()
        {
            // Discards all pending edits and closes even while a save is running.
            IsDirty = false;
            ChangeTrackers.Clear();
            UnSubscribe();
            base.Close();
        }

        protected virtual void OnEventMessageReceived(EventMessageReceived message)
        {
            // Marshals onto the dispatcher's thread; with a null dispatcher the event is dropped.
            DispatcherService?.BeginInvoke(
                async () =>
                {
                    // An unset user setting counts as enabled.
                    if (GlobalContext.UserSettings.ObjectModifiedEvents.GetValueOrDefault(true) && message.Data.EventTypeKey == GlobalContext.ObjectModifiedEvent.Key && Key != null)
                    {
                        // Released below after the try block, so a handled failure still frees the
                        // semaphore.
                        await SemaphoreSlim.WaitAsync();

                        IsRefreshing = true;
                        try
                        {
                            var data = new ObjectModifiedModel(message);
                            // Object is being deleted
                            if (data.Key == Key && data.ChangeType == ChangeType.Delete && data.MessageKey == data.Key)
                            {
                                DXMessageBox.Show(Item.CommonName + " " + Properties.Resources.has_been_deleted_by_another_user_The_window_will_now_close, Properties.Resources.Object_Deleted, MessageBoxButton.OK, MessageBoxImage.Warning);
                                // IsDeleting stays set, which disables the save and delete checks
                                // on the closing window.
                                IsDeleting = true;
                                Close();
                            }
                            else if (data.Key == Key || ItemAssoicationKeys.Contains(data.Key))
                            {
                                // The document is not reloaded here; IsRefreshRequired waits for
                                // RefreshDocument and the user's answer.
                                IsRefreshRequired = true;
                            }
                        }
                        catch (Exception e)
                        {
                            GlobalContext.HandleException(e, nameof(DocumentViewModel<TInfo>), nameof(OnEventMessageReceived));
                        }

                        IsRefreshing = false;
                        SemaphoreSlim.Release();
                    }
                });


        }

        [Display(AutoGenerateField = false)]
        public async Task RefreshDocument(PromptButtons promptButtons)
        {
            // Any answer clears the flag. Yes discards every pending edit and reruns Loaded as a
            // first load, which also retakes the tag snapshot.
            IsRefreshRequired = false;
            if (promptButtons == PromptButtons.Yes)
            {
                ItemAssoicationKeys = new string[0];
                ChangeTrackers.Clear();
                IsDirty = false;
                IsInitialized = false;
                await Loaded();
            }
        }

        protected T GetItemProperty<T>(Expression<Func<T>> expression)
        {
            // Reads the Item property whose name matches the view-model property named in the
            // expression.
            return (T)Accessor[Item, BindableBase.GetPropertyName(expression)];
        }

        protected bool SetItemProperty<T>(Expression<Func<T>> expression, T value, Action<T, T> onChangeAction = null)
        {
            var oldValue = GetItemProperty(expression);
            // Only a non-null old value that equals the new one is skipped. For example, null over
            // null is still written and raised.
            if ((oldValue != null && oldValue.Equals(value)))
                return false;
            Accessor[Item, BindableBase.GetPropertyName(expression)] = value;
            // The optional callback receives the old and new values before the change
            // notification.
            onChangeAction?.Invoke(oldValue, value);
            RaisePropertyChanged(expression);
            return true;
        }

        protected async Task<string> LoadConnectedObjectKey(BaseInfo target, string relation, [CallerMemberName] string callerMemberName = null)
        {
            try
            {
                // Zero connected objects give null. More than one makes SingleOrDefault throw,
                // which is handled like any other failure.
                return (await GlobalContext.Client.GetConnectedObjectsAsync(target, relation)).Select(x => x.Key).SingleOrDefault();
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    // During loading the failure propagates to the caller; after initialization it
                    // is reported, and the method returns null.
                    throw e;
                }

                GlobalContext.HandleException(e, GetType().BaseType.Name, callerMemberName);
            }

            return null;
        }

        protected async Task SetConnectedObject<T>(BaseInfo target, string relation, string key, IEnumerable<BaseViewModel<T>> source, object metaData = null) where T : BaseInfo, new()
        {
            // A key that does not match any item in source does nothing. A null key removes the
            // current connection, if there is one.
            if (key != null)
            {
                var item = source.Select(x => x.Item).SingleOrDefault(x => x.Key == key);
                if (item != null)
                {
                    await GlobalContext.Client.AssignConnectedObjectAsync(target, item, relation, true, metaData);
                }
            }
            else
            {
                var connectedObject = (await GlobalContext.Client.GetConnectedObjectsAsync(target, relation)).SingleOrDefault();
                if (connectedObject != null)
                    await GlobalContext.Client.RemoveConnectedObjectAsync(target, connectedObject, relation);
            }
        }

        /// <summary>
        /// Same as the keyed overload, but takes the object directly; null removes the current
        /// connection.
        /// </summary>
        protected async Task SetConnectedObject(BaseInfo target, string relation, BaseInfo connectedObject)
        {
            if (connectedObject != null)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(target, connectedObject, relation);
            }
            else
            {
                connectedObject = (await GlobalContext.Client.GetConnectedObjectsAsync(target, relation)).SingleOrDefault();
                if (connectedObject != null)
                    await GlobalContext.Client.RemoveConnectedObjectAsync(target, connectedObject, relation);
            }
        }

        /// <summary>
        /// Pairs a child object with the pending change kind that a subclass's save applies.
        /// </summary>
        public class ChangeTracker
        {
            public INotifyPropertyChanged KeepObject { get; set; }
            public ChangeType ChangeType { get; set; }
        }
    }
}
