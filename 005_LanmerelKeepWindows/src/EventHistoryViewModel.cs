/*
 * Shows a paged, filterable history of events for one folder and, optionally, a chosen set of
 * source objects. Initialize loads the lookup data first: alarm priorities, camera links,
 * floorplans and folders. Only then does LoadData fetch pages through LoadEvents, which turns each
 * event into a row with properties, camera buttons and floorplan buttons. Filter changes go
 * through Refresh, which cancels the current token so pages still in flight are dropped. Messenger
 * notifications for this folder reload the matching lookup data and rebuild the buttons of the
 * rows already loaded.
 */
using DevExpress.Data.Helpers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows {
	public class EventHistoryViewModel : ListViewModel<EventMessageViewModel> {
		/// <summary>
		/// One document per pair of hardware object and Camera or View link, as produced by the
		/// aggregation in LoadCameraObjectLinksOnHardware; its _id is the hardware object's id.
		/// </summary>
		private IEnumerable<BsonDocument> CameraObjectLinksOnHardware;
		/// <summary>
		/// Page size for incremental loading. A page returning fewer items than this marks the end
		/// of the history.
		/// </summary>
		private const int PAGE_SIZE = 200;

		public virtual ObservableCollection<EventMessageViewModel> EventMessages { get; set; }

		public virtual int Priority { get; set; }
		/// <summary>
		/// Runs from the POCO change hook. It disposes any pending timer and starts a new 500 ms
		/// one-shot timer, so quick successive changes collapse into one Refresh, run on the
		/// dispatcher. Before initialization, nothing is scheduled.
		/// </summary>
		protected void OnPriorityChanged() {
			if (IsInitialized) {
				if (RefreshTimer != null) {
					RefreshTimer.Dispose();
				}
				RefreshTimer = new Timer(x => DispatcherService.BeginInvoke(async () => await Refresh()), null, 500, Timeout.Infinite);
			}
		}

		private BaseInfo[] KeepObjects { get; set; }

		public virtual DateTime? StartDate { get; set; }
		protected void OnStartDateChanged() {
			if (IsInitialized) {
				if (RefreshTimer != null) {
					RefreshTimer.Dispose();
				}
				RefreshTimer = new Timer(x => DispatcherService.BeginInvoke(async () => await Refresh()), null, 500, Timeout.Infinite);
			}
		}

		public virtual DateTime? EndDate { get; set; }
		protected void OnEndDateChanged() {
			if (IsInitialized) {
				if (RefreshTimer != null) {
					RefreshTimer.Dispose();
				}
				RefreshTimer = new Timer(x => DispatcherService.BeginInvoke(async () => await Refresh()), null, 500, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Only the time of day is sent as a filter, and only once IsTimeFilterEnabled is set. The
		/// defaults span the whole day, 00:00:00 to 23:59:59.
		/// </summary>
		public virtual DateTime StartTime { get; set; } = DateTime.Today;

		public virtual DateTime EndTime { get; set; } = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);

		public virtual ObservableCollection<AlarmPriorityDefaultItemViewModel> AlarmPriorityDefaults { get; set; } = new ObservableCollection<AlarmPriorityDefaultItemViewModel>();

		private Timer RefreshTimer { get; set; }

		private bool IsTimeFilterEnabled { get; set; }
		/// <summary>
		/// Only these two hooks set the time filter flag, and nothing here clears it. The first
		/// edit of either time turns the time-of-day filter on for good.
		/// </summary>
		protected async void OnStartTimeChanged() {
			IsTimeFilterEnabled = true;
			await Refresh();
		}
		protected async void OnEndTimeChanged() {
			IsTimeFilterEnabled = true;
			await Refresh();
		}

		public virtual bool IncludeChildFolders { get; set; }
		protected async void OnIncludeChildFoldersChanged() {
			await Refresh();
		}

		public virtual bool ShowAlarmsOnly { get; set; }
		protected async void OnShowAlarmsOnlyChanged() {
			await Refresh();
		}

		/// <summary>
		/// Stored in the user settings rather than on the view model, so the chosen loading mode
		/// outlasts this window. Close saves it.
		/// </summary>
		public EventMaximum EventMax {
			get { return Windows.GlobalContext.UserSettings.EventHistoryMaximumEvents; }
			set { Windows.GlobalContext.UserSettings.EventHistoryMaximumEvents = value; }
		}
		/// <summary>
		/// True only when the stored mode equals Max10. Setting it stores the raw value 10000 for
		/// true and 0 for false.
		/// </summary>
		public bool EventLimit {
			get { return EventMax == EventMaximum.Max10; }
			set {
				EventMax = (EventMaximum)(value ? 10000 : 0);
			}
		}
		public async Task SetEventLoadingMode() {
			// Same reset as Refresh. Cancelling first makes pages still loading under the old mode
			// return null instead of landing in the cleared list.
			CancellationTokenSource.Cancel();
			CancellationTokenSource = new CancellationTokenSource();
			ItemsCollection.Clear();
			LoadedPages.Clear();
			IsAllEventsLoaded = false;
			await LoadData();
		}

		private IEnumerable<FloorplanInfo> Floorplans { get; set; } = new FloorplanInfo[] { };
		/// <summary>
		/// Floorplans is only replaced when the user has read permission, so without it this stays
		/// false.
		/// </summary>
		public virtual bool HasFloorplan { get { return Floorplans?.Any() ?? false; } }

		private IEnumerable<FloorplanHardwareItemInfo> FloorplanHardwareItems { get; set; }

		public virtual ObservableCollection<FolderInfo> Folders { get; set; }

		public bool IsAllEventsLoaded { get; set; }
		/// <summary>
		/// The source object keys are appended to the base key, so windows for different source
		/// sets get different keys.
		/// </summary>
		public override string Key => base.Key + (KeepObjects != null ? string.Join(string.Empty, KeepObjects.Select(x => x.Key)) : string.Empty);

		/// <summary>
		/// Replaced on every reset. LoadEvents and LoadData read the token at the time of their
		/// call, so a later cancel affects only loads that are already running.
		/// </summary>
		private CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();
		/// <summary>
		/// Page numbers already requested, in order. Its count is the next page number, and it is
		/// added to before the fetch.
		/// </summary>
		private List<int> LoadedPages { get; set; } = new List<int>();

		public EventHistoryViewModel() {
			// Reacts only to notifications whose folder key matches this window's folder. Each
			// type reloads just the lookup data it affects and reapplies it to the loaded rows.
			// Failures are reported, not thrown.
			Messenger.Default.Register<RefreshRequired>(this, async x => {
				try {
					if (x.FolderKey == Folder.Key) {
						if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "AlarmPriorityDefault") {
							await LoadAlarmPriorityDefaults();
							foreach (EventMessageViewModel eventMessage in ItemsCollection) {
								eventMessage.AlarmPriorityDefaults = AlarmPriorityDefaults;
							}
						}
						// Any change to a camera, view, reader, input, output, panel or station
						// can alter camera links, so the aggregation is rerun and every row's
						// camera buttons are rebuilt.
						if (x.ForType == typeof(CameraInfo) || (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "View") || x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(DorveviaInputInfo) || x.ForType == typeof(DorveviaOutputInfo) || x.ForType == typeof(BoschPanelInfo) || x.ForType == typeof(EngageReaderInfo) || (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo")) {
							await LoadCameraObjectLinksOnHardware();
							foreach (EventMessageViewModel eventMessage in ItemsCollection) {
								InitializeCameraButton(eventMessage);
							}
						}
						if (x.ForType == typeof(FloorplanInfo)) {
							await Task.WhenAll(
								LoadFloorplans(),
								LoadFloorplanHardwareItems()
							);
							foreach (EventMessageViewModel eventMessage in ItemsCollection) {
								InitializeFloorplanButton(eventMessage);
							}
						}
						if (x.ForType == typeof(EventMessageData)) {
							// Every loaded copy is updated, since the same event key can be loaded twice. Copies
							// of one key share its href, so the event is fetched once for all of them.
							List<EventMessageViewModel> eventMessages = ItemsCollection.Where(y => y.Item.Key == x.ItemKey).ToList();
							if (eventMessages.Count > 0) {
								AlarmAcknowledgementItem[] alarmAcknowledgements = (await GlobalContext.Client.GetByHrefAsync<EventMessageData>(eventMessages[0].Item.Href)).AlarmAcknowledgements;
								foreach (EventMessageViewModel eventMessage in eventMessages) {
									eventMessage.AlarmAcknowledgements = alarmAcknowledgements;
								}
							}
						}
					}
				} catch (Exception ex) {
					GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(RefreshRequired));
				}
			});
		}
		public static Task<EventHistoryViewModel> Create(FolderInfo folder, BaseInfo[] keepObjects = null) {
			// Created through ViewModelSource so the virtual properties get the generated change
			// notifications that call the On…Changed hooks.
			EventHistoryViewModel viewModel = ViewModelSource.Create(() => new EventHistoryViewModel());
			viewModel.Folder = folder;
			viewModel.KeepObjects = keepObjects;
			viewModel.Caption = viewModel.GetCaption();
			viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Miscellaneous/Windows_16x16.png");
			return Task.FromResult(viewModel);
		}

		protected async override Task Initialize() {
			try {
				// EventLimit reads the user settings, which no property setter here announces, so
				// the view is told to read it once now.
				RaisePropertyChanged(() => EventLimit);
				// The lookups run concurrently, but all must finish before LoadData. LoadEvents
				// needs Folders, Floorplans, floorplan hardware items and camera links for every
				// row it builds. Because IsInitialized is still false, any loader failure is
				// rethrown, shown here, and the window closes.
				await Task.WhenAll(
					LoadAlarmPriorityDefaults(),
					LoadCameraObjectLinksOnHardware(),
					LoadFloorplans(),
					LoadFloorplanHardwareItems(),
					LoadFolders()
				);
				await LoadData();
			} catch (Exception ex) {
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(Initialize)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
				Close();
			}
		}

		/// <summary>
		/// Sets both dates and then refreshes right away rather than relying on the change hooks
		/// alone.
		/// </summary>
		public async Task OccurredOnFilterChanged(DateTime? startDate, DateTime? endDate) {
			StartDate = startDate;
			EndDate = endDate;
			await Refresh();
		}

		private async Task<ObservableCollection<EventMessageViewModel>> LoadEvents(int page, int pageSize = PAGE_SIZE) {
			try {
				// IncludeChildFolders is passed for two arguments. Local dates are sent as UTC,
				// and a null KeepObjects or an empty one means no source filter. The raw filter
				// string adds one $ne clause for each hardware status event type that is present,
				// to keep events linked to those types out of the list.
				Task<IEnumerable<EventMessageData>> getEventsAsyncTask = GlobalContext.Client
					.GetEventsAsync(
						Folder,
						page,
						pageSize,
						IncludeChildFolders,
						IncludeChildFolders,
						false,
						ShowAlarmsOnly,
						StartDate?.ToUniversalTime(),
						EndDate?.ToUniversalTime(),
						!IsTimeFilterEnabled ? (TimeSpan?)null : StartTime.TimeOfDay,
						!IsTimeFilterEnabled ? (TimeSpan?)null : EndTime.TimeOfDay,
						Priority,
						KeepObjects != null && KeepObjects.Any() ? KeepObjects.Select(x => x.Key).ToArray() : null,
						null,
						null,
						"{ $and : [ " + (GlobalContext.HardwareStatusChangedEventType != null ? "{ 'ObjectLinks.LinkedObjectId' : { $ne : ObjectId('" + GlobalContext.HardwareStatusChangedEventType.Key + "') } }," : string.Empty) + (GlobalContext.BoschHardwareStatusChangedEventType != null ? "{ 'ObjectLinks.LinkedObjectId' : { $ne : ObjectId('" + GlobalContext.BoschHardwareStatusChangedEventType.Key + "') } }," : string.Empty) + (GlobalContext.EngageHardwareStatusChangedEventType != null ? "{ 'ObjectLinks.LinkedObjectId' : { $ne : ObjectId('" + GlobalContext.EngageHardwareStatusChangedEventType.Key + "') } }," : string.Empty) + "] }"
					);
				// The fetch races a wait on the current token; when Refresh
				// cancels first, the page is dropped and null is returned, so results from an
				// older filter set never reach ItemsCollection.
				if (await Task.WhenAny(getEventsAsyncTask, Task.Delay(Timeout.Infinite, CancellationTokenSource.Token)) == getEventsAsyncTask) {
					// Each event is wrapped in a view model and given all per-row state here,
					// before it is shown.
					ObservableCollection<EventMessageViewModel> eventMessages = new ObservableCollection<EventMessageViewModel>((await getEventsAsyncTask).Select(x => EventMessageViewModel.Create(x)));
					List<string> inFoldersNotFound = new List<string>();
					foreach (EventMessageViewModel eventMessage in eventMessages) {
						// Flattens the event's dynamic data into a property tree rooted at the
						// EventData path.
						InitializeProperties(eventMessage.Properties, nameof(eventMessage.EventData), eventMessage.EventData);
						InitializeFloorplanButton(eventMessage);
						InitializeCameraButton(eventMessage);
						eventMessage.AlarmPriorityDefaults = AlarmPriorityDefaults;
						// Looks the folder name up in Folders, which only contains what
						// LoadFolders found. An event from any other folder keeps its key as its
						// name.
						eventMessage.FolderCommonName = Folders.FirstOrDefault(x => x.Key == eventMessage.InFolderKey)?.CommonName ?? eventMessage.InFolderKey;
						// An unresolved folder falls back to its key as the display name; that
						// equality is how events from folders outside the loaded folder list are
						// detected, and they are all kept out of ItemsCollection below.
						if (eventMessage.FolderCommonName == eventMessage.InFolderKey && !inFoldersNotFound.Contains(eventMessage.InFolderKey)) {
							inFoldersNotFound.Add(eventMessage.InFolderKey);
						}
					}

					// The returned collection is the whole page as fetched, so callers judge the end
					// of the history on its size; only the events of loaded folders are added.
					// Items are appended here, before the caller checks the page size, so callers
					// must not add the returned collection again.
					ItemsCollection.AddRange(eventMessages.Where(x => !inFoldersNotFound.Contains(x.InFolderKey)));
					return eventMessages;
				}
			}
			catch { }
			return null;
		}
		/// <summary>
		/// Two modes. Max10 keeps loading pages until the list holds the Max10 count, the history
		/// ends, or a refresh cancels. Infinite loads at most one page per call, when the grid
		/// asks. While the first mode loads, IsInitialized is false, so errors are rethrown to the
		/// caller.
		/// </summary>
		public async Task LoadData(int itemCount = 0) {
			try {
				if (EventMax == EventMaximum.Max10) {
					if (!ShowLoading) {
						IsInitialized = false;
						RaisePropertyChanged(() => ShowLoading);
					}
					// The token is captured once, so a Refresh during the loop stops it at the
					// next check.
					CancellationToken token = CancellationTokenSource.Token;
					while (ItemsCollection.Count() < (int)EventMaximum.Max10 && !token.IsCancellationRequested && !IsAllEventsLoaded) {
						// Example: after pages 0 and 1 return 200 each, the list holds at most 400
						// items and the next page is 2. A page of 150 then sets IsAllEventsLoaded.
						int page = LoadedPages.Count();
						LoadedPages.Add(page);
						ObservableCollection<EventMessageViewModel> eventMessages = await LoadEvents(page);
						// Skipped when cancelled, because Refresh has already reset the flag for
						// the new run, and a stale end marker would stop that run.
						if (!token.IsCancellationRequested && (eventMessages == null || eventMessages.Count() != PAGE_SIZE)) {
							IsAllEventsLoaded = true;
						}
					}
					IsInitialized = true;
					RaisePropertyChanged(() => ShowLoading);
				} 
				else if (EventMax == EventMaximum.Infinite) {
					if (ItemsCollection.Count() == itemCount) {
						// In the unlimited mode the grid passes its current item count; nothing
						// is fetched unless the count matches exactly. The next page follows the
						// pages loaded (events of unloaded folders leave fewer items than pages
						// hold), and a short or missing page marks the end of the history, as above.
						CancellationToken token = CancellationTokenSource.Token;
						int page = LoadedPages.Count();
						if (!LoadedPages.Contains(page)) {
							LoadedPages.Add(page);
							ObservableCollection<EventMessageViewModel> eventMessages = await LoadEvents(page);
							if (!token.IsCancellationRequested && (eventMessages == null || eventMessages.Count() != PAGE_SIZE)) {
								IsAllEventsLoaded = true;
							}
						}
					}
				}
			} catch (Exception ex) {
				// An error before initialization is passed up, so Initialize can report it and
				// close. Once running, it is only reported.
				if (!IsInitialized) {
					throw ex;
				} else {
					GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(LoadData));
				}
			}
		}

		/// <summary>
		/// Fetches up to 10 pages of 1000, so at most 10000 events, and stops early at a short or
		/// null page. It does not record LoadedPages and uses the current token, so a Refresh
		/// meanwhile makes the pending page return null and ends the loop. IsAllEventsLoaded is
		/// then set even if the loop stopped early.
		/// </summary>
		public async Task LoadAllData() {
			IsInitialized = false;
			try {
				ItemsCollection.Clear();
				LoadedPages.Clear();
				for (int page = 0; page < 10; page++) {
					ObservableCollection<EventMessageViewModel> eventMessages = await LoadEvents(page, 1000);
					if (eventMessages == null || eventMessages.Count() != 1000) {
						break;
					}
				}
				IsAllEventsLoaded = true;
			} catch (Exception ex) {
				if (!IsInitialized) {
					throw ex;
				} else {
					GlobalContext.HandleException(ex, nameof(PeopleListViewModel), nameof(LoadAllData));
				}
			}
			IsInitialized = true;
		}

		private void InitializeProperties(ObservableCollection<PropertyViewModel> properties, string path, ExpandoObject expandoObject) {
			if (expandoObject != null) {
				// Ordering on a bool descending puts nested ExpandoObject members first.
				// OrderByDescending also buffers the members, so writing a DateTime back into the
				// ExpandoObject below does not disturb this loop.
				foreach (KeyValuePair<string, object> member in expandoObject.OrderByDescending(x => x.Value is ExpandoObject)) {
					// check for IEnumerables of strings
					PropertyViewModel property = null;
					// A sequence made only of strings is shown as one joined value, for example
					// ["A","B"] becomes "A, B". An empty sequence passes All and shows as an empty
					// string.
					if (member.Value is IEnumerable<object> && ((IEnumerable<object>)member.Value).All(x => x is string)) {
						property = new PropertyViewModel {
							Property = member.Key.AddSpacesToSentence(true),
							Path = $"{path}.{member.Key}",
							Value = string.Join(", ", ((IEnumerable<object>)member.Value).Select(x => (string)x))
						};
					}
					else if (member.Value is DateTime) {
						((IDictionary<string, object>)expandoObject)[member.Key] = ((DateTime)member.Value).ToUniversalTime();
						// The DateTime is converted to UTC in the row's data as well as in the
						// displayed property, so both agree.
						property = new PropertyViewModel {
							Property = member.Key.AddSpacesToSentence(true),
							Path = $"{path}.{member.Key}",
							Value = ((DateTime)member.Value).ToUniversalTime()
						};
					}
					else {
						property = new PropertyViewModel {
							Property = member.Key.AddSpacesToSentence(true),
							Path = $"{path}.{member.Key}",
							Value = member.Value
						};
					}
					properties.Add(property);
					// Nested objects become child properties with dotted paths, for example
					// EventData.Outer.Inner.
					if (member.Value is ExpandoObject) {
						InitializeProperties(property.Properties, $"{path}.{member.Key}", (ExpandoObject)member.Value);
					}
				}
			}
		}

		/// <summary>
		/// One button per floorplan showing hardware this event links to. A hardware item is
		/// matched through its single "Hardware" link; SingleOrDefault throws if there are several.
		/// The item's floorplan must then be found through exactly one "Floorplan" link. If that
		/// floorplan is not among the loaded Floorplans, no button is made.
		/// </summary>
		private void InitializeFloorplanButton(EventMessageViewModel eventMessage) {
			List<BarItem> floorplanBarItems = new List<BarItem>();
			foreach (FloorplanHardwareItemInfo floorplanHardwareItem in FloorplanHardwareItems.Where(x => eventMessage.ObjectLinks.Any(y => y.LinkedObjectKey == x.ObjectLinks.SingleOrDefault(z => z.Relation == "Hardware")?.LinkedObjectKey))) {
				FloorplanInfo floorplan = Floorplans.SingleOrDefault(x => x.Key == floorplanHardwareItem.ObjectLinks.SingleOrDefault(y => y.Relation == "Floorplan").LinkedObjectKey);
				if (floorplan != null) {
					floorplanBarItems.Add(new BarItem {
						Glyph = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png"),
						Content = floorplan.CommonName,
						Command = new DelegateCommand(() => Messenger.Default.Send(new ShowDocumentRequest {
							Key = nameof(ViewFloorplanViewModel) + floorplan.Key,
							ViewModelFactory = async () => await ViewFloorplanViewModel.Create(Folder, floorplan)
						}))
					});
				}
			}
			eventMessage.FloorplanBarItems = floorplanBarItems;
		}

		/// <summary>
		/// Matches the event's links against each hardware object's _id. Each matching document
		/// yields one button, whose icon depends on whether the unwound link is a Camera or a View.
		/// Example: a reader linked to two cameras gives two buttons, each opening playback for its
		/// own LinkedObjectId.
		/// </summary>
		private void InitializeCameraButton(EventMessageViewModel eventMessage) {
			List<BarItem> cameraBarItems = new List<BarItem>();
			foreach (BsonDocument cameraObjectLink in CameraObjectLinksOnHardware.Where(x => eventMessage.ObjectLinks.Any(y => y.LinkedObjectKey == x["_id"].ToString()))) {
				cameraBarItems.Add(new BarItem {
					Glyph = new System.Windows.Media.Imaging.BitmapImage(new Uri((cameraObjectLink["ObjectLinks"] as BsonDocument)["Relation"].ToString() == "Camera" ? $"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png" : $"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/view.png")),
					Content = (cameraObjectLink["ObjectLinks"] as BsonDocument)["CommonName"]?.ToString(),
					Command = new DelegateCommand(() => VideoPlayer(eventMessage, (cameraObjectLink["ObjectLinks"] as BsonDocument)["LinkedObjectId"].ToString()))
				});
			}
			eventMessage.CameraBarItems = cameraBarItems;
		}
		/// <summary>
		/// Before initialization, the lowest priority present becomes the filter, or 0 when there
		/// are none. Example: priorities {3,1,2} give 1. The change hook does not schedule a
		/// refresh yet, because IsInitialized is false.
		/// </summary>
		private async Task LoadAlarmPriorityDefaults() {
			try {
				AlarmPriorityDefaults = await GlobalContext.GetAlarmPriorityDefaults(Folder);
				if (!IsInitialized) {
					Priority = AlarmPriorityDefaults.Select(x => x.Priority).OrderBy(x => x).FirstOrDefault();
				}
			} catch (Exception ex) {
				if (!IsInitialized) {
					throw ex;
				} else {
					GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(LoadAlarmPriorityDefaults));
				}
			}
		}

		public async Task LoadCameraObjectLinksOnHardware() {
			try {
				// The pipeline matches the listed hardware types, unwinds ObjectLinks into one
				// document per link, keeps only Camera or View links, and projects _id and that
				// single link. InitializeCameraButton relies on ObjectLinks being one subdocument,
				// not an array.
				IEnumerable<BsonDocument> cameraObjectLinksOnHardware = await GlobalContext.Client.AggregateAsync(
					Folder,
					"KeepObjects",
					new BsonDocument[] {
						// $match documents where `_t` is `DorveviaReader`, `DorveviaInput`, `DorveviaOutput`,`BoschArea`, `BoschPoint`, `BoschOutput`, `EngageReader` or `Generic`
						new BsonDocument {
							{
								"$match",
								new BsonDocument {
									{
										"$or",
										new BsonArray {
											new BsonDocument {
												{ "_t", "DorveviaReader" }
											},
											new BsonDocument {
												{ "_t", "DorveviaInput" }
											},
											new BsonDocument {
												{ "_t", "DorveviaOutput" }
											},
											new BsonDocument {
												{ "_t", "BoschArea" }
											},
											new BsonDocument {
												{ "_t", "BoschPoint" }
											},
											new BsonDocument {
												{ "_t", "BoschOutput" }
											},
											new BsonDocument {
												{ "_t", "EngageReader" }
											},
											new BsonDocument {
												{ "_t", "Generic" }
											}
										}
									}
								}
							}
						},

						// $unwind the ObjectLinks array
						new BsonDocument {
							{
								"$unwind",
								"$ObjectLinks"
							}
						},

						// $match `Relation` is `Camera` or `View`
						new BsonDocument {
							{
								"$match",
								new BsonDocument {
									{
										"$or",
										new BsonArray {
											new BsonDocument {
												{ "ObjectLinks.Relation", "Camera" }
											},
											new BsonDocument {
												{ "ObjectLinks.Relation", "View" }
											}
										}
									}
								}
							}
						},

						// $project the `_id` and the `ObjectLinks` fields
						new BsonDocument {
							{
								"$project",
								new BsonDocument {
									{ "_id", 1 },
									{ "ObjectLinks", 1 }
								}
							}
						}
					}
				);
				CameraObjectLinksOnHardware = cameraObjectLinksOnHardware;
			} catch (Exception ex) {
				if (!IsInitialized) {
					throw ex;
				} else {
					GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(LoadCameraObjectLinksOnHardware));
				}
			}
		}

		public async Task LoadFloorplans() {
			try {
				if (GlobalContext.HasReadPermission("Floorplan")) {
					// At most 1000 results are taken. Without read permission, Floorplans keeps
					// its previous value, initially the empty array.
					IEnumerable<BaseInfo> searchResults = await GlobalContext.Client.SearchAsync(Folder, "type:Floorplan", 0, 1000, true, false);
					Floorplans = searchResults.OfType<FloorplanInfo>();
				}
			}
			catch (Exception ex) {
				if (!IsInitialized) {
					throw ex;
				} else {
					GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(LoadFloorplans));
				}
			}
		}
		public async Task LoadFloorplanHardwareItems() {
			try {
				IEnumerable<BaseInfo> searchResults = await GlobalContext.Client.SearchAsync(Folder, "type:FloorplanHardwareItem", 0, 1000, true, false);
				FloorplanHardwareItems = searchResults.OfType<FloorplanHardwareItemInfo>();
			}
			catch (Exception ex) {
				if (!IsInitialized) {
					throw ex;
				} else {
					GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(LoadFloorplanHardwareItems));
				}
			}
		}

		private async Task LoadFolders() {
			try {
				// Folders under the current folder, up to 5000, plus the current folder itself.
				// Events whose folder is missing from this list are hidden by LoadEvents.
				IEnumerable<BaseInfo> searchResults = await GlobalContext.Client.SearchAsync(GlobalContext.CurrentFolder, "type:Folder", 0, 5000, true, false);
				Folders = new ObservableCollection<FolderInfo>(searchResults.OfType<FolderInfo>().Concat(new FolderInfo[] { GlobalContext.CurrentFolder }));
			}
			catch (Exception ex) {
				if (!IsInitialized) {
					throw ex;
				} else {
					GlobalContext.HandleException(ex, nameof(EventHistoryViewModel), nameof(LoadFolders));
				}
			}
		}

		public string GetCaption() {
			// Plain title with no sources. With one source, its name is appended. With several,
			// their count is appended.
			return Properties.Resources.Event_History + (KeepObjects != null && KeepObjects.Count() == 1 ? $" {Properties.Resources.For} {KeepObjects[0].CommonName}" : KeepObjects != null && KeepObjects.Count() > 1 ? $" {Properties.Resources.For} {KeepObjects.Count()} {Properties.Resources.Items}" : string.Empty);
		}
		public void SetPriority(AlarmPriorityDefaultItemViewModel alarmPriorityDefault) {
			Priority = alarmPriorityDefault.Priority;
		}
		/// <summary>
		/// The source is looked up by key. A YourSix camera with a URL opens externally at the
		/// event time, truncated to the whole second and minus the pre-event seconds. Example:
		/// 12:00:05.750 with a pre-event of 10 gives 11:59:55, sent as Unix seconds. Any other
		/// source plays in the shared in-app player. That player is reused across calls and created
		/// only when none exists.
		/// </summary>
		public async void VideoPlayer(EventMessageViewModel eventMessage, string sourceKey) {
			try {
				BaseInfo source = (await GlobalContext.Client.GetByIdsAsync(new string[] { sourceKey })).SingleOrDefault();
				if (source != null) {
					// Check if camera is YourSix
					if (source is CameraInfo camera && camera.PluginId == "YourSix") {
						string url = GlobalContext.GetUrl(camera);
						if (url != null) {
							Process.Start($"{url}&timestamp={new DateTimeOffset(eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddSeconds(-camera.PreEventDeafult)).ToUnixTimeSeconds()}");
							return;
						}
					}
					// If no YourSix camera url handle in app
					if (GlobalContext.VideoPlayer == null) {
						GlobalContext.VideoPlayer = VideoPlayerViewModel.ShowDialog(Folder, eventMessage);
					}
					if (GlobalContext.VideoPlayer != null) {
						// A source that is not a camera is read as a generic view item to get its
						// pre-event and post-event seconds.
						int preEventDeafult = source is CameraInfo ? ((CameraInfo)source).PreEventDeafult : new ViewItemViewModel((GenericInfo)source).PreEventDefault;
						int postEventDefault = source is CameraInfo ? ((CameraInfo)source).PostEventDefault : new ViewItemViewModel((GenericInfo)source).PostEventDefault;

						GlobalContext.VideoPlayer.IsPlayback = true;
						// The window runs from the truncated time minus the pre-event seconds to
						// the end of that second plus the post-event seconds. Example: pre-event
						// 10, post-event 20 and 12:00:05.750 give 11:59:55.000 to 12:00:25.999,
						// and Total is 30 after truncation.
						GlobalContext.VideoPlayer.Start = eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddSeconds(-preEventDeafult);
						GlobalContext.VideoPlayer.End = eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddMilliseconds(999).AddSeconds(postEventDefault);
						GlobalContext.VideoPlayer.Total = (int)GlobalContext.VideoPlayer.End.Value.Subtract(GlobalContext.VideoPlayer.Start.Value).TotalSeconds;
						GlobalContext.VideoPlayer.EventMessage = eventMessage;
						await GlobalContext.VideoPlayer.SetCamera(source);
						// The null-conditional call covers the player being cleared while the
						// camera was being set.
						GlobalContext.VideoPlayer?.Playback(true);
					}
				}
			} catch (Exception ex) {
				GlobalContext.DisplayError(nameof(EventHistoryViewModel), nameof(VideoPlayer), ex);
			}
		}

		public async Task EventSources() {
			EventSourcesViewModel eventSources = EventSourcesViewModel.ShowDialog(KeepObjects, Properties.Resources.Event_History_will_only_show_events_for_selected_sources);
			if (eventSources.ButtonResult == PromptButtons.Ok) {
				// OK replaces the source filter; null items are dropped. The caption and rows are
				// then rebuilt. Cancel leaves everything unchanged.
				KeepObjects = eventSources.AssignedEventSources.Select(x => x.Item).Where(x => x != null).ToArray();
				Caption = GetCaption();
				await Refresh();
			}
		}
		public async Task Refresh() {
			// Cancelling before the source is replaced makes LoadEvents calls still waiting on the
			// old token drop their pages and return null. Clearing LoadedPages restarts paging at
			// page 0.
			CancellationTokenSource.Cancel();
			CancellationTokenSource = new CancellationTokenSource();
			ItemsCollection.Clear();
			LoadedPages.Clear();
			IsAllEventsLoaded = false;
			await LoadData();
		}
		public void BulkAcknowledge(IList eventMessages) {
			// Rows are opened together only when they share one event type. An empty selection has
			// zero groups, so it still opens the details document.
			if (eventMessages.OfType<EventMessageViewModel>().GroupBy(x => x.EventTypeKey).Count() > 1) {
				DXMessageBox.Show(Properties.Resources.Bulk_Open_works_with_events_of_the_same_type_Please_select_different_events_and_try_again, Properties.Resources.Bulk_Open, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
			}
			else {
				Messenger.Default.Send(new ShowDocumentRequest {
					Key = nameof(EventDetailsViewModel) + Folder.Key,
					ViewModelFactory = async () => await EventDetailsViewModel.Create(Folder, eventMessages.OfType<EventMessageViewModel>())
				});
			}
		}

		public override async void Close() {
			// The user settings, including EventMax, are saved before the base close runs, because
			// the await holds back base.Close until the save finishes.
			await Windows.GlobalContext.SaveUserSettings();
			base.Close();
		}
	}
}
