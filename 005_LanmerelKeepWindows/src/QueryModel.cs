/*
 * Wraps a single query string so it can be passed as one model.
 */
namespace Lanmerel.Keep.Windows {
    public class QueryModel {

        // Properties
        public string Query { get; set; }
    }
}
