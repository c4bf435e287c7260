/*
 * License request naming an environment, an instance key, the licensing and licensee companies, a
 * purchase order, and the requested components with their ValueAdded counts.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class LicenseRequest 
    {
        public String Environment { get; set; }
        public String InstanceKey { get; set; }
        public LicenseCompany LicensedBy { get; set; }
        public LicenseCompany Licensee { get; set; }
        public String PurchaseOrder { get; set; }
        public RequestingComponent[] RequestingComponents { get; set; }
    }
}
