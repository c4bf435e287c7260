namespace Lanmerel.Keep.Windows
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// IstarOutputView class
    /// </summary>
    public partial class IstarOutputView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IstarOutputView"/> class.
        /// </summary>
        public IstarOutputView()
        {
            // The view's DataContext must be a PanelViewModel; the casts below throw for any other
            // type or while it is still null.
            this.InitializeComponent();
            this.Loaded += async (_, __) => await ((PanelViewModel)this.DataContext).Loaded();
            this.Unloaded += (_, __) => ((PanelViewModel)this.DataContext).Unloaded();
        }
    }
}
