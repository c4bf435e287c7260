/*
 * Holds a Kone cabin access row; KoneCabins is a display string filled in by the list view model.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
  public class KoneCabinAccessListItemViewModel : InfoViewModel<KoneCabinAccessInfo>
  {
    public string KoneCabins { get; set; }

    public KoneCabinAccessListItemViewModel(KoneCabinAccessInfo koneCabinAccess) : base(koneCabinAccess) { }
  }
}
