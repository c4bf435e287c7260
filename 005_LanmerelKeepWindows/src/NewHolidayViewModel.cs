/*
 * Runs the holiday document for one instance folder. It loads the folder's own holiday days, the
 * master (global) holiday templates, the holiday type configuration and the instance settings.
 * User adds, edits and deletes are recorded as change trackers and sent to the web API only when
 * Save runs, while importing master holidays writes to the server at once. Create sets Folder, and
 * Initialize then loads templates and settings before items. The flags UpdatingConfigurationNames,
 * Importing and IsSaving stop change tracking while the code itself changes the rows.
 * RefreshRequired messages for the same folder reload folder, rows, type names or settings
 * depending on ForType.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WebApiClient = Lanmerel.Keep.WebApi.Wrapper.Client;
using Messenger = DevExpress.Mvvm.Messenger;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
	public class NewHolidayViewModel : DocumentViewModel<BaseInfo>, INotifyDataErrorInfo
	{
		protected NewHolidayViewModel(BaseInfo item) : base(item)
		{
			// The handler is an async lambda passed as a delegate, so the surrounding catch is
			// what keeps a failed reload from escaping. Each block acts only when the message's
			// FolderKey matches this document's folder.
			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				try
				{
				if (x.FolderKey == Folder.Key && x.ForType == typeof(InstanceInfo))
				{
					var folders = await GlobalContext.Client.GetByIdsAsync(new string[] { x.FolderKey });
					// If the fetch returns nothing or something that is not a FolderInfo, the
					// current Folder is kept.
					Folder = folders.FirstOrDefault() as FolderInfo ?? Folder;
				}
				if (x.FolderKey == Folder.Key && x.ForType == typeof(HolidayDayInfo))
				{
					// Messages tagged "Client" are the ones Saving sends after its own save, so
					// they are ignored here. "Generator" reloads the document at once, answering
					// Yes. Any other action, including null, only flags that a refresh is needed.
					if (x.Action == null || x.Action != "Client")
					{
						if (x.Action?.Equals("Generator") ?? false)
						{
							await RefreshDocument(PromptButtons.Yes);
						}
						else
						{
							IsRefreshRequired = true;
						}
					}
				}
				if (x.FolderKey == Folder.Key && x.ForType == typeof(HolidayTypesConfiguration))
				{
					// While this flag is set, CollectionChanged ignores the row changes that
					// UpdateTypeNames causes, so renaming types does not make the document dirty.
					// The finally block clears it even if the fetch fails.
					UpdatingConfigurationNames = true;
					try
					{
						WebApiClient client = GlobalContext.Client;
						HolidayExceptionSets = await client.GetHolidayTypesConfigurationAsync(await GlobalContext.GetInstanceForFolder(Folder));
						foreach (var holidaysViewModel in HolidaysViewModels)
						{
							holidaysViewModel.UpdateTypeNames(HolidayExceptionSets);
						}
					}
					finally
					{
						UpdatingConfigurationNames = false;
					}
				}

				if (x.FolderKey == Folder.Key && x.ForType == typeof(InstanceSettingsInfo))
				{
					// Both permission properties are computed from Settings, so they must be
					// raised by hand after reloading.
					await LoadSettings();
					RaisePropertyChanged(() => CanImportGlobalHoliday);
					RaisePropertyChanged(() => CanSetGlobalHoliday);
				}
				}
				catch (Exception ex)
				{
					GlobalContext.HandleException(ex, nameof(NewHolidayViewModel), nameof(RefreshRequired));
				}
			});
		}

		public virtual NewHolidayListItemViewModel SelectedRow { get; set; }

		/// <summary>
		/// The key is built from GlobalContext.CurrentFolder when the object is created, not from
		/// the folder later passed to Create.
		/// </summary>
		public override string Key { get; set; } = "NewHolidayViewModel" + GlobalContext.CurrentFolder.Key;

		public virtual ObservableCollection<NewHolidayListItemViewModel> HolidaysViewModels { get; set; } = new ObservableCollection<NewHolidayListItemViewModel>();
		public virtual ObservableCollection<NewHolidayListItemViewModel> GlobalHolidayTemplates { get; set; } = new ObservableCollection<NewHolidayListItemViewModel>();
		public virtual HolidayTypesConfiguration HolidayExceptionSets { get; set; }

		public InstanceSettingsInfo Settings { get; set; }

		public Dictionary<string, string> InstanceNames { get; set; } = new Dictionary<string, string>();

		public bool UpdatingConfigurationNames { get; set; }
		public bool Importing { get; set; } = false;

		/// <summary>
		/// Adding is capped at 255 rows in addition to the create permission.
		/// </summary>
		public bool CanAddHolidays => GlobalContext.HasCreatePermission("HolidayDay") && HolidaysViewModels.Count < 255;
		/// <summary>
		/// Import needs a license with no requesting component of that product code, and either the
		/// settings' master opt-in or a shared instance.
		/// </summary>
		public bool CanImportGlobalHoliday => !GlobalContext.GetLicense(Folder).RequestingComponents.Any(y => y.PrivateProductCode == "VARInstance") && ((Settings?.MasterHolidayOptIn ?? false) || (Folder as InstanceInfo)?.IsSharedInstance() == true);
		public bool CanSetGlobalHoliday => GlobalContext.GetLicense(Folder).RequestingComponents.Any(y => y.PrivateProductCode == "VARInstance") || (GlobalContext.IsEnterpriseInstance(Folder) && !((Folder as InstanceInfo)?.IsSharedInstance() ?? false));

		/// <summary>
		/// The guards stop a second save, or a save during delete, from starting. IsSaving also
		/// makes CollectionChanged ignore the row changes Saving makes.
		/// </summary>
		public async override void Save()
		{
			if (CanSave() && !IsSaving && !IsDeleting)
			{
				IsSaving = true;
				await Saving();
				IsSaving = false;
				RaiseCanExecuteChanged(() => Close());
				RaiseCanExecuteChanged(() => Delete(null));
			}
		}

		/// <summary>
		/// Hides the base Create. Folder is assigned only after construction, and the returned task
		/// is already complete.
		/// </summary>
		public static new Task<NewHolidayViewModel> Create(FolderInfo folder)
		{
			var documentViewModel = ViewModelSource.Create(() => new NewHolidayViewModel(new BaseInfo()));
			documentViewModel.Caption = Properties.Resources.Holidays;
			documentViewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png");
			documentViewModel.Folder = folder;
			return Task.FromResult(documentViewModel);
		}

		protected async override Task Initialize()
		{
			try
			{
				// Templates and settings load in parallel. LoadItems must come after, because
				// BuildHolidayList reads InstanceNames, and LoadItems reuses HolidayExceptionSets,
				// which LoadGlobalHolidays fills. Clearing the trackers afterwards discards
				// anything recorded while loading.
				await Task.WhenAll(LoadGlobalHolidays(), LoadSettings());
				await LoadItems();
				ChangeTrackers.Clear();
				RaisePropertyChanged(() => CanImportGlobalHoliday);
				RaisePropertyChanged(() => CanSetGlobalHoliday);
				RaisePropertyChanged(() => Caption);
			}
			catch (Exception exyz)
			{
				// A failed load shows the error and closes the document instead of leaving it
				// half-filled.
				DXMessageBox.Show(GlobalContext.HandleException(exyz, nameof(HolidayViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				Close();
			}
		}

		public async Task LoadItems()
		{
			try
			{
				// For a folder that is not an InstanceInfo, the row list stays as it was.
				if (Folder is InstanceInfo instance)
				{
					var holidays = await GlobalContext.Client.GetHolidayDaysAsync(Folder);
					HolidayExceptionSets = HolidayExceptionSets ?? await GlobalContext.Client.GetHolidayTypesConfigurationAsync(instance);
					// The collection is replaced rather than refilled, so the change handler has
					// to be attached to the new instance.
					HolidaysViewModels = new ObservableCollection<NewHolidayListItemViewModel>(BuildHolidayList(holidays).OrderBy(x => x.DayOfHoliday));
					AddCollectionChangedEventHandler(HolidaysViewModels);
				}
			}
			catch (Exception ex)
			{
				GlobalContext.HandleException(ex, nameof(HolidayViewModel), nameof(LoadItems));
			}
		}

		public async Task LoadSettings()
		{
			try
			{
				if (Folder is InstanceInfo instance)
				{
					Settings = await GlobalContext.Client.GetSettingsForInstance(instance);
				}
			}
			catch (Exception ex)
			{
				GlobalContext.HandleException(ex, nameof(HolidayViewModel), nameof(LoadItems));
			}
		}

		public async Task LoadGlobalHolidays()
		{
			try
			{
				await Task.CompletedTask;
				if (Folder is InstanceInfo instance)
				{
					var importedHolidays = (await GlobalContext.Client.GetMasterHolidayDaysAsync(instance)).ToArray();
					HolidayExceptionSets = await GlobalContext.Client.GetHolidayTypesConfigurationAsync(instance);
					// Maps each master holiday key to the common name of its "InstanceScope" link,
					// or "" if it has none. A duplicate key, or more than one such link, throws
					// and ends in the catch.
					InstanceNames = importedHolidays.ToDictionary(x => x.Key, y => y.ObjectLinks.SingleOrDefault(z => z.Relation == "InstanceScope")?.CommonName ?? "");
					GlobalHolidayTemplates = new ObservableCollection<NewHolidayListItemViewModel>(BuildHolidayList(importedHolidays).OrderBy(x => x.DayOfHoliday));
				}
			}
			catch (Exception ex)
			{
				GlobalContext.HandleException(ex, nameof(HolidayViewModel), nameof(LoadGlobalHolidays));
			}
		}

		/// <summary>
		/// Row changes made by the code itself during type renaming, import or save are not
		/// recorded as user changes.
		/// </summary>
		protected override void CollectionChanged(object sender, EventArgs e)
		{
			if (!UpdatingConfigurationNames && !Importing && !IsSaving)
			{
				base.CollectionChanged(sender, e);
			}
		}

		/// <summary>
		/// These properties describe view or progress state, so changing them must not mark the
		/// document dirty.
		/// </summary>
		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(Caption)
				&& e.PropertyName != nameof(HolidayExceptionSets)
				&& e.PropertyName != nameof(UpdatingConfigurationNames)
				&& e.PropertyName != nameof(CanImportGlobalHoliday)
				&& e.PropertyName != nameof(CanSetGlobalHoliday)
				&& e.PropertyName != nameof(Importing)
				&& e.PropertyName != nameof(CanAddHolidays)
				&& e.PropertyName != nameof(SelectedRow)
				&& e.PropertyName != nameof(Importing))
			{
				base.OnPropertyChanged(sender, e);
			}
		}

		public void AddDuration()
		{
			// The new row has no server item yet and shows this folder's name. Its insert is
			// recorded through the collection handler attached in LoadItems.
			var holidayViewModel = new NewHolidayListItemViewModel(HolidayExceptionSets, null) { InstanceName = Folder.CommonName };
			HolidaysViewModels.Add(holidayViewModel);
			SelectedRow = holidayViewModel;
			RaisePropertyChanged(() => SelectedRow);
			RaisePropertyChanged(() => CanAddHolidays);
		}

		public async Task ImportMasterHoliday()
		{
			try
			{
				// Collects the master key of each master row already present, from its
				// "MasterHolidayDay" link or, failing that, the row's own key.
				var importedMasterHolidays = HolidaysViewModels
					.Where(x => x.IsMaster && x.Item.ObjectLinks.Any(y => y.Relation == "MasterHolidayDay"))
					.Select(y => y.Item.ObjectLinks.SingleOrDefault(z => z.Relation == "MasterHolidayDay")?.LinkedObjectKey ?? y.Item.Key);

				// Only templates not yet subscribed are offered in the dialog.
				var globalHolidays = GlobalHolidayTemplates
					.Where(x => importedMasterHolidays.All(y => y != x.Item.Key))
					.ToArray();

				var holidayTemplateDialog = HolidayTemplateViewModel.ShowDialog(globalHolidays, HolidaysViewModels.Count);
				
				// Importing stays true until the end of this method and suppresses change tracking
				// in CollectionChanged. It is reset to false in the finally block.
				Importing = holidayTemplateDialog.Importing;
				if (Importing)
				{
					// The chosen types are ORed into one flags value, so picking types A and B
					// gives A | B. Picking none leaves 0.
					HolidayExceptionTypes holidayGroups = 0;
					var instanceInfo = await GlobalContext.GetInstanceForFolder(Folder);
					var setHolidayGroups = await HolidayGroupPickerViewModel.ShowDialog(instanceInfo);
					setHolidayGroups.SelectedExceptions
						.OfType<HolidayExceptionTypes>()
						.ForEach(x => holidayGroups |= x);

					// Import runs while Importing is still true, so the rows it adds create no
					// insert trackers. Their server records already exist.
					await Import(holidayTemplateDialog.Templates.Where(x => x.IsSetForImport), holidayGroups);
					RaisePropertyChanged(() => CanAddHolidays);
				}
				Importing = false;
			}
			catch (Exception ex)
			{
				GlobalContext.HandleException(ex, nameof(HolidayViewModel), nameof(ImportMasterHoliday));
			}
			finally
			{
				Importing = false;
			}
		}

		public async Task Import(IEnumerable<NewHolidayListItemViewModel> holidays, HolidayExceptionTypes holidayGroups)
		{
			var items = new List<HolidayDayInfo>();
			// Pending deletes of master-linked rows are gathered, keyed by master key. Their
			// delete trackers are dropped and the rows are updated with the new groups rather than
			// subscribed again. Two rows with the same master key make ToDictionary throw.
			var hashMap = ChangeTrackers
				.Where(change => change.ChangeType == ChangeType.Delete)
				.Select(newHoliday => newHoliday.KeepObject as NewHolidayListItemViewModel)
				.Where(link => link != null && link.Item.ObjectLinks.Any(r => r.Relation == "MasterHolidayDay"))
				.ToDictionary(
					z => z?.Item.ObjectLinks.SingleOrDefault(l => l.Relation == "MasterHolidayDay")?.LinkedObjectKey ?? "",
					z => z);

			ChangeTrackers.RemoveAll(
				x => x.KeepObject is NewHolidayListItemViewModel holidayToRemove && hashMap.ContainsValue(holidayToRemove)
			);
			items.AddRange(await UpdateHolidays(hashMap.Keys.Select(k => hashMap[k]), holidayGroups));

			// Templates whose key matches a pending delete were already handled above. Each
			// remaining one is subscribed on the server, then given the chosen groups with a
			// second call.
			foreach (var holiday in holidays.Where(x => !hashMap.ContainsKey(x.Key)))
			{
				var newHoliday = await GlobalContext.Client.SubscribeToMasterHolidayDayAsync(Folder, holiday.Item);
				newHoliday.HolidayExceptionType = holidayGroups;
				items.Add(newHoliday);

				await GlobalContext.Client.UpdateHolidayDayAsync(newHoliday);
			}
			var holidayVms = BuildHolidayList(items).ToArray();
			// Imported rows bypass the collection tracking, so their property changes are wired to
			// CollectionChanged here so that later edits are recorded.
			holidayVms.ForEach(x => { x.PropertyChanged += CollectionChanged; });
			// Clears the template selections so they are not imported again.
			holidays.ForEach(x => { x.IsSetForImport = false; });
			HolidaysViewModels.AddRange(holidayVms);

			SelectedRow = HolidaysViewModels.LastOrDefault();
			RaisePropertyChanged(() => Caption);
		}

		/// <summary>
		/// The query is deferred, so each enumeration builds new row objects, and callers
		/// materialize it once. A master-linked day takes its name from InstanceNames by master
		/// key, falling back to its "InstanceScope" link. Other days use the "InInstance" link.
		/// </summary>
		public IEnumerable<NewHolidayListItemViewModel> BuildHolidayList(IEnumerable<HolidayDayInfo> holidays)
		{
			return holidays.Select(x =>
			{
				var model = new NewHolidayListItemViewModel(HolidayExceptionSets, x)
				{
					InstanceName = x.IsMaster && x.ObjectLinks.Any(y => y.Relation == "MasterHolidayDay")
						? InstanceNames.TryGetValue(x.ObjectLinks.SingleOrDefault(y => y.Relation == "MasterHolidayDay")?.LinkedObjectKey ?? "", out string instanceName)
							? instanceName
							: x.ObjectLinks.SingleOrDefault(z => z.Relation == "InstanceScope")?.CommonName
						: x.ObjectLinks.SingleOrDefault(z => z.Relation == "InInstance")?.CommonName
				};

				// Master days start locked against editing.
				model.IsMasterLocked = x.IsMaster;

				return model;
			});
		}

		public void DeleteDuration(NewHolidayListItemViewModel holidayViewModel)
		{
			// Removing the row lets the collection handler record its delete, which Saving sends
			// later.
			HolidaysViewModels.Remove(holidayViewModel);
			RaisePropertyChanged(() => CanAddHolidays);
		}

		public async Task EditExceptions()
		{
			ModifyHolidayTypesViewModel.ShowDialog(await GlobalContext.GetInstanceForFolder(Folder), HolidayExceptionSets);
		}

		/// <summary>
		/// Changes are sent in tracker order. If a call throws, the remaining changes are not sent
		/// and stay in the tracker.
		/// </summary>
		public override async Task Saving()
		{
			try
			{
				IsSubmitting = true;
				// GetErrors always returns null, so HasErrors is false and this check depends on
				// the rows' own errors.
				if (!HasErrors && !HolidaysViewModels.Any(x => x.HasErrors))
				{
					// Iterates a copy because each processed tracker is removed from
					// ChangeTrackers inside the loop.
					foreach (ChangeTracker change in ChangeTrackers.ToList())
					{
						// Only exact NewHolidayListItemViewModel trackers are sent. Trackers of
						// other types are removed without a call.
						if (change.KeepObject.GetType() == typeof(NewHolidayListItemViewModel))
						{
							var changedHoliday = (NewHolidayListItemViewModel)change.KeepObject;
							if (change.ChangeType == ChangeType.Insert)
							{
								changedHoliday.SetHoliday();
								// The returned server item replaces the local one, so it carries
								// the key that UpdateHolidayTags requires.
								changedHoliday.Item = await GlobalContext.Client.AddHolidayDayAsync(Folder, changedHoliday.Item);
								changedHoliday.UpdatedIsMasterLocked();
								await UpdateHolidayTags(changedHoliday);
							}
							else if (change.ChangeType == ChangeType.Update)
							{
								changedHoliday.SetHoliday();
								await GlobalContext.Client.UpdateHolidayDayAsync(changedHoliday.Item);
								changedHoliday.UpdatedIsMasterLocked();
								await UpdateHolidayTags(changedHoliday);
							}
							else if (change.ChangeType == ChangeType.Delete)
							{
								await GlobalContext.Client.DeleteHolidayDayAsync(changedHoliday.Item);
							}
						}
						ChangeTrackers.Remove(change);
					}
					IsDirty = false;
					ChangeTrackers.Clear();
					// The "Client" action makes this document's own handler skip the message,
					// while other listeners can reload.
					Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(HolidayDayInfo), Action = "Client" });
				}
			}
			catch (Exception exyz)
			{
				DXMessageBox.Show(GlobalContext.HandleException(exyz, nameof(NewHolidayViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
			}
		}

		public virtual async Task UpdateHolidayTags(NewHolidayListItemViewModel item)
		{
			try
			{
				// Tags are synced only for saved items with changed tags. Old tags are removed in
				// parallel, new ones are added one at a time, and then the available tag list is
				// reloaded.
				if (item.Item.Key != null && item.IsTagsDirty)
				{
					if (item.PreviousTags != null)
					{
						await Task.WhenAll(item.PreviousTags.Select(x => GlobalContext.Client.RemoveTag2Async(item.Item, x)));
					}

					if (item.Tags != null)
					{
						foreach (string tag in item.Tags)
						{
							await GlobalContext.Client.AddTagAsync<HolidayDayInfo>(item.Item, tag);
						}
					}

					await GlobalContext.LoadAvailableTags();
				}
				// The server item's tags become the baseline for the next comparison even when no
				// sync was needed.
				item.PreviousTags = item.Item.Tags;
				item.IsTagsDirty = false;
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(NewHolidayViewModel), "UpdateTags"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
			}
		}

		public void HolidayGenerator()
		{
			// The document key is per folder, so requesting it again for the same folder reuses
			// that key.
			Messenger.Default.Send(new ShowDocumentRequest
			{
				Key = "HolidayGeneratorViewModel" + Folder.Key,
				ViewModelFactory = async () => await HolidayGeneratorViewModel.Create(Folder)
			});
		}

		/// <summary>
		/// Writes the same group flags to each row's item and updates them one by one. It returns
		/// those same items so Import can rebuild their rows.
		/// </summary>
		public async Task<IEnumerable<HolidayDayInfo>> UpdateHolidays(IEnumerable<NewHolidayListItemViewModel> holidays, HolidayExceptionTypes holidayGroups)
		{
			var items = new List<HolidayDayInfo>();
			foreach (var holiday in holidays)
			{
				holiday.Item.HolidayExceptionType = holidayGroups;
				await GlobalContext.Client.UpdateHolidayDayAsync(holiday.Item);
				items.Add(holiday.Item);
			}
			return items;
		}

		#region IDataErrorInfo

		#region IsSubmitting
		bool isSubmitting;
		/// <summary>
		/// Setting this pushes the value to every row currently in HolidaysViewModels. Rows added
		/// later keep their own value.
		/// </summary>
		public bool IsSubmitting
		{
			get => isSubmitting;
			set
			{
				isSubmitting = value;
				foreach (var item in HolidaysViewModels)
				{
					item.IsSubmitting = value;
				}
				RaisePropertyChanged(() => IsSubmitting);
			}
		}
		#endregion

		#region INotifyDataErrorInfo implementation
		/// <summary>
		/// Always reports no document-level errors, so validation rests on the individual rows.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			return null;
		}

		public bool HasErrors
		{
			get { return GetErrors(null) != null; }
		}

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		private void RaiseErrorsChanged(string propertyName)
		{
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}
		#endregion INotifyDataErrorInfo implementation

		#endregion
	}
}
