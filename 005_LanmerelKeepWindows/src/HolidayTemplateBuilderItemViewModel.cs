/*
 * Holds one settable CommonName string for a template-builder item.
 */
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public class HolidayTemplateBuilderItemViewModel
    {
        public virtual string CommonName { get; set; }
    }
}
