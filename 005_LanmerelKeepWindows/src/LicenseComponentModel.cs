/*
 * One license component entry, giving when and under which purchase order it was acquired, its
 * product code, and its added, current and previous values; display names come from GlobalContext
 * lookups.
 */
using Lanmerel.Keep.Windows.Properties;
using System;

namespace Lanmerel.Keep.Windows
{
    public class LicenseComponentModel
    {
        public DateTime AcquiredOn { get; set; }
        public string PurchaseOrder { get; set; }
        public string PrivateProductCode { get; set; }
        public int ValueAdded { get; set; }
        public int CurrentValue { get; set; }
        public int PreviousValue { get; set; }

        public string FriendlyName
        {
            get
            {
                // Only the exact code "FN-V3DS" returns the local Add_Data_Retention_Days resource
                // text; every other code, null included, is passed to GlobalContext.
                if (PrivateProductCode != "FN-V3DS")
                {
                    return GlobalContext.GetFriendlyName(PrivateProductCode);
                };
                return Resources.Add_Data_Retention_Days;
            }
        }

        /// <summary>
        /// Looked up again on every read; the result is not cached.
        /// </summary>
        public string PriceBookName => GlobalContext.GetPriceBookName(PrivateProductCode);
    }
}
