/*
 * Wraps a BaseInfo as a list row, exposing the common name of its single Controller link, or null
 * when there is none.
 */
using System.Linq;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class TriggersAndProceduresListItemViewModel : InfoViewModel<BaseInfo>
    {
        public string Controller => Item.ObjectLinks.SingleOrDefault(x => x.Relation == nameof(Controller))?.CommonName;
        public TriggersAndProceduresListItemViewModel(BaseInfo triggerAndProcedure) : base(triggerAndProcedure)
        {
        }
    }
}
