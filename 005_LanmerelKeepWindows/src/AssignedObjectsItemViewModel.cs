/*
 * Wraps one BaseInfo as a list item; the protected constructor forces use of Create, which builds
 * a ViewModelSource POCO proxy.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows {
  public class AssignedObjectsItemViewModel : InfoViewModel<BaseInfo> {
    protected AssignedObjectsItemViewModel(BaseInfo item) : base(item) {
    }

    public static AssignedObjectsItemViewModel Create(BaseInfo item) {
      return ViewModelSource.Create(() => new AssignedObjectsItemViewModel(item));
    }
  }
}
