/*
 * Loads a person's elevator user settings into view models, one kind per elevator manufacturer,
 * and labels each with its controller's name. LoadUserSettings first queries the folder for
 * controllers. It then walks Item.ElevatorUserSettings, wraps each entry in a view model that
 * matches its runtime type and adds it to AssignedUserSettings. Kone entries also need a server
 * call for the cabin access list of the controller's instance. Afterwards the assigned list is
 * split into one collection per manufacturer, each with a matching Has flag.
 */
using DevExpress.Mvvm;

using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        private async Task LoadUserSettings()
        {
            try
            {
                // The query filters on the "_t" field for two values. Only results that are
                // DorveviaControllerInfo are kept as Controllers, which every DisplayName lookup
                // below reads.
                var settings = await GlobalContext.Client.SearchAsync(Folder, "{\"_t\":{\"$in\" : [\"Lp4502\" ,\"Ep4502\"]}}");
                Controllers = new System.Collections.ObjectModel.ObservableCollection<DorveviaControllerInfo>(
                    settings.OfType<DorveviaControllerInfo>());

                // A null settings list is treated as empty, so a person with no settings ends with
                // empty collections and all Has flags false.
                foreach (var user in Item.ElevatorUserSettings ?? Enumerable.Empty<ElevatorUserSettingsInfo>())
                {
                    if (user is OtisElevatorUserSettingsInfo)
                    {
                        // DisplayName uses SingleOrDefault. A missing controller gives a null
                        // name, while two controllers with the same key throw and end in the outer
                        // catch.
                        AssignedUserSettings.Add(new OtisSettingViewModel(user)
                        {
                            Flags = ReadFlags((OtisElevatorUserSettingsInfo)user),
                            IsSet = true,
                            DisplayName = Controllers.SingleOrDefault(x => x.Key.Equals(user.ControllerKey))?.CommonName,
                        });

                    }
                    else if (user is MitsubishiElevatorUserSettingsInfo)
                    {
                        AssignedUserSettings.Add(new MitsubishiSettingViewModel(user)
                        {
                            SelectedFlag = ((MitsubishiElevatorUserSettingsInfo)user).CardHolderFlags,
                            IsSet = true,
                            DisplayName = Controllers.SingleOrDefault(x => x.Key.Equals(user.ControllerKey))?.CommonName
                        });
                    }
                    else if (user is ThyssenKruppElevatorUserSettingsInfo)
                    {
                        AssignedUserSettings.Add(new ThyssenKruppSettingViewModel(user)
                        {
                            Flags = ReadFlags((ThyssenKruppElevatorUserSettingsInfo)user),
                            IsSet = true,
                            DisplayName = Controllers.SingleOrDefault(x => x.Key.Equals(user.ControllerKey))?.CommonName,

                        });
                    }
                    else if (user is KoneElevatorUserSettingsInfo)
                    {
                        // A Kone setting whose controller is not in Controllers is skipped
                        // entirely, whereas the other types are still added with a null name.
                        var koneSetting = Controllers.SingleOrDefault(x => x.Key.Equals(user.ControllerKey));
                        if (koneSetting != null)
                        {
                            // Any failure while fetching the instance or its cabin access list is
                            // swallowed. That one setting is left out and the loop goes on with
                            // the next.
                            try
                            {
                                var client = GlobalContext.Client as Lanmerel.Keep.WebApi.Wrapper.Client;
                                var instance = await GlobalContext.Client.GetInstanceForController(koneSetting);
                                var accessList = await client.GetKoneCabinAccessAsync(instance);
                                client = null;
                                // This is null when the setting's KoneCabinAccessId is no longer
                                // in the instance's access list.
                                var cabinSetting = accessList.SingleOrDefault(x => x.Key.Equals(((KoneElevatorUserSettingsInfo)user).KoneCabinAccessId));
                                var koneSettingViewModel = new KoneSettingViewModel(user, cabinSetting)
                                {
                                    IsSet = true,
                                    CabinAccessInInstance = new System.Collections.ObjectModel.ObservableCollection<KoneCabinAccessInfo>(accessList),
                                    DisplayName = koneSetting.CommonName,
                                };
                                AssignedUserSettings.Add(koneSettingViewModel);
                                // A missing cabin access still adds the view model, but it sets
                                // CabinDeleted and queues the view model in DirtySettings so it is
                                // treated as changed.
                                if (cabinSetting == null)
                                {

                                    CabinDeleted = true;
                                    DirtySettings.Add(koneSettingViewModel);
                                }
                            }
                            catch {}
                        }
                    }
                    else
                    {
                        // Settings of any other type get the base view model. They appear only in
                        // AssignedUserSettings, not in any per-manufacturer list below.
                        AssignedUserSettings.Add(
                            new ElevatorSettingViewModel(user)
                            {
                                IsSet = true,
                                DisplayName = Controllers.SingleOrDefault(x => x.Key.Equals(user.ControllerKey))?.CommonName
                            }
                            );
                    }
                }

                // These lists are filtered from AssignedUserSettings by the wrapped Item's type,
                // so they hold the same view model instances.
                OtisUserSettings = new System.Collections.ObjectModel.ObservableCollection<ElevatorSettingViewModel>(AssignedUserSettings.Where(x => x.Item is OtisElevatorUserSettingsInfo));
                MitsubishiUserSettings = new System.Collections.ObjectModel.ObservableCollection<ElevatorSettingViewModel>(AssignedUserSettings.Where(x => x.Item is MitsubishiElevatorUserSettingsInfo));
                ThyssenKruppUserSettings = new System.Collections.ObjectModel.ObservableCollection<ElevatorSettingViewModel>(AssignedUserSettings.Where(x => x.Item is ThyssenKruppElevatorUserSettingsInfo));
                KoneUserSettings = new System.Collections.ObjectModel.ObservableCollection<ElevatorSettingViewModel>(AssignedUserSettings.Where(x => x.Item is KoneElevatorUserSettingsInfo));

                HasAssignedOtisSettings = OtisUserSettings.Any();
                HasAssignedMitsubishiSettings = MitsubishiUserSettings.Any();
                HasAssignedThyssenKruppSettings = ThyssenKruppUserSettings.Any();
                HasAssignedKoneSettings = KoneUserSettings.Any();


                RaisePropertyChanged(() => HasAssignedOtisSettings);
                RaisePropertyChanged(() => HasAssignedThyssenKruppSettings);
                RaisePropertyChanged(() => HasAssignedKoneSettings);
            }
            catch (Exception ex)
            {
                // Before initialization the exception is rethrown to the caller. Afterwards it
                // goes to the global handler, tagged with this class and method name.
                if (IsInitialized)
                {
                    GlobalContext.HandleException(ex, nameof(PersonViewModel), nameof(LoadUserSettings));
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
