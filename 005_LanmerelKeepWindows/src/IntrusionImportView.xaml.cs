/*
 * Dialog code-behind that forwards Loaded and Unloaded to the DataContext as a PanelViewModel. It
 * keeps a typed IntrusionImportViewModel reference to that context. On close it unsubscribes that
 * view model and clears the owning panel's IntrusionImport.
 */
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;
using Environment = System.Environment;
using DevExpress.XtraPrinting;

namespace Lanmerel.Keep.Windows
{
    public partial class IntrusionImportView : DialogWindow
    {
        private IntrusionImportViewModel IntrusionImportViewModel { get; set; }

        public IntrusionImportView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Closed += OnClosed;

            // The cast assumes the DataContext is already a PanelViewModel by the time the window
            // loads.
            Loaded += async (sender, e) => await ((PanelViewModel) DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel) DataContext).Unloaded();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
                IntrusionImportViewModel = (IntrusionImportViewModel)DataContext;
        }

        private void OnClosed(object sender, System.EventArgs e)
        {
            // Uses the reference cached in OnDataContextChanged rather than reading DataContext
            // again.
            IntrusionImportViewModel.UnSubscribe();

            IntrusionImportViewModel.IntrusionPanel.IntrusionImport = null;
        }
    }
}
