/*
 * Wraps a HolidayPresetsInfo item for a presets list, exposing a selection flag and a display name
 * through the base class's item-property accessors.
 */
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class HolidayPresetsItemViewModel : BaseViewModel<HolidayPresetsInfo>
    {
        public HolidayPresetsItemViewModel(HolidayPresetsInfo item) : base(item)
        {
        }

        public virtual bool IsHolidaySelected
        {
            get { return this.GetItemProperty(() => IsHolidaySelected); }
            set { this.SetItemProperty(() => IsHolidaySelected, value, null); }
        }
        public virtual string DisplayName { 
            get 
            {
                // The getter reads CommonName through GetItemProperty only while LongName is null,
                // and returns LongName otherwise; the setter writes CommonName in both cases.
                if(Item.LongName == null)
                     return this.GetItemProperty(() => CommonName); 
                else 
                     return Item.LongName; 
            }
            set { this.SetItemProperty(() => CommonName, value, null); }
        }
    }
}
