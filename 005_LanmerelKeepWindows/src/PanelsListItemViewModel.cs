using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a view model for the panel list item
    /// </summary>
    public class PanelsListItemViewModel : InfoViewModel<BoschPanelInfo>
    {
        /// <summary>
        /// Gets the panel type
        /// </summary>
        public string TypeName => Item.GetType().Name.Replace("Info", "");

        /// <summary>
        /// Sets the panel info
        /// </summary>
        /// <param name="panel"></param>
        public PanelsListItemViewModel(BoschPanelInfo panel) : base(panel) { }
    }
}
