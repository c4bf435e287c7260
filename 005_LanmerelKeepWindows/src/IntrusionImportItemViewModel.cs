/*
 * Wraps one panel peripheral record as a row of an import list, pairing its stored index with a
 * sync state whose changes refresh the derived IsSynced flag.
 */
using System;
using System.Linq.Expressions;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class IntrusionImportItemViewModel : BaseViewModel<BoschPanelPeripheralInfo>
    {
        public int Index
        {
            get => GetItemProperty(() => Index);
            set => SetItemProperty(() => Index, value);
        }

        /// <summary>
        /// Virtual so the proxy built by ViewModelSource raises change notifications and calls
        /// OnIntrusionSyncTypeChanged by naming convention.
        /// </summary>
        public virtual IntrusionSyncType IntrusionSyncType { get; set; }

        public void OnIntrusionSyncTypeChanged()
        {
            RaisePropertyChanged(() => IsSynced);
        }

        public bool IsSynced => IntrusionSyncType == IntrusionSyncType.Synced;
        public bool IsMissing => IntrusionSyncType == IntrusionSyncType.Missing;

        protected IntrusionImportItemViewModel(BoschPanelPeripheralInfo item = null) : base(item)
        {
        }

        /// <summary>
        /// The constructor is protected, so instances come from this factory, which returns the
        /// generated proxy subclass.
        /// </summary>
        public static IntrusionImportItemViewModel Create(BoschPanelPeripheralInfo item)
            => ViewModelSource.Create(() => new IntrusionImportItemViewModel(item));
    }
}
