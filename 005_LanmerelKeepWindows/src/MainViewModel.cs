/*
 * Main window view model for a WPF desktop client that hosts every docked panel and turns menu
 * commands into panel requests. Menu methods send a ShowDocumentRequest through the messenger.
 * ShowDocument then either re-activates the open panel with the same key or creates one from the
 * factory and adds it to the private collection behind Workspaces. Handlers registered in the
 * constructor react to login, folder changes, panel closing, server events and refresh requests by
 * re-reading GlobalContext and raising change notifications. The toolbar's Print, Export and Notes
 * states are recomputed from the active dock item after each change.
 */
using CsvHelper;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Flurl;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Nearly every computed property reads shared state from GlobalContext, so it is only current
	/// after the matching RaisePropertyChanged. The login, folder-change and refresh handlers each
	/// raise a long list of these names; a new property of this kind must be added to those lists
	/// to update in the view.
	/// </summary>
	public class MainViewModel : ViewModel
	{
		/// <summary>
		/// Created lazily by Workspaces and then reused, so the view binds to one wrapper for the
		/// whole lifetime of the view model.
		/// </summary>
		private ReadOnlyObservableCollection<PanelViewModel> readonlyWorkspaces;

		/// <summary>
		/// The only store of open panels. Entries are added by ShowDocument and removed by the
		/// PanelClosed handler, Logout and the folder-explorer refresh. Keys are expected to be
		/// unique, because ShowDocument looks panels up with SingleOrDefault, which throws when two
		/// entries share a key.
		/// </summary>
		private readonly ObservableCollection<PanelViewModel> viewmodels = new ObservableCollection<PanelViewModel>();

		/// <summary>
		/// Backing field for EnableWindow. It starts false, so the window stays disabled until
		/// LoggedIn sets it.
		/// </summary>
		private bool enableWindow;

		/// <summary>
		/// Set only by OnActiveDockItemChanged, so it follows whichever dock item is active.
		/// </summary>
		public virtual bool CanPrint { get; set; }

		/// <summary>
		/// Like CanPrint, recomputed on every active-item change and refresh request; true only for
		/// the people list panel.
		/// </summary>
		public virtual bool CanExport { get; set; }

		/// <summary>
		/// True only for document panels that have a stored item, meaning a non-null key, or for a
		/// person panel, because Notes reads the panel's Item.
		/// </summary>
		public virtual bool CanNotes { get; set; }

		public virtual Brush StatusColor { get; set; }

		/// <summary>
		/// Pass-through to GlobalContext; it is raised explicitly after login and folder changes so
		/// bindings pick up a changed transport.
		/// </summary>
		public virtual bool IsMQTT => GlobalContext.IsUsingMqtt;

		public virtual ProgressBarViewModel ProgressBar { get; set; }

		public virtual bool ShowProgressBar { get; set; }

		public virtual bool ShowLoading { get; set; }

		/// <summary>
		/// Scheduled reporting needs both the MQTT connection and a current folder that is an
		/// instance; a plain folder inside an instance gives false.
		/// </summary>
		public virtual bool AllowSchduledReporting { get => IsMQTT && GlobalContext.CurrentFolder is InstanceInfo; }

		/// <summary>
		/// Stored through the base class property bag; SetProperty raises the change notification
		/// itself, so no explicit RaisePropertyChanged is needed.
		/// </summary>
		public virtual bool IsTagsDirty
		{
			get => GetProperty(() => IsTagsDirty);
			set => SetProperty(() => IsTagsDirty, value);
		}

		/// <summary>
		/// Bound to the docking manager's active item; OnActiveDockItemChanged reads this item's
		/// DataContext to decide which toolbar commands apply.
		/// </summary>
		public virtual DevExpress.Xpf.Docking.BaseLayoutItem ActiveDockItem { get; set; }

		/// <summary>
		/// Recomputes the three toolbar flags from the panel in the active dock item. A dock item
		/// whose DataContext is not a PanelViewModel yields null and disables Export and Notes. It
		/// is also called at the end of every RefreshRequired message, so the flags follow
		/// permission and license changes as well as focus changes.
		/// </summary>
		public void OnActiveDockItemChanged()
		{
			// The as-cast makes any non-panel DataContext count as "no panel" instead of throwing.
			var active = (ActiveDockItem?.DataContext as PanelViewModel);
			// Print covers any list panel built on the generic ListViewModel base except the
			// elevator status view, the named report view models, and the document types accepted
			// by SupportedDocuments.
			CanPrint = active != null && !(active is ElevatorStatusViewModel) && GlobalContext.IsSubclassOfRawGeneric(typeof(ListViewModel<>), active.GetType()) || active is ReportViewModel || active is ContactTracingReportViewModel || active is AccessRightsReadersReportViewModel || active is ReaderModesReportViewModel || SupportedDocuments(active);
			// Export is limited to the people list; Export sends a keyed message that the
			// receiving panel answers.
			CanExport = active != null && active is PeopleListViewModel;
			// Notes requires a DocumentViewModel-derived panel, checked on the open generic type.
			// A new, unsaved item with a null key is excluded unless it is a person.
			CanNotes = active != null && (GlobalContext.IsSubclassOfRawGeneric(typeof(DocumentViewModel<>), active.GetType()) && (active.Key != null || active is PersonViewModel));
		}

		/// <summary>
		/// Fixed list of report view models that are printable even though they are not list
		/// panels. Any new printable report type must be added here, otherwise the Print button
		/// stays disabled for it. A null argument returns false.
		/// </summary>
		public bool SupportedDocuments(Object vm)
		{
			return vm is PeopleReportViewModel || vm is InputReportViewModel || vm is AllPeopleAccessLevelViewModel || vm is AssignedCardsReportViewModel ||
				vm is AreaReportViewModel || vm is OutputReportViewModel || vm is ReaderReportViewModel || vm is EventHistoryReportViewModel ||
				vm is AccessRightsPeopleReportViewModel || vm is VARLicenseReportViewModel || vm is BadgeTypeReportViewModel ||
				vm is AllCardsExpiringReportViewModel || vm is EntryExitReportViewModel || vm is CardDeactivationReportViewModel ||
				vm is TimeAttendenceReportViewModel || vm is AllCardsByAccessLevelViewModel || vm is ActiveCardsLastUsedReportViewModel ||
				vm is AccessRequestReportViewModel || vm is CardholderTardinessReportViewModel || vm is Reports.ReportItemModel.AccessRightsReaderReportItemModel ||
				vm is WorkWeekSummaryReportViewModel || vm is WorkWeekReportViewModel || vm is ContactTracingReportViewModel || vm is CardholderAttendanceReportViewModel 
				|| vm is AuditLogsReportViewModel;
		}

		/// <summary>
		/// The getter shown returns null. Every use in this class must allow for a missing service:
		/// the PanelClosed handler calls Show on it directly, and the event handler uses the
		/// null-conditional operator.
		/// </summary>
		public virtual IMessageBoxService MessageBoxService => null;

		/// <summary>
		/// Used to marshal work onto the UI thread. When it is null, the EventMessageReceived
		/// handler's DispatcherService?.BeginInvoke skips the whole event body.
		/// </summary>
		public virtual IDispatcherService DispatcherService => null;

		/// <summary>
		/// The constructor wires every message subscription, so one MainViewModel lives for the
		/// whole session. Login and logout are handled through these handlers and Logout instead of
		/// by creating a new instance.
		/// </summary>
		public MainViewModel()
		{
			// Plugins are looked up under the machine-wide common application data folder, not per
			// user, so every account on the machine shares them.
			var pluginLocations = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Lanmerel\\Plugins";
			var loader = new MEFPluginLoader<IVideoPlayerPlugin>(pluginLocations);
			// Called before any panel is created, so the registered scheme is available to
			// everything loaded afterwards.
			GlobalContext.RegisterScheme();
			CompatibilitySettings.UseThemedMessageBoxInServices = false;
			// Plugins may be null or empty; GetValueOrDefault turns a null result into false. In
			// that case GlobalContext.VideoPlayerPlugins is left as it was and no change is
			// raised.
			if ((loader.Plugins?.Any()).GetValueOrDefault())
			{
				GlobalContext.VideoPlayerPlugins = loader.Plugins;
				RaisePropertyChanged(() => ShowVideoManagement);
			}

			// The LoggedIn handler runs the post-login setup; the string payload is ignored.
			Messenger.Default.Register<string>(this, Tokens.LoggedIn, false, async x => await LoggedIn());

			// Registered without a token, so any ShowDocumentRequest sent anywhere in the
			// application opens or activates a panel here.
			Messenger.Default.Register<ShowDocumentRequest>(this, async x => await ShowDocument(x));

			// Decides whether a closing panel may close and, if so, removes it from the workspace
			// list. The true argument also delivers messages whose runtime type derives from
			// PanelViewModel. The handler reports its decision through model.IsClosed, which the
			// sender reads.
			Messenger.Default.Register<PanelViewModel>(this, Tokens.PanelClosed, true, async model =>
			{
				// Only editors that report unsaved changes through CanSave get a prompt; every
				// other panel closes at once.
				var editor = (model as IEditorViewModel);
				if (editor != null && editor.CanSave())
				{
					// Yes saves, No discards and closes, Cancel keeps the panel open. Yes is the
					// default button.
					var result = MessageBoxService.Show(Properties.Resources.Save_Changes, Properties.Resources.Save_Changes, MessageButton.YesNoCancel, MessageIcon.Question, MessageResult.Yes);
					if (result == MessageResult.Yes)
					{
						// After saving, CanSave is checked again. If it still reports unsaved
						// changes, for example because validation blocked the save, IsClosed is
						// not set and the panel stays open.
						await editor.Saving();
						if (!editor.CanSave())
							model.IsClosed = true;
					}
					else if (result == MessageResult.Cancel)
					{
						// Cancel explicitly marks the panel as not closed, so a caller that
						// already set IsClosed sees the veto.
						model.IsClosed = false;
					}
					else
					{
						model.IsClosed = true;
					}
				}
				else
					model.IsClosed = true;

				// Removal happens only after the decision, so a cancelled or failed save leaves
				// the panel in Workspaces.
				if (model.IsClosed)
				{
					// The Contains check makes a second close message for a panel that was already
					// removed harmless.
					if (viewmodels.Contains(model))
						viewmodels.Remove(model);
				}
			});

			// Folder switch: the order matters. CurrentFolder must be set first, because the
			// holiday check, the operation rights and the instance lookup all read it, and the
			// many property notifications below must come after the rights have loaded.
			Messenger.Default.Register<FolderInfo>(this, Tokens.FolderChanged, false, async x =>
			{
				GlobalContext.CurrentFolder = x;
				// Sets HolidaysAccessible for the new folder before the filter list is rebuilt.
				await AreHolidaysAccessible();
				await GlobalContext.LoadOperationRights();
				// Resolves the instance that owns the folder; for an instance folder this is the
				// folder's own instance.
				var instance = await GlobalContext.GetInstanceForFolder(GlobalContext.CurrentFolder);
				// Swaps the holiday entry in the search filter list to match the instance's
				// holiday mode. When Holiday2OptIn is false, an entry whose Content equals the
				// HolidayDay resource is replaced by a Holiday entry of type "type:Holiday". When
				// it is true, the Holiday entry becomes a HolidayDay entry of type
				// "type:HolidayDay". Visibility is re-checked against the current read
				// permissions.
				FilterTypes = !instance.Holiday2OptIn ?
						FilterTypes.ReplaceItem(y => y.Content.Equals(Properties.Resources.HolidayDay),
							new ComboBoxEditItem { Content = Properties.Resources.Holiday, Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"), Tag = new FilterTypeModel { Type = "type:Holiday" }, IsVisible = GlobalContext.HasReadPermission("Holiday") }).ToArray()
				:
						FilterTypes.ReplaceItem(y => y.Content.Equals(Properties.Resources.Holiday),
							new ComboBoxEditItem { Content = Properties.Resources.HolidayDay, Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"), Tag = new FilterTypeModel { Type = "type:HolidayDay" }, IsVisible = GlobalContext.HasReadPermission("HolidayDay") }).ToArray();

				// These notifications make the bindings re-read properties computed from
				// GlobalContext, because the folder change does not raise them on its own.
				RaisePropertyChanged(() => OperationRights);
				RaisePropertyChanged(() => HasOrigoAdmin);
				RaisePropertyChanged(() => ShowZenitel); 
				RaisePropertyChanged(() => HasSamlAdmin);
				RaisePropertyChanged(() => IsInstanceLicensed);
				RaisePropertyChanged(() => ShowSettings);
				RaisePropertyChanged(() => ShowSmtpSettings);
				RaisePropertyChanged(() => ShowVideoManagement);
				RaisePropertyChanged(() => FilterTypes);
				RaisePropertyChanged(() => HolidayImage);
				RaisePropertyChanged(() => IsMQTT);
				RaisePropertyChanged(() => AllowSchduledReporting);
				// License-gated menu flags are recomputed for the new folder before Title is
				// raised, so the caption changes last.
				RefreshLicenseFeatures();
				RaisePropertyChanged(() => Title);
			});

			// Events pushed from the server arrive here. The body runs on the UI thread through
			// the dispatcher because it may show message boxes and send refresh messages that
			// panels handle. Exceptions inside it are caught and passed to
			// GlobalContext.HandleException, so one malformed event does not end processing.
			Messenger.Default.Register<EventMessageReceived>(this, message =>
			{
				// The async lambda becomes a fire-and-forget Action; exceptions are handled inside
				// by the try block, not by the caller.
				DispatcherService?.BeginInvoke(new Action(async () =>
				{
					try
					{
						// A missing UserSettings object counts as opted in, so object-modified
						// events are processed by default.
						if (GlobalContext.UserSettings?.ObjectModifiedEvents ?? true)
						{
							// A null ObjectModifiedEvent makes the comparison key null, so these
							// events are not matched until the event type is known.
							if (message.Data.EventTypeKey == GlobalContext.ObjectModifiedEvent?.Key)
							{
								// Converts the raw event into the type, key, change type and names
								// of the changed object.
								var objectModified = new ObjectModifiedModel(message);
								var baseTypes = new List<Type>();
								// Collects the whole inheritance chain of the changed object's
								// type, so the checks below also match subclasses of the
								// controller and downstream types.
								GlobalContext.GetBaseTypes(objectModified.Type, baseTypes);

								// Deletion of the signed-in user's own account ends the session at
								// once through Logout.
								if (objectModified.Key == GlobalContext.CurrentUser.Key && objectModified.ChangeType == ChangeType.Delete)
								{
									DXMessageBox.Show(Properties.Resources.The_account_for_this_user_has_been_deleted_You_will_now_be_logged_out);
									await Logout();
								}
								else if (baseTypes.Any(x => x == typeof(ControllerInfo)) && objectModified.ChangeType == ChangeType.Delete && ((MainViewModel)GlobalContext.MainView.DataContext).Workspaces.Any(x => x is DownstreamViewModel && ((DownstreamViewModel)x).Controller.Key == objectModified.Key || x is ReaderViewModel && ((ReaderViewModel)x).Controller.Key == objectModified.Key || x is InputViewModel && ((InputViewModel)x).Downstream.ObjectLinks.Any(y => y.LinkedObjectKey == objectModified.Key) || x is OutputViewModel && ((OutputViewModel)x).Downstream.ObjectLinks.Any(y => y.LinkedObjectKey == objectModified.Key) || x is TriggerAndProcedureViewModel && ((TriggerAndProcedureViewModel)x).Item.ObjectLinks?.Any(y => y.LinkedObjectKey == objectModified.Key) == true))
								{
									// This branch runs when a controller is deleted while any open
									// panel is tied to it: a downstream or reader panel whose
									// controller has that key, an input or output panel whose
									// downstream links to it, or a trigger panel whose item links
									// to it. The user is warned first. The refresh then carries
									// Action "Delete" so those panels can close.
									DXMessageBox.Show(Properties.Resources.Another_user_has_deleted_this_controller_all_associated_device_windows_will_now_close, objectModified.CommonName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
									Messenger.Default.Send(new RefreshRequired { FolderKey = message.Data.InFolderKey, ForType = GlobalContext.GetTypeForRefresh(objectModified.Type), GenericTypeName = objectModified.GenericTypeName, ItemKey = objectModified.Key, CommonName = objectModified.CommonName, Action = "Delete" });
								}
								else if (baseTypes.Any(x => x == typeof(DownstreamInfo)) && objectModified.ChangeType == ChangeType.Delete && ((MainViewModel)GlobalContext.MainView.DataContext).Workspaces.Any(x => x is ReaderViewModel && ((ReaderViewModel)x).Downstream.Key == objectModified.Key || x is InputViewModel && ((InputViewModel)x).Downstream.Key == objectModified.Key || x is OutputViewModel && ((OutputViewModel)x).Downstream.Key == objectModified.Key))
								{
									// Same pattern one level down: a deleted downstream affects
									// open reader, input and output panels whose downstream has
									// that key.
									DXMessageBox.Show(Properties.Resources.Another_user_has_deleted_this_downstream_all_associated_device_windows_will_now_close, objectModified.CommonName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
									Messenger.Default.Send(new RefreshRequired { FolderKey = message.Data.InFolderKey, ForType = GlobalContext.GetTypeForRefresh(objectModified.Type), GenericTypeName = objectModified.GenericTypeName, ItemKey = objectModified.Key, CommonName = objectModified.CommonName, Action = "Delete" });
								}
								else
								{
									// Any other change, including additions and edits or deletions
									// with no open dependent panel, is broadcast as a plain
									// refresh so lists for that type and folder reload.
									Messenger.Default.Send(new RefreshRequired { FolderKey = message.Data.InFolderKey, ForType = GlobalContext.GetTypeForRefresh(objectModified.Type), GenericTypeName = objectModified.GenericTypeName, ItemKey = objectModified.Key, CommonName = objectModified.CommonName });
								}
								// Object-modified events stop here and never reach the event-type
								// checks below.
								return;
							}
						}
						// Each remaining event type maps to a refresh of one object type within
						// the event's folder. Unmatched event types are ignored.
						if (message.Data.EventTypeKey == GlobalContext.VisitorStatusChanged?.Key)
						{
							Messenger.Default.Send(new RefreshRequired { FolderKey = message.Data.InFolderKey, ForType = typeof(VisitInfo) });
						}
						else if (message.Data.EventTypeKey == GlobalContext.EnabledTFAEventType?.Key || message.Data.EventTypeKey == GlobalContext.RemovedTFAEventType?.Key)
						{
							// Enabling or removing two-factor authentication refreshes user lists.
							Messenger.Default.Send(new RefreshRequired { FolderKey = message.Data.InFolderKey, ForType = typeof(UserInfo) });
						}
						else if (message.Data.EventTypeKey == GlobalContext.AddedAlarmAckEventType?.Key)
						{
							// The alarm-acknowledgement payload is decoded into an ExpandoObject,
							// which can be read as key/value pairs.
							var model = ObjectPersistence.BsonBase64To<ExpandoObject>(message.Data.EventDataBsonBase64);
							// Reads EventKey only when it is present and holds a string; Single is
							// safe here because the Any check just confirmed exactly that key
							// exists, and expando keys are unique.
							var eventKey = model.Any(x => x.Key == "EventKey" && x.Value is string) ? (string)model.Single(x => x.Key == "EventKey").Value : null;
							// Without an event key there is no item to refresh, so the message is
							// dropped.
							if (eventKey != null)
							{
								Messenger.Default.Send(new RefreshRequired { FolderKey = message.Data.InFolderKey, ForType = typeof(EventMessageData), ItemKey = eventKey });
							}
						}
						else if (message.Data.EventTypeKey == GlobalContext.FolderObliterated?.Key)
						{
							// A removed folder triggers a folder refresh, which also reaches this
							// class's own RefreshRequired handler and reloads the folder tree.
							Messenger.Default.Send(new RefreshRequired { FolderKey = message.Data.InFolderKey, ForType = typeof(FolderInfo) });
						}
					}
					catch (Exception ex)
					{
						// The class and member names passed along label where the failure
						// happened.
						GlobalContext.HandleException(ex, "MainViewModel", "EventMessageReceived");
					}
				}));
			});

			// Handles refresh requests from anywhere, including the ones this class sends itself.
			// The checks are independent if-statements, so one message can trigger several
			// branches. Every message ends by recomputing the toolbar flags.
			Messenger.Default.Register<RefreshRequired>(this, async x =>
			{
				// For these actions the folder explorer is rebuilt by removing it and opening it
				// again, so a new instance picks up the navigation and license state. If the
				// explorer is not open, nothing happens.
				if (x.Action == "AlwaysShowNavigation" || x.Action == "LoadLicenses")
				{
					// The explorer's key has no folder part, so at most one explorer is expected;
					// SingleOrDefault throws if there are two.
					var existing = viewmodels.OfType<FolderExplorerViewModel>().SingleOrDefault();
					if (existing != null)
					{
						viewmodels.Remove(existing);
						FolderExplorer();
					}
				}

				// A license change reloads licenses, then posts a LoadLicenses action, which
				// re-enters this handler and rebuilds the folder explorer, and then recomputes the
				// license-gated flags.
				if (x.ForType == typeof(LicenseInfo))
				{
					await GlobalContext.LoadLicenses();
					// Sent after LoadLicenses has completed, so the rebuilt explorer sees the new
					// licenses.
					Messenger.Default.Send(new RefreshRequired { Action = "LoadLicenses" });
					RefreshLicenseFeatures();
				}

				// An EnableDisable action takes the same path as a license change but without
				// reloading licenses first.
				if (x.Action == "EnableDisable")
				{
					Messenger.Default.Send(new RefreshRequired { Action = "LoadLicenses" });
					RefreshLicenseFeatures();
				}

				// Instance or folder changes reload the folder list and re-evaluate holiday mode,
				// because an instance's Holiday2OptIn may have changed.
				if (x.ForType == typeof(InstanceInfo) || x.ForType == typeof(FolderInfo))
				{
					await GlobalContext.LoadFolders();
					await AreHolidaysAccessible();
					RaisePropertyChanged(() => HolidayImage);
				}

				// The tag list lives in GlobalContext; only the notification is needed for
				// bindings to re-read it.
				if (x.Action == "AvailableTags")
				{
					RaisePropertyChanged(() => AvailableTags);
				}

				// Group changes can alter permissions, so everything computed from operation
				// rights or read permissions is raised again.
				if (x.ForType == typeof(GroupInfo))
				{
					RaisePropertyChanged(() => OperationRights);
					RaisePropertyChanged(() => HasOrigoAdmin);
					RaisePropertyChanged(() => ShowZenitel);
					RaisePropertyChanged(() => HasSamlAdmin);
					RaisePropertyChanged(() => ShowSettings);
					RaisePropertyChanged(() => ShowVideoManagement);
					RaisePropertyChanged(() => FilterTypes);
				}
				// Runs for every refresh message, so Print, Export and Notes follow permission and
				// license changes even when focus does not move.
				OnActiveDockItemChanged();
			});
		}



		/// <summary>
		/// Read-only live view over the panel collection. Bindings see every addition and removal,
		/// but only this class can change the list.
		/// </summary>
		public virtual ReadOnlyObservableCollection<PanelViewModel> Workspaces
		{
			get
			{
				if (readonlyWorkspaces == null)
					readonlyWorkspaces = new ReadOnlyObservableCollection<PanelViewModel>(viewmodels);

				return readonlyWorkspaces;
			}
		}

		public virtual string Caption { get; set; }

		/// <summary>
		/// Path of the 32-pixel icon for the holidays menu entry. Outside an instance, or when the
		/// instance has not opted into the newer holiday mode, it is the stock picture from the
		/// image library's AbsolutePath; with Holiday2OptIn set it is an icon packed in the
		/// application assembly.
		/// </summary>
		public string HolidayImage
		{
			get
			{
				// A folder that is not itself an instance always gets the stock icon, even if its
				// parent instance has opted in.
				if (GlobalContext.CurrentFolder is InstanceInfo instance)
				{
					return (instance.Holiday2OptIn == false) ? DXImageHelper.GetImageUri("/Images/Toolbox Items/PictureBox_32x32.png").AbsolutePath
						: "pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/Holidays2_32x32.png";
				}
				return DXImageHelper.GetImageUri("/Images/Toolbox Items/PictureBox_32x32.png").AbsolutePath;
			}
		}

		/// <summary>
		/// Window caption from the current folder; for a folder named "North" it reads "North - "
		/// followed by the product name. It is empty before any folder is chosen.
		/// </summary>
		public string Title
		{
			get
			{
				if (GlobalContext.CurrentFolder == null)
					return string.Empty;

				return string.Format("{0} - Lanmerel", GlobalContext.CurrentFolder.CommonName);
			}
		}

		public virtual bool RestartRequired { get; set; }

		/// <summary>
		/// The video menu needs at least one loaded plugin and read access to cameras or to generic
		/// objects. Any() here assumes VideoPlayerPlugins is not null.
		/// </summary>
		public bool ShowVideoManagement
		{
			get
			{
				return GlobalContext.VideoPlayerPlugins.Any() && (GlobalContext.HasReadPermission("Camera") || GlobalContext.HasReadPermission("Generic"));
			}
		}

		/// <summary>
		/// The admin entry is limited to instances that are not shared, and needs the custom
		/// "OrigoAdmin" permission on the Instance type.
		/// </summary>
		public bool HasOrigoAdmin
		{
			get
			{
				return GlobalContext.CurrentFolder is InstanceInfo && !(GlobalContext.CurrentFolder as InstanceInfo).IsSharedInstance() && GlobalContext.HasCustomPermission("OrigoAdmin", "Instance");
			}
		}

		public bool HasSamlAdmin
		{
			get
			{
				// Maps the feature keys of the folder's license to feature entries.
				var features = GlobalContext.GetLicenseLockedFeatures(GlobalContext.CurrentFolder);
				// Only the presence of either single sign-on feature key counts; the values taken
				// by out are not used. It also requires the "SamlAdmin" permission and an MQTT
				// connection.
				return GlobalContext.HasCustomPermission("SamlAdmin", "Instance") && IsMQTT && (features.TryGetValue("SSOP", out var omnia) || features.TryGetValue("SSOHI", out var spectrum));
			}
		}

		/// <summary>
		/// True only when the feature key is present and its CurrentValue is above zero, so a
		/// licensed count of 0 hides the entry. The dictionary is read twice, once to test and once
		/// to read the value.
		/// </summary>
		public bool ShowZenitel
		{
			get { return GlobalContext.HasReadPermission("Generic") && GlobalContext.GetLicenseLockedFeatures(GlobalContext.CurrentFolder).TryGetValue("FN-STENTO", out var prod) && GlobalContext.GetLicenseLockedFeatures(GlobalContext.CurrentFolder)["FN-STENTO"].CurrentValue > 0; }
		}

		public virtual bool EnableVideoManagement { get; set; }

		public virtual bool EnableMobileCredentials { get; set; }

		public virtual bool EnableSamlConfigurations { get; set; }

		/// <summary>
		/// The settings entry appears either for a non-shared instance where the user has a granted
		/// right on the "InstanceSettings" system, or whenever SMTP settings are shown.
		/// </summary>
		public bool ShowSettings
		{
			get
			{
				// Granted is nullable; a missing grant counts as false.
				if (GlobalContext.CurrentFolder is InstanceInfo && !(GlobalContext.CurrentFolder as InstanceInfo).IsSharedInstance() && OperationRights.Any(y => y.Granted.GetValueOrDefault() && y.Request.System == "InstanceSettings"))
				{
					return true;
				}
				// Without instance-settings rights the entry still shows on premise at the root
				// folder, where the SMTP settings live.
				return ShowSmtpSettings;
			}
		}

		/// <summary>
		/// True when a license object exists for the current folder; the license's contents are not
		/// checked.
		/// </summary>
		public bool IsInstanceLicensed
		{
			get
			{
				return GlobalContext.GetLicense(GlobalContext.CurrentFolder) != null;
			}
		}

		/// <summary>
		/// SMTP settings belong to on-premise installs only, and only at the top folder, meaning a
		/// folder with no parent (InFolderKey is null).
		/// </summary>
		public bool ShowSmtpSettings
		{
			get
			{
				return GlobalContext.IsOnPremise && GlobalContext.CurrentFolder != null && GlobalContext.CurrentFolder.InFolderKey == null;
			}
		}

		public bool IsOnPremise
		{
			get
			{
				return GlobalContext.IsOnPremise;
			}
		}

		/// <summary>
		/// Constant flags exposed for view bindings that toggle menu items.
		/// </summary>
		public virtual bool IsKeep { get => true; }

		public virtual bool EnableVisitorManagement { get; set; }

		public virtual bool EnableKoneDestinationDispatch { get; set; }

		public virtual bool EnableCustomForms { get; set; }

		public virtual bool EnableLdap { get; set; }

		public virtual bool EnableIntrusionPanels { get; set; }

		public bool HasCustomResistanceConfig { get => true; }

		/// <summary>
		/// Set only by AreHolidaysAccessible, which raises the notification itself, because this
		/// auto-property does not.
		/// </summary>
		public bool HolidaysAccessible { get; set; }

		/// <summary>
		/// Holidays are accessible in an instance folder. In a sub-folder they are accessible only
		/// when the owning instance has not opted into the newer holiday mode.
		/// </summary>
		public async Task AreHolidaysAccessible()
		{
			// Short-circuit: the owning instance is fetched only when the current folder is not an
			// instance itself.
			var enable = GlobalContext.CurrentFolder is InstanceInfo || !(await GlobalContext.GetInstanceForFolder(GlobalContext.CurrentFolder)).Holiday2OptIn;
			HolidaysAccessible = enable;
			RaisePropertyChanged(() => HolidaysAccessible);
		}

		public virtual FilterTypeModel FilterType { get; set; }

		public virtual List<object> Tags { get; set; }

		/// <summary>
		/// Returns GlobalContext's collection directly, so changes made inside that collection
		/// reach the view without a notification here. Replacing the whole collection needs the
		/// "AvailableTags" refresh action.
		/// </summary>
		public virtual ObservableCollection<string> AvailableTags { get => GlobalContext.AvailableTags; }

		public bool HasKone { get => GlobalContext.HasKone(GlobalContext.CurrentFolder); }

		/// <summary>
		/// Shared rights collection that is reloaded when the folder changes; ShowSettings searches
		/// it for instance-settings grants.
		/// </summary>
		public ObservableCollection<VerifytRightsResponse> OperationRights { get => GlobalContext.OperationRights; }

		/// <summary>
		/// Search filter choices, built when the view model is constructed, before any constructor
		/// code runs. IsVisible is evaluated from the read permissions held at that moment; entries
		/// without read permission are dropped and the rest are sorted by their localized label.
		/// Login and folder changes only swap the holiday entry, so other entries are not
		/// re-filtered after a later permission change.
		/// </summary>
		public ComboBoxEditItem[] FilterTypes { get; set; } = new ComboBoxEditItem[]
		{
			new ComboBoxEditItem{ Content = Properties.Resources.Access_Level, Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/Chart2_16x16.png"), Tag = new FilterTypeModel { Type = "type:AccessLevel" }, IsVisible = GlobalContext.HasReadPermission("AccessLevel") },
			new ComboBoxEditItem{ Content =Properties.Resources.Alarm_Definition, Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/Report2_16x16.png"), Tag = new FilterTypeModel { Type = "type:AlarmDefinition" }, IsVisible = GlobalContext.HasReadPermission("AlarmDefinition") },
			new ComboBoxEditItem{ Content =Properties.Resources.Application, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/applications.png")), Tag = new FilterTypeModel { Type = "type:App" } },
			new ComboBoxEditItem{ Content =Properties.Resources.Area, Image = DXImageHelper.GetImageSource("/Images/Scheduling/SnapToCells_16x16.png"), Tag = new FilterTypeModel { Type = "type:LocalArea" }, IsVisible = GlobalContext.HasReadPermission("LocalArea") },
			new ComboBoxEditItem{ Content =Properties.Resources.Area_Assignment, Image = DXImageHelper.GetImageSource("/Images/Spreadsheet/AllowUsersToEditRanges_16x16.png"), Tag = new FilterTypeModel { Type = "type:AreaAssignment" }, IsVisible = GlobalContext.HasReadPermission("AreaAssignment") },
			new ComboBoxEditItem{ Content =Properties.Resources.Badge_Type, Image = DXImageHelper.GetImageSource("/Images/Mail/EditContact_16x16.png"), Tag = new FilterTypeModel { Type = "type:BadgeType" }, IsVisible = GlobalContext.HasReadPermission("BadgeType") },
			new ComboBoxEditItem{ Content =Properties.Resources.Bosch_Area, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/zone.png")), Tag = new FilterTypeModel { Type = "type:BoschArea" }, IsVisible = GlobalContext.HasReadPermission("BoschArea") },           
			new ComboBoxEditItem{ Content =Properties.Resources.Bosch_Output, Image = DXImageHelper.GetImageSource("/Images/Programming/Technology_16x16.png"), Tag = new FilterTypeModel { Type = "type:BoschOutput" }, IsVisible = GlobalContext.HasReadPermission("BoschOutput") },
			new ComboBoxEditItem{ Content =Properties.Resources.Bosch_Panel, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/panel.png")), Tag = new FilterTypeModel { Type = "type:BoschPanel" }, IsVisible = GlobalContext.HasReadPermission("BoschPanel") },
			new ComboBoxEditItem{ Content =Properties.Resources.Bosch_Point, Image = DXImageHelper.GetImageSource("/Images/Maps/GeoPoint_16x16.png"), Tag = new FilterTypeModel { Type = "type:BoschPoint" }, IsVisible = GlobalContext.HasReadPermission("BoschPoint") },
			new ComboBoxEditItem{ Content =Properties.Resources.Bosch_Service, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/bosch_service.png")), Tag = new FilterTypeModel { Type = "type:BoschService" }, IsVisible = GlobalContext.HasReadPermission("BoschService") },
			new ComboBoxEditItem{ Content = Properties.Resources.Camera, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png")), Tag = new FilterTypeModel { Type = "type:Camera" }, IsVisible = GlobalContext.HasReadPermission("Camera") },
			new ComboBoxEditItem{ Content = Properties.Resources.Card_Format, Image = DXImageHelper.GetImageSource("/Images/Analysis/LineStyle_16x16.png"), Tag = new FilterTypeModel { Type = "type:CardFormat" }, IsVisible = GlobalContext.HasReadPermission("CardFormat") },
			new ComboBoxEditItem{ Content =Properties.Resources.Configuration_Template, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/blueprint.png")), Tag = new FilterTypeModel { Type = "type:Generic", GenericType = "ConfigurationTemplate" }, IsVisible = GlobalContext.HasReadPermission("Generic") },
			new ComboBoxEditItem{ Content =Properties.Resources.Controller, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png")), Tag = new FilterTypeModel { Type = "type:Controller" }, IsVisible = GlobalContext.HasReadPermission("Controller") },
			new ComboBoxEditItem{ Content = Properties.Resources.Custom_Form, Image = DXImageHelper.GetImageSource("Images/Data/RenameDataSource_16x16.png"), Tag = new FilterTypeModel { Type = "type:Generic", GenericType = "CustomForm" }, IsVisible = GlobalContext.HasReadPermission("Generic") },
			new ComboBoxEditItem{ Content =Properties.Resources.Downstream, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/downstream.png")), Tag = new FilterTypeModel { Type = "type:Downstream" }, IsVisible = GlobalContext.HasReadPermission("Downstream") },
			new ComboBoxEditItem{ Content = Properties.Resources.Elevator_Access_Level, Image = DXImageHelper.GetImageSource("/Images/Mode/TouchMode_16x16.png"), Tag = new FilterTypeModel { Type = "type:ElevatorAccessLevel" }, IsVisible = GlobalContext.HasReadPermission("ElevatorAccessLevel") },
			new ComboBoxEditItem{ Content = Properties.Resources.Exchange, Image = DXImageHelper.GetImageSource("/Images/Communication/Radio_16x16.png"), Tag = new FilterTypeModel { Type = "type:Generic", GenericType = "ZenitelNodeInfo" }, IsVisible = GlobalContext.HasReadPermission("Generic") },
			new ComboBoxEditItem{ Content =Properties.Resources.Execute_Procedure, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/script_gear.png")), Tag = new FilterTypeModel { Type = "type:ExecuteProcedureAction" }, IsVisible = GlobalContext.HasReadPermission("ExecuteProcedureAction") },
			new ComboBoxEditItem{ Content = Properties.Resources.Floorplan, Image = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png"), Tag = new FilterTypeModel { Type = "type:Floorplan" }, IsVisible = GlobalContext.HasReadPermission("Floorplan") },
			new ComboBoxEditItem{ Content = Properties.Resources.Folder, Image = DXImageHelper.GetImageSource("/Images/Actions/Open_16x16.png"), Tag = new FilterTypeModel { Type = "type:Folder" }, IsVisible = GlobalContext.HasReadPermission("Folder") },
			new ComboBoxEditItem{ Content =Properties.Resources.Gateway, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/router.png")), Tag = new FilterTypeModel { Type = "type:EngageIpGateway" }, IsVisible = GlobalContext.HasReadPermission("EngageIpGateway") },
			new ComboBoxEditItem{ Content = Properties.Resources.Group, Image = DXImageHelper.GetImageSource("/Images/People/UserGroup_16x16.png"), Tag = new FilterTypeModel { Type = "type:Group" }, IsVisible = GlobalContext.HasReadPermission("Group") },
			new ComboBoxEditItem{ Content =Properties.Resources.Input, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/input.png")), Tag = new FilterTypeModel { Type = "type:DorveviaInput" }, IsVisible = GlobalContext.HasReadPermission("DorveviaInput") },
			new ComboBoxEditItem{ Content = Properties.Resources.Instance, Image = DXImageHelper.GetImageSource("/Images/Data/Database_16x16.png"), Tag = new FilterTypeModel { Type = "type:Instance" }, IsVisible = GlobalContext.HasReadPermission("Instance") },
			new ComboBoxEditItem{ Content =Properties.Resources.LDAP_Agent, Image = DXImageHelper.GetImageSource("/Images/Actions/OpenHyperlink_16x16.png"), Tag = new FilterTypeModel { Type = "type:LdapAgent" }, IsVisible = GlobalContext.HasReadPermission("LdapAgent") },
			new ComboBoxEditItem{ Content =Properties.Resources.License, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/key.png")), Tag = new FilterTypeModel { Type = "type:License" }, IsVisible = GlobalContext.HasReadPermission("License") },
			new ComboBoxEditItem{ Content =Properties.Resources.Message_Template, Image = DXImageHelper.GetImageSource("/Images/Mail/EmailTemplate_16x16.png"), Tag = new FilterTypeModel { Type = "type:MessageTemplate" }, IsVisible = GlobalContext.HasReadPermission("MessageTemplate") },
			new ComboBoxEditItem{ Content =Properties.Resources.Notification_Action, Image = DXImageHelper.GetImageSource("/Images/Mail/Send_16x16.png"), Tag = new FilterTypeModel { Type = "type:NotificationAction" }, IsVisible = GlobalContext.HasReadPermission("NotificationAction") },
			new ComboBoxEditItem{ Content =Properties.Resources.Output, Image = DXImageHelper.GetImageSource("/Images/Support/Suggestion_16x16.png"), Tag = new FilterTypeModel { Type = "type:DorveviaOutput" }, IsVisible = GlobalContext.HasReadPermission("DorveviaOutput") },
			new ComboBoxEditItem{ Content = Properties.Resources.Person, Image = DXImageHelper.GetImageSource("/Images/People/Employee_16x16.png"), Tag = new FilterTypeModel { Type = "type:Person" }, IsVisible = GlobalContext.HasReadPermission("Person") },
			new ComboBoxEditItem{ Content = Properties.Resources.Procedure, Image = DXImageHelper.GetImageSource("/Images/Programming/Scripts_16x16.png"), Tag = new FilterTypeModel { Type = "type:HgProcedure" }, IsVisible = GlobalContext.HasReadPermission("HgProcedure") },
			new ComboBoxEditItem{ Content =Properties.Resources.Reader, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png")), Tag = new FilterTypeModel { Type = "type:Reader" }, IsVisible = GlobalContext.HasReadPermission("DorveviaReader") || GlobalContext.HasReadPermission("EngageReader") },
			new ComboBoxEditItem{ Content = Properties.Resources.Schedule, Image = DXImageHelper.GetImageSource("/Images/Scheduling/Calendar_16x16.png"), Tag = new FilterTypeModel { Type = "type:Schedule" }, IsVisible = GlobalContext.HasReadPermission("Schedule") },
			new ComboBoxEditItem{ Content =Properties.Resources.Service_Container, Image = DXImageHelper.GetImageSource("/Images/Support/Version_16x16.png"), Tag = new FilterTypeModel { Type = "type:ServiceContainer" }, IsVisible = GlobalContext.HasReadPermission("ServiceContainer") },
			new ComboBoxEditItem{ Content =Properties.Resources.Sound_Effect, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/sound.png")), Tag = new FilterTypeModel { Type = "type:Generic", GenericType = "SoundEffect" }, IsVisible = GlobalContext.HasReadPermission("Generic") },
			new ComboBoxEditItem{ Content = Properties.Resources.Station, Image = DXImageHelper.GetImageSource("/Images/Business Objects/BOContact_16x16.png"), Tag = new FilterTypeModel { Type = "type:Generic", GenericType = "ZenitelStationInfo" }, IsVisible = GlobalContext.HasReadPermission("Generic") },
			new ComboBoxEditItem{ Content =Properties.Resources.Trigger, Image = DXImageHelper.GetImageSource("/Images/Programming/Scripts_16x16.png"), Tag = new FilterTypeModel { Type = "type:HgTrigger" }, IsVisible = GlobalContext.HasReadPermission("HgTrigger") },
			new ComboBoxEditItem{ Content = Properties.Resources.User, Image = DXImageHelper.GetImageSource("/Images/People/Customer_16x16.png"), Tag = new FilterTypeModel { Type = "type:User" }, IsVisible = GlobalContext.HasReadPermission("User") },            
			new ComboBoxEditItem{ Content = Properties.Resources.View, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/view.png")), Tag = new FilterTypeModel { Type = "type:Generic", GenericType = "View" }, IsVisible = GlobalContext.HasReadPermission("Generic") },
			new ComboBoxEditItem{ Content = Properties.Resources.Visit, Image = DXImageHelper.GetImageSource("/Images/Scheduling/GroupByDate_16x16.png"), Tag = new FilterTypeModel { Type = "type:Visit" }, IsVisible = GlobalContext.HasReadPermission("Visit") },
			new ComboBoxEditItem{ Content =Properties.Resources.Web_Hook, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/link.png")), Tag = new FilterTypeModel { Type = "type:WebHook" }, IsVisible = GlobalContext.HasReadPermission("WebHook") },
			new ComboBoxEditItem{ Content =Properties.Resources.EOL_Table, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/resistor_16.png")), Tag = new FilterTypeModel { Type = "type:InputScanner" }, IsVisible = GlobalContext.HasReadPermission("InputScanner") },
			new ComboBoxEditItem{ Content =Properties.Resources.Visitor, Image = DXImageHelper.GetImageSource("/Images/Business Objects/BOCustomer_16x16.png"), Tag = new FilterTypeModel { Type = "type:Attendee" }, IsVisible = GlobalContext.HasReadPermission("Attendee") },
			new ComboBoxEditItem{ Content =Properties.Resources.Engage_Site, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/server.png")), Tag = new FilterTypeModel { Type = "type:EngageSite" }, IsVisible = GlobalContext.HasReadPermission("EngageSite") },
			new ComboBoxEditItem{ Content = Properties.Resources.Holiday, Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"), Tag = new FilterTypeModel { Type = "type:Holiday" }, IsVisible = GlobalContext.HasReadPermission("Holiday") },
			new ComboBoxEditItem{ Content =Properties.Resources.Aws_Kinesis_Alarm_Action_Full, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awskinesis.png")), Tag = new FilterTypeModel { Type = "type:AwsKinesisAlarmAction" }, IsVisible = GlobalContext.HasReadPermission("AwsKinesisAlarmAction") },
			new ComboBoxEditItem{ Content =Properties.Resources.Aws_Sns_Alarm_Action_Full, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssns.png")), Tag = new FilterTypeModel { Type = "type:AwsSnsAlarmAction" }, IsVisible = GlobalContext.HasReadPermission("AwsSnsAlarmAction") },
			new ComboBoxEditItem{ Content =Properties.Resources.Aws_Sqs_Alarm_Action_Full, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssqs.png")), Tag = new FilterTypeModel { Type = "type:AwsSqsAlarmAction" }, IsVisible = GlobalContext.HasReadPermission("AwsSqsAlarmAction") },
			new ComboBoxEditItem{ Content =Properties.Resources.Aws_Kinesis_Event_Destination_Full, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awskinesis.png")), Tag = new FilterTypeModel { Type = "type:AwsKinesisEventDestination" }, IsVisible = GlobalContext.HasReadPermission("AwsKinesisAlarmAction") },
			new ComboBoxEditItem{ Content =Properties.Resources.Aws_Sns_Event_Destination_Full, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssns.png")), Tag = new FilterTypeModel { Type = "type:AwsSnsEventDestination" }, IsVisible = GlobalContext.HasReadPermission("AwsSnsEventDestination") },
			new ComboBoxEditItem{ Content =Properties.Resources.Aws_Sqs_Event_Destination_Full, Image = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/awssqs.png")), Tag = new FilterTypeModel { Type = "type:AwsSqsEventDestination" }, IsVisible = GlobalContext.HasReadPermission("AwsSqsEventDestination") },
			new ComboBoxEditItem{ Content =Properties.Resources.Floor, Image = DXImageHelper.GetImageSource("/Images/Snap/RowIndex_16x16.png"), Tag = new FilterTypeModel { Type = "type:Floor" }, IsVisible = GlobalContext.HasReadPermission("Floor") },
		}.Where(x => x.IsVisible).OrderBy(x => x.Content).ToArray();

		#region Methods

		/// <summary>
		/// Raises a change only when the value actually changes. LoggedIn sets it true and Logout
		/// sets it false.
		/// </summary>
		public bool EnableWindow
		{
			get
			{
				return this.enableWindow;
			}
			set
			{
				if(this.enableWindow == value)
				{
					return;
				}
				this.enableWindow = value;
				RaisePropertyChanged(() => EnableWindow);
			}
		}

		/// <summary>
		/// Turns the current folder's license feature keys into menu flags. Most flags depend only
		/// on whether a key is present, not on its value. Call it after CurrentFolder or the
		/// licenses change; the folder-change, license and login paths all do.
		/// </summary>
		private void RefreshLicenseFeatures()
		{
			// Feature map for the current folder's license, keyed by feature code.
			var features = GlobalContext.GetLicenseLockedFeatures(GlobalContext.CurrentFolder);

			EnableVideoManagement = features.TryGetValue("HostedCamera", out var hostedCamera);
			EnableMobileCredentials = features.TryGetValue("ORIGO", out var origo);
			// Single sign-on configuration is offered only at the root instance, and only when
			// either single sign-on feature key is licensed.
			EnableSamlConfigurations = (features.TryGetValue("SSOP", out var omnia) || features.TryGetValue("SSOHI", out var spectrum)) &&
				GlobalContext.CurrentFolder is InstanceInfo currentInstance && currentInstance == GlobalContext.RootInstance;
			EnableVisitorManagement = features.TryGetValue("VisitorManagement", out var visMan);
			// This flag also needs read permission on KoneCabinAccess.
			EnableKoneDestinationDispatch = features.TryGetValue("FN-DEST-KONERS", out var konDest) && GlobalContext.HasReadPermission("KoneCabinAccess");
			EnableCustomForms = features.TryGetValue("CustomForms", out var customForms);
			EnableLdap = features.TryGetValue("LDAPIntegration", out var ldap);
			EnableIntrusionPanels = features.TryGetValue("HostedBoschPanel", out var boschPanel);
			// The FOMA flag is stored back into GlobalContext for the current folder instead of on
			// this view model, so other code can query it.
			GlobalContext.UpdateFeature("FOMA", features.TryGetValue("FOMA", out var foma), GlobalContext.CurrentFolder);
		}

		/// <summary>
		/// Opens or activates a panel. For a keyed request, an open panel with the request key, or
		/// with the key of the view model the factory builds, is activated instead of adding a
		/// second copy. A request with no key always adds a new panel. Example: opening the people
		/// list twice in folder "f1" uses key "PeopleListViewModelf1" both times, so the second
		/// call only brings the first panel forward.
		/// </summary>
		async Task ShowDocument(ShowDocumentRequest model)
		{
			PanelViewModel vmFromFactory = null;

			// Requests with a null or empty key are never matched, which lets several "new item"
			// editors be open at once.
			if (!string.IsNullOrEmpty(model.Key))
			{
				var vmExisting = viewmodels.SingleOrDefault(x => x.Key == model.Key);

				// The factory runs even when a match is already known, because the built view
				// model's own key may differ from the request key, for example a document keyed by
				// its item.
				vmFromFactory = await model.ViewModelFactory();
				// Falls back to the built view model's key only when the request key found
				// nothing.
				if (viewmodels.SingleOrDefault(x => x.Key == vmFromFactory.Key) != null && vmExisting == null)
				{
					vmExisting = viewmodels.SingleOrDefault(x => x.Key == vmFromFactory.Key);
				}
				if (vmExisting != null)
				{
					if (vmFromFactory != null)
					{
						// The duplicate just built is closed so it does not keep resources or
						// subscriptions.
						vmFromFactory.Close();
						vmFromFactory = null;
					}

					// Activation is set on the UI thread, and the call awaits it.
					await DispatcherService.BeginInvoke(new Action(() => vmExisting.IsActive = true));
					// Chooses the host to restore from the panel's TargetName: the left host, the
					// right host, or the document host for any other name.
					var tabbedGroup = vmExisting.TargetName == nameof(GlobalContext.MainView.PanelLeftHost) ? GlobalContext.MainView.PanelLeftHost : vmExisting.TargetName == nameof(GlobalContext.MainView.PanelRightHost) ? GlobalContext.MainView.PanelRightHost : GlobalContext.MainView.DocumentHost;
					// Restores the host in case it was minimized, so the activated panel becomes
					// visible.
					GlobalContext.MainView.DockLayoutManager.MDIController.Restore(tabbedGroup);
					return;
				}
			}

			// A request with no factory and no matching panel does nothing.
			if (model.ViewModelFactory != null)
			{
				// Reuses the view model built in the keyed branch, so the factory is not called
				// twice.
				vmFromFactory = vmFromFactory ?? await model.ViewModelFactory();
				vmFromFactory.IsActive = true;

				// The collection is changed on the UI thread because the docking view is bound to
				// it.
				await DispatcherService.BeginInvoke(new Action(() => viewmodels.Add(vmFromFactory)));
			}
		}

		/// <summary>
		/// Post-login setup, run when the LoggedIn message arrives. It applies the saved UI
		/// language, enables the window, prepares holiday and filter state, raises every
		/// permission-dependent property, opens the startup windows, and then applies a pending
		/// update in the background.
		/// </summary>
		async Task LoggedIn()
		{
			// The culture change runs on the UI thread, and the call waits for it, so the text
			// shown next uses the saved language.
			await DispatcherService.BeginInvoke(new Action(() =>
			{
				TranslationSource.Instance.CurrentCulture = new CultureInfo(Lanmerel.Keep.Windows.UserSettings.Default.Language);                
			}));

			// The window is enabled before the slower server calls below, so the UI responds while
			// they run.
			EnableWindow = true;
			await AreHolidaysAccessible();
			var instance = await GlobalContext.GetInstanceForFolder(GlobalContext.CurrentFolder);
			// Same holiday-entry swap as the folder-change handler, applied to the folder chosen
			// at login.
			FilterTypes = !instance.Holiday2OptIn ?
						FilterTypes.ReplaceItem(x => x.Content.Equals(Properties.Resources.HolidayDay),
							new ComboBoxEditItem { Content = Properties.Resources.Holiday, Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"), Tag = new FilterTypeModel { Type = "type:Holiday" }, IsVisible = GlobalContext.HasReadPermission("Holiday") }).ToArray()
				:
						FilterTypes.ReplaceItem(x => x.Content.Equals(Properties.Resources.Holiday),
							new ComboBoxEditItem { Content = Properties.Resources.HolidayDay, Image = DXImageHelper.GetImageSource("/Images/Toolbox Items/PictureBox_16x16.png"), Tag = new FilterTypeModel { Type = "type:HolidayDay" }, IsVisible = GlobalContext.HasReadPermission("HolidayDay") }).ToArray();

			RaisePropertyChanged(() => ShowSettings);
			RaisePropertyChanged(() => ShowVideoManagement);
			RaisePropertyChanged(() => ShowZenitel);
			RaisePropertyChanged(() => FilterTypes);
			RaisePropertyChanged(() => Title);
			RaisePropertyChanged(() => IsInstanceLicensed);
			RaisePropertyChanged(() => ShowSmtpSettings);
			RaisePropertyChanged(() => OperationRights);
			RaisePropertyChanged(() => HasOrigoAdmin);
			RaisePropertyChanged(() => IsMQTT);
			RaisePropertyChanged(() => AllowSchduledReporting);
			RaisePropertyChanged(() => HasSamlAdmin);
			RaisePropertyChanged(() => HolidayImage);
			// License flags are computed after the notifications above and before the startup
			// windows open.
			RefreshLicenseFeatures();

			// The user's saved startup document and panel are opened once everything they might
			// need is loaded.
			await GlobalContext.LoadStartupWindows(GlobalContext.UserSettings.StartupDocumentWindow, GlobalContext.UserSettings.StartupPanelWindow);
			// The updater runs only when GlobalContext reports an available update.
			if (GlobalContext.HasUpdate)
			{
				try
				{
					// The update manager is disposed right after use; it downloads and installs
					// but does not restart.
					using (var mgr = new Squirrel.UpdateManager(@"https://download.lanmerelhosting.com/keepwin"))
					{
						await mgr.UpdateApp();
					}

					// Set only when UpdateApp finished without an exception, so the view can offer
					// Restart. Any exception from the update skips this line and login finishes
					// normally.
					RestartRequired = true;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Restarts through the update framework so the newly installed version starts.
		/// </summary>
		public void Restart()
		{
			Squirrel.UpdateManager.RestartApp();
		}

		/// <summary>
		/// Ends the session: it disables the window, closes every panel and every secondary window
		/// tied to a view model, stops token renewal and the event connection, and then shows the
		/// login dialog. A new login arrives again through the LoggedIn message.
		/// </summary>
		public async Task Logout()
		{
            // Disabled first, so the user cannot start commands while closing runs.
            EnableWindow = false;
			// Iterates a copy because closing a panel can change the collection during the loop.
			foreach(var workspace in viewmodels.ToList())
			{
				workspace.Close();
			}
			// Clears whatever is left after Close.
			viewmodels.Clear();

			// Closes only windows whose DataContext is a ViewModelBase or the appointment form
			// view model; the main window is always kept.
			foreach (var window in Application.Current.Windows.OfType<Window>().Where(x => !(x is MainView) && (x.DataContext is ViewModelBase || x.DataContext is CustomAppointmentFormViewModel)))
			{
				window.Close();
			}

			// Token renewal and event delivery stop before the login dialog opens, so no events
			// from the old session arrive.
			GlobalContext.StopTokenLoop();
			GlobalContext.DisconnectFromEventPublisher();
			await LoginViewModel.ShowDialog();
		}

		/// <summary>
		/// Opens the release notes from the server's system info, using the first entry named
		/// "Windows". If none is found, or its URL is blank, a fixed help page opens. As an async
		/// void method its errors are not returned to the caller.
		/// </summary>
		public async void ReleaseNotes()
		{
			var url = (await GlobalContext.Client.GetSysInfo()).ReleaseNotes?.FirstOrDefault(x => x.Name == "Windows")?.Url;
			Process.Start(string.IsNullOrWhiteSpace(url) ? @"https://helpdesk.vendor-support.example/kb/section/153/" : url);
		}

		/// <summary>
		/// Manual update check from the menu. If releases are pending, it shows the loading
		/// indicator, installs them, tells the user, and restarts. Otherwise it reports the running
		/// file version. Any failure is logged through HandleException.
		/// </summary>
		public async void CheckForUpdate()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(@"https://download.lanmerelhosting.com/keepwin"))
					return;

				using (var mgr = new Squirrel.UpdateManager(@"https://download.lanmerelhosting.com/keepwin"))
				{
					var updates = await mgr.CheckForUpdate();
					// ReleasesToApply lists the versions between the installed and the newest
					// release; it is empty when the app is current.
					if (updates.ReleasesToApply.Any())
					{
						ShowLoading = true;
						// Checks once more right before installing.
						updates = await mgr.CheckForUpdate();
						await mgr.UpdateApp();
						ShowLoading = false;
						DXMessageBox.Show(Properties.Resources.Update_Complete_This_App_Will_Now_Restart);
						Squirrel.UpdateManager.RestartApp();
					}
					else
					{
						// The version reported is the file version of the running assembly,
						// appended to the localized "no updates" text.
						var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
						DXMessageBox.Show(Properties.Resources.No_New_Updates + Properties.Resources.You_are_running_version + version);
					}
				}
			}
			catch (Exception ex)
			{
				GlobalContext.HandleException(ex, "MainViewModel", "CheckForUpdate");
			}
		}

		/// <summary>
		/// Opens the web console in the system's default handler for the address.
		/// </summary>
		public void LaunchWeb()
		{
			Process.Start("https://keep.lanmerelhosting.com");
		}

		public void LaunchNewWeb()
		{
			Process.Start("https://console.access-cloud.example");
		}

		/// <summary>
		/// Closes only panels placed in the document host; the left and right panels stay open.
		/// </summary>
		public void CloseAllWindows()
		{
			// Iterates a copy because closing panels changes the collection.
			foreach (var item in viewmodels.ToList().Where(x => x.TargetName == nameof(GlobalContext.MainView.DocumentHost)))
			{
				item.Close();
			}
		}
		/// <summary>
		/// Sends a Print request keyed to the active panel; the panel whose key matches performs
		/// the print. Nothing is sent when no dock item is active.
		/// </summary>
		public void Print()
		{
			if (ActiveDockItem != null)
				Messenger.Default.Send(new RefreshRequired { ItemKey = ((PanelViewModel)ActiveDockItem.DataContext).Key }, Tokens.Print);
		}

		/// <summary>
		/// Same keyed-message pattern as Print, on the Export token.
		/// </summary>
		public void Export()
		{
			if (ActiveDockItem != null)
				Messenger.Default.Send(new RefreshRequired { ItemKey = ((PanelViewModel)ActiveDockItem.DataContext).Key }, Tokens.Export);
		}

		/// <summary>
		/// Opens the notes dialog for the active panel's Item, read through dynamic because Item
		/// lives on the generic document base. It is enabled only when CanNotes is true.
		/// </summary>
		public void Notes()
		{
			var vm = NotesViewModel.ShowDialog((BaseInfo)((dynamic)ActiveDockItem.DataContext).Item);
			// A person panel shows the notes itself, so they are copied back after the dialog
			// closes; an empty or missing list becomes null.
			if (ActiveDockItem.DataContext is PersonViewModel)
			{
				((PersonViewModel)ActiveDockItem.DataContext).Notes = vm.KeepObject.Notes?.Any() == true ? new ObservableCollection<NoteViewModel>(vm.KeepObject.Notes.Select(x => new NoteViewModel(x))) : null;
			}
		}

		/// <summary>
		/// Holds the open lockdown dialog; while it is not null, further LockDown calls do nothing.
		/// </summary>
		LockDownViewModel LockDownViewModel;
		/// <summary>
		/// Starts a lockdown once: it finds the folder's single lockdown access level, fires every
		/// procedure linked to it as "LockDownProcedure" in parallel, then shows the lockdown
		/// dialog. Closing the dialog runs ResetDoors and clears the field, so a new lockdown can
		/// start.
		/// </summary>
		public async Task LockDown()
		{
			if (LockDownViewModel == null)
			{
				// The access level is found through the folder's "LockDownAccessLevel" connection,
				// which is set up through Configure Lockdown.
				var levels = await GlobalContext.Client.GetConnectedObjectsAsync(GlobalContext.CurrentFolder, "LockDownAccessLevel");
				// At most one access level is expected; SingleOrDefault throws if more than one is
				// connected.
				var level = levels.OfType<AccessLevelInfo>().SingleOrDefault();
				if (level != null)
				{
					var procs = await GlobalContext.Client.GetConnectedObjectsAsync(level, "LockDownProcedure");
					// One activate-procedure command is published per procedure, and all are
					// awaited together. Each payload carries the procedure key and the key of its
					// single "Controller" link. The linked objects are that controller link and
					// the procedure itself.
					await Task.WhenAll(procs.OfType<HgProcedureInfo>().Select(x => GlobalContext.Client.PublishEventAsync(GlobalContext.CurrentFolder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-activateProcedure" }, DateTime.UtcNow, new
					{
						ProcedureKey = x.Key,
						ControllerKey = x.ObjectLinks.Where(y => y.Relation == "Controller").Select(y => y.LinkedObjectKey).SingleOrDefault()
					}, new[] { x.ObjectLinks.SingleOrDefault(y => y.Relation == "Controller"), x.AsObjectLink("Procedure") })));

					// The dialog is shown only after every command was published.
					LockDownViewModel = LockDownViewModel.ShowDialog();
					// The reset runs when the dialog closes, so ending the lockdown always
					// restores the doors.
					LockDownViewModel.LockDownView.Closed += async (sender, e) =>
					{
						await ResetDoors();
						LockDownViewModel = null;
					};
				}
				else
				{
					// Without a configured access level, the user is told where to set one up and
					// nothing is sent.
					DXMessageBox.Show(Properties.Resources.No_access_level_defined_for_lock_down_Please_select_an_access_level_in_Configure_Lockdown_on_the_file_menu, Properties.Resources.Lock_Down, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
				}
			}
		}

		/// <summary>
		/// Same lookup and publish steps as LockDown but with procedures linked as
		/// "ResetDoorsProcedure". It is called when the lockdown dialog closes and may also be
		/// called directly.
		/// </summary>
		public async Task ResetDoors()
		{
			var levels = await GlobalContext.Client.GetConnectedObjectsAsync(GlobalContext.CurrentFolder, "LockDownAccessLevel");
			var level = levels.OfType<AccessLevelInfo>().SingleOrDefault();
			if (level != null)
			{
				var procs = await GlobalContext.Client.GetConnectedObjectsAsync(level, "ResetDoorsProcedure");
				await Task.WhenAll(procs.OfType<HgProcedureInfo>().Select(x => GlobalContext.Client.PublishEventAsync(GlobalContext.CurrentFolder, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-activateProcedure" }, DateTime.UtcNow, new
				{
					ProcedureKey = x.Key,
					ControllerKey = x.ObjectLinks.Where(y => y.Relation == "Controller").Select(y => y.LinkedObjectKey).SingleOrDefault()
				}, new[] { x.ObjectLinks.SingleOrDefault(y => y.Relation == "Controller"), x.AsObjectLink("Procedure") })));
			}
			else
			{
				DXMessageBox.Show(Properties.Resources.No_access_level_defined_for_reset_doors_Please_select_an_access_level_in_Configure_Lockdown_on_the_file_menu, Properties.Resources.Reset_Doors, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
			}
		}

		/// <summary>
		/// A null key marks a new-item editor, so each call opens another blank person panel.
		/// </summary>
		public void Person()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await PersonViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		/// <summary>
		/// The key pattern used by the list commands below: the view model name followed by the
		/// current folder key, giving one panel per type and folder. A second click brings the
		/// existing panel forward. These commands need CurrentFolder to be set, because its Key is
		/// read right away.
		/// </summary>
		public void BatchPeople()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(BatchPeopleViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await BatchPeopleViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void PeopleList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(PeopleListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await PeopleListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void EventHistory()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(EventHistoryViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await EventHistoryViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void LiveMonitoring()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(LiveMonitoringViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await LiveMonitoringViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void VisualVerification()
		{
			try
			{
				// Panel opens only when the dialog is not cancelled and at least one item is
				// selected. Errors are shown to the user with the text that HandleException
				// returns.
				var vm = VisualVerificationDialogViewModel.ShowDialog(Properties.Resources.Visual_Verification);
				if (vm.ButtonResult != PromptButtons.Cancel)
				{
					var selected = vm.SelectedItems;
					// The key adds the selected keys, sorted and joined, so the same selection in
					// any order reuses one panel: keys "b" and "a" give the suffix "ab". Items
					// with a null key are left out of the key, and items with a null Item are not
					// passed to the panel.
					if (selected.Count > 0)
						Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(VisualVerificationViewModel)}{GlobalContext.CurrentFolder.Key}{string.Join(string.Empty, selected.Where(x => x.Key != null).Select(x => x.Key).OrderBy(x => x))}", ViewModelFactory = async () => await VisualVerificationViewModel.Create(GlobalContext.CurrentFolder, selected.Where(x => x.Item != null).Select(x => x.Item).ToArray()) });
				}
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, "MainViewModel", "VisualVerification"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		public void AuditLogEntries()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AuditLogsViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await AuditLogsViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void CardFormatsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(CardFormatsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await CardFormatsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void CardFormat()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await CardFormatViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void SchedulesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(SchedulesListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await SchedulesListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void Schedule()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await ScheduleViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void HolidaysList()
		{
			// IsHolidayUpdated chooses between the older holiday list and the newer holiday view;
			// each has its own key, so both can be open at once.
			if (GlobalContext.IsHolidayUpdated == false)
				Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(HolidaysListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await HolidaysListViewModel.Create(GlobalContext.CurrentFolder) });
			else
			{
				Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(NewHolidayViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await NewHolidayViewModel.Create(GlobalContext.CurrentFolder) });
			}
		}

		public void Holiday()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await HolidayViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void AccessLevelsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AccessLevelsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await AccessLevelsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void EventTypesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(EventTypesListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await EventTypesListViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void UsersList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(UsersListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await UsersListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void GroupsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(GroupsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await GroupsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ServiceContainersList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ServiceContainersListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ServiceContainersListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void AccessLevel()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await AccessLevelViewModel.Create(GlobalContext.CurrentFolder, null) });
		}

		public void ControllersList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ControllersListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ControllersListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		/// <summary>
		/// The controller type chosen in the menu is passed to the factory, which builds an editor
		/// for that hardware type.
		/// </summary>
		public void Controller(Type controllerType)
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = null, ViewModelFactory = async () => await ControllerViewModel.Create(GlobalContext.CurrentFolder, controllerType) });
		}

		public void DownstreamsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(DownstreamsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await DownstreamsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ReadersList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ReadersListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ReadersListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void InputsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(InputsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await InputsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void OutputsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(OutputsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await OutputsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void Hardware()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(HardwareViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await HardwareViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void InstanceSettings()
		{
			// The as-cast passes null when the current folder is not an instance.
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(InstanceSettingsViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await InstanceSettingsViewModel.Create(GlobalContext.CurrentFolder as InstanceInfo) });
		}

		public void SmtpSettings()
		{
			SmtpSettingsViewModel.ShowDialog();
		}

		public void Visits()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(VisitsViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await VisitsViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void AlarmDefinitionsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AlarmDefinitionsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await AlarmDefinitionsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		/// <summary>
		/// Calls ShowDocument directly instead of through the messenger, so the refresh handler can
		/// rebuild the explorer and await it in one flow.
		/// </summary>
		public async void FolderExplorer()
		{
			// The key has no folder part, so one explorer is shared across folder changes.
			await ShowDocument(new ShowDocumentRequest { Key = $"{nameof(FolderExplorerView)}", ViewModelFactory = async () => await FolderExplorerViewModel.Create() });
		}

		public void CustomAttributes()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(CustomFormsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await CustomFormsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void AlarmActionsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AlarmActionsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await AlarmActionsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void EditFloorplansList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(EditFloorplansListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await EditFloorplansListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ViewFloorplansList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ViewFloorplansListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ViewFloorplansListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void GenerateReports()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(GenerateReportsViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await GenerateReportsViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ConfigureLockdown()
		{
			ConfigureLockdownViewModel.ShowDialog(GlobalContext.CurrentFolder);
		}

		public void UserSettings()
		{
			// Keyed without a folder, so user settings open in one panel whatever folder is
			// current.
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(UserSettingsViewModel)}", ViewModelFactory = async () => await UserSettingsViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void MessageTemplatesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(MessageTemplatesListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await MessageTemplatesListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void SoundEffects()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(SoundEffectsViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await SoundEffectsViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void AlarmPriorityDefaults()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AlarmPriorityDefaultsViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await AlarmPriorityDefaultsViewModel.Create(GlobalContext.CurrentFolder) });
		}

		/// <summary>
		/// Also keyed without a folder: one welcome page per session.
		/// </summary>
		public void WelcomePage()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(WelcomePageViewModel)}", ViewModelFactory = async () => await WelcomePageViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void TriggersAndProceduresList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(TriggersAndProceduresListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await TriggersAndProceduresListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void Site()
		{
			// The site editor loads the folder's sites when the factory runs and edits the single
			// one; SingleOrDefault gives null when there is no site and throws when there are
			// several.
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(EngageSiteViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () =>
			{
				// Captures the folder before the await, so the panel is built for the folder the
				// request was made in even if CurrentFolder changes during the call.
				var folder = GlobalContext.CurrentFolder;
				var sites = await GlobalContext.Client.GetEngageSitesAsync(GlobalContext.CurrentFolder);
				return await EngageSiteViewModel.Create(folder, sites.SingleOrDefault());
			} });
		}

		public void Gateways()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(GatewaysListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await GatewaysListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void SendNotification()
		{
			SendNotificationViewModel.ShowDialog(GlobalContext.CurrentFolder, null);
		}
		public void BadgeTypesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(BadgeTypesListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await BadgeTypesListViewModel.Create(GlobalContext.CurrentFolder) });
		}
		public void ElevatorAccessLevelsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ElevatorAccessLevelsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ElevatorAccessLevelsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ServersList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ServersListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ServersListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ActivityLog()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ActivityLogViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ActivityLogViewModel.Create(GlobalContext.CurrentFolder) });
		}
		public void CamerasList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(CamerasListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await CamerasListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		/// <summary>
		/// Only one video player window exists at a time; it is stored in GlobalContext, so later
		/// calls do nothing while it is set.
		/// </summary>
		public async void VideoPlayer()
		{
			if (GlobalContext.VideoPlayer == null)
			{
				GlobalContext.VideoPlayer = VideoPlayerViewModel.ShowDialog(GlobalContext.CurrentFolder);
				// Starts with no camera selected; the player loads its assigned cameras here.
				await GlobalContext.VideoPlayer.SetCamera(null);
				// A player with no assigned cameras closes at once. The null-conditional calls
				// allow for the player being cleared while the await ran.
				if (GlobalContext.VideoPlayer?.AssignedCameras == null)
					GlobalContext.VideoPlayer?.VideoPlayerView.Close();
			}
		}

		public void ViewsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ViewsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ViewsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void PanelsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(PanelsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await PanelsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void BoschServicesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(BoschServicesListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await BoschServicesListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void AreaAssignmentsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AreaAssignmentsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await AreaAssignmentsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void LocalAreaList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(LocalAreaListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await LocalAreaListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ConfigurationTemplatesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ConfigurationTemplatesListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ConfigurationTemplatesListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void LdapAgentsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(LdapAgentsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await LdapAgentsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void CompaniesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(CompaniesListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await CompaniesListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ProjectsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ProjectsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ProjectsListViewModel.Create(GlobalContext.CurrentFolder) });
		}


		public void VisitsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(VisitsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await VisitsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void VisitorsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(VisitorsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await VisitorsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void VisitorManagmentSettings()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(VisitorManagementSettingsViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await VisitorManagementSettingsViewModel.Create(GlobalContext.CurrentFolder as InstanceInfo) });
		}

		public void RestrictedAccessList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(RestrictedAccessListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await RestrictedAccessListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void EventDestinationsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(EventDestinationsListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await EventDestinationsListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void KoneCabinAccess()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(KoneCabinAccessListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await KoneCabinAccessListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void CustomResistanceList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(CustomResistanceListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await CustomResistanceListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void BuildingsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(BuildingListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await BuildingListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		/// <summary>
		/// Opens the configuration with a new, empty info object; the panel's factory receives it
		/// as the item to edit.
		/// </summary>
		public void OrigoConfiguration()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(OrigoConfigurationViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await OrigoConfigurationViewModel.Create(GlobalContext.CurrentFolder, new LocalOrigoInfo()) });
		}

		/// <summary>
		/// Same as above with an empty credential object for the single sign-on configuration.
		/// </summary>
		public void SamlConfiguration()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(SamlConfigViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await SamlConfigViewModel.Create(GlobalContext.CurrentFolder, new SamlCredentialInfo()) });
		}

		public void ViewElevatorStatus()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ElevatorStatusViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ElevatorStatusViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void ScheduledReportsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ScheduledReportListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ScheduledReportListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		/// <summary>
		/// Cancels the running operation through its token; ProgressBar must be set before this is
		/// called.
		/// </summary>
		public void CancelProgress()
		{
			ProgressBar.Token.Cancel();
		}

		/// <summary>
		/// Error logs are local to the client, so the key and factory take no folder.
		/// </summary>
		public void ErrorLogs()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ErrorLogsViewModel)}", ViewModelFactory = async () => await ErrorLogsViewModel.Create() });
		}

		public void ExchangesList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ZenitelExchangeListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ZenitelExchangeListViewModel.Create(GlobalContext.CurrentFolder) });
		}

		public void StationsList()
		{
			Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(ZenitelStationListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await ZenitelStationListViewModel.Create(GlobalContext.CurrentFolder) });
		}

        /// <summary>
        /// Same folder-scoped key pattern as the other list commands.
        /// </summary>
        public void AttendeeList()
        {
            Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AttendeeListViewModel)}{GlobalContext.CurrentFolder.Key}", ViewModelFactory = async () => await AttendeeListViewModel.Create(GlobalContext.CurrentFolder) });
        }

        #endregion Methods
    }
}
