/*
 * A license request made of environment, instance key, licensee and licensing contacts, a purchase
 * order, and the requested LicenseComponentModel entries, which stay null until assigned.
 */
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class LicenseRequestModel
    {
        public string Environment { get; set; }
        public string InstanceKey { get; set; }
        public ContactModel Licensee { get; set; }
        public ContactModel LicensedBy { get; set; }
        public string PurchaseOrder { get; set; }
        public ICollection<LicenseComponentModel> RequestingComponents { get; set; }
    }
}
