/*
 * Handles the reader editor's delete, convert and trigger-building actions, and works out when its
 * save commands are enabled. Peripheral deletes (door contact, REX, strike) go to the server only
 * for items that already have a key, then clear the local property and move the selected tab to a
 * peripheral that is still present. Reader modes become a server-side procedure plus active and
 * inactive triggers, all linked to each other and marked read-only. Several actions run only when
 * `IsDirty` is false, so unsaved edits are neither lost nor written half-way. `IsSubmitting`
 * passes its state down to the child view models and makes the bound fields re-read their values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Clipboard = System.Windows.Clipboard;
using Action = System.Action;

namespace Lanmerel.Keep.Windows
{
	public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, System.ComponentModel.INotifyDataErrorInfo
	{
		/// <summary>
		/// With `hideWarning` false, the user must confirm first, and any answer other than Yes
		/// returns without changing anything; errors are passed to `HandleException` and its text
		/// is shown in a message box.
		/// </summary>
		public async Task DeleteContact(bool hideWarning = true)
		{
			try
			{
				// Deleting is blocked when there are unsaved changes on a dry-contact elevator
				// reader, or pending tracked edits that saving the reader alone would not write.
				// In every other case it goes ahead, because the reader is saved below and unsaved
				// edits would be written with it.
				if ((!IsDirty || Item.ElevatorType != DorveviaElevatorType.DryContact) && !ChangeTrackers.Any())
				{
					if (!hideWarning)
						if (DXMessageBox.Show(Resources.Are_you_sure_you_want_to_delete_the_door_contact, Resources.Delete, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
							return;
					// A null key means the contact was never saved, so it is only dropped locally
					// and no server delete is made.
					if (Contact.Item.Key != null)
						await GlobalContext.Client.DeletePeripheralAsync(Contact.Item);
					Contact = null;
					SelectedTab = Tab.Default;
					// The reader is updated right after this flag is set, so the server gets the
					// new value in the same step that removes the contact.
					AssumeDoorUsed = true;
					await GlobalContext.Client.UpdatePeripheralAsync(Item);
					// Clearing the trackers and `IsDirty` after the update stops the editor from
					// offering to save what has just been written.
					ChangeTrackers.Clear();
					IsDirty = false;
				}
				else
				{
					DXMessageBox.Show(Resources.Unsaved_Changes_Must_Be_Saved ?? "", Resources.Save_Changes, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(DeleteContact)),
					Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		/// <summary>
		/// Works like `DeleteContact`, but has no unsaved-changes guard and does not update the
		/// reader afterwards.
		/// </summary>
		public async Task DeleteRex(bool hideWarning = true)
		{
			try
			{
				if (!hideWarning)
					if (DXMessageBox.Show(Resources.Are_you_sure_you_want_to_delete_the_REX, Resources.Delete, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
						return;
				if (Rex.Item.Key != null)
					await GlobalContext.Client.DeletePeripheralAsync(Rex.Item);
				Rex = null;
				// Falls back to the door contact tab if a contact exists, otherwise to the default
				// tab.
				SelectedTab = IsContactAdded ? Tab.DoorContact : Tab.Default;
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(DeleteRex)),
					Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		public async Task DeleteStrike(bool hideWarning = true)
		{
			try
			{
				if (!hideWarning)
					if (DXMessageBox.Show(Resources.Are_you_sure_you_want_to_delete_the_strike, Resources.Delete, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) != MessageBoxResult.Yes)
						return;
				if (Strike.Item.Key != null)
					await GlobalContext.Client.DeletePeripheralAsync(Strike.Item);
				Strike = null;
				// Tab fallback order is REX, then door contact, then default; with only a contact
				// left, the door contact tab is selected.
				SelectedTab = IsRexAdded ? Tab.REX : IsContactAdded ? Tab.DoorContact : Tab.Default;
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(DeleteStrike)),
					Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		/// <summary>
		/// Only removes the item from the local collection; no server call is made here.
		/// </summary>
		public void DeleteReaderMode(ReaderModeViewModel readerMode)
		{
			ReaderModes.Remove(readerMode);
		}

		public void AssignFloors()
		{
			// Stays false unless the controller's dispatch settings are one of the three types
			// checked below; any other settings type leaves it false.
			var hasFrontAndRearFloors = false; 
			if(Controller is DorveviaControllerInfo dorveviaController)
            {
				if (dorveviaController.DestinationDispatchSettings is OtisDestinationDispatchSettings otisSettings)
				{
					hasFrontAndRearFloors = otisSettings.HasFrontAndRearFloors;
				}
				else if(dorveviaController.DestinationDispatchSettings is ThyssenKruppDestinationDispatchSettings tkSettings)
                {
					hasFrontAndRearFloors = tkSettings.HasFrontAndRearFloors;
				}
				else if (dorveviaController.DestinationDispatchSettings is KoneDestinationDispatchSettings kneSettings)
				{
					hasFrontAndRearFloors = kneSettings.HasFrontAndRearFloors;
				}
			}
			// Any one source is enough: the back-and-front view flag, both sides selected, or
			// dispatch settings that report front and rear floors.
			var isFrontAndRearMode = UseBackAndFrontView || (FrontSide && RearSide) || hasFrontAndRearFloors;

			FloorViewMode floorViewMode = isFrontAndRearMode ? FloorViewMode.FrontAndRear : FloorViewMode.Single;
			AddElevatorFloorsViewModel.ShowDialog(Resources.Elevator_Floor_Names_for + " " + (Item.CommonName ?? Resources.New_Reader), Folder, Item, floorViewMode);
		}

		#region Check Elevator Floors
		/// <summary>
		/// Returns true when no override access level is chosen, when the chosen one matches the
		/// assigned one, or when the chosen level has no "PreviousFloorSchedule" link. Otherwise it
		/// returns false, and it also returns false after any exception is passed to
		/// `HandleException`.
		/// </summary>
		private bool CheckElevatorFloors()
		{
			try
			{
				if (string.IsNullOrEmpty(CurrentElevatorOverrideAccessLevelKey))
				{
					return true;
				}

				if (CurrentElevatorOverrideAccessLevelKey == AssignedOverrideElevatorAccessLevelKey)
				{
					return true;
				}

				if (CurrentElevatorOverrideAccessLevelKey != AssignedOverrideElevatorAccessLevelKey)
				{
					// Looks up the chosen key among the loaded elevator access levels; the link
					// check below runs on the match found.
					var elevatorAccessLevel = ElevatorAccessLevels?.Where(x => x.Key == CurrentElevatorOverrideAccessLevelKey).FirstOrDefault();
					if (!elevatorAccessLevel.ObjectLinks.Any(x => x.Relation == "PreviousFloorSchedule"))
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(CheckElevatorFloors));
				return false;
			}
		}
		#endregion

		#region Used for Two Readers on a MR51e with Shared Mode
		/// <summary>
		/// Changes every OSDP reader on this reader's downstream, not just this one, and sends one
		/// server update per reader.
		/// </summary>
		public async Task SharedMode()
		{
			if (!IsDirty)
			{
				IEnumerable<OsdpReaderInfo> osdpReaderList = (await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Downstream)).OfType<OsdpReaderInfo>();
				foreach (OsdpReaderInfo osdpReader in osdpReaderList)
				{
					osdpReader.BaudRate = OsdbBaudRates.Baud9600;
					osdpReader.UseDefaultParameters = false;
					osdpReader.UseSecureChannel = false;
					// Each reader's OSDP address is set to its own SIO index, so readers with
					// different indexes end up with different addresses.
					osdpReader.OsdpAddress = osdpReader.SioIndex;
					await GlobalContext.Client.UpdatePeripheralAsync(osdpReader);
				}
			}
			else
			{
				// With unsaved changes nothing is sent; the user only gets a warning.
				DXMessageBox.Show(Resources.Unsaved_Changes_Must_Be_Saved, Resources.Delete, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		#endregion
		private async Task AddReaderMode(ReaderModeModel readerMode, HgEventTriggerItem activeEventTrigger, HgEventTriggerItem inactiveEventTrigger, BaseInfo activeEventSource, ScheduleInfo readerModeSchedule, ScheduleInfo inactiveSchedule, bool useManagerLevelForInactiveTrigger, bool isDoubleTapMode = false, bool extraTrigger = false)
		{
			// The action list is serialized with full type names and assembly names, so the
			// concrete `ChangeACRMode` type is written into the JSON along with its data.
			var actionSerialized = JsonConvert.SerializeObject(
					new ActionList
					{
						Actions = new Lanmerel.Keep.Dorvevia.Actions.Action[]
						{
								new ChangeACRMode
								{
									DisplayText = Resources.Change_the_reader_mode,
									ReaderKey = Item.Key,
									ModeForBinding = ((int)readerMode.AccessMethod).ToString()
								}
						}
					},
					new JsonSerializerSettings
					{
						TypeNameHandling = TypeNameHandling.Objects,
						TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full
					});
			// The procedure has to exist before the calls below, because they link to the object
			// the server returns.
			var hgProcedure = await GlobalContext.Client.AddProcedureToControllerAsync(Controller, new HgProcedureInfo { CommonName = CommonName, Actions = actionSerialized });
			await GlobalContext.Client.AssignConnectedObjectAsync(Item, hgProcedure, "ReaderMode", false);
			await GlobalContext.Client.SetMetadataAsync(hgProcedure, "IsReadOnly", new { IsReadOnly = true });

			// When the mode uses a manager level, the trigger gets manager index 0 and the mode's
			// level; otherwise it gets index -1 and `MangerLevel` 0.
			var activeTrigger = await GlobalContext.Client.AddTriggerToControllerAsync(Controller, new HgTriggerInfo { CommonName = CommonName, EventTrigger = activeEventTrigger, ManagerIndex = readerMode.UseManagerLevel ? 0 : -1, MangerLevel = readerMode.UseManagerLevel ? readerMode.ManagerLevel : 0 });
			await GlobalContext.Client.AssignConnectedObjectAsync(activeTrigger, activeEventSource, "EventSource", true);
			await GlobalContext.Client.AssignConnectedObjectAsync(activeTrigger, readerModeSchedule, "Schedule", true);
			await GlobalContext.Client.AssignConnectedObjectAsync(activeTrigger, hgProcedure, "Procedure", true);
			await GlobalContext.Client.SetMetadataAsync(activeTrigger, "IsReadOnly", new { IsReadOnly = true });

			// The manager level is applied only when both the mode and
			// `useManagerLevelForInactiveTrigger` ask for it; if either is false, the trigger gets
			// index -1 and level 0.
			var inactiveTrigger = await GlobalContext.Client.AddTriggerToControllerAsync(Controller, new HgTriggerInfo { CommonName = CommonName, EventTrigger = inactiveEventTrigger, ManagerIndex = readerMode.UseManagerLevel && useManagerLevelForInactiveTrigger ? 0 : -1, MangerLevel = readerMode.UseManagerLevel && useManagerLevelForInactiveTrigger ? readerMode.ManagerLevel : 0 });
			// In double-tap mode the reader itself is the event source; otherwise the mode's
			// schedule is.
			await GlobalContext.Client.AssignConnectedObjectAsync(inactiveTrigger, isDoubleTapMode ? Item : readerModeSchedule, "EventSource");
			await GlobalContext.Client.AssignConnectedObjectAsync(inactiveTrigger, inactiveSchedule, "Schedule");
			await GlobalContext.Client.AssignConnectedObjectAsync(inactiveTrigger, InactiveHgProcedure, "Procedure");
			// Links the inactive trigger to the active one; both triggers must already exist when
			// this call is made.
			await GlobalContext.Client.AssignConnectedObjectAsync(activeTrigger, inactiveTrigger, "InactiveTrigger");
			await GlobalContext.Client.SetMetadataAsync(inactiveTrigger, "IsReadOnly", new { IsReadOnly = true });

			// An extra trigger is added only when the caller requests it, and `AssignExtraTrigger`
			// then also checks the mode's action.
			if (extraTrigger)
			{
				await AssignExtraTrigger(activeTrigger, readerMode, readerModeSchedule, useManagerLevelForInactiveTrigger);
			}
		}

        /// <summary>
        /// Adds a second inactive trigger to the given active trigger, only for the
        /// `DoubleTapUnlockOnlineReset` action. It uses the same manager-level rule as the main
        /// inactive trigger.
        /// </summary>
        private async Task AssignExtraTrigger(HgTriggerInfo targetActiveTrigger, ReaderModeModel readerMode,
         ScheduleInfo readerModeSchedule, bool useManagerLevelForInactiveTrigger)
        {
            if (readerMode.Action == ReaderModeAction.DoubleTapUnlockOnlineReset)
            {
                // `SingleOrDefault` gives null when no loaded event trigger matches these fixed
                // criteria, and in that case no extra trigger is created.
                var eventTrigger = HgEventTriggers.SingleOrDefault(
    x => x.EventArg == 0 &&
    x.EventCode == 1 &&
    x.EventSource == 15 &&
    x.EventTransactions.Contains(12) &&
    x.SourceType == "Schedule");
                if (eventTrigger != null)
                {
                    var extraInactiveTrigger = await GlobalContext.Client.AddTriggerToControllerAsync(Controller,
                            new HgTriggerInfo
                            {
                                CommonName = CommonName,
                                EventTrigger = eventTrigger,
                                ManagerIndex = readerMode.UseManagerLevel && useManagerLevelForInactiveTrigger ? 0 : -1,
                                MangerLevel = readerMode.UseManagerLevel && useManagerLevelForInactiveTrigger ? readerMode.ManagerLevel : 0
                            });
                    //add connected objects same as the inactive trigger
                    await GlobalContext.Client.AssignConnectedObjectAsync(extraInactiveTrigger, readerModeSchedule, "EventSource");
                    // Unlike the main inactive trigger, this one always uses `AlwaysSchedule` as
                    // its schedule.
                    await GlobalContext.Client.AssignConnectedObjectAsync(extraInactiveTrigger, AlwaysSchedule, "Schedule");
                    await GlobalContext.Client.AssignConnectedObjectAsync(extraInactiveTrigger, InactiveHgProcedure, "Procedure", false);
                    await GlobalContext.Client.AssignConnectedObjectAsync(targetActiveTrigger, extraInactiveTrigger, "InactiveTrigger", false);
                    await GlobalContext.Client.SetMetadataAsync(extraInactiveTrigger, "IsReadOnly", new { IsReadOnly = true });
                }
            }
        }

        /// <summary>
        /// The item must have no unsaved changes. After the server changes the type, the item and
        /// its conversion options are reloaded and then saved, in that order.
        /// </summary>
        public async Task ConvertReaderType(string typeParam)
		{
			try
			{
				if (!IsDirty)
				{
					// The prompt uses the current type name with "Info" removed; for example,
					// `OsdpReaderInfo` is shown as "OsdpReader".
					if (DXMessageBox.Show(Resources.Convert_ReaderType_question + " " + Item.GetType().Name.Replace("Info", "").Trim() + " " + Resources.To + " " + typeParam + Resources.Question_Mark, Resources.Notification, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK && !string.IsNullOrEmpty(typeParam))
					{
						await GlobalContext.Client.ChangeReaderTypeAsync(Item, typeParam);
						await LoadItem();
						LoadConversionTypes();
						Save();
					}
				}
				else
				{
					DXMessageBox.Show(Resources.Unsaved_Changes_Must_Be_Saved ?? "", Resources.Save_Changes, MessageBoxButton.OK, MessageBoxImage.Error);	
				}
			}
			catch (Exception ex)
			{
				// Unlike the delete methods, an error here is only passed to `HandleException`; no
				// message box is shown.
				GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(ConvertReaderType));
			}
		}

        #region Helpers
        /// <summary>
        /// Maps the reader's access method number to a mode string: 1 gives "6", both 2 and 7 give
        /// "7", 3 gives "8", and any value not listed gives "5".
        /// </summary>
        private string ConvertReaderModeAccessMethod()
		{
			switch ((int)Item.DorveviaReaderAccessMethod)
			{
				case 1:
					return "6";
				case 2:
				case 7:
					return "7";
				case 3:
					return "8";
				case 4:
					return "4";
				case 5:
					return "2";
				case 6:
					return "3";
				default:
					return "5";
			}
		}
		#endregion
		/// <summary>
		/// `base.Delete` receives the lambda built here in place of the action that was passed in.
		/// The lambda deletes the attached peripherals before the reader itself, then sends refresh
		/// messages and closes the editor.
		/// </summary>
		public override void Delete(Action action)
		{
			action = async () =>
			{
				try
				{
					if (Rex != null)
						await GlobalContext.Client.DeletePeripheralAsync(Rex.Item);
					if (Contact != null)
						await GlobalContext.Client.DeletePeripheralAsync(Contact.Item);
					if (Strike != null)
						await GlobalContext.Client.DeletePeripheralAsync(Strike.Item);
					await GlobalContext.Client.DeletePeripheralAsync(Item);
					// An alternate reader is deleted as well, and its controller is told to
					// refresh.
					if (AlternateReader != null)
					{
						await GlobalContext.Client.DeletePeripheralAsync(AlternateReader);
						DevExpress.Mvvm.MessengerExtensions.Send(DevExpress.Mvvm.Messenger.Default, new RefreshRequired { ItemKey = AlternateReader.ControllerKey, Action = nameof(Delete) });
					}
					DevExpress.Mvvm.MessengerExtensions.Send(DevExpress.Mvvm.Messenger.Default,
						new RefreshRequired
						{
							FolderKey = Folder.Key,
							ForType = typeof(DorveviaReaderInfo),
							ItemKey = Item.Key,
							Action = nameof(Delete),
							ParentKey = Downstream.Key
						});

					// A slave reader that is not the alternative reader asks the reader on its
					// "Reader" link to reload its slave reader.
					if (IsSlaveReader && !AlternativeReader)
						DevExpress.Mvvm.MessengerExtensions.Send(DevExpress.Mvvm.Messenger.Default, new RefreshRequired() { ItemKey = Item.ObjectLinks.Single(x => x.Relation == "Reader").LinkedObjectKey, Action = nameof(LoadSlaveReader) });

					// The downstream reloads its used addresses, so the deleted reader's address
					// is shown as free.
					DevExpress.Mvvm.MessengerExtensions.Send(DevExpress.Mvvm.Messenger.Default, new RefreshRequired() { ItemKey = Downstream.Key, Action = nameof(LoadUsedAddresses) });

					Close();
				}
				catch (Exception ex)
				{
					DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ReaderViewModel), nameof(Delete)),
						Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				}
			};
			base.Delete(action);
		}

		/// <summary>
		/// Each custom form item view model is closed before the base close runs.
		/// </summary>
		public override void Close()
		{
			foreach (var customFormItemViewModel in CustomFormItems)
				customFormItemViewModel.Close();
			base.Close();
		}

		/// <summary>
		/// Saving is allowed only when something has changed: the reader, its tags, any attached
		/// peripheral, the custom form, or a tracked edit. A new reader (null key) also needs
		/// create permission, an existing one needs update permission, and no save or delete may be
		/// running.
		/// </summary>
		public override bool CanSave()
		{
			if (IsDirty || IsTagsDirty
				|| (Rex?.IsDirty ?? false)
				|| (Contact?.IsDirty ?? false)
				|| (Strike?.IsDirty ?? false)
				|| IsCustomFormDirty
				|| ChangeTrackers.Any())
			{
				return (Key == null && GlobalContext.HasCreatePermission("DorveviaReader")
					|| Key != null && GlobalContext.HasUpdatePermission("DorveviaReader"))
					&& (!IsSaving && !IsDeleting);
			}
			return false;
		}

		/// <summary>
		/// Uses the same conditions as `CanSave`.
		/// </summary>
		public override bool CanSaveClose()
		{
			if (IsDirty || IsTagsDirty
				|| (Rex?.IsDirty ?? false)
				|| (Contact?.IsDirty ?? false)
				|| (Strike?.IsDirty ?? false)
				|| IsCustomFormDirty
				|| ChangeTrackers.Any())
			{
				return (Key == null && GlobalContext.HasCreatePermission("DorveviaReader")
					|| Key != null && GlobalContext.HasUpdatePermission("DorveviaReader"))
					&& (!IsSaving && !IsDeleting);
			}
			return false;
		}
		/// <summary>
		/// The new value is passed to the REX, contact and strike view models, and to every reader
		/// mode view model among the change trackers. Then a change is raised for each field listed
		/// below, so bindings to those fields read them again.
		/// </summary>
		public bool IsSubmitting
		{
			get => isSubmitting;
			set
			{
				isSubmitting = value;
				if (Rex != null)
					Rex.IsSubmitting = value;
				if (Contact != null)
					Contact.IsSubmitting = value;
				if (Strike != null)
					Strike.IsSubmitting = value;
				foreach (var readerModeViewModel in ChangeTrackers.Select(x => x.KeepObject).OfType<ReaderModeViewModel>())
					readerModeViewModel.IsSubmitting = value;
				RaisePropertyChanged(() => IsSubmitting);
				RaisePropertyChanged(() => CommonName);
				RaisePropertyChanged(() => IpAddress);
				RaisePropertyChanged(() => AssignedToAreaKey);
				RaisePropertyChanged(() => AssignedFromAreaKey);
				RaisePropertyChanged(() => SioIndex);
				RaisePropertyChanged(() => AssignedElevatorInputDownstreamKey);
				RaisePropertyChanged(() => AssignedElevatorOutputDownstreamKey);
				RaisePropertyChanged(() => DoorHeldTime);
				RaisePropertyChanged(() => DoorPreHeldTime);
				RaisePropertyChanged(() => StrikeFollowerDelay);
				RaisePropertyChanged(() => StrikeFollowerPulse);
				RaisePropertyChanged(() => NormalGrantAccessTime);
				RaisePropertyChanged(() => ExtendedGrantAccessTime);
				RaisePropertyChanged(() => ElevatorRelayTime);
				RaisePropertyChanged(() => ElevatorPushButtonTime);
				RaisePropertyChanged(() => LockID);
				RaisePropertyChanged(() => SecondaryAddress);
			}
		}
	}
}
