namespace Lanmerel.Keep.Windows
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// IstarInputView class
    /// </summary>
    public partial class IstarInputView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IstarInputView"/> class.
        /// </summary>
        public IstarInputView()
        {
            // The view's DataContext must be a PanelViewModel; the casts below throw
            // InvalidCastException for any other type and NullReferenceException while it is null.
            this.InitializeComponent();
            // Loaded is awaited inside an async void handler, so a fault thrown by it is not
            // returned to the caller and surfaces on the dispatcher.
            this.Loaded += async (_, __) => await ((PanelViewModel)this.DataContext).Loaded();
            this.Unloaded += (_, __) => ((PanelViewModel)this.DataContext).Unloaded();
        }
    }
}
