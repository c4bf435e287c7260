/*
 * Backs the editor for a single alarm definition: it loads the definition and every list the
 * editor offers, tracks edits, and writes them back through GlobalContext.Client. Create builds
 * the DevExpress POCO proxy and sets Folder, EventTypeKey and the search exclusions; Initialize
 * then runs the loaders together and fills the derived state from Item's links and metadata. Edits
 * to the association collections are recorded as ChangeTrackers, which Saving replays as
 * add/remove calls after saving the definition itself. RefreshRequired messages keep open editors
 * in step: this class sends them after a save or delete and reloads or renames entries when it
 * receives them. A small acknowledgement editor keeps PreAcknowledgements, which is stored as
 * "UserAcknowledgements" metadata.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public class AlarmDefinitionViewModel : DocumentViewModel<AlarmDefinitionInfo>, INotifyDataErrorInfo
	{
		public string MessageTemplateLong
		{
			get { return GetItemProperty(() => MessageTemplateLong); }
			set { SetItemProperty(() => MessageTemplateLong, value); }
		}

		public string MessageTemplateShort
		{
			get { return GetItemProperty(() => MessageTemplateShort); }
			set { SetItemProperty(() => MessageTemplateShort, value); }
		}

		public bool? RequiresAcknowledgement
		{
			// The getter turns a stored null into false, so bindings never see null even though
			// the type allows it.
			get { return GetItemProperty(() => RequiresAcknowledgement) ?? false; }
			set { SetItemProperty(() => RequiresAcknowledgement, value); }
		}

		public int? Priority
		{
			get { return GetItemProperty(() => Priority); }
			set { SetItemProperty(() => Priority, value); }
		}

		public string FilterQuery
		{
			get { return GetItemProperty(() => FilterQuery); }
			set { SetItemProperty(() => FilterQuery, value); }
		}

		public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> EmailTemplates { get; set; }

		/// <summary>
		/// Read from the loaded Item's links in Initialize and written back by SetConnectedObject
		/// in Saving.
		/// </summary>
		public virtual string AssignedEmailTemplateKey { get; set; }

		public virtual ObservableCollection<BaseViewModel<MessageTemplateInfo>> TextMessageTemplates { get; set; }

		public virtual string AssignedTextMessageTemplateKey { get; set; }

		/// <summary>
		/// Filled by LoadAssignedSoundEffect and written back by SetConnectedObject in Saving
		/// against the SoundEffects list; null means no sound effect is linked.
		/// </summary>
		public virtual string AssignedSoundEffectKey { get; set; }

		public virtual string AssignedScheduleKey { get; set; }

		/// <summary>
		/// Holds the definition's own key, or nothing for a new one, so searches made from this
		/// editor leave out the item being edited.
		/// </summary>
		public virtual string[] ExcludedSearchResults { get; set; }

		public virtual AcknowledgementItemViewModel SelectedAcknowledgement
		{
			get { return GetProperty(() => SelectedAcknowledgement); }
			// Selecting an entry makes that same instance the ActiveAcknowledgement, so the edit
			// fields write straight into the list entry that was picked.
			set
			{
				SetProperty(() => SelectedAcknowledgement, value);
				this.ActiveAcknowledgement = value;
				RaisePropertyChanged(() => ActiveAcknowledgement);
			}
		}

		/// <summary>
		/// Under the DevExpress POCO convention this runs whenever the generated
		/// AssignedScheduleKey setter changes the value. Clearing the schedule also resets
		/// IsOutsideSchedule to false; picking a schedule keeps the current flag.
		/// </summary>
		public void OnAssignedScheduleKeyChanged()
		{
			RaisePropertyChanged(() => HasAssignedSchedule);
			IsOutsideSchedule = AssignedScheduleKey != null ? IsOutsideSchedule : false;
		}

		public bool HasAssignedSchedule => AssignedScheduleKey != null;

		public virtual bool IsOutsideSchedule
		{
			get;
			set;
		}

		public virtual DelegateCommand RefreshEventTypeAssociationsCommand { get; set; }

		public virtual DelegateCommand RefreshAlarmActionAssociationsCommand { get; set; }

		public virtual DelegateCommand RefreshEventSourceAssociationsCommand { get; set; }

		/// <summary>
		/// Set by Create; Initialize uses it to prefill a new definition from that event type.
		/// </summary>
		private string EventTypeKey { get; set; }

		public virtual string Instructions { get; set; }

		/// <summary>
		/// Kept in step by OnPropertyChanged and CollectionChanged; only entries with a non-null
		/// Key count.
		/// </summary>
		public virtual bool HasAssignedEventTypes { get; set; }

		public virtual ObservableCollection<AssociationViewModel> EventTypes { get; set; } = new ObservableCollection<AssociationViewModel>();

		public virtual ObservableCollection<AssociationViewModel> AssignedEventTypes { get; set; } = new ObservableCollection<AssociationViewModel>();

		public virtual ObservableCollection<AssociationViewModel> AlarmActions { get; set; } = new ObservableCollection<AssociationViewModel>();

		public virtual ObservableCollection<AssociationViewModel> AssignedAlarmActions { get; set; } = new ObservableCollection<AssociationViewModel>();

		public virtual ObservableCollection<AssociationViewModel> AssignedEventSources { get; set; } = new ObservableCollection<AssociationViewModel>();

		public virtual ObservableCollection<SoundEffectItemViewModel> SoundEffects { get; set; } = new ObservableCollection<SoundEffectItemViewModel>();

		public virtual ObservableCollection<BaseViewModel<ScheduleInfo>> Schedules { get; set; } = new ObservableCollection<BaseViewModel<ScheduleInfo>>();

		public virtual ObservableCollection<AcknowledgementItemViewModel> PreAcknowledgements { get; set; } = new ObservableCollection<AcknowledgementItemViewModel>();

		/// <summary>
		/// Edit buffer for the acknowledgement form; AddAcknowledgement and DeleteAcknowledgement
		/// read it, and NewAcknowledgement replaces it.
		/// </summary>
		public virtual AcknowledgementItemViewModel ActiveAcknowledgement { get; set; } = new AcknowledgementItemViewModel();

		public AlarmDefinitionViewModel(FolderInfo folder, AlarmDefinitionInfo item) : base(item)
		{
			// The handler reads Folder, which is null until Create sets it after construction.
			// Alarm actions and sound effects reload only for messages about this folder. Renames
			// apply to any message that carries both an ItemKey and a CommonName.
			Messenger.Default.Register(this, async (RefreshRequired x) =>
			{
				if (x.FolderKey == Folder.Key)
				{
					if (x.ForType == typeof(WebHookInfo) || x.ForType == typeof(NotificationActionInfo) || x.ForType == typeof(ExecuteProcedureActionInfo))
					{
						await LoadAlarmActions();
					}

					if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "SoundEffect")
					{
						await LoadSoundEffects();
					}
				}

				if (x.ItemKey != null && x.CommonName != null)
				{
					// Only the display names of matching assigned entries change.
					// CollectionChanged keeps these CommonName changes out of the base handling.
					foreach (var alarm in AssignedAlarmActions.Where(y => y.Key == x.ItemKey))
					{
						alarm.CommonName = x.CommonName;
					}

					foreach (var source in AssignedEventSources.Where(y => y.Key == x.ItemKey))
					{
						source.CommonName = x.CommonName;
					}
				}
			});
		}

		public static Task<AlarmDefinitionViewModel> Create(FolderInfo folder, AlarmDefinitionInfo item = null, string eventTypeKey = null)
		{
			// ViewModelSource builds the runtime subclass that turns the virtual properties into
			// change-notifying ones and generates the commands; constructing the class directly
			// would lose that.
			var viewModel = ViewModelSource.Create(() => new AlarmDefinitionViewModel(folder, item));

			viewModel.Caption = viewModel.CommonName ?? Properties.Resources.New_Alarm_Definition;
			viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Toolbox Items/Report2_16x16.png");
			viewModel.Folder = folder;
			viewModel.EventTypeKey = eventTypeKey;
			// A new definition (item null or without a key) gets an empty array; an existing one
			// excludes only its own key.
			viewModel.ExcludedSearchResults = string.IsNullOrWhiteSpace(item?.Key) ? Array.Empty<string>() : new[] { item.Key };

			return Task.FromResult(viewModel);
		}

		protected override async Task Initialize()
		{
			try
			{
				// The loaders run at the same time. While IsInitialized is false, each loader
				// rethrows its failure, so any error ends up in the catch below, which shows the
				// message and closes the editor.
				await Task.WhenAll(
					LoadItem(),
					LoadEventTypes(),
					LoadAssignedEventSources(),
					LoadAlarmActions(),
					LoadAssignedAlarmActions(),
					LoadSoundEffects(),
					LoadAssignedSoundEffect(),
					LoadSchedules());

				// These steps run only after all loads have finished and read the links and
				// metadata already on Item.
				LoadMetadata();
				SetAssignedEventTypes();
				// SingleOrDefault throws if more than one schedule link exists, and that error
				// lands in the catch; no link gives null, which means no schedule.
				AssignedScheduleKey = Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "AppliesToSchedule")?.LinkedObjectKey;

				// The flag is read from the link's BSON metadata into an anonymous shape whose
				// default is false, so missing metadata leaves it false.
				IsOutsideSchedule = AssignedScheduleKey == null ? false : (Item.ObjectLinks.Single(x => x.Relation == "AppliesToSchedule").MetaDataBson.FromBsonAnonymousType(new { IsOutsideSchedule = false })?.IsOutsideSchedule ?? false);

				if (Item.Metadata != null && Item.Metadata.Any(x => x.Application == "Instructions" && x.Values != null))
				{
					// The stored value is JSON shaped as ValueModel; only its Value string is
					// kept.
					Instructions = JsonConvert.DeserializeObject<ValueModel>(Item.Metadata.Single(x => x.Application == "Instructions")?.Values).Value;
				}

				// The handlers attach to the collection instances that exist now. The loaders and
				// SetAssignedEventTypes have already replaced the initial instances, so attaching
				// earlier would hook collections that were thrown away.
				AddCollectionChangedEventHandler(AssignedEventTypes);
				AddCollectionChangedEventHandler(AssignedAlarmActions);
				AddCollectionChangedEventHandler(AssignedEventSources);

				var selectedEventType = EventTypes.SingleOrDefault(x => x.Key == EventTypeKey);
				// Prefilling happens only for a new definition (Key null) that was opened with a
				// known event type. Its texts, priority and acknowledgement flag are copied, and
				// it becomes the first assigned event type.
				if (selectedEventType != null && Key == null)
				{
					var eventType = (EventTypeInfo)selectedEventType.Item;
					CommonName = eventType.CommonName;
					MessageTemplateShort = eventType.MessageTemplateShort;
					MessageTemplateLong = eventType.MessageTemplateLong;
					Priority = eventType.Priority;
					RequiresAcknowledgement = eventType.RequiresAcknowledgement;

					AssignedEventTypes.Add(selectedEventType);
					RefreshEventTypeAssociationsCommand?.Execute(null);
				}
				// Resetting here means the loads and prefill do not count as user edits.
				IsDirty = false;
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				Close();
			}
		}

		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Assigning a new instance to any of these four association collections skips the base
			// handling; every other property goes through it.
			if (e.PropertyName != "AssignedEventTypes"
				&& e.PropertyName != "AlarmActions"
				&& e.PropertyName != "AssignedAlarmActions"
				&& e.PropertyName != "AssignedEventSources")
			{
				base.OnPropertyChanged(sender, e);
			}

			if (e.PropertyName == "AssignedEventTypes")
			{
				HasAssignedEventTypes = AssignedEventTypes.Any(x => x.Key != null);
			}

			if (e.PropertyName == "CommonName")
			{
				// An empty or blank name falls back to the resource caption, the same one Create
				// uses for a new definition.
				Caption = !string.IsNullOrWhiteSpace(CommonName)
					? CommonName
					: Properties.Resources.New_Alarm_Definition;
			}
		}

		protected override void CollectionChanged(object sender, EventArgs e)
		{
			// Besides changes to AssignedEventTypes itself, a Key change on any tracked element
			// also triggers a recount, since an entry only counts once it has a key.
			if (sender == AssignedEventTypes || (e as PropertyChangedEventArgs)?.PropertyName == "Key")
			{
				HasAssignedEventTypes = AssignedEventTypes.Any(x => x.Key != null);
			}
			// CommonName changes on elements, such as the renames made by the messenger handler,
			// are not passed on to the base handling.
			if (!(e is PropertyChangedEventArgs && ((PropertyChangedEventArgs)e).PropertyName == "CommonName"))
			{
				base.CollectionChanged(sender, e);
			}
		}

		private async Task LoadEventTypes()
		{
			try
			{
				var apps = await GlobalContext.Client.GetAppsAsync(Folder);

				// Apps are queried one after another, and each app's event types are appended to
				// EventTypes.
				foreach (var app in apps)
				{
					var eventTypes = await GlobalContext.Client.GetEventTypesAsync(app);
					EventTypes.AddRange(eventTypes.Select(x => new AssociationViewModel(x)));
				}

				// Names shared by two or more event types get their app's name added: two "Door"
				// entries from apps A and B become "Door (A)" and "Door (B)". Each such event type
				// needs exactly one "App" link whose key matches a loaded app, or Single throws.
				foreach (var eventType in EventTypes.GroupBy(x => x.CommonName).Where(x => x.Count() > 1).SelectMany(x => x))
				{
					eventType.CommonName = $"{eventType.CommonName} ({apps.Single(x => x.Key == eventType.Item.ObjectLinks.Single(y => y.Relation == "App").LinkedObjectKey).CommonName})";
				}

				// The list is replaced by a new collection sorted by the name after
				// disambiguation.
				this.EventTypes = new ObservableCollection<AssociationViewModel>(EventTypes.OrderBy(x => x.CommonName));
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadEventTypes));
			}
		}

		private void SetAssignedEventTypes()
		{
			try
			{
				// A new definition has no links, so it keeps the empty collection from the
				// initializer.
				if (Item.Key != null)
				{
					// The entries are lightweight EventTypeInfo objects that hold only the linked
					// key and name taken from the "EventTypes" links, sorted by name.
					AssignedEventTypes = new ObservableCollection<AssociationViewModel>(Item.ObjectLinks
						.Where(x => x.Relation == "EventTypes")
						.OrderBy(x => x.CommonName)
						.Select(x => new AssociationViewModel(new EventTypeInfo
						{
							Key = x.LinkedObjectKey,
							CommonName = x.CommonName
						})));
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(SetAssignedEventTypes));
			}
		}

		private async Task LoadAssignedEventSources()
		{
			try
			{
				if (Item.Key != null)
				{
					var eventSources = await GlobalContext.Client.GetAlarmDefintionEventSourcesAsync(Item);
					AssignedEventSources = new ObservableCollection<AssociationViewModel>(eventSources.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x)));
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadAssignedEventSources));
			}
		}

		private async Task LoadAlarmActions()
		{
			try
			{
				// Without read permission the list stays as it was, empty on first load. After
				// initialization this also runs from the messenger handler, where failures are
				// passed to HandleException and not rethrown.
				if (GlobalContext.HasReadPermission("AlarmAction"))
				{
					var alarmActions = await GlobalContext.Client.GetAlarmActionsAsync(Folder);
					AlarmActions = new ObservableCollection<AssociationViewModel>(alarmActions.Select(x => new AssociationViewModel(x)));
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadAlarmActions));
			}
		}

		private async Task LoadAssignedAlarmActions()
		{
			try
			{
				if (Item.Key != null)
				{
					var alarmActions = await GlobalContext.Client.GetAlarmDefintionAlarmActionsAsync(Item);
					// Assigned actions are sorted by name; the full AlarmActions list above keeps
					// the server's order.
					AssignedAlarmActions = new ObservableCollection<AssociationViewModel>(alarmActions.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x)));
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadAssignedAlarmActions));
			}
		}

		private async Task LoadSoundEffects()
		{
			try
			{
				if (GlobalContext.HasReadPermission("Generic"))
				{
					var soundEffects = await GlobalContext.Client.GetGenericsAsync(Folder, "SoundEffect");
					SoundEffects = new ObservableCollection<SoundEffectItemViewModel>(soundEffects.Select(x => SoundEffectItemViewModel.Create(x)));
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(EditFloorplanViewModel), nameof(LoadSoundEffects));
			}
		}

		private async Task LoadAssignedSoundEffect()
		{
			try
			{
				if (Item.Key != null)
				{
					var soundEffectKeys = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "SoundEffect");
					// Only GenericInfo results count. None gives null, and more than one makes
					// SingleOrDefault throw.
					AssignedSoundEffectKey = soundEffectKeys.OfType<GenericInfo>().Select(x => x.Key).SingleOrDefault();
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadAssignedSoundEffect));
			}
		}

		private async Task LoadSchedules()
		{
			try
			{
				if (GlobalContext.HasReadPermission("Schedule"))
				{
					var schedules = await GlobalContext.Client.GetSchedulesAsync(Folder);
					Schedules = new ObservableCollection<BaseViewModel<ScheduleInfo>>(schedules.Select(x => new BaseViewModel<ScheduleInfo>(x)));
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadSoundEffects));
			}
		}

		private void LoadMetadata()
		{
			try
			{
				var acknowledgements = Item.Metadata?.SingleOrDefault(x => x.Application == "UserAcknowledgements");
				if (acknowledgements != null)
				{
					// The metadata values are BSON shaped as AcknowledgementModel, the same shape
					// Saving writes under "UserAcknowledgements".
					PreAcknowledgements = new ObservableCollection<AcknowledgementItemViewModel>(MongoDB.Bson.Serialization.BsonSerializer
						.Deserialize<AcknowledgementModel>(acknowledgements.Values).AcknowledgementItems);
				}
			}
			catch (Exception ex)
			{
				if (!IsInitialized)
				{
					throw ex;
				}
				GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadMetadata));
			}
		}

		public override async Task Saving()
		{
			try
			{
				// Setting this first turns on the CommonName check in GetErrors, so an empty name
				// makes HasErrors true and nothing is sent.
				IsSubmitting = true;
				if (!HasErrors)
				{
					// The definition itself is sent only when it is dirty or has never been saved.
					// The connected objects, instructions and association changes below are
					// processed on every save that passes validation.
					if (IsDirty || Item.Key == null)
					{
						// An empty Href means the server has never seen this item. The add call
						// replaces Item with the server's copy, so the calls below use its new
						// Key.
						if (string.IsNullOrEmpty(Href))
						{
							Item = await GlobalContext.Client.AddAlarmDefinitionAsync(Folder, Item);
						}
						else
						{
							await GlobalContext.Client.UpdateAlarmDefinitionAsync(Item);
						}

						// An empty list removes the metadata entry instead of storing an empty
						// value.
						if (this.PreAcknowledgements.Any())
						{
							await GlobalContext.Client.SetMetadataAsync(Item, "UserAcknowledgements", new AcknowledgementModel
							{
								AcknowledgementItems = this.PreAcknowledgements.ToArray()
							});
						}
						else
						{
							await GlobalContext.Client.RemoveMetadataAsync(Item, "UserAcknowledgements");
						}

						// Other editors use this message to reload or rename their references to
						// this definition.
						Messenger.Default.Send(new RefreshRequired
						{
							FolderKey = Folder.Key,
							ForType = typeof(AlarmDefinitionInfo),
							ItemKey = Item.Key,
							CommonName = Item.CommonName
						});
					}

					await SetConnectedObject(Item, "SoundEffect", AssignedSoundEffectKey, SoundEffects);

					// The schedule link carries the IsOutsideSchedule flag as metadata, which
					// Initialize reads back.
					await SetConnectedObject(Item, "AppliesToSchedule", AssignedScheduleKey, Schedules, metaData: new { IsOutsideSchedule });

					if (!string.IsNullOrEmpty(Instructions))
					{
						await GlobalContext.Client.SetMetadataAsync(Item, "Instructions", new ValueModel
						{
							Value = Instructions
						});
					}
					else
					{
						await GlobalContext.Client.RemoveMetadataAsync(Item, "Instructions");
					}

					RefreshEventTypeAssociationsCommand?.Execute(null);
					RefreshAlarmActionAssociationsCommand?.Execute(null);
					RefreshEventSourceAssociationsCommand?.Execute(null);

					// The loop works on a copy, because entries are removed from ChangeTrackers
					// inside it.
					foreach (var tracker in ChangeTrackers.ToList())
					{
						// Only trackers whose object is exactly AssociationViewModel are replayed.
						// The item's type picks the API: EventTypeInfo, AlarmActionInfo, or
						// anything else as an event source.
						if (tracker.KeepObject.GetType() == typeof(AssociationViewModel))
						{
							var association = tracker.KeepObject as AssociationViewModel;
							if (association != null)
							{
								if (association.Item is EventTypeInfo)
								{
									if (tracker.ChangeType == ChangeType.Add)
									{
										await GlobalContext.Client.AddEventTypeToAlarmDefinitionAsync(Item, (EventTypeInfo)association.Item);
									}
									else if (tracker.ChangeType == ChangeType.Update)
									{
										// An update is sent as removing the previous linked item
										// and then adding the new one, so PreviousItem must still
										// be set at this point.
										await GlobalContext.Client.RemoveEventTypeFromAlarmDefinitionAsync(Item, (EventTypeInfo)association.PreviousItem);
										await GlobalContext.Client.AddEventTypeToAlarmDefinitionAsync(Item, (EventTypeInfo)association.Item);
									}
									else if (tracker.ChangeType == ChangeType.Delete)
									{
										await GlobalContext.Client.RemoveEventTypeFromAlarmDefinitionAsync(Item, (EventTypeInfo)association.Item);
									}
								}
								else if (association.Item is AlarmActionInfo)
								{
									if (tracker.ChangeType == ChangeType.Add)
									{
										await GlobalContext.Client.AddAlarmActionToAlarmDefinitionAsync(Item, (AlarmActionInfo)association.Item);
									}
									else if (tracker.ChangeType == ChangeType.Update)
									{
										await GlobalContext.Client.RemoveAlarmActionFromAlarmDefinitionAsync(Item, (AlarmActionInfo)association.PreviousItem);
										await GlobalContext.Client.AddAlarmActionToAlarmDefinitionAsync(Item, (AlarmActionInfo)association.Item);
									}
									else if (tracker.ChangeType == ChangeType.Delete)
									{
										await GlobalContext.Client.RemoveAlarmActionFromAlarmDefinitionAsync(Item, (AlarmActionInfo)association.Item);
									}
								}
								else
								{
									if (tracker.ChangeType == ChangeType.Add)
									{
										await GlobalContext.Client.AddEventSourceToAlarmDefinitionAsync(Item, association.Item);
									}
									else if (tracker.ChangeType == ChangeType.Update)
									{
										await GlobalContext.Client.RemoveEventSourceFromAlarmDefinitionAsync(Item, association.PreviousItem);
										await GlobalContext.Client.AddEventSourceToAlarmDefinitionAsync(Item, association.Item);
									}
									else if (tracker.ChangeType == ChangeType.Delete)
									{
										await GlobalContext.Client.RemoveEventSourceFromAlarmDefinitionAsync(Item, association.Item);
									}
								}

								// Clearing PreviousItem after the calls means the next edit starts
								// a fresh before/after pair.
								association.PreviousItem = null;
								ChangeTrackers.Remove(tracker);
							}
						}
					}
					// Any trackers not handled in the loop are dropped here as well.
					ChangeTrackers.Clear();
					IsDirty = false;
				}
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
			}
		}

		public override void Delete(Action action)
		{
			// The action passed in is replaced, and base.Delete receives this one. The message
			// leaves out CommonName, so receivers skip their rename step for it.
			action = new Action(async () =>
			{
				try
				{
					await GlobalContext.Client.DeleteAlarmDefinitionAsync(Item);
					Messenger.Default.Send(new RefreshRequired
					{
						FolderKey = Folder.Key,
						ForType = typeof(AlarmDefinitionInfo),
						ItemKey = Item.Key
					});

					Close();
				}
				catch (Exception ex)
				{
					DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				}
			});
			base.Delete(action);
		}

		public void AddAcknowledgement()
		{
			// An entry is treated as new only when its Id is 0 and both its label and description
			// are filled in. The new Id is the highest existing Id plus one, so entries with Ids
			// 1, 2 and 3 give the new one Id 4.
			if (!string.IsNullOrWhiteSpace(this.ActiveAcknowledgement.AcknowledgementLabel) && !string.IsNullOrWhiteSpace(this.ActiveAcknowledgement.AcknowledgementDescription) && this.ActiveAcknowledgement.AcknowledgementId == 0)
			{
				this.ActiveAcknowledgement.AcknowledgementId = this.PreAcknowledgements.Select(i => i.AcknowledgementId).DefaultIfEmpty(0).Max() + 1;
				this.PreAcknowledgements.Add(this.ActiveAcknowledgement);
			}
			else if (this.ActiveAcknowledgement.AcknowledgementId != 0)
			{
				// A non-zero Id means an existing entry is being edited; its label and description
				// are copied onto the entry with the same Id, and nothing happens if none matches.
				var acknowledgementItem = this.PreAcknowledgements.FirstOrDefault(i => i.AcknowledgementId == this.ActiveAcknowledgement.AcknowledgementId);
				if (acknowledgementItem != null)
				{
					acknowledgementItem.AcknowledgementLabel = this.ActiveAcknowledgement.AcknowledgementLabel;
					acknowledgementItem.AcknowledgementDescription = this.ActiveAcknowledgement.AcknowledgementDescription;
				}
			}

			// Resetting afterwards stops later typing from changing the entry that was just added.
			this.NewAcknowledgement();
		}

		public void DeleteAcknowledgement()
		{
			// Removal compares references, which works for an entry picked through
			// SelectedAcknowledgement because the active entry is then the list's own instance.
			if (!string.IsNullOrWhiteSpace(this.ActiveAcknowledgement.AcknowledgementLabel) && !string.IsNullOrWhiteSpace(this.ActiveAcknowledgement.AcknowledgementDescription))
			{
				this.PreAcknowledgements.Remove(this.ActiveAcknowledgement);
				this.ActiveAcknowledgement = new AcknowledgementItemViewModel();
			}
		}

		public void NewAcknowledgement()
		{
			this.ActiveAcknowledgement = new AcknowledgementItemViewModel();
			// The SelectedAcknowledgement setter overwrites ActiveAcknowledgement, so the active
			// entry ends up being this second empty instance.
			this.SelectedAcknowledgement = new AcknowledgementItemViewModel();
		}

		#region INotifyDataErrorInfo
		bool isSubmitting;
		/// <summary>
		/// Raising CommonName too makes bindings ask GetErrors again, so the name error shows up as
		/// soon as a submit starts.
		/// </summary>
		public bool IsSubmitting
		{
			get { return isSubmitting; }
			set
			{
				isSubmitting = value;
				RaisePropertyChanged(() => IsSubmitting);
				RaisePropertyChanged(() => CommonName);
			}
		}

		/// <summary>
		/// A null name asks about the whole object. The only error is a missing CommonName,
		/// reported only while submitting; otherwise null means no errors, which HasErrors relies
		/// on.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if ((propertyName == null || propertyName == "CommonName") && IsSubmitting && string.IsNullOrEmpty(CommonName))
			{
				return new[] { Properties.Resources.Please_enter_a_display_name };
			}

			return null;
		}

		public bool HasErrors => GetErrors(null) != null;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
		private void RaiseErrorsChanged(string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}
		#endregion

		/// <summary>
		/// One user-acknowledgement option; AcknowledgementId 0 marks an entry that has not yet
		/// been added to PreAcknowledgements.
		/// </summary>
		public class AcknowledgementItemViewModel
		{
			public virtual string AcknowledgementLabel { get; set; }
			public virtual string AcknowledgementDescription { get; set; }
			public virtual int AcknowledgementId { get; set; }
		}

		/// <summary>
		/// The shape stored under "UserAcknowledgements" metadata: Saving writes it from
		/// PreAcknowledgements and LoadMetadata reads it back.
		/// </summary>
		public class AcknowledgementModel
		{
			public AcknowledgementItemViewModel[] AcknowledgementItems { get; set; }
		}
	}
}
