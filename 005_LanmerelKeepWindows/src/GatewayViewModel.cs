/*
 * Backs the editor for one IP gateway record: it loads the gateway, its linked readers, the
 * folder's readers and service containers, then lets the user edit fields, assign readers and pick
 * one service container. Loading runs in Initialize, where the loaders rethrow until the view
 * model is initialized so that a failure closes the editor. Validation stays silent until
 * IsSubmitting is set by AssignReader or Saving. Saving writes the gateway, relinks the service
 * container, replays the reader changes collected in ChangeTrackers, and then broadcasts
 * RefreshRequired so other views reload.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Validation follows a submit-first rule: fields may stay empty while editing, and errors
	/// appear only after a submit attempt sets IsSubmitting.
	/// </summary>
	public class GatewayViewModel : DocumentViewModel<EngageIpGatewayInfo>, INotifyDataErrorInfo
	{
		[Display(AutoGenerateField = false)]
		public bool IsSubmitting
		{
			get { return isSubmitting; }
			// The setter raises change notifications for the four fields that GetErrors checks, so
			// bindings read them again under the new flag; IsRefreshing stays true only while
			// those notifications are raised.
			set
			{
				isSubmitting = value;
				IsRefreshing = true;
				RaisePropertyChanged(() => IsSubmitting);
				RaisePropertyChanged(() => CommonName);
				RaisePropertyChanged(() => SerialNumberShort);
				RaisePropertyChanged(() => HostName);
				RaisePropertyChanged(() => AssignedServiceContainerKey);
				IsRefreshing = false;
			}
		}
		private bool isSubmitting;

		/// <inheritdoc />
		public IEnumerable GetErrors(string propertyName)
		{
			// Only the first failing field is reported. A null name checks all four in order, so
			// with IsSubmitting true and both CommonName and HostName empty, only the display-name
			// message comes back. Before a submit attempt the method always returns null.
			if (propertyName == null || propertyName == nameof(CommonName))
				if (IsSubmitting && string.IsNullOrEmpty(CommonName))
					return new[] { Properties.Resources.Please_enter_a_display_name };

			if (propertyName == null || propertyName == nameof(SerialNumberShort))
				if (IsSubmitting && string.IsNullOrEmpty(SerialNumberShort))
					return new[] { Properties.Resources.Please_enter_a_serial_number };

			if (propertyName == null || propertyName == nameof(HostName))
				if (IsSubmitting && string.IsNullOrEmpty(HostName))
					return new[] { Properties.Resources.Please_enter_a_host_name };

			if (propertyName == null || propertyName == nameof(AssignedServiceContainerKey))
				if (IsSubmitting && AssignedServiceContainerKey == null)
					return new[] { Properties.Resources.Please_select_a_service_container };

			return null;
		}

		/// <summary>
		/// HasErrors asks for every field through the null name, so it is true as soon as any of
		/// the four checks fails.
		/// </summary>
		[Display(AutoGenerateField = false)]
		public bool HasErrors => GetErrors(null) != null;
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
		private void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

		#region Properties
		public string SerialNumberShort
		{
			get => GetItemProperty(() => SerialNumberShort);
			// The long form is derived on every write by padding with zeros to 32 characters. For
			// example, "1A2B" becomes 28 zeros followed by "1A2B".
			set
			{
				SetItemProperty(() => SerialNumberShort, value);
				Item.SerialNumberLong = value.PadLeft(32, '0');
			}
		}

		/// <summary>
		/// This is virtual so the POCO proxy built in Create raises change notifications for it.
		/// Create sets it to true only for gateways without a key, and EditSerialNumber toggles it.
		/// </summary>
		public virtual bool AllowEditingSerialNumber { get; set; }

		public string HostName
		{
			get => GetItemProperty(() => HostName);
			set => SetItemProperty(() => HostName, value);
		}

		public string Timezone
		{
			get => GetItemProperty(() => Timezone);
			set => SetItemProperty(() => Timezone, value);
		}

		public string Version
		{
			get => GetItemProperty(() => Version);
			set => SetItemProperty(() => Version, value);
		}
		/// <summary>
		/// The value is converted to local time for display; a missing ping stays null.
		/// </summary>
		public DateTime? LastPing => Item.LastPing?.ToLocalTime();
		/// <summary>
		/// The value is computed from Item.Status and never stored. It is true when no status is
		/// known, and otherwise the negation of IsUpdatingFirmware. OnEventMessageReceived raises
		/// its change by hand after replacing the status.
		/// </summary>
		public bool CanUpdateFirmware => !Item.Status?.IsUpdatingFirmware ?? true;

		/// <summary>
		/// Holds the key of the selected service container. A null key fails validation on submit,
		/// and Saving requires it to match exactly one entry in ServiceContainers.
		/// </summary>
		public virtual string AssignedServiceContainerKey { get; set; }

		public virtual ObservableCollection<BaseViewModel<ServiceContainerInfo>> ServiceContainers { get; set; } = new ObservableCollection<BaseViewModel<ServiceContainerInfo>>();

		public virtual ObservableCollection<EngageDeviceItemViewModel> AssignedReaders { get; set; } = new ObservableCollection<EngageDeviceItemViewModel>();

		public virtual ObservableCollection<EngageDeviceItemViewModel> Readers { get; set; } = new ObservableCollection<EngageDeviceItemViewModel>();

		/// <summary>
		/// Maps localized display labels to the string values that are stored in Timezone, so code
		/// that looks up an existing Timezone must search the value side.
		/// </summary>
		public virtual Dictionary<string, string> TimeZones { get; set; } = new Dictionary<string, string>()
		{
			{ Properties.Resources.UTC_12_00_Baker_Island_Intl_Date_Line_West, "UTC12" },
			{ Properties.Resources.UTC_11_00_Midway_Islands_Samoa_Niue, "UTC11" },
			{ Properties.Resources.UTC_10_00_Cook_Islands, "UTC10" },
			{ Properties.Resources.UTC_10_00_Hawaii, "HST10" },
			{ Properties.Resources.UTC_10_00_Hawaii_Aleutian, "HAST10HADT,M3.2.0/2,M11.1.0/2" },
			{ Properties.Resources.UTC_09_30_Marquesas_Islands, "UTC9:30" },
			{ Properties.Resources.UTC_09_00_Gambier_Islands, "UTC9" },
			{ Properties.Resources.UTC_09_00_Alaska, "AKST9AKDT,M3.2.0/2,M11.1.0/2" },
			{ Properties.Resources.UTC_08_00_Pitcairn_Islands, "UTC8" },
			{ Properties.Resources.UTC_08_00_Pacific_Time, "PST8PDT,M3.2.0/2,M11.1.0/2" },
			{ Properties.Resources.UTC_07_00_Arizona, "UTC7" },
			{ Properties.Resources.UTC_07_00_Mountain_Time, "MST7MDT,M3.2.0/2,M11.1.0/2" },
			{ Properties.Resources.UTC_06_00_Belize_Costa_Rica_Easter_Island, "UTC6" },
			{ Properties.Resources.UTC_06_00_Mexico, "CST6CDT,M4.1.0/2,M10.5.0/2" },
			{ Properties.Resources.UTC_06_00_Central_Time, "CST6CDT,M3.2.0/2,M11.1.0/2" },
			{ Properties.Resources.UTC_06_00_Saskatchewan, "CST6" },
			{ Properties.Resources.UTC_05_00_Colombia_Panama, "UTC5" },
			{ Properties.Resources.UTC_05_00_Eastern_Time, "EST5EDT,M3.2.0/2,M11.1.0/2" },
			{ Properties.Resources.UTC_04_30_Venezuela, "VET4:30" },
			{ Properties.Resources.UTC_04_00_Aruba_Bermuda_Guyana_Puerto_Rico, "UTC4" },
			{ Properties.Resources.UTC_04_00_Bolivia, "BOT4" },
			{ Properties.Resources.UTC_04_00_Atlantic_Time, "AST4ADT,M3.2.0/2,M11.1.0/2" },
			{ Properties.Resources.UTC_04_00_Brazil_West_Amazonas, "AMT4" },
			{ Properties.Resources.UTC_04_00_Brazil_West_Cuiaba, "AMT4AMST,M10.3.0/0,M2.3.0/0" },
			{ Properties.Resources.UTC_03_30_Newfoundland, "NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01" },
			{ Properties.Resources.UTC_03_00_French_Guiana_Suriname, "UTC3" },
			{ Properties.Resources.UTC_03_00_Greenland_Central_Godthab, "WGT3WGST,M3.5.6/22,M10.5.6/23" },
			{ Properties.Resources.UTC_03_00_Brazil_East_Bahia, "BRT3" },
			{ Properties.Resources.UTC_03_00_Brazil_East_Rio_de_Janeiro, "BRT3BRST,M10.3.0/0,M2.3.0/0" },
			{ Properties.Resources.UTC_02_00_Mid_Atlantic, "UTC2" },
			{ Properties.Resources.UTC_02_00_Brazil_Fernando_de_Noronha, "FNT2" },
			{ Properties.Resources.UTC_01_00_Cape_Verde, "UTC1" },
			{ Properties.Resources.UTC_01_00_Azores, "AZOT1AZOST,M3.5.0/0,M10.5.0/1" },
			{ Properties.Resources.UTC_01_00_Greenland_East_Scoresbysund, "EGT1EGST,M3.5.0/0,M10.5.0/1" },
			{ Properties.Resources.UTC_Coordinated_Universal_Time, "UTC0" },
			{ Properties.Resources.UTC_England, "GMT0BST,M3.5.0/1,M10.5.0/2" },
			{ Properties.Resources.UTC_01_00_Algeria_Angola_Nigeria, "UTC-1" },
			{ Properties.Resources.UTC_01_00_France_Germany_Italy_Poland_Sweden, "CET-1CEST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_02_00_Congo_South_Africa, "UTC-2" },
			{ Properties.Resources.UTC_02_00_Finland_Greece_Latvia_Turkey_Ukraine, "EET-2EEST,M3.5.0/3,M10.5.0/4" },
			{ Properties.Resources.UTC_02_00_Russia_Zone_1_Kaliningrad, "EET-2EEST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_03_00_Iraq_Kuwait, "UTC-3" },
			{ Properties.Resources.UTC_03_00_Jordan, "EET-3EEST,M3.5.5/0,M10.5.5/1" },
			{ Properties.Resources.UTC_03_00_Russia_Zone_2_Moscow, "MSK-3MSD,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_03_30_Iran, "IRST-3:30" },
			{ Properties.Resources.UTC_04_00_Gulf_States_UAE, "UTC-4" },
			{ Properties.Resources.UTC_04_00_Armenia, "AMT-4AMST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_04_00_Russia_Zone_3_Samara, "SAMT-4SAMST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_04_30_Afghanistan, "AFT-4:30" },
			{ Properties.Resources.UTC_05_00_Maldives_Pakistan, "UTC-5" },
			{ Properties.Resources.UTC_05_00_Russia_Zone_4_Yekaterinburg, "YEKT-5YEKST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_05_30_Bombay_Calcutta_Madras_New_Delhi_Sri_Lanka, "UTC-5:30" },
			{ Properties.Resources.UTC_05_45_Nepal, "NPT-5:45" },
			{ Properties.Resources.UTC_06_00_Bangladesh_Bhutan, "UTC-6" },
			{ Properties.Resources.UTC_06_00_Russia_Zone_5_Novosibirsk, "NOVT-6NOVST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_06_30_Cocos_Islands_Myanmar, "UTC-6:30" },
			{ Properties.Resources.UTC_07_00_Indonesia_West_Sumatra_Thailand_Vietnam, "UTC-7" },
			{ Properties.Resources.UTC_07_00_Russia_Zone_6_Krasnoyarsk, "KRAT-7KRAST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_08_00_Indonesia_Central_Bali_Malaysia_Singapore, "UTC-8" },
			{ Properties.Resources.UTC_08_00_China_Hong_Kong_Mongolia_Taiwan, "CST-8" },
			{ Properties.Resources.UTC_08_00_Australia_Western_Western_Australia, "AWST-8" },
			{ Properties.Resources.UTC_08_00_Russia_Zone_7_Irkutsk, "IRKT-8IRKST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_09_00_Indonesia_East_Papua_Japan_Korea, "UTC-9" },
			{ Properties.Resources.UTC_09_00_Russia_Zone_8_Yakutsk, "YAKT-9YAKST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_09_30_Australia_Central_Northern_Territory, "ACST-9:30" },
			{ Properties.Resources.UTC_09_30_Australia_Central_South_Australia, "ACST-9:30ACDT,M10.1.0/2,M4.1.0/3" },
			{ Properties.Resources.UTC_10_00_Guam_Micronesia_West_Papua_New_Guinea, "UTC-10" },
			{ Properties.Resources.UTC_10_00_Russia_Zone_9_Vladivostok, "VLAT-10VLAST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_10_00_Australia_Eastern_New_South_Wales, "AEST-10AEDT,M10.1.0/2,M4.1.0/3" },
			{ Properties.Resources.UTC_10_00_Australia_Eastern_Queensland, "AEST-10" },
			{ Properties.Resources.UTC_10_30_Lord_Howe_Island, "LHST-10:30LHDT-11,M10.1.0/2,M4.1.0/2" },
			{ Properties.Resources.UTC_11_00_Micronesia_West_Solomon_Islands_Vanuatu, "UTC-11" },
			{ Properties.Resources.UTC_11_00_Russia_Zone_10_Magadan, "MAGT-11MAGST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_11_30_Norfolk_Island, "NFT-11:30" },
			{ Properties.Resources.UTC_12_00_Fiji_Marshall_Islands_Intl_Date_Line_East, "UTC-12" },
			{ Properties.Resources.UTC_12_00_Russia_Zone_11_Kamchatka, "PETT-12PETST,M3.5.0/2,M10.5.0/3" },
			{ Properties.Resources.UTC_12_00_New_Zealand, "NZST-12NZDT,M9.5.0/2,M4.1.0/3" },
			{ Properties.Resources.UTC_12_45_Chatham_Island, "CHAST-12:45CHADT,M9.5.0/2,M4.1.0/3" },
			{ Properties.Resources.UTC_13_00_Tonga_Phoenix_Islands, "UTC-13" },
			{ Properties.Resources.UTC_14_00_Christmas_Island, "UTC-14" },
		};
		#endregion

		public GatewayViewModel(EngageIpGatewayInfo item) : base(item)
		{
			// A new item, or one without a timezone, gets a default chosen from the local Windows
			// standard time name. Any unmatched name falls back to the same value as the eastern
			// case.
			if (item?.Timezone == null)
			{
				switch (TimeZoneInfo.Local.StandardName)
				{
					case "Atlantic Standard Time":
						Timezone = "AST4ADT,M3.2.0/2,M11.1.0/2";
						break;
					case "Central Standard Time":
						Timezone = "CST6CDT,M3.2.0/2,M11.1.0/2";
						break;
					case "Eastern Standard Time":
						Timezone = "EST5EDT,M3.2.0/2,M11.1.0/2";
						break;
					case "Mountain Standard Time":
						Timezone = "MST7MDT,M3.2.0/2,M11.1.0/2";
						break;
					case "Pacific Standard Time":
						Timezone = "PST8PDT,M3.2.0/2,M11.1.0/2";
						break;
					case "Canada Central Standard Time":
						Timezone = "CST6,M3.2.0/2,M11.1.0/2";
						break;
					default:
						Timezone = "EST5EDT,M3.2.0/2,M11.1.0/2";
						break;
				}
			}
			// The handler reads Folder when a message arrives, not at registration. This matters
			// because Create assigns Folder only after the constructor returns. The handler
			// reloads the container list when containers in this folder are reported as changed.
			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				if (x.FolderKey == Folder.Key && x.ForType == typeof(ServiceContainerInfo))
					await LoadServiceContainers();
			});
		}

		/// <summary>
		/// ViewModelSource.Create builds the DevExpress POCO proxy, which makes the virtual
		/// properties bindable. AllowEditingSerialNumber is true only when the gateway has no key
		/// yet.
		/// </summary>
		public static Task<GatewayViewModel> Create(FolderInfo folder, EngageIpGatewayInfo gateway)
		{
			var vm = ViewModelSource.Create(() => new GatewayViewModel(gateway));
			vm.Caption = vm.CommonName ?? Properties.Resources.New_Gateway;
			vm.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/router.png"));
			vm.Folder = folder;
			vm.AllowEditingSerialNumber = vm.Key == null;
			return Task.FromResult(vm);
		}

		protected override async Task Initialize()
		{
			try
			{
				// The five loads run concurrently. Each one rethrows while IsInitialized is false,
				// so any failure lands in the catch below, which shows the error and closes the
				// editor.
				await Task.WhenAll(
					LoadItem(),
					LoadAssignedReaders(),
					LoadReaders(),
					LoadAssignedServiceContainer(),
					LoadServiceContainers());
				// This is attached only after the loads because LoadAssignedReaders replaces the
				// AssignedReaders instance. Hooking it earlier would attach to the discarded
				// collection, and the loaded readers would be seen as changes.
				AddCollectionChangedEventHandler(AssignedReaders);
			}
			catch (Exception x)
			{
				DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(x, nameof(GatewayViewModel), nameof(Initialize)), Properties.Resources.Error,
					MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				Close();
			}
		}

		/// <summary>
		/// Changes to these three UI-only properties are kept from reaching the base handler. A
		/// CommonName change also refreshes the caption, and a blank name falls back to the
		/// new-gateway label.
		/// </summary>
		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName is nameof(AllowEditingSerialNumber) or nameof(CanUpdateFirmware) or nameof(ServiceContainers))
				return;

			base.OnPropertyChanged(sender, e);
			if (e.PropertyName == nameof(CommonName))
				Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Gateway;
		}

		#region Methods
		/// <summary>
		/// An unsaved gateway (no key) has no links, so nothing is fetched. Linked objects are
		/// filtered to reader info, sorted by name, and wrapped with their current signal quality.
		/// </summary>
		private async Task LoadAssignedReaders()
		{
			try
			{
				if (Item.Key != null)
				{
					var readers = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "EngageReader");
					AssignedReaders = new ObservableCollection<EngageDeviceItemViewModel>(
						readers.OfType<EngageReaderInfo>().OrderBy(x => x.CommonName)
						.Select(x => new EngageDeviceItemViewModel(x, x.Status?.SignalQuality)));
				}
			}
			catch (Exception x)
			{
				if (!IsInitialized)
					throw x;
				GlobalContext.HandleException(x, nameof(GatewayViewModel), nameof(LoadAssignedReaders));
			}
		}

		/// <summary>
		/// The call is skipped without read permission, which leaves Readers empty. This list is
		/// the folder-wide reader pool that Saving searches by serial number to avoid creating
		/// duplicate devices.
		/// </summary>
		public async Task LoadReaders()
		{
			try
			{
				if (GlobalContext.HasReadPermission("EngageReader"))
				{
					var readers = await GlobalContext.Client.GetEngageReadersAsync(Folder);
					Readers = new ObservableCollection<EngageDeviceItemViewModel>(
						readers.Select(x => new EngageDeviceItemViewModel(x, null)));
				}
			}
			catch (Exception x)
			{
				if (!IsInitialized)
					throw x;
				GlobalContext.HandleException(x, nameof(GatewayViewModel), nameof(LoadReaders));
			}
		}

		/// <summary>
		/// Only the first referencing container is used. With none, the key becomes null, which
		/// then fails validation on submit.
		/// </summary>
		private async Task LoadAssignedServiceContainer()
		{
			try
			{
				if (Item.Key != null)
				{
					var items = await GlobalContext.Client.GetReferencingObjectsAsync<ServiceContainerInfo>(Item, "EngageGateway");
					AssignedServiceContainerKey = items.FirstOrDefault()?.Key;
				}
			}
			catch (Exception x)
			{
				if (!IsInitialized)
					throw x;
				GlobalContext.HandleException(x, nameof(GatewayViewModel), nameof(LoadAssignedServiceContainer));
			}
		}

		/// <summary>
		/// This is also called from the messenger handler after initialization, where errors are
		/// only logged through HandleException instead of rethrown.
		/// </summary>
		public async Task LoadServiceContainers()
		{
			try
			{
				if (GlobalContext.HasReadPermission("ServiceContainer"))
				{
					var serviceContainers = await GlobalContext.Client.GetServiceContainersAsync(Folder);
					ServiceContainers = new ObservableCollection<BaseViewModel<ServiceContainerInfo>>(
						serviceContainers.Select(x => new BaseViewModel<ServiceContainerInfo>(x)));
				}
			}
			catch (Exception x)
			{
				if (!IsInitialized)
					throw x;
				GlobalContext.HandleException(x, nameof(GatewayViewModel), nameof(LoadServiceContainers));
			}
		}

		public void EditSerialNumber()
		{
			AllowEditingSerialNumber = !AllowEditingSerialNumber;
		}

		/// <summary>
		/// The call does nothing for an unsaved gateway. The dialog lists the available versions;
		/// on OK, the spec with the chosen version supplies its first link, and a command event is
		/// published that is linked to this gateway.
		/// </summary>
		public async Task UpdateFirmware()
		{
			if (Key != null)
			{
				var firmwareSpecs = await GlobalContext.Client.GetEngageFirmwareSpecAsync(Folder, "gwe");
				var firmwareSpecViewModel = UpdateFirmwareViewModel.ShowDialog(firmwareSpecs.Select(x => x.Version));
				if (firmwareSpecViewModel.ButtonResult == PromptButtons.Ok)
				{
					var firmwareSpec = firmwareSpecs.SingleOrDefault(x => x.Version == firmwareSpecViewModel.Version);
					await GlobalContext.Client.PublishEventAsync(Folder, "EngageServiceCommands",
						new MonikerItem { Namespace = "EngageServiceCommands", Nickname = "engage-command:updateGateway" },
						DateTime.UtcNow, new { href = firmwareSpec.Links.First().Href, version = firmwareSpecViewModel.Version },
						Item.AsObjectLink("EngageGateway"));
				}
			}
		}

		/// <summary>
		/// Setting IsSubmitting turns on validation. A new gateway is saved first so that readers
		/// can be linked to a real key. Sites are read from GlobalContext.CurrentFolder, and
		/// SingleOrDefault throws if there are several.
		/// </summary>
		public async Task AssignReader()
		{
			IsSubmitting = true;
			if (!HasErrors)
			{
				if (Item.Key == null)
				{
					Item = await GlobalContext.Client.AddEngageIpGatewayAsync(Folder, Item);
					IsDirty = false;
				}

				var engageSite = (await GlobalContext.Client.GetEngageSitesAsync(GlobalContext.CurrentFolder)).SingleOrDefault();
				if (engageSite != null)
				{
					var assignReaderViewModel = AssignReaderViewModel.ShowDialog(Folder, Item, engageSite);
					// Only readers marked IsAdded in the dialog are added locally. Saving later
					// persists them from ChangeTrackers.
					if (assignReaderViewModel.ButtonResult == PromptButtons.Ok)
						foreach (var engageDeviceItemViewModel in assignReaderViewModel.Readers.Where(x => x.IsAdded))
							AssignedReaders.Add(engageDeviceItemViewModel);
				}
				else
					DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.Unable_to_assign_readers_Please_add_an_engage_site);
			}
		}

		/// <summary>
		/// The reader is removed only from the local list; Saving removes the server link from the
		/// recorded delete change.
		/// </summary>
		public void DeleteReader(EngageDeviceItemViewModel reader)
		{
			AssignedReaders.Remove(reader);
		}

		/// <summary>
		/// The work is marshalled onto the UI thread, and nothing happens if no DispatcherService
		/// is present. Only hardware-status events linked as "Reader" to this gateway's key are
		/// applied. From the decoded payload, only Status is copied.
		/// </summary>
		protected override void OnEventMessageReceived(EventMessageReceived message)
		{
			DispatcherService?.BeginInvoke(() =>
			{
				if (message.Data.EventTypeKey == GlobalContext.EngageHardwareStatusChangedEventType?.Key)
					if (message.Data.ObjectLinks.Any(x => x.Relation == "Reader" && x.LinkedObjectKey == this.Key))
					{
						var gateway = ObjectPersistence.BsonBase64To<EngageIpGatewayInfo>(message.Data.EventDataBsonBase64);
						Item.Status = gateway.Status;
						this.RaisePropertyChanged(() => CanUpdateFirmware);
					}
			});
		}

		public override async Task Saving()
		{
			try
			{
				IsSubmitting = true;
				if (!HasErrors)
				{
					// The gateway itself is written only when it is dirty. Every existing
					// container link is then removed before the selected one is assigned, so the
					// gateway ends with exactly one container link.
					if (IsDirty)
					{
						if (Key == null)
							Item = await GlobalContext.Client.AddEngageIpGatewayAsync(Folder, Item);
						else
							await GlobalContext.Client.UpdateEngageIpGatewayAsync(Item);

						var queryItems = await GlobalContext.Client.GetReferencingObjectsAsync<ServiceContainerInfo>(Item, "EngageGateway");
						await Task.WhenAll(queryItems.Select(x => GlobalContext.Client.RemoveConnectedObjectAsync(x, Item, "EngageGateway")));

						await GlobalContext.Client.AssignConnectedObjectAsync(ServiceContainers.Single(x => x.Key == AssignedServiceContainerKey).Item, Item, "EngageGateway");
					}

					// The loop iterates over a copy of ChangeTrackers. For an add, a reader whose
					// serial matches one in the folder pool is linked as is; otherwise the device
					// is created first and its returned item is linked. Updates rewrite the
					// reader, and deletes only unlink it.
					foreach (var changeTracker in ChangeTrackers.ToList())
					{
						if (changeTracker.KeepObject is EngageDeviceItemViewModel engageReader)
						{
							if (changeTracker.ChangeType == ChangeType.Add)
							{
								var existingReader = Readers.SingleOrDefault(x => x.Item.SerialNumberShort == engageReader.Item.SerialNumberShort);

								if (existingReader == null)
								{
									var reader = (EngageDeviceItemViewModel)changeTracker.KeepObject;
									reader.Item = await GlobalContext.AddEngageDevice(Folder, engageReader.Item);
								}
								await GlobalContext.Client.AssignConnectedObjectAsync(Item, existingReader?.Item ?? ((EngageDeviceItemViewModel)changeTracker.KeepObject).Item, "EngageReader");
							}
							else if (changeTracker.ChangeType == ChangeType.Update)
								await GlobalContext.Client.UpdateEngageReaderAsync((EngageReaderInfo)((EngageDeviceItemViewModel)changeTracker.KeepObject).Item);
							else if (changeTracker.ChangeType == ChangeType.Delete)
								await GlobalContext.Client.RemoveConnectedObjectAsync(Item, ((EngageDeviceItemViewModel)changeTracker.KeepObject).Item, "EngageReader");
						}
					}
					// Only when at least one reader was unlinked is a sync command published to
					// the gateway.
					if (ChangeTrackers.Any(x => x.KeepObject is EngageDeviceItemViewModel && x.ChangeType == ChangeType.Delete))
						await GlobalContext.Client.PublishEventAsync(Folder, "EngageServiceCommands",
							new MonikerItem { Namespace = "EngageServiceCommands", Nickname = "engage-command:sync" }, DateTime.UtcNow, new { },
							Item.AsObjectLink("Gateway"));

					// Trackers are cleared and IsDirty reset only on success. After an exception
					// both stay unchanged, so a later save replays the same changes.
					Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(EngageIpGatewayInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
					ChangeTrackers.Clear();
					IsDirty = false;
				}
			}
			catch (Exception x)
			{
				DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(x, nameof(GatewayViewModel), nameof(Saving)), Properties.Resources.Error,
					MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		/// <summary>
		/// The caller's action is discarded and replaced by one that deletes the gateway on the
		/// server, broadcasts a refresh for its key, and closes the editor. This replacement is
		/// what gets passed to base.Delete.
		/// </summary>
		public override void Delete(Action action)
		{
			action = async () =>
			{
				try
				{
					await GlobalContext.Client.DeleteEngageIpGatewayAsync(Item);
					Messenger.Default.Send(new RefreshRequired() { FolderKey = Folder.Key, ForType = typeof(EngageIpGatewayInfo), ItemKey = Item.Key });
					Close();
				}
				catch (Exception x)
				{
					DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(x, nameof(GatewayViewModel), nameof(Delete)), Properties.Resources.Error,
						MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				}
			};
			base.Delete(action);
		}
		#endregion
	}
}
