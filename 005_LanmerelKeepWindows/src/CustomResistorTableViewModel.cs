/*
 * Edits one stored custom resistance table, an InputScannerInfo whose reporting priorities are
 * shown as editable InputScannerViewModel rows. Create builds the DevExpress POCO view model and
 * fetches the stored item by Href when it has a key. It then fills the rows either from that item
 * or from the NewTable defaults. Changes to the name or to the row collection set IsDirty. Saving
 * validates the name and every row, then adds or updates the item and broadcasts RefreshRequired,
 * which the constructor's messenger handler answers by reloading the item from its folder and
 * rebuilding the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm.Native;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    public class CustomResistorTableViewModel :
        DocumentViewModel<InputScannerInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting; Saving sets it to true, which switches on the blank-name
        /// error.
        /// </summary>
        bool isSubmitting;

        /// <summary>
        /// Bound name of the table, read from and written to CommonName; the setter raises
        /// DisplayName itself because the value is stored under another property.
        /// </summary>
        public virtual string DisplayName
        {
            get => GetItemProperty(() => CommonName);
            set
            {
                SetItemProperty(() => CommonName, value);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        /// <summary>
        /// Priority reported for non-settling errors, stored on the item as
        /// NonSettlingErrorPriority.
        /// </summary>
        public virtual int Priority
        {
            get => GetItemProperty(() => Item.NonSettlingErrorPriority);
            set
            {
                SetItemProperty(() => Item.NonSettlingErrorPriority, value);
                RaisePropertyChanged(() => Priority);
            }
        }

        /// <summary>
        /// Status used for non-settling errors, stored as NonSettlingErrorStatus; Create gives new
        /// tables NonSettlingError.
        /// </summary>
        public virtual InputScannerStatusCodes StatusCodes
        {
            get => GetItemProperty(() => Item.NonSettlingErrorStatus);
            set
            {
                SetItemProperty(() => Item.NonSettlingErrorStatus, value);
                RaisePropertyChanged(() => StatusCodes);
            }
        }

        /// <summary>
        /// Enum view of Priority: the getter casts the stored int to WebApi.Model.Priority and the
        /// setter writes the enum's integer back through Priority, so both properties share one
        /// stored value.
        /// </summary>
        public virtual WebApi.Model.Priority PriorityDescription
        {
            get => (WebApi.Model.Priority)Priority;
            set => Priority = (int)value;
        }

        /// <summary>
        /// One row per reporting priority; Saving copies each row's Item into
        /// Item.InputScannerReportingPriorities in this order, and the refresh handler replaces the
        /// whole collection rather than editing it.
        /// </summary>
        public ObservableCollection<InputScannerViewModel> ResistanceStatus { get; set; }

        public CustomResistorTableViewModel(InputScannerInfo resistanceInfo) : base(resistanceInfo)
        {
            // Reloads this stored table when any view announces a change to InputScannerInfo items
            // in the same folder, including this view's own save.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Only a table that already has a non-empty key reacts, and only to notices for
                // InputScannerInfo in this folder; an unsaved table has nothing to reload.
                if (!string.IsNullOrEmpty(Item?.Key) &&
                    x.FolderKey == Folder.Key &&
                    x.ForType == typeof(InputScannerInfo))
                {
                    try
                    {
                        var key = Item.Key;
                        // Fetches every input scanner of the folder and keeps the one with this
                        // key; SingleOrDefault yields null when none matches and throws when
                        // several do, which the catch below reports.
                        Item = (await GlobalContext.Client.GetInputScannersAsync(Folder))
                            .SingleOrDefault(y => y.Key == key);
                    }
                    catch (Exception ex)
                    {
                        // On a failed reload the error is shown, and the current rows and dirty
                        // state are left as they were.
                        GlobalContext.DisplayError(nameof(CustomResistorTableViewModel), nameof(RefreshRequired), ex);
                        return;
                    }

                    // If the table is no longer in the folder, Item is now null and the rows keep
                    // their previous contents.
                    if (Item is null) return;

                    // Rebuilds the rows from the reloaded item so that they match what the server
                    // stored.
                    ResistanceStatus = new ObservableCollection<InputScannerViewModel>(
                        Item.InputScannerReportingPriorities.Select(z => new InputScannerViewModel(z)));

                    RaisePropertyChanged(() => ResistanceStatus);
                    // The new collection needs its own change handler, since the handler added in
                    // Initialize watches the previous collection object.
                    this.AddCollectionChangedEventHandler(ResistanceStatus);

                    // Cleared last, so the reloaded table counts as unchanged.
                    IsDirty = false;
                }
            });
        }

        
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, so the virtual properties get
        /// change notification. The caption falls back to the new-table text when CommonName is
        /// null.
        /// </summary>
        public static async Task<CustomResistorTableViewModel> Create(
            FolderInfo folder, InputScannerInfo resistanceInfo)
        {
            var viewModel = ViewModelSource.Create(()=>new CustomResistorTableViewModel(resistanceInfo) {
                Caption = resistanceInfo.CommonName ?? Resources.New_Custom_Resistance_Table,
                CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/resistor_16.png")),
                Folder = folder,
                Item = resistanceInfo
            });
            
          // A table without a key is new and is kept as given; otherwise the stored copy is
          // fetched by Href and replaces the item set in the initializer.
          viewModel.Item = resistanceInfo.Key == null ? 
                resistanceInfo : await GlobalContext.Client.GetByHrefAsync<InputScannerInfo>(resistanceInfo.Href);
            

            // A null or empty key selects NonSettlingError; otherwise the status is taken from the
            // resistanceInfo argument, not from the fetched copy.
            viewModel.StatusCodes = (string.IsNullOrEmpty(resistanceInfo.Key)) ? InputScannerStatusCodes.NonSettlingError : resistanceInfo.NonSettlingErrorStatus;

            // Rows come from NewTable only when Key is null; a stored table's rows are built from
            // the fetched Item's priorities.
            viewModel.ResistanceStatus = resistanceInfo.Key == null
                ? NewTable()
                : new ObservableCollection<InputScannerViewModel>(viewModel.Item.InputScannerReportingPriorities .Select(x => new InputScannerViewModel(x)));

            return viewModel;
            
        }

        /// <summary>
        /// Default rows for a new table. In the first seven rows each Min equals the previous row's
        /// Max: -2 to 50, 50 to 850, 850 to 1150, 1150 to 1800, 1800 to 2200, 2200 to 25000, then
        /// 25000 with Max -1. The eighth row uses -4 to -3. Active gets priority 0, Inactive 2, and
        /// every fault row 1. Each call builds new row objects.
        /// </summary>
        public static ObservableCollection<InputScannerViewModel> NewTable()
        {
            return new ObservableCollection<InputScannerViewModel>
            {
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.System_Fault_Shorted_Circuit,
                    Priority = 1,
                    StatusCode = InputScannerStatusCodes.ShortedCircuit,
                    MinResistanceCode = -2,
                    MaxResistanceCode = 50,
                    
                }),
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.System_Fault_Foreign_Voltage,
                    Priority = 1,
                    StatusCode = InputScannerStatusCodes.ForeignVoltage,
                    MinResistanceCode = 50,
                    MaxResistanceCode = 850,
                    
                }),
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.System_Inactive_Normal_State,
                    Priority = 2,
                    StatusCode = InputScannerStatusCodes.Inactive,
                    MinResistanceCode = 850,
                    MaxResistanceCode = 1150,
                    
                }),
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.System_Fault_Foreign_Voltage,
                    Priority = 1,
                    StatusCode = InputScannerStatusCodes.ForeignVoltage,
                    MinResistanceCode = 1150,
                    MaxResistanceCode = 1800,
                }),
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.Active_state,
                    Priority = 0,
                    StatusCode = InputScannerStatusCodes.Active,
                    MinResistanceCode = 1800,
                    MaxResistanceCode = 2200,
                    
                }),
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.System_Fault_Foreign_Voltage,
                    Priority = 1,
                    StatusCode = InputScannerStatusCodes.ForeignVoltage,
                    MinResistanceCode = 2200,
                    MaxResistanceCode = 25000,
                }),
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.System_Fault_Shorted_Circuit,
                    Priority = 1,
                    StatusCode = InputScannerStatusCodes.OpenCircuit,
                    MinResistanceCode = 25000,
                    MaxResistanceCode = -1,
                }),
                new InputScannerViewModel(new InputScannerReportingPriority
                {
                    CommonName = Resources.System_Fault_Ground_Fault,
                    Priority = 1,
                    StatusCode = InputScannerStatusCodes.GroundFault,
                    MinResistanceCode = -4,
                    MaxResistanceCode = -3,
                })
            };
        }

        /// <summary>
        /// Save is offered when the name, the tags or any change tracker has changed, but Saving
        /// itself writes only when IsDirty is set.
        /// </summary>
        public override bool CanSave()
        {
            return IsDirty || IsTagsDirty || ChangeTrackers.Any();
        }

        /// <summary>
        /// Same condition as CanSave.
        /// </summary>
        public override bool CanSaveClose()
        {
            return IsDirty || IsTagsDirty || ChangeTrackers.Any();
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null, empty or whitespace name shows the new-table caption instead.
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName)
                    ? CommonName
                    : Resources.New_Custom_Resistance_Table;
            }

            // Only a CommonName change marks the table dirty here; row edits do so through
            // CollectionChanged.
            if (!IsDirty && e.PropertyName == nameof(CommonName))
                IsDirty = true;

            base.OnPropertyChanged(sender, e);
        }

        protected override void CollectionChanged(object sender, EventArgs e)
        {
            // Any change notice from the watched row collection marks the table unsaved.
            IsDirty = true;
            base.CollectionChanged(sender, e);
        }

        public override async Task Saving()
        {
            try
            {
                // Submitting is switched on for the table and for every row before validation, so
                // empty names only count as errors once a save has been tried.
                IsSubmitting = true;
                // All serves only to visit the rows: each assignment yields true, so it never
                // stops early and every row gets set.
                ResistanceStatus.All(x => (x.IsSubmitting = true));
                // Nothing is sent unless the table name and every row name are filled in; the
                // error texts appear through GetErrors.
                if (!HasErrors)
                {
                    if (!ResistanceStatus.Any(x => x.HasErrors))
                    {
                        if (IsDirty)
                        {
                            // An empty Href means the table was never stored, so it is added to
                            // the folder and Item is replaced by the returned copy, which carries
                            // the key that the refresh notice needs.
                            if (string.IsNullOrEmpty(Href))
                            {
                                Item.InputScannerReportingPriorities = ResistanceStatus.Select(x => x.Item).ToArray();
                                Item = await GlobalContext.Client.AddInputScannerAsync(Folder, Item);
                            }
                            else
                            {
                                Item.InputScannerReportingPriorities = ResistanceStatus.Select(x => x.Item).ToArray();
                                await GlobalContext.Client.UpdateInputScannerAsync(Item);
                            }

                            // After a successful write, tracking is reset and RefreshRequired is
                            // sent; this view's own handler then reloads the table and rebuilds
                            // its rows.
                            ChangeTrackers.Clear();
                            IsDirty = false;
                            Messenger.Default.Send(new RefreshRequired
                            {
                                FolderKey = Folder.Key,
                                ForType = typeof(InputScannerInfo),
                                ItemKey = Item.Key,
                                CommonName = Item.CommonName
                            });
                        }

                    }
                }
            }

            catch (Exception ex)
            {
                // A failure during add or update is shown in a message box; IsDirty stays set, so
                // the save can be tried again.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CustomResistorTableViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK,
                        MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        protected override Task Initialize()
        {
            // Watches the current row collection so that edits to it mark the table dirty.
            this.AddCollectionChangedEventHandler(ResistanceStatus);
            return Task.CompletedTask;
        }

        [Display(AutoGenerateField = false)]
        public override void Delete(Action action)
        {
            // Replaces the action passed to base.Delete with one that detaches links, deletes the
            // table, broadcasts the change and closes the document.
            action = async () =>
            {
                try
                {
                    // For every controller that references this table, each link carrying this key
                    // is removed before the table itself is deleted.
                    var containers = await GlobalContext.Client.GetReferencingObjectsAsync<ControllerInfo>(Item);

                    foreach (var c in containers)
                    {
                        foreach (var l in c.ObjectLinks)
                        {
                            if (l.LinkedObjectKey == Item.Key)
                            {
                                await GlobalContext.Client.RemoveConnectedObjectAsync(c, Item, l.Relation);
                            }
                        }
                    }

                    await GlobalContext.Client.DeleteInputScannerAsync(Item);

                    // Other views of the folder learn of the deletion through this notice before
                    // the document closes.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(InputScannerInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName
                    });

                    Close();
                }
                catch (Exception ex)
                {
                    // On any failure the error is shown and the document stays open; links already
                    // removed are not restored.
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(InputViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }

        /// <summary>
        /// Also raises DisplayName so that bindings on the name re-read it, along with its error,
        /// when submitting switches.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        #region INotifyDataErrorInfo Implementation

        /// <summary>
        /// A null name asks for all errors. The only rule is a blank DisplayName while submitting,
        /// which yields one message.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName is null
                || propertyName == nameof(DisplayName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(DisplayName))
                    return new[] { Resources.Please_enter_a_display_name };
            }

            return null;
        }

        /// <summary>
        /// True exactly when GetErrors(null) finds the blank-name error.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion INotifyDataErrorInfo Implementation
    }
}
