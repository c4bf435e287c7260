/*
 * Lists a Dorvevia input row and adds the name of its "Downstream" link, which is null when there
 * is none; SingleOrDefault throws if there is more than one.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
  public class InputsListItemViewModel : InfoViewModel<DorveviaInputInfo>
  {
    public InputsListItemViewModel(DorveviaInputInfo input) : base(input)
    {

    }

    public string ConnectedTo
    {
      get
      {
        return Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream")?.CommonName;
      }
    }
  }
}
