/*
 * Wraps an input scanner record as a list row, adding nothing to its base.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class CustomResistanceListItemViewModel : InfoViewModel<InputScannerInfo>
    {
        public CustomResistanceListItemViewModel(InputScannerInfo item) : base(item)
        {
        }
    }
}
