using System.Windows;

namespace Lanmerel.Keep.Windows
{
    ///<summary>
    /// Interaction logic for ErrorDetailsView.xaml
    ///</summary>
    public partial class ErrorDetails
    {
        #region Constructors

        /// <summary>
        /// View for displaying Error Details.
        /// </summary>
        public ErrorDetails()
        {
            // Builds the DialogWindow declared in the XAML; the markup adds no content, so the
            // window starts empty.
            InitializeComponent();
        }

        #endregion
    }
}
