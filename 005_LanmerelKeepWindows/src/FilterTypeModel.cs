/*
 * Names a filter's type and its generic type as plain strings.
 */
namespace Lanmerel.Keep.Windows
{
    public class FilterTypeModel
    {
        public string Type { get; set; }
        public string GenericType { get; set; }
    }
}
