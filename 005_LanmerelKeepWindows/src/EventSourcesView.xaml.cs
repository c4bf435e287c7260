using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for EventSourcesView.xaml
    /// </summary>
    public partial class EventSourcesView
    {
        public EventSourcesView()
        {
            // Builds the DialogWindow declared in the XAML, which adds no content of its own.
            InitializeComponent();
        }
    }
}
