/*
 * Backs an editor for one HgProcedureInfo together with the HgTriggerInfo records on a single
 * controller that start it. Initialize loads the lookup lists in parallel. It then rebuilds the
 * chosen controller, source type, sources, event, schedule, manager level and actions from the
 * stored procedure and its triggers. Several lists are collection views whose filters read
 * AssignedControllerKey or AssignedSourceType, so the change handlers refresh them when those keys
 * change. Saving writes the serialized actions into the procedure, turns the change trackers for
 * AssignedSources into added, replaced or deleted triggers, and then pushes the shared event,
 * manager and schedule settings to the remaining triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Action = Lanmerel.Keep.Dorvevia.Actions.Action;
using ActionList = Lanmerel.Keep.Dorvevia.Actions.ActionList;
using Display = Lanmerel.Keep.Dorvevia.Actions.ActionDisplayAttribute;
using Type = System.Type;

namespace Lanmerel.Keep.Windows
{
   /// <summary>
   /// Validation through INotifyDataErrorInfo stays silent until IsSubmitting is set, so a fresh
   /// form shows no errors until the first save attempt.
   /// </summary>
   public class TriggerAndProcedureViewModel : DocumentViewModel<HgProcedureInfo>, INotifyDataErrorInfo
   {
      // Properties

      public virtual ObservableCollection<AssociationViewModel> AllControllers { get; set; }

      /// <summary>
      /// Null means no controller is chosen, which GetErrors reports while submitting. The filters
      /// of Controllers, Downstreams, Readers, Inputs, Outputs and Procedures compare item links
      /// against this key.
      /// </summary>
      public virtual string AssignedControllerKey { get; set; }

      /// <summary>
      /// Holds the last accepted controller key, so a cancelled switch can restore it.
      /// </summary>
      public virtual string PreviousAssignedControllerKey { get; set; }

      /// <summary>
      /// Any stored value other than true or false, in practice null, is read as false, so the
      /// bound value is never null. A stored null shows as false, and a stored true shows as true.
      /// </summary>
      public virtual bool? HardwareRefresh
      {
         get => GetItemProperty(() => HardwareRefresh) == true || GetItemProperty(() => HardwareRefresh) == false
            ? GetItemProperty(() => HardwareRefresh)
            : false;
         set => SetItemProperty(() => HardwareRefresh, value);
      }

      /// <summary>
      /// Set on the first confirmed controller switch. Saving clears it once the stored procedure
      /// and triggers captured at that switch have been deleted.
      /// </summary>
      private bool IsControllerChanged { get; set; }

      /// <summary>
      /// The POCO view model calls this after AssignedControllerKey changes. It either confirms the
      /// switch and discards the assignments, or reverts the key, and then re-runs every
      /// controller-dependent filter.
      /// </summary>
      public void OnAssignedControllerKeyChanged()
      {
         // The check is skipped before initialization, so loading a stored controller never
         // prompts. It is also skipped on the re-entry caused by a revert, because both keys are
         // equal then.
         if (IsInitialized && AssignedControllerKey != PreviousAssignedControllerKey)
         {
            // The user is asked only when something is already assigned. The single space is the
            // key of the no-event entry that LoadHgEventTriggers puts first.
            if (AssignedSourceType != SourceType.NoSourceType || AssignedSources.Any() || AssignedHgEventTriggerKey != " " || AssignedScheduleKey != null || Actions.Any())
            {
               if (DXMessageBox.Show(Resources.Are_you_sure_you_want_to_change_the_controller_and_discard_all_changes_Triggers_and_procedures_are_local_to_the_controller, 
                      Resources.Change_Controller, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel) == MessageBoxResult.OK)
               {
                  // Setting the source type runs OnAssignedSourceTypeChanged, which rebuilds
                  // Sources for the empty type before the assigned sources are removed here.
                  AssignedSourceType = SourceType.NoSourceType;
                  foreach (AssociationViewModel association in AssignedSources.ToList())
                  {
                     AssignedSources.Remove(association);
                  }
                  // The refresh command is optional and is only executed when something has set
                  // it.
                  RefreshAssociationsCommand?.Execute(null);
                  AssignedHgEventTriggerKey = " ";
                  AssignedScheduleKey = null;
                  Actions.Clear();

                  // Only the first switch records the stored procedure and triggers. After that,
                  // further switches still point at the stored ones, and those are what Saving
                  // deletes when they were stored.
                  if (!IsControllerChanged)
                  {
                     IsControllerChanged = true;
                     PreviousHgProcedure = Item;
                     PreviousHgTriggers = HgTriggers;
                     // The replacement keeps only the display name and has no key, so
                     // IsTriggerAndProcedureAdded turns false.
                     Item = new HgProcedureInfo { CommonName = Item.CommonName };
                     HgTriggers = new List<HgTriggerInfo>();
                  }
               }
               else
               {
                  // Restoring the key re-enters this method with equal keys, so the prompt is not
                  // shown again and only the refresh below runs.
                  AssignedControllerKey = PreviousAssignedControllerKey;
               }
            }
         }

         // Records the accepted key before the views refresh, because their filter lambdas read
         // AssignedControllerKey at the moment Refresh runs.
         PreviousAssignedControllerKey = AssignedControllerKey;
         RaisePropertyChanged(() => IsControllerSelected);
         Controllers?.Refresh();
         Downstreams?.Refresh();
         Readers?.Refresh();
         Inputs?.Refresh();
         Outputs?.Refresh();
         Procedures?.Refresh();
      }

      /// <summary>
      /// A bound flag for the view that is true once any controller key is assigned.
      /// </summary>
      public bool IsControllerSelected => AssignedControllerKey != null;

      public virtual ICollectionView Controllers { get; set; }

      public virtual ICollectionView Downstreams { get; set; }

      public virtual ICollectionView Readers { get; set; }

      public virtual ICollectionView Inputs { get; set; }

      public virtual ICollectionView Outputs { get; set; }

      public virtual ICollectionView Schedules { get; set; }

      public virtual string AssignedScheduleKey { get; set; }

      public virtual ICollectionView Areas { get; set; }

      public virtual SourceType AssignedSourceType { get; set; }

      public virtual ICollectionView Procedures { get; set; }

      /// <summary>
      /// Called after AssignedSourceType changes. It drops every assigned source and the chosen
      /// event, then rebuilds the pickable Sources for the new type.
      /// </summary>
      public void OnAssignedSourceTypeChanged()
      {
         // The event filter matches on the source type, so this refresh narrows the events to the
         // new type.
         HgEventTriggers.Refresh();
         foreach (AssociationViewModel association in AssignedSources.ToList())
         {
            AssignedSources.Remove(association);
         }
         RefreshAssociationsCommand?.Execute(null);
         // Resets the event to the no-event entry, whose key is a single space.
         AssignedHgEventTriggerKey = " ";

         RaisePropertyChanged(() => IsSourceTypeSelected);
         RaisePropertyChanged(() => AssignedHgEventTriggerKey);
         RaisePropertyChanged(() => AssignedScheduleKey);

         // A new type has no assigned sources yet, so an error left from an earlier save attempt
         // is cleared.
         HasAssignedSourcesError = false;

         // With a Reader type and controller key K, for example, Sources keeps only readers
         // holding an object link to K. Items with no links are dropped by the null-safe check.
         switch (AssignedSourceType)
         {
            case SourceType.NoSourceType:
               Sources = new ObservableCollection<AssociationViewModel>();
               break;

            case SourceType.Controller:
               // Controllers.SourceCollection is AllControllers, so this yields at most the items
               // whose key equals the assigned controller.
               Sources = new ObservableCollection<AssociationViewModel>(((IEnumerable<AssociationViewModel>)Controllers.SourceCollection).Where(x => x.Item.Key == AssignedControllerKey));
               break;

            case SourceType.Downstream:
               Sources = new ObservableCollection<AssociationViewModel>(((IEnumerable<AssociationViewModel>)Downstreams.SourceCollection).Where(x => x.Item.ObjectLinks?.Any(y => y.LinkedObjectKey == AssignedControllerKey) == true));
               break;

            case SourceType.Reader:
               Sources = new ObservableCollection<AssociationViewModel>(((IEnumerable<AssociationViewModel>)Readers.SourceCollection).Where(x => x.Item.ObjectLinks?.Any(y => y.LinkedObjectKey == AssignedControllerKey) == true));
               break;

            case SourceType.Input:
               Sources = new ObservableCollection<AssociationViewModel>(((IEnumerable<AssociationViewModel>)Inputs.SourceCollection).Where(x => x.Item.ObjectLinks?.Any(y => y.LinkedObjectKey == AssignedControllerKey) == true));
               break;

            case SourceType.Output:
               Sources = new ObservableCollection<AssociationViewModel>(((IEnumerable<AssociationViewModel>)Outputs.SourceCollection).Where(x => x.Item.ObjectLinks?.Any(y => y.LinkedObjectKey == AssignedControllerKey) == true));
               break;

            // Schedules are the only choice here that is not narrowed by the controller.
            case SourceType.Schedule:
               Sources = new ObservableCollection<AssociationViewModel>((IEnumerable<AssociationViewModel>)Schedules.SourceCollection);
               break;

            case SourceType.Area:
               Sources = new ObservableCollection<AssociationViewModel>(((IEnumerable<AssociationViewModel>)Areas.SourceCollection).Where(x => x.Item.ObjectLinks?.Any(y => y.LinkedObjectKey == AssignedControllerKey) == true));
               break;
         }
      }

      public bool IsSourceTypeSelected => AssignedSourceType != SourceType.NoSourceType;

      public virtual bool HasAssignedSourcesError { get; set; }

      public virtual ObservableCollection<AssociationViewModel> Sources { get; set; }

      public virtual ICollectionView HgEventTriggers { get; set; }

      /// <summary>
      /// Called after AssignedHgEventTriggerKey changes. The manager fields are offered only when
      /// the chosen event lists transaction 5 or 6, and this becomes false when the list is not
      /// loaded or the key is not found.
      /// </summary>
      public void OnAssignedHgEventTriggerKeyChanged()
      {
         ShowManagerLevel = HgEventTriggers != null
         && ((IEnumerable<HgEventTriggerItem>)HgEventTriggers.SourceCollection).Any(x => x.Key == AssignedHgEventTriggerKey && x.EventTransactions != null && (x.EventTransactions.Contains(5) || x.EventTransactions.Contains(6)));

         // When IsInitialized is false the manager fields are left as they are, so values restored
         // from a stored trigger are not reset.
         if (IsInitialized)
         {
            UseManagerLevel = false;
            ManagerLevel = 0;
         }
      }

      public virtual bool ShowManagerLevel { get; set; }

      public virtual bool UseManagerLevel { get; set; }

      public virtual int ManagerLevel { get; set; }

      /// <summary>
      /// Builds a new array on each read. Each entry pairs a localized name with a string in WPF
      /// color form, either a named color or an ARGB hex value.
      /// </summary>
      public virtual ColorModel[] Colors => new[]
      {
         new ColorModel{Name = Resources.No_Color, Value = "#FFFFFFFF"},
         new ColorModel{Name = Resources.Amber, Value = "Orange"},
         new ColorModel{Name = Resources.Green, Value = "#FF28B542"},
         new ColorModel{Name = Resources.Red, Value = "Red"}
      };

      /// <summary>
      /// Filled by LoadCardFormats and not narrowed by controller or source type.
      /// </summary>
      public virtual ObservableCollection<AssociationViewModel> CardFormats { get; set; } = new ObservableCollection<AssociationViewModel>();

      /// <summary>
      /// Each assigned source becomes one trigger on save. Initialize attaches the change handler
      /// to this collection, and that feeds the change trackers that Saving reads.
      /// </summary>
      public virtual ObservableCollection<AssociationViewModel> AssignedSources { get; set; } = new ObservableCollection<AssociationViewModel>();

      /// <summary>
      /// A single space is the no-event key that LoadHgEventTriggers uses. GetErrors treats it as
      /// nothing chosen.
      /// </summary>
      public virtual string AssignedHgEventTriggerKey { get; set; } = " ";

      /// <summary>
      /// Becomes true once the item has a key, that is, after loading a stored procedure or after
      /// Saving has stored a new one.
      /// </summary>
      public virtual bool IsTriggerAndProcedureAdded => Item.Key != null;

      /// <summary>
      /// Holds the stored triggers on the assigned controller that link to this procedure. Saving
      /// matches them by linked key to replace or delete them, and Delete removes all of them.
      /// </summary>
      private List<HgTriggerInfo> HgTriggers { get; set; } = new List<HgTriggerInfo>();

      /// <summary>
      /// Holds the procedure captured at the first controller switch. Saving deletes it when it has
      /// a key.
      /// </summary>
      private HgProcedureInfo PreviousHgProcedure { get; set; }

      /// <summary>
      /// Holds the triggers captured together with PreviousHgProcedure, deleted before the old
      /// procedure on save.
      /// </summary>
      private List<HgTriggerInfo> PreviousHgTriggers { get; set; } = new List<HgTriggerInfo>();

      /// <summary>
      /// Holds the catalogue of action kinds offered for choosing. Actions holds the configured
      /// steps of this procedure.
      /// </summary>
      public virtual ObservableCollection<Action> ActionList { get; set; } = new ObservableCollection<Action>();

      /// <summary>
      /// The configured steps, serialized into the procedure's Actions JSON on save. Each entry
      /// carries ActionPropertyChanged, so choosing a kind replaces the entry.
      /// </summary>
      public virtual ObservableCollection<Action> Actions { get; set; } = new ObservableCollection<Action>();

      /// <summary>
      /// Optional and never assigned in this class. Every call goes through the null-conditional
      /// operator.
      /// </summary>
      public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

      // Constructor

      protected TriggerAndProcedureViewModel(HgProcedureInfo item)
         : base(item)
      {
         // Reacts to refresh messages from other editors: it closes this editor, reloads one
         // lookup list, or renames assigned sources, in that order.
         Messenger.Default.Register<RefreshRequired>(this, async x =>
         {
            // When an object this procedure links to is deleted elsewhere, the editor closes
            // without saving.
            if (Item.ObjectLinks?.Any(y => y.LinkedObjectKey == x.ItemKey) == true && x.Action == "Delete")
            {
               CloseWithoutSaving();
            }

            // Only the list whose item type matches the message is reloaded, and only for messages
            // from this folder.
            if (x.FolderKey == Folder.Key)
            {
               if (x.ForType == typeof(ControllerInfo))
               {
                  await LoadControllers();
               }
               else if (x.ForType == typeof(DownstreamInfo))
               {
                  await LoadDownstreams();
               }
               else if (x.ForType == typeof(DorveviaReaderInfo))
               {
                  await LoadReaders();
               }
               else if (x.ForType == typeof(DorveviaInputInfo))
               {
                  await LoadInputs();
               }
               else if (x.ForType == typeof(DorveviaOutputInfo))
               {
                  await LoadOutputs();
               }
               else if (x.ForType == typeof(ScheduleInfo))
               {
                  await LoadSchedules();
               }
               else if (x.ForType == typeof(LocalAreaInfo))
               {
                  await LoadAreas();
               }
               else if (x.ForType == typeof(CardFormatInfo))
               {
                  await LoadCardFormats();
               }
               else if (x.ForType == typeof(HgProcedureInfo))
               {
                  await LoadProcedures();
               }
            }

            // A rename elsewhere is mirrored into the assigned sources with the same key.
            // CollectionChanged does not count this as a change.
            if (x.ItemKey != null && x.CommonName != null)
            {
               foreach (AssociationViewModel association in AssignedSources.Where(y => y.Key == x.ItemKey))
               {
                  association.CommonName = x.CommonName;
               }
            }
         });
      }

      /// <summary>
      /// Builds the editor for a stored procedure, or for a new one when hgProcedure is null. The
      /// work is synchronous and is wrapped in a finished task.
      /// </summary>
      public static Task<TriggerAndProcedureViewModel> Create(FolderInfo folder, HgProcedureInfo hgProcedure = null)
      {
         // ViewModelSource.Create builds the DevExpress POCO subclass, which raises change
         // notifications for virtual properties and calls the matching On…Changed methods.
         var vm = ViewModelSource.Create(() => new TriggerAndProcedureViewModel(hgProcedure));
         vm.Caption = vm.CommonName ?? Resources.New_Trigger_and_Procedure;
         vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Programming/Scripts_16x16.png");
         vm.Folder = folder;
         return Task.FromResult(vm);
      }

      protected override async Task Initialize()
      {
         try
         {
            // All lists load at once. Each load method rethrows while IsInitialized is false, so
            // any failure lands in the catch below.
            await Task.WhenAll(LoadItem(), LoadControllers(), LoadDownstreams(), LoadReaders(), LoadInputs(), LoadOutputs(), LoadHgEventTriggers(), LoadSchedules(), LoadAreas(), LoadCardFormats(), LoadProcedures());
            // Runs after the lists because it looks up controllers and sources in their
            // SourceCollections and reads the loaded Item.
            await LoadTriggerAndProcedure();

            // Handlers are attached only after loading has replaced Actions and AssignedSources,
            // so the restored values are not tracked as edits.
            this.AddCollectionChangedEventHandler(AssignedSources);
            this.AddCollectionChangedEventHandler(Actions);
            // Fills the catalogue of action kinds, which does not depend on the loaded data.
            LoadActions();
            // Loading has set many properties, so the form is marked unchanged before the user
            // starts editing.
            IsDirty = false;
         }
         catch (Exception ex)
         {
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(Initialize)), 
               Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            // A failed load closes the editor after the message, so it is never left half filled.
            Close();
         }
      }

      /// <summary>
      /// Keeps the tab caption in step with the name and filters out property changes that are not
      /// user edits before they reach the base handler.
      /// </summary>
      protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(CommonName))
         {
            // An empty or whitespace name falls back to the default caption.
            Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Trigger_and_Procedure;
         }

         // Reloading lookup lists and picking an action to configure are not passed to the base
         // handler.
         if (e.PropertyName != nameof(Controllers) && e.PropertyName != nameof(Downstreams) && e.PropertyName != nameof(Readers) && e.PropertyName != nameof(Inputs) && e.PropertyName != nameof(Outputs)
             && e.PropertyName != nameof(Schedules) && e.PropertyName != nameof(Areas) && e.PropertyName != nameof(CardFormats) && e.PropertyName != nameof(Procedures) && e.PropertyName != nameof(ConfigureAction) && e.PropertyName != nameof(AllControllers))
         {
            base.OnPropertyChanged(sender, e);
         }
      }

      /// <summary>
      /// Keeps HasActions in step with Actions, forwards real edits to the base handler and clears
      /// the source error once a source is added.
      /// </summary>
      protected override void CollectionChanged(object sender, EventArgs e)
      {
         // Only the Actions collection has this element type, so AssignedSources never updates
         // HasActions here.
         if (sender is ObservableCollection<Action>)
         {
            HasActions = Actions.Any();
         }

         // Renaming a source or toggling an action's IsSelected is not treated as a collection change.
         if (!(e is PropertyChangedEventArgs propertyArgs) || propertyArgs.PropertyName != nameof(AssociationViewModel.CommonName) && propertyArgs.PropertyName != nameof(Action.IsSelected))
         {
            base.CollectionChanged(sender, e);
         }

         // Adding any source clears the error that Saving raised for an empty source list.
         if (e is NotifyCollectionChangedEventArgs args
             && args.NewItems?.OfType<AssociationViewModel>().Any() == true)
         {
            HasAssignedSourcesError = false;
         }
      }

      // Load methods

      private async Task LoadTriggerAndProcedure()
      {
         // Restores the editor state from a stored procedure only. A new procedure, which has no
         // key, keeps the defaults.
         if (Item.Key != null)
         {
            // Load Actions.
            EnsureActionTypeNames(Item.Actions);
            // Auto type handling reads the $type names embedded in the JSON, which
            // EnsureActionTypeNames has already checked against the action assembly.
            var actions = JsonConvert.DeserializeObject<ActionList>(Item.Actions, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple });

            // Replaces the collection outright. Initialize attaches the change handler afterwards.
            Actions = new ObservableCollection<Action>(actions.Actions);
            HasActions = Actions.Any();

            foreach (Action action in Actions)
            {
               // Every restored action starts unselected and gets the handler that swaps it when
               // its kind changes.
               action.IsSelected = false;
               action.PropertyChanged += ActionPropertyChanged;
            }

            // Load Controller, HgTrigger, EventSource, Schedule and Procedure.
            ObjectLinkItem controllerLink = Item.ObjectLinks.FirstOrDefault(x => x.Relation == "Controller");
            if (controllerLink != null)
            {
               // SingleOrDefault throws when two controllers share the key. A missing controller
               // skips the rest of the restore.
               AssociationViewModel controller = ((IEnumerable<AssociationViewModel>)Controllers.SourceCollection).SingleOrDefault(x => x.Key == controllerLink.LinkedObjectKey);
               if (controller != null)
               {
                  AssignedControllerKey = controller.Key;
                  // Fetches every trigger on the controller and keeps those that link to this
                  // procedure.
                  HgTriggers = (await GlobalContext.Client.GetTriggersForControllerAsync((ControllerInfo)controller.Item)).Where(x => x.ObjectLinks.Any(y => y.LinkedObjectKey == Item.Key)).ToList();

                  foreach (HgTriggerInfo hgTrigger in HgTriggers)
                  {
                     // The first trigger with a source type fixes the type for the whole
                     // procedure. Triggers with a null type leave it unset, so the next trigger
                     // decides.
                     if (AssignedSourceType == SourceType.NoSourceType)
                     {
                        // "Interface" maps to Downstream, any other name must match a SourceType
                        // member or Enum.Parse throws, and "Reader" becomes SourceType.Reader. The
                        // setter runs OnAssignedSourceTypeChanged, which empties AssignedSources
                        // before the first source is added below.
                        AssignedSourceType = hgTrigger.EventTrigger.SourceType == null ? SourceType.NoSourceType : hgTrigger.EventTrigger.SourceType == "Interface" ? SourceType.Downstream : (SourceType)Enum.Parse(typeof(SourceType), hgTrigger.EventTrigger.SourceType);
                     }

                     ObjectLinkItem eventSourceLink = hgTrigger.ObjectLinks.SingleOrDefault(x => x.Relation == "EventSource");
                     if (eventSourceLink != null)
                     {
                        AssociationViewModel source = null;
                        // Each trigger links to one event source, which is looked up in the list
                        // matching the restored type. A source missing from that list is skipped.
                        switch (AssignedSourceType)
                        {
                           case SourceType.Controller:
                              source = ((IEnumerable<AssociationViewModel>)Controllers.SourceCollection).SingleOrDefault(x => x.Key == eventSourceLink.LinkedObjectKey);
                              break;
                           case SourceType.Downstream:
                              source = ((IEnumerable<AssociationViewModel>)Downstreams.SourceCollection).SingleOrDefault(x => x.Key == eventSourceLink.LinkedObjectKey);
                              break;
                           case SourceType.Reader:
                              source = ((IEnumerable<AssociationViewModel>)Readers.SourceCollection).SingleOrDefault(x => x.Key == eventSourceLink.LinkedObjectKey);
                              break;
                           case SourceType.Input:
                              source = ((IEnumerable<AssociationViewModel>)Inputs.SourceCollection).SingleOrDefault(x => x.Key == eventSourceLink.LinkedObjectKey);
                              break;
                           case SourceType.Output:
                              source = ((IEnumerable<AssociationViewModel>)Outputs.SourceCollection).SingleOrDefault(x => x.Key == eventSourceLink.LinkedObjectKey);
                              break;
                           case SourceType.Area:
                              source = ((IEnumerable<AssociationViewModel>)Areas.SourceCollection).SingleOrDefault(x => x.Key == eventSourceLink.LinkedObjectKey);
                              break;
                           case SourceType.Schedule:
                              source = ((IEnumerable<AssociationViewModel>)Schedules.SourceCollection).SingleOrDefault(x => x.Key == eventSourceLink.LinkedObjectKey);
                              break;
                        }

                        if (source != null)
                        {
                           AssignedSources.Add(source);
                        }

                        // For readers, ManagerIndex 0 restores UseManagerLevel. Each reader
                        // trigger overwrites the values, so the last one read wins.
                        if (AssignedSourceType == SourceType.Reader)
                        {
                           UseManagerLevel = hgTrigger.ManagerIndex == 0;
                           ManagerLevel = hgTrigger.MangerLevel;
                        }
                     }

                     // The first trigger that links a schedule supplies the schedule key.
                     if (AssignedScheduleKey == null)
                     {
                        ObjectLinkItem scheduleLink = hgTrigger.ObjectLinks.SingleOrDefault(x => x.Relation == "Schedule");
                        if (scheduleLink != null)
                        {
                           AssignedScheduleKey = scheduleLink.LinkedObjectKey;
                        }
                     }

                     // The first trigger supplies the event, because the source type setter has
                     // reset the key to the single-space sentinel.
                     if (AssignedHgEventTriggerKey == " ")
                     {
                        AssignedHgEventTriggerKey = hgTrigger.EventTrigger.Key;
                     }
                  }

                  // Sorts by display name into a new collection, which is why the change handler
                  // can only be attached after this method returns.
                  AssignedSources = new ObservableCollection<AssociationViewModel>(AssignedSources.OrderBy(x => x.CommonName));
               }
            }
         }
      }

      /// <summary>
      /// Rejects action JSON whose $type entries name anything outside the action assembly, before
      /// any deserialization happens. Null or empty JSON passes unchecked.
      /// </summary>
      private static void EnsureActionTypeNames(string json)
      {
         if (string.IsNullOrEmpty(json))
         {
            return;
         }

         Assembly actionAssembly = typeof(Action).Assembly;
         string actionAssemblyName = actionAssembly.GetName().Name;
         // A root that is not an object or array yields no tokens, so nothing is checked.
         IEnumerable<JToken> tokens = (JToken.Parse(json) as JContainer)?.DescendantsAndSelf() ?? Enumerable.Empty<JToken>();

         foreach (JProperty property in tokens.OfType<JProperty>().Where(x => x.Name == "$type"))
         {
            string typeName = (string)property.Value ?? string.Empty;
            // Splits at the first comma. "Ns.Step, Asm" gives the name "Ns.Step" and the assembly
            // "Asm", and a value without a comma gives an empty assembly part.
            int separator = typeName.IndexOf(',');
            string name = separator < 0 ? typeName.Trim() : typeName.Substring(0, separator).Trim();
            string assemblyName = separator < 0 ? string.Empty : typeName.Substring(separator + 1).Trim();

            // Both conditions must hold: the simple assembly name must equal that of the action
            // assembly, and that assembly must define the named type. Otherwise the whole load
            // fails with the type named in the message.
            if (assemblyName != actionAssemblyName || actionAssembly.GetType(name, false) == null)
            {
               throw new JsonSerializationException($"Type '{typeName}' is not an action type.");
            }
         }
      }

      /// <summary>
      /// Keeps the full controller list in AllControllers and shows it through a view filtered to
      /// the assigned controller.
      /// </summary>
      private async Task LoadControllers()
      {
         try
         {
            // Reads only the first page of up to 1000 matches.
            IEnumerable<BaseInfo> itemsFound = await GlobalContext.Client.SearchAsync(Folder, "type:Controller", 0, 1000);
            AllControllers = new ObservableCollection<AssociationViewModel>(itemsFound.Select(x => new AssociationViewModel(x, true)));
            Controllers = CollectionViewSource.GetDefaultView(AllControllers);
            // The filter reads AssignedControllerKey when the view refreshes, so
            // OnAssignedControllerKeyChanged refreshes it.
            Controllers.Filter = o => ((AssociationViewModel)o).Item.Key == AssignedControllerKey;
         }
         catch (Exception ex)
         {
            // Before initialization the error is rethrown so Initialize can close the editor.
            // Later reloads only report it and keep the old list.
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadControllers));
         }
      }

      private async Task LoadDownstreams()
      {
         try
         {
            IEnumerable<BaseInfo> itemsFound = await GlobalContext.Client.SearchAsync(Folder, "type:Downstream", 0, 1000);
            // A downstream is listed only when it holds an object link to the assigned controller.
            Downstreams = CollectionViewSource.GetDefaultView(itemsFound.Select(x => new AssociationViewModel(x, true)));
            Downstreams.Filter = o => ((AssociationViewModel)o).Item.ObjectLinks?.Any(x => x.LinkedObjectKey == AssignedControllerKey) == true;
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadDownstreams));
         }
      }

      private async Task LoadReaders()
      {
         try
         {
            // A reader is listed only when it holds an object link to the assigned controller.
            IEnumerable<BaseInfo> itemsFound = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaReader", 0, 1000);
            Readers = CollectionViewSource.GetDefaultView(itemsFound.Select(x => new AssociationViewModel(x, true)));
            Readers.Filter = o => ((AssociationViewModel)o).Item.ObjectLinks?.Any(x => x.LinkedObjectKey == AssignedControllerKey) == true;
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadReaders));
         }
      }

      private async Task LoadInputs()
      {
         try
         {
            // Gathers the matches through a search stream on a separate Client built from the
            // current address and token, rather than the single-page search the other lists use.
            List<BaseInfo> itemsFound = await SearchStream.Create(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Folder, "Type:DorveviaInput").ToListAsync();
            // Inputs that link to a reader are left out, so only free-standing inputs can be
            // chosen as sources.
            Inputs = CollectionViewSource.GetDefaultView(itemsFound.OfType<DorveviaInputInfo>().Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new AssociationViewModel(x, true)));
            Inputs.Filter = o => ((AssociationViewModel)o).Item.ObjectLinks?.Any(x => x.LinkedObjectKey == AssignedControllerKey) == true;
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadInputs));
         }
      }

      private async Task LoadOutputs()
      {
         try
         {
            // Reads only the first page of up to 1000 matches.
            IEnumerable<BaseInfo> itemsFound = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaOutput", 0, 1000);
            // Outputs that link to a reader are left out, as with inputs.
            Outputs = CollectionViewSource.GetDefaultView(itemsFound.OfType<DorveviaOutputInfo>().Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => new AssociationViewModel(x, true)));
            Outputs.Filter = o => ((AssociationViewModel)o).Item.ObjectLinks?.Any(x => x.LinkedObjectKey == AssignedControllerKey) == true;
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadOutputs));
         }
      }

      private async Task LoadHgEventTriggers()
      {
         try
         {
            // The no-event entry uses a single-space key, which the rest of the class treats as
            // nothing chosen.
            var emptyEvent = new HgEventTriggerItem { CommonName = Resources.No_Event, Key = " " };
            IEnumerable<HgEventTriggerItem> eventOptions = new[] { emptyEvent }.Concat(await GlobalContext.Client.GetHgEventTriggersAsync());

            // Sorting by name places the no-event entry among the events by its localized text.
            HgEventTriggers = CollectionViewSource.GetDefaultView(eventOptions.OrderBy(x => x.CommonName));
            // The no-event entry always passes. An "Interface" event passes for the Downstream
            // type, and any other event passes when its source type equals the enum name.
            HgEventTriggers.Filter = o =>
            {
               var hgEvent = (HgEventTriggerItem)o;
               if (hgEvent.CommonName == Resources.No_Event)
               {
                  return true;
               }

               if (hgEvent.SourceType == "Interface")
               {
                  return "Downstream" == AssignedSourceType.ToString();
               }

               return hgEvent.SourceType == AssignedSourceType.ToString();
            };
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadHgEventTriggers));
         }
      }

      private async Task LoadSchedules()
      {
         try
         {
            // Schedules come from GlobalContext rather than a search and are not filtered.
            IEnumerable<ScheduleInfo> itemsFound = await GlobalContext.GetSchedulesAsync(Folder);
            Schedules = CollectionViewSource.GetDefaultView(itemsFound.Select(x => new AssociationViewModel(x, true)));
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadSchedules));
         }
      }

      private async Task LoadAreas()
      {
         try
         {
            IEnumerable<BaseInfo> itemsFound = await GlobalContext.Client.SearchAsync(Folder, "type:LocalArea", 0, 1000);
            // Areas have no view filter. OnAssignedSourceTypeChanged narrows them to the
            // controller when it builds Sources.
            Areas = CollectionViewSource.GetDefaultView(itemsFound.OfType<LocalAreaInfo>().Select(x => new AssociationViewModel(x, true)));
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadAreas));
         }
      }

      private async Task LoadCardFormats()
      {
         try
         {
            IEnumerable<BaseInfo> itemsFound = await GlobalContext.Client.SearchAsync(Folder, "type:CardFormat", 0, 1000);
            // A plain collection, which OnPropertyChanged keeps away from the base handler on
            // reload.
            CardFormats = new ObservableCollection<AssociationViewModel>(itemsFound.OfType<CardFormatInfo>().Select(x => new AssociationViewModel(x, true)));
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadCardFormats));
         }
      }

      private async Task LoadProcedures()
      {
         try
         {
            IEnumerable<BaseInfo> itemsFound = await GlobalContext.Client.SearchAsync(Folder, "type:HgProcedure", 0, 1000);

            IEnumerable<HgProcedureInfo> procedures = itemsFound.OfType<HgProcedureInfo>();
            // Procedures that GlobalContext marks read-only are left out.
            procedures = procedures.Where(x => !GlobalContext.IsReadOnly(x));
            Procedures = CollectionViewSource.GetDefaultView(procedures.Select(x => new AssociationViewModel(x, true)));

            Procedures.Filter = o =>
            {
               var association = (AssociationViewModel)o;
               // Lists procedures on the same controller and excludes this one by comparing with
               // its own key.
               return association.Item.ObjectLinks?.Any(x => x.LinkedObjectKey == AssignedControllerKey) == true && association.Key != Key;
            };
         }
         catch (Exception ex)
         {
            if (!IsInitialized)
            {
               throw ex;
            }

            GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(LoadProcedures));
         }
      }

      // Actions

      public virtual bool HasActions { get; set; }

      /// <summary>
      /// The action that the list currently has selected. AddAction clears it.
      /// </summary>
      public virtual Action SelectedAction { get; set; }

      /// <summary>
      /// The single action whose settings are shown for editing, or null.
      /// </summary>
      public virtual Action ConfigureAction { get; set; }

      /// <summary>
      /// Fills the catalogue with a base entry for no action and then every action kind carrying
      /// the display attribute, ordered by display name.
      /// </summary>
      private void LoadActions()
      {
         // Load default actions.
         IEnumerable<Type> types = Assembly.Load(typeof(Action).Assembly.FullName).GetTypes().Where(x => x.Namespace == typeof(Action).Namespace && x != typeof(Action) && x != typeof(ActionList));

         // The base Action type marks the no-action choice. ActionPropertyChanged builds a plain
         // Action for it.
         ActionList.Add(new Action { Type = typeof(Action), DisplayText = Resources.No_Action });
         // Two kinds are excluded by name, and the others are sorted by the name from their
         // display attribute.
         foreach (Type type in types.Where(x => x.Name != "ResetAntiPassBackForAperson" && x.Name != "ResetAntiPassBackForApersonAtArea").OrderBy(x => (x.GetCustomAttributes(false).FirstOrDefault(y => y is Display) as Display)?.GetName()))
         {
            // Types without the display attribute are skipped, so a kind must carry it to be
            // offered.
            object display = type.GetCustomAttributes(false).FirstOrDefault(x => x is Display);
            if (display != null)
            {
               ActionList.Add(new Action { Type = type, DisplayText = ((Display)display).GetName() });
            }
         }
      }

      /// <summary>
      /// Appends an empty base action, which the user then turns into a concrete kind by choosing
      /// its Type.
      /// </summary>
      public void AddAction()
      {
         var action = new Action();
         // The handler must be attached before the action is added, so choosing a kind replaces
         // this placeholder.
         action.PropertyChanged += ActionPropertyChanged;

         Actions.Add(action);
         SelectedAction = null;
      }

      /// <summary>
      /// When an action's Type changes, it swaps in a fresh instance of that type at the same
      /// position and selects it for configuration.
      /// </summary>
      private void ActionPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Will replace the Base Action or will select a new concrete Action Type.
         if (e.PropertyName == "Type")
         {
            // Requires a parameterless constructor on the chosen type. Settings on the old
            // instance are not carried over.
            var newAction = ((Action)sender).Type != null ? (Action)Activator.CreateInstance(((Action)sender).Type) : new Action();

            var oldAction = (Action)sender;
            // The swap keeps the action's position, so step order survives a change of kind.
            int index = Actions.IndexOf(oldAction);

            newAction.PropertyChanged += ActionPropertyChanged;
            // Assigning through the indexer raises a replace notification, which CollectionChanged
            // forwards as an edit.
            Actions[index] = newAction;

            ConfigureAction = newAction;
            foreach (Action action in Actions)
            {
               // Keeps selection exclusive, so only the new instance is marked as configured.
               action.IsSelected = false;
            }

            ConfigureAction.IsSelected = true;
         }
      }

      /// <summary>
      /// Makes selection exclusive while keeping the clicked action's current IsSelected. A
      /// selected action becomes ConfigureAction, and a deselected one clears it.
      /// </summary>
      public void Configure(Action action)
      {
         bool value = action.IsSelected;
         foreach (Action a in Actions)
         {
            a.IsSelected = false;
         }

         action.IsSelected = value;
         ConfigureAction = action.IsSelected ? action : null;
      }

      /// <summary>
      /// Removes the action and clears the configuration pane if it was showing that action.
      /// </summary>
      public void DeleteAction(Action action)
      {
         Actions.Remove(action);
         action.IsSelected = false;

         if (ConfigureAction == action)
         {
            ConfigureAction = null;
         }
      }

      /// <summary>
      /// Publishes an activate command naming this procedure and the assigned controller. Nothing
      /// is sent when the controller is not in the loaded list.
      /// </summary>
      public async void ActivateProcedure()
      {
         try
         {
            ControllerInfo controller = ((IEnumerable<AssociationViewModel>)Controllers.SourceCollection)
                                                   .Select(x => x.Item)
                                                   .OfType<ControllerInfo>()
                                                   .SingleOrDefault(x => x.Key == AssignedControllerKey);

            if (controller != null)
            {
               // The event carries the procedure and controller keys in its body and links to both
               // objects.
               await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-activateProcedure" }, DateTime.UtcNow, new { Key = Item.Key, ControllerKey = AssignedControllerKey },
                  controller.AsObjectLink("Controller"), Item.AsObjectLink("Procedure"));
            }
         }
         catch (Exception ex)
         {
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(ActivateProcedure)), 
               Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
         }
      }

      /// <summary>
      /// Publishes a deactivate command built the same way as ActivateProcedure.
      /// </summary>
      public async void DeactivateProcedure()
      {
         try
         {
            ControllerInfo controller = ((IEnumerable<AssociationViewModel>)Controllers.SourceCollection)
                                                  .Select(x => x.Item)
                                                  .OfType<ControllerInfo>()
                                                  .SingleOrDefault(x => x.Key == AssignedControllerKey);

            if (controller != null)
            {
               await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-deactivateProcedure" }, DateTime.UtcNow, new { Key = Item.Key, ControllerKey = AssignedControllerKey },
                  controller.AsObjectLink("Controller"), Item.AsObjectLink("Procedure"));
            }
         }
         catch (Exception ex)
         {
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(DeactivateProcedure)), 
               Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
         }
      }

      /// <summary>
      /// Drops actions whose Type is null before save, together with their change trackers, so they
      /// are neither serialized nor reported.
      /// </summary>
      private void ClearEmptyAssociations()
      {
         RefreshAssociationsCommand?.Execute(null);
         // Replaces Actions with a new collection, so Saving must attach the change handler again
         // afterwards.
         Actions = new ObservableCollection<Action>(Actions.Where(x => x.Type != null));
         foreach (ChangeTracker changeTracker in ChangeTrackers.Where(x => x.KeepObject is Action action && action.Type == null).ToList())
         {
            ChangeTrackers.Remove(changeTracker);
         }
      }

      // Methods

      public override async Task Saving()
      {
         // Validates, then writes the procedure and its triggers to the controller. Errors are
         // shown in a message box instead of being thrown.
         try
         {
            // Turns validation on and makes bound views re-read the checked properties.
            IsSubmitting = true;
            if (AssignedSourceType != SourceType.NoSourceType)
            {
               // With a source type chosen, at least one source with a key is required.
               if (!AssignedSources.Any(x => x.Key != null))
               {
                  HasAssignedSourcesError = true;
               }
            }

            // HasErrors reads GetErrors for all properties, so every rule must pass before any
            // write happens.
            if (!HasErrors && !HasAssignedSourcesError)
            {
               // AllControllers is searched here, so the controller is found whatever the view
               // filter shows.
               AssociationViewModel controller = AllControllers.SingleOrDefault(x => x.Key == AssignedControllerKey);
               // With no event found, a blank event item is used.
               HgEventTriggerItem hgEventTrigger = ((IEnumerable<HgEventTriggerItem>)HgEventTriggers.SourceCollection).SingleOrDefault(x => x.Key == AssignedHgEventTriggerKey) ?? new HgEventTriggerItem();
               // With no schedule chosen, a placeholder with a null Item is used, and that null
               // item is what gets linked as the schedule.
               AssociationViewModel schedule = ((IEnumerable<AssociationViewModel>)Schedules.SourceCollection).SingleOrDefault(x => x.Key == AssignedScheduleKey) ?? new AssociationViewModel(null, true);

               if (controller != null && hgEventTrigger != null && schedule != null)
               {
                  // Delete Triggers and Procedure when Controller has changed and reset.
                  if (IsControllerChanged && PreviousHgProcedure?.Key != null)
                  {
                     // The old triggers go first, then their procedure.
                     foreach (HgTriggerInfo previousHgTrigger in PreviousHgTriggers)
                     {
                        await GlobalContext.Client.DeleteTriggerAsync(previousHgTrigger);
                     }

                     await GlobalContext.Client.DeleteProcedureAsync(PreviousHgProcedure);
                     // Cleared only after both deletes succeed, so a failure retries them on the
                     // next save.
                     IsControllerChanged = false;
                  }

                  // Runs before serialization, so placeholder actions never reach the stored JSON.
                  ClearEmptyAssociations();
                  // Uses the same type settings as LoadTriggerAndProcedure, so the $type names
                  // pass EnsureActionTypeNames on the next load.
                  string actionsJson = JsonConvert.SerializeObject(new ActionList { Actions = Actions.ToArray() }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple });

                  // Add/update Procedure.
                  if (string.IsNullOrEmpty(Href))
                  {
                     // A new procedure is created on the controller, and the returned object, now
                     // with a key, replaces Item for the trigger links below.
                     HgProcedureInfo hgProcedure = await GlobalContext.Client.AddProcedureToControllerAsync((ControllerInfo)controller.Item, new HgProcedureInfo { CommonName = CommonName, Actions = actionsJson, HardwareRefresh = Item.HardwareRefresh });

                     Item = hgProcedure;
                  }
                  else
                  {
                     // An existing procedure only gets its actions rewritten before the update.
                     Item.Actions = actionsJson;
                     await GlobalContext.Client.UpdateProcedureAsync(Item);
                  }

                  // Add/update/delete Triggers associated with Procedure.
                  HgTriggerInfo hgTrigger;
                  // Iterates over a copy, because the tracker list changes during the loop.
                  foreach (ChangeTracker changeTracker in ChangeTrackers.ToList())
                  {
                     // Only trackers for assigned sources produce trigger work. Action trackers
                     // are skipped here.
                     if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                     {
                        if (changeTracker.KeepObject is AssociationViewModel association)
                        {
                           if (association.Item != null)
                           {
                              // Each source maps to one trigger. Add creates one, Update replaces
                              // the one tied to the previous item, and Delete removes the one tied
                              // to this item.
                              switch (changeTracker.ChangeType)
                              {
                                 case ChangeType.Add:
                                    // Manager index 0 turns the manager level on, and -1 with
                                    // level 0 turns it off.
                                    hgTrigger = await GlobalContext.Client.AddTriggerToControllerAsync((ControllerInfo)controller.Item,
                                       new HgTriggerInfo { CommonName = CommonName, EventTrigger = hgEventTrigger, ManagerIndex = UseManagerLevel ? 0 : -1, MangerLevel = UseManagerLevel ? ManagerLevel : 0 });

                                    await GlobalContext.Client.AssignConnectedObjectAsync(hgTrigger, association.Item, "EventSource");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(hgTrigger, schedule.Item, "Schedule");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(hgTrigger, Item, "Procedure");
                                    break;

                                 case ChangeType.Update:
                                    // Finds the stored trigger through its link to the source this
                                    // association held before the change.
                                    hgTrigger = HgTriggers.SingleOrDefault(x => x.ObjectLinks.Any(y => y.LinkedObjectKey == association.PreviousItem.Key));
                                    if (hgTrigger != null)
                                    {
                                       await GlobalContext.Client.DeleteTriggerAsync(hgTrigger);
                                    }

                                    hgTrigger = await GlobalContext.Client.AddTriggerToControllerAsync((ControllerInfo)controller.Item,
                                       new HgTriggerInfo { CommonName = CommonName, EventTrigger = hgEventTrigger, ManagerIndex = UseManagerLevel ? 0 : -1, MangerLevel = UseManagerLevel ? ManagerLevel : 0 });

                                    await GlobalContext.Client.AssignConnectedObjectAsync(hgTrigger, association.Item, "EventSource");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(hgTrigger, schedule.Item, "Schedule");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(hgTrigger, Item, "Procedure");
                                    break;

                                 case ChangeType.Delete:
                                    // A missing stored trigger is skipped, as when the source was
                                    // added and removed before any save.
                                    hgTrigger = HgTriggers.SingleOrDefault(x => x.ObjectLinks.Any(y => y.LinkedObjectKey == association.Item.Key));
                                    if (hgTrigger != null)
                                    {
                                       await GlobalContext.Client.DeleteTriggerAsync(hgTrigger);
                                    }

                                    break;
                              }
                           }

                           // Clears the previous item after handling, so a later change starts
                           // from the current source.
                           association.PreviousItem = null;
                        }
                     }
                  }

                  // Reattaches the change handler to the new collection that
                  // ClearEmptyAssociations built.
                  this.AddCollectionChangedEventHandler(Actions);

                  // Reloads the stored triggers, so later saves and Delete see the ones just
                  // created.
                  HgTriggers = (await GlobalContext.Client.GetTriggersForControllerAsync((ControllerInfo)controller.Item)).Where(x => x.ObjectLinks.Any(y => y.LinkedObjectKey == Item.Key)).ToList();
                  // Triggers whose links include no tracked association key get the current event,
                  // manager and schedule settings.
                  foreach (HgTriggerInfo trigger in HgTriggers.Where(x => !x.ObjectLinks.Any(y => ChangeTrackers.Where(z => z.KeepObject is IInfoViewModel).Select(z => ((AssociationViewModel)z.KeepObject).Key).Contains(y.LinkedObjectKey))))
                  {
                     hgTrigger = trigger;
                     hgTrigger.EventTrigger = hgEventTrigger;
                     hgTrigger.ManagerIndex = UseManagerLevel ? 0 : -1;
                     hgTrigger.MangerLevel = UseManagerLevel ? ManagerLevel : 0;

                     await GlobalContext.Client.UpdateTriggerAsync(hgTrigger);
                     await GlobalContext.Client.AssignConnectedObjectAsync(hgTrigger, schedule.Item, "Schedule");
                  }

                  // Clearing the trackers marks every change as written.
                  ChangeTrackers.Clear();
                  RaisePropertyChanged(() => IsTriggerAndProcedureAdded);

                  IsDirty = false;

                  // Lets other editors and lists reload procedures for this folder and pick up the
                  // current name.
                  Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(HgProcedureInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
               }
            }
         }
         catch (Exception ex)
         {
            DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(Saving)), 
               Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
         }
      }

      /// <summary>
      /// Replaces the given action with one that deletes every stored trigger and then the
      /// procedure, broadcasts a refresh and closes, then hands it to the base Delete.
      /// </summary>
      public override void Delete(System.Action action)
      {
         // The incoming action is discarded. The base class receives only this one.
         action = async () =>
         {
            try
            {
               foreach (HgTriggerInfo hgTrigger in HgTriggers)
               {
                  await GlobalContext.Client.DeleteTriggerAsync(hgTrigger);
               }

               await GlobalContext.Client.DeleteProcedureAsync(Item);

               // Other editors receive the deleted key. Any of them linking to it close themselves
               // through the constructor's handler.
               Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(HgProcedureInfo), ItemKey = Item.Key });

               Close();
            }
            catch (Exception ex)
            {
               DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(TriggerAndProcedureViewModel), nameof(Delete)), 
                  Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
         };

         base.Delete(action);
      }

      // Validation

      private bool isSubmitting;

      /// <summary>
      /// Setting this raises change notices for every property that GetErrors checks, so bound
      /// views re-query their errors.
      /// </summary>
      public bool IsSubmitting
      {
         get => isSubmitting;
         set
         {
            isSubmitting = value;
            RaisePropertyChanged(() => IsSubmitting);
            RaisePropertyChanged(() => CommonName);
            RaisePropertyChanged(() => AssignedControllerKey);
            RaisePropertyChanged(() => AssignedHgEventTriggerKey);
            RaisePropertyChanged(() => AssignedScheduleKey);
            RaisePropertyChanged(() => ManagerLevel);
         }
      }

      /// <summary>
      /// Returns the first failing rule as a one-message array, or null. A null name checks the
      /// rules in order and stops at the first failure, so an empty name and a missing controller
      /// yield only the name message.
      /// </summary>
      public IEnumerable GetErrors(string propertyName)
      {
         if (propertyName == null || propertyName == nameof(CommonName))
         {
            if (IsSubmitting && string.IsNullOrEmpty(CommonName))
            {
               return new[] { Resources.Please_enter_a_display_name };
            }
         }

         if (propertyName == null || propertyName == nameof(AssignedControllerKey))
         {
            if (IsSubmitting && AssignedControllerKey == null)
            {
               return new[] { Resources.Please_select_a_controller };
            }
         }

         if (propertyName == null || propertyName == nameof(AssignedHgEventTriggerKey))
         {
            // An event is required only when a source type is chosen.
            if (IsSubmitting && AssignedSourceType != SourceType.NoSourceType && AssignedHgEventTriggerKey == " ")
            {
               return new[] { Resources.Please_select_an_event };
            }
         }

         if (propertyName == null || propertyName == nameof(AssignedScheduleKey))
         {
            // A schedule is required only when a source type is chosen.
            if (IsSubmitting && AssignedSourceType != SourceType.NoSourceType && AssignedScheduleKey == null)
            {
               return new[] { Resources.Please_select_a_schedule };
            }
         }

         if (propertyName == null || propertyName == nameof(ManagerLevel))
         {
            // The level is checked whether or not UseManagerLevel is on, and any value of 0 or
            // more passes.
            if (IsSubmitting && ManagerLevel < 0)
            {
               return new[] { Resources.Please_enter_a_manager_level_equal_to_or_greater_than_0 };
            }
         }

         return null;
      }

      /// <summary>
      /// True whenever any rule fails for the whole object. Like every rule, it is only active
      /// while IsSubmitting is set.
      /// </summary>
      public bool HasErrors => GetErrors(null) != null;

      public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

      /// <summary>
      /// Raises ErrorsChanged for the given property name.
      /// </summary>
      private void RaiseErrorsChanged(string propertyName)
      {
         ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
      }
   }
}
