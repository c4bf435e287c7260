/*
 * Wraps one FloorInfo as a numbered slot for an elevator reader. FloorNumber gives the slot, and
 * the floor held there is Item, exposed as Floor, which may be null for an empty slot.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
    public class FloorItemViewModel : BaseViewModel<FloorInfo>
    {
        #region Properties

        public string PreviousFloorKey { get; set; }
        public FolderInfo Folder { get; set; }
        /// <summary>
        /// Alias for Item that raises its own Floor notice, so bindings to Floor update when the
        /// slot is reassigned.
        /// </summary>
        public virtual FloorInfo Floor
        {
            get
            {
                return Item;
            }
            set
            {
                Item = value;
                RaisePropertyChanged(()=>Floor);
            }
        }
        public FloorViewMode Type { get; set; }
        public int FloorNumber{ get; set; }
        public bool IsLoaded{ get; set; }
        public virtual string DisplayName { get => GetItemProperty(() => CommonName); set => SetItemProperty(() => CommonName, value); }

        #endregion

        #region Exposed Methods

        public FloorItemViewModel(FolderInfo folder, FloorInfo item = null) : base(item)
        {
            Folder = folder;
        }
        #endregion
    }
}
