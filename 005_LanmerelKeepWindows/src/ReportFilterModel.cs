/*
 * Describes one report filter by its type name and whether it's required.
 */
namespace Lanmerel.Keep.Windows {
    public class ReportFilterModel {
        public string Type { get; set; }
        public bool IsRequired { get; set; }
    }
}
