/*
 * Wraps a single string value so it can be passed as one model.
 */
namespace Lanmerel.Keep.Windows {
    public class ValueModel {

        // Properties
        public string Value { get; set; }
    }
}
