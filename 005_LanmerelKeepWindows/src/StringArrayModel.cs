/*
 * Wraps a string array so it can be passed as one object.
 */
namespace Lanmerel.Keep.Windows {
    public class StringArrayModel {
        public string[] StringArray { get; set; }
    }
}
