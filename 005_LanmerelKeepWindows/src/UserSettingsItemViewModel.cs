/*
 * Wraps a UserSettingsModel in a DevExpress POCO view model whose bindable properties read and
 * write the wrapped item through the base accessors, so edits end up in the object that is later
 * saved. The one exception is StartupPanelActual, which lives only in view-model state.
 * UserSettingsViewModel creates an instance through Create and listens to its PropertyChanged to
 * track unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class UserSettingsItemViewModel : BaseViewModel<UserSettingsModel>
    {
        public string Theme
        {
            get => GetItemProperty(() => Theme);
            set => SetItemProperty(() => Theme, value);
        }

        public string StartupDocumentWindow
        {
            get => GetItemProperty(() => StartupDocumentWindow);
            set => SetItemProperty(() => StartupDocumentWindow, value);
        }

        /// <summary>
        /// The setter raises PropertyChanged explicitly after storing the value, so subscribers
        /// such as UserSettingsViewModel.UserSettingsPropertyChanged are notified for this
        /// property.
        /// </summary>
        public string StartupFloorPlan
        {
            get => GetItemProperty(() => StartupFloorPlan);
            set
            {
                SetItemProperty(() => StartupFloorPlan, value);
                RaisePropertyChanged(() => StartupFloorPlan);
            }
        }

        public List<object> StartupPanelWindow
        {
            get => GetItemProperty(() => StartupPanelWindow);
            set => SetItemProperty(() => StartupPanelWindow, value);
        }

        /// <summary>
        /// Uses GetProperty/SetProperty instead of the item accessors, so this value is kept on the
        /// view model rather than in the UserSettingsModel passed to Saving.
        /// </summary>
        public short StartupPanelActual
        {
            get => GetProperty(() => StartupPanelActual);
            set
            {
                SetProperty(() => StartupPanelActual, value);
                RaisePropertyChanged(() => StartupPanelActual);
            }
        }

        public bool? ObjectModifiedEvents
        {
            // A null stored value reads as true, so the getter never returns null; assigning null
            // and reading back yields true.
            get => GetItemProperty(() => ObjectModifiedEvents) ?? true;
            set => SetItemProperty(() => ObjectModifiedEvents, value);
        }

        public bool EnableNavigation
        {
            get => GetItemProperty(() => EnableNavigation);
            set => SetItemProperty(() => EnableNavigation, value);
        }

        public bool AlwaysShowNavigation
        {
            get => GetItemProperty(() => AlwaysShowNavigation);
            set => SetItemProperty(() => AlwaysShowNavigation, value);
        }

        public bool? AlwaysShowCloseConfirmation
        {
            // Same null-as-true default as ObjectModifiedEvents.
            get => GetItemProperty(() => AlwaysShowCloseConfirmation) ?? true;
            set => SetItemProperty(() => AlwaysShowCloseConfirmation, value);
        }

        public bool CloseAllWindowsOnSetCurrentInstance
        {
            get => GetItemProperty(() => CloseAllWindowsOnSetCurrentInstance);
            set => SetItemProperty(() => CloseAllWindowsOnSetCurrentInstance, value);
        }

        public TimeSpan WorkingHoursStartTime
        {
            get => GetItemProperty(() => WorkingHoursStartTime);
            set => SetItemProperty(() => WorkingHoursStartTime, value);
        }

        public TimeSpan WorkingHoursEndTime
        {
            get => GetItemProperty(() => WorkingHoursEndTime);
            set => SetItemProperty(() => WorkingHoursEndTime, value);
        }

        /// <summary>
        /// Protected so that instances come from Create, where ViewModelSource builds the generated
        /// POCO subclass that supplies change notification.
        /// </summary>
        protected UserSettingsItemViewModel(UserSettingsModel userSettings) : base(userSettings) { }

        public static UserSettingsItemViewModel Create(UserSettingsModel userSettings)
        {
            return ViewModelSource.Create(() => new UserSettingsItemViewModel(userSettings));
        }
    }
}
