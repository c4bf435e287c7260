/*
 * Edits one ReaderModeModel: each property reads and writes the model through the base class's
 * item accessors, and setting Action resets dependent fields and changes which editors are
 * enabled. Validation is gated on IsSubmitting, so errors appear only once a save has been
 * attempted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class ReaderModeViewModel : BaseViewModel<ReaderModeModel>, INotifyDataErrorInfo
    {
        public String ScheduleKey
        {
            get { return GetItemProperty(() => ScheduleKey); }
            set { SetItemProperty(() => ScheduleKey, value); }
        }

        public ReaderModeAction Action
        {
            get { return GetItemProperty(() => Action); }
            // The value is stored before OnActionChanged runs, so the checks there see the new
            // action.
            set { SetItemProperty(() => Action, value); OnActionChanged(); }
        }

        private void OnActionChanged()
        {
            // A Free action carries no manager level, so both fields are reset; switching from a
            // level-3 setting to Free leaves UseManagerLevel false and ManagerLevel 0.
            if (Action == ReaderModeAction.Free)
            {
                UseManagerLevel = false;
                ManagerLevel = 0;
            }

            // Double-tap online actions force AccessMethod to Unlock, and IsAccessMethodEnabled
            // turns false for them, so the editor cannot pick another method.
            if (Action == ReaderModeAction.DoubleTapUnlockOnline || Action == ReaderModeAction.DoubleTapUnlockOnlineReset)
                AccessMethod = ReaderModeAccessMethod.Unlock;

            // Both flags are computed from Action and have no setter, so their changes must be
            // raised by hand.
            RaisePropertyChanged(() => IsAccessMethodEnabled);
            RaisePropertyChanged(() => IsManagerLevelEnabled);
        }

        public Boolean IsAccessMethodEnabled
        {
            get { return (Action != ReaderModeAction.DoubleTapUnlockOnline &&
                          Action != ReaderModeAction.DoubleTapUnlockOnlineReset); }
        }

        public Boolean IsManagerLevelEnabled
        {
            get { return Action != ReaderModeAction.Free; }
        }

        public ReaderModeAccessMethod AccessMethod
        {
            get { return GetItemProperty(() => AccessMethod); }
            set { SetItemProperty(() => AccessMethod, value); }
        }

        public Boolean UseManagerLevel
        {
            get { return GetItemProperty(() => UseManagerLevel); }
            set { SetItemProperty(() => UseManagerLevel, value); }
        }

        public Int32 ManagerLevel
        {
            get { return GetItemProperty(() => ManagerLevel); }
            set { SetItemProperty(() => ManagerLevel, value); }
        }

        public HgTriggerInfo ActiveHgTrigger
        {
            get { return GetItemProperty(() => ActiveHgTrigger); }
            set { SetItemProperty(() => ActiveHgTrigger, value); }
        }

        public HgProcedureInfo ActiveHgProcedure
        {
            get { return GetItemProperty(() => ActiveHgProcedure); }
            set { SetItemProperty(() => ActiveHgProcedure, value); }
        }

        protected ReaderModeViewModel(ReaderModeModel item = null) : base(item) { }

        public static ReaderModeViewModel Create(ReaderModeModel readerMode)
        {
            // Returns the DevExpress POCO proxy rather than a plain instance.
            return ViewModelSource.Create(() => new ReaderModeViewModel(readerMode));
        }

        private bool isSubmitting;

        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                // ScheduleKey and AccessMethod are raised so their editors re-run GetErrors once
                // validation is active.
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => this.ScheduleKey);
                RaisePropertyChanged(() => this.AccessMethod);
            }
        }

        /// <summary>
        /// Returns only the first failing rule's message; a null propertyName checks both.
        /// ScheduleKey fails only when null, so an empty string passes, and AccessMethod fails only
        /// at None, which choosing a double-tap action replaces with Unlock.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            // schedule
            if (propertyName == null || propertyName == "ScheduleKey")
                if (IsSubmitting && this.ScheduleKey == null)
                    return new List<string> { Resources.Please_select_a_schedule };

            // access method
            if (propertyName == null || propertyName == "AccessMethod")
                if (IsSubmitting && this.AccessMethod == ReaderModeAccessMethod.None)
                    return new List<string> { Resources.Please_select_an_access_method };

            return null;
        }

        #region Interface Implementation

        public bool HasErrors
        {
            get
            {
                // True only while IsSubmitting is set and a rule fails.
                return GetErrors(null) != null;
            }
        }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion
    }
}
