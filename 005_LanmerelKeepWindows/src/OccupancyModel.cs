/*
 * Bindable single integer occupancy value, with its display label read from the resource key
 * Occupancy, for use in input dialogs.
 */
using V = Lanmerel.Keep.Windows.Properties.Resources;
using DevExpress.Mvvm;
using System.ComponentModel.DataAnnotations;

namespace Lanmerel.Keep.Windows
{
    public class OccupancyModel : BindableBase
    {
        [Display(Name = "Occupancy", ResourceType = typeof(V))]
        public int Occupancy
        {
            get { return GetProperty(() => Occupancy); }
            set { SetProperty(() => Occupancy, value); }
        }
    }
}
