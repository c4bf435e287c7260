/*
 * Edits an alarm action that runs procedures: its grace period, enabled and logged flags, the
 * procedures available in the folder and the procedures assigned to this action. Initialize loads
 * the item and both procedure lists in parallel, then tracks edits to the assigned list. Saving
 * adds or updates the action, replays the tracked association inserts, updates and deletes against
 * the server, then clears them and broadcasts a RefreshRequired message. Validation errors appear
 * only after IsSubmitting becomes true, which Saving sets first. RefreshRequired messages from
 * other views reload the procedure list or rename assigned entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ExecuteProcedureViewModel : DocumentViewModel<ExecuteProcedureActionInfo>, INotifyDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// Backing field for IsSubmitting; while it is false, GetErrors reports nothing.
        /// </summary>
        private bool isSubmitting;
        /// <summary>
        /// A zero span fails validation once submitting, but null passes because null does not
        /// equal TimeSpan.Zero.
        /// </summary>
        public TimeSpan? GracePeriod
        {
            get { return GetItemProperty(() => GracePeriod); }
            set { SetItemProperty(() => GracePeriod, value); }
        }
        public bool IsEnabled
        {
            get { return GetItemProperty(() => IsEnabled); }
            set { SetItemProperty(() => IsEnabled, value); }
        }
        public bool Logged
        {
            get { return GetItemProperty(() => Logged); }
            set { SetItemProperty(() => Logged, value); }
        }

        #endregion

        #region Collections

        /// <summary>
        /// LoadProcedures replaces this collection instead of filling it; being virtual lets the
        /// POCO proxy raise change notification on each replacement.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Procedures { get; set; }
            = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// LoadAssignedProcedures swaps in a new instance, which is why Initialize attaches change
        /// tracking only after loading.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedProcedures { get; set; }
            = new ObservableCollection<AssociationViewModel>();

        #endregion

        #region Commands

        /// <summary>
        /// Assigned from outside; Saving runs it, when set, before it replays association changes.
        /// </summary>
        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Registers for RefreshRequired for the life of this view model, so procedure edits in
        /// other documents reach this one.
        /// </summary>
        protected ExecuteProcedureViewModel(ExecuteProcedureActionInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Reloads only for procedure changes in this folder; Saving's own message names
                // the action type and does not trigger this.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(HgProcedureInfo))
                {
                    await LoadProcedures();
                }

                // Applies to any folder or type: a message with ItemKey K and a new name renames
                // every assigned entry whose Key is K.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    foreach (var z in AssignedProcedures.Where(y => y.Key == x.ItemKey))
                    {
                        z.CommonName = x.CommonName;
                    }
                }
            });
        }

        public static Task<ExecuteProcedureViewModel> Create(FolderInfo folder,
            ExecuteProcedureActionInfo executeProcedureAction = null)
        {
            // ViewModelSource builds the POCO proxy so virtual properties notify; a null action is
            // passed through to the base.
            var vm = ViewModelSource.Create(() => new ExecuteProcedureViewModel(executeProcedureAction));
            vm.Caption = vm.CommonName ?? Resources.New_Execute_Procedure;
            vm.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/script_gear.png"));
            vm.Folder = folder;
            // A missing Key means the action has never been stored, so the defaults are logging on
            // and enabled.
            if (vm.Key == null)
            {
                vm.Logged = true;
                vm.IsEnabled = true;
            }

            return Task.FromResult(vm);
        }
        protected override async Task Initialize()
        {
            try
            {
                // The loaders rethrow while IsInitialized is false, so any load failure reaches
                // the catch, which shows the error and closes the document.
                await Task.WhenAll(
                    LoadItem(),
                    LoadProcedures(),
                    LoadAssignedProcedures()
                );
                // Hooked after the loads; hooking earlier would watch the empty collection that
                // LoadAssignedProcedures discards.
                AddCollectionChangedEventHandler(AssignedProcedures);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ExecuteProcedureViewModel), nameof(Initialize)),
                    Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(CommonName):
                    // A blank or whitespace-only name falls back to the default caption.
                    Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Execute_Procedure;
                    break;
            }
        }
        public async Task LoadProcedures()
        {
            try
            {
                // Matches procedures with no IsReadOnly metadata application, or with it whose
                // IsReadOnly value is the string "false"; OfType drops any other result type.
                var procedures = (await GlobalContext.Client.SearchAsync(Folder, "type:HgProcedure { $or : [{ \"Metadata.Application\" : { $ne: \"IsReadOnly\" }}, { \"Metadata.Application\" : \"IsReadOnly\", \"Metadata.Values.IsReadOnly\": \"false\" }] }")).OfType<HgProcedureInfo>();
                Procedures = new ObservableCollection<AssociationViewModel>(procedures
                    .Select(x => new AssociationViewModel(x, true)));
            }
            catch (Exception ex)
            {
                // Initial load failures go up to Initialize; later reloads from messages are only
                // passed to HandleException, with no dialog.
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ExecuteProcedureViewModel), nameof(LoadProcedures));
            }
        }

        public async Task LoadAssignedProcedures()
        {
            try
            {
                // An unsaved action has no connections, so the list stays the empty initial
                // collection.
                if (Item.Key != null)
                {
                    var assignedProcedures = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Procedure");
                    // Sorted by name here; items added later by the user keep their insertion
                    // position.
                    AssignedProcedures = new ObservableCollection<AssociationViewModel>(assignedProcedures
                        .OfType<HgProcedureInfo>()
                        .OrderBy(x => x.CommonName)
                        .Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(ExecuteProcedureViewModel), nameof(LoadAssignedProcedures));
            }
        }

        public async override Task Saving()
        {
            try
            {
                IsSubmitting = true;
                // Checked after IsSubmitting is set, so an empty name or zero grace period stops
                // the whole save, including association changes.
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // Without an Href the action is added; the returned object replaces Item
                        // so its server Key is available for the association calls below.
                        if (String.IsNullOrEmpty(Href))
                        {
                            var item = await GlobalContext.Client.AddAlarmActionAsync(Folder, Item);
                            Item = (ExecuteProcedureActionInfo)item;
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateAlarmActionAsync(Item);
                        }
                    }

                    // Association calls need a stored action; a new, unchanged action has no Key
                    // and skips them.
                    if (Item.Key != null)
                    {
                        RefreshAssociationsCommand?.Execute(null);

                        // Iterates a copy because each tracker is removed inside the loop.
                        foreach (var change in ChangeTrackers.ToList())
                        {
                            if (change.KeepObject.GetType() == typeof(AssociationViewModel))
                            {
                                var association = change.KeepObject as AssociationViewModel;
                                if (association != null)
                                {
                                    if (association.Item is HgProcedureInfo)
                                    {
                                        if (change.ChangeType == ChangeType.Insert)
                                        {
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, (HgProcedureInfo)association.Item, "Procedure");
                                        }
                                        else if (change.ChangeType == ChangeType.Update)
                                        {
                                            // An update is replayed as removing the previous
                                            // procedure and assigning the new one; PreviousItem is
                                            // then cleared so the next edit starts fresh.
                                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (HgProcedureInfo)association.PreviousItem, "Procedure");
                                            await GlobalContext.Client.AssignConnectedObjectAsync(Item, (HgProcedureInfo)association.Item, "Procedure");
                                        }
                                        else if (change.ChangeType == ChangeType.Delete)
                                        {
                                            await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (HgProcedureInfo)association.Item, "Procedure");
                                        }
                                    }

                                    association.PreviousItem = null;
                                }
                            }

                            ChangeTrackers.Remove(change);
                        }
                    }

                    // Also runs when Key is null, so tracked changes of an action that was never
                    // stored are dropped.
                    ChangeTrackers.Clear();
                    IsDirty = false;

                    // Carries the name so other views can rename entries for this action.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ExecuteProcedureActionInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName
                    });
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ExecuteProcedureViewModel), nameof(Saving)),
                    Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public override void Delete(Action action)
        {
            // The caller's action is replaced by this delete routine before the base class
            // receives it.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteAlarmActionAsync(Item);
                    // Omits CommonName, so receivers skip their rename step.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ExecuteProcedureActionInfo), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ExecuteProcedureViewModel), nameof(Delete)), Resources.Error,
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                }
            };

            base.Delete(action);
        }

        #endregion
        #region Validation

        /// <summary>
        /// Raising CommonName and GracePeriod lets their bindings re-read GetErrors once validation
        /// turns on.
        /// </summary>
        public bool IsSubmitting 
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => GracePeriod);
            } 
        }

        /// <summary>
        /// A null name checks both rules and returns only the first error, so an empty name hides a
        /// zero grace period.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && String.IsNullOrEmpty(CommonName))
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }

            if (propertyName == null || propertyName == nameof(GracePeriod))
            {
                if (IsSubmitting && GracePeriod == TimeSpan.Zero)
                {
                    return new[] { Properties.Resources.Grace_period_cannot_be_zero };
                }
            }

            return null;
        }
        /// <summary>
        /// Computed, not stored: true only while submitting and a rule fails.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return GetErrors(null) != null;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion
    }
}
