using System.Linq;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a view model for the outputs list item
    /// </summary>
    public class OutputsListItemViewModel : InfoViewModel<DorveviaOutputInfo>
    {
        /// <summary>
        /// Gets what the output is connected to
        /// </summary>
        public string ConnectedTo => Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Downstream")?.CommonName;

        /// <summary>
        /// Sets the output info
        /// </summary>
        /// <param name="output"></param>
        public OutputsListItemViewModel(DorveviaOutputInfo output) : base(output) { }
    }
}
