/*
 * Plain data holder for a visitor address entry: its AddressType, Number and SubType.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    public class  VisitorAddressViewModel
    {
        public AddressType AddressType { get; set; }
        public string Number { get; set; }
        public string SubType { get; set; }
    }
}
