using System.Windows;

namespace Lanmerel.Keep.Windows
{
    ///<summary>
    /// Interaction logic for ExportReportView.xaml
    ///</summary>
    public partial class ExportReportView
    {
        #region --Constructors--

        /// <summary>
        /// Default constructor used for Deployment.
        /// </summary>
        public ExportReportView()
        {
            // Builds the DialogWindow declared in the XAML; the markup adds no content.
            InitializeComponent();
        }

        #endregion
    }
}
