using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AssignReaderView.xaml
    /// </summary>
    public partial class AssignReaderView : DialogWindow
    {
        #region Declarations

        private AssignReaderViewModel AssignReaderViewModel { get; set; }

        #endregion

        #region Constructors

        public AssignReaderView()
        {
            InitializeComponent();

            // The typed view model reference is refreshed whenever DataContext changes, so
            // OnClosed unsubscribes the view model that is current at that moment.
            DataContextChanged += OnDataContextChanged;
            Closed += OnClosed;

            //call when we're created...
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();

            //...and when we're closing
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The cast throws if DataContext is not an AssignReaderViewModel. Setting DataContext to
        /// null keeps the last view model, which OnClosed releases.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => AssignReaderViewModel = (AssignReaderViewModel)DataContext ?? AssignReaderViewModel;

        /// <summary>
        /// Unsubscribes when the window closes, which releases the view model's subscriptions. This
        /// needs DataContext to have been assigned before the window closes.
        /// </summary>
        void OnClosed(object sender, System.EventArgs e) => AssignReaderViewModel.UnSubscribe();

        #endregion
    }
}
