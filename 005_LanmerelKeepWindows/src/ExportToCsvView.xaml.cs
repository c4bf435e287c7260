using System.Windows;

namespace Lanmerel.Keep.Windows
{
    ///<summary>
    /// Interaction logic for ExportToCsvView.xaml
    ///</summary>
    public partial class ExportToCsvView
    {
        #region --Constructors--

        /// <summary>
        /// Default constructor used for Deployment.
        /// </summary>
        public ExportToCsvView()
        {
            // Builds the window with the csv and pdf radio buttons. Both share the default group,
            // so checking one unchecks the other.
            InitializeComponent();
        }

        #endregion
    }
}
