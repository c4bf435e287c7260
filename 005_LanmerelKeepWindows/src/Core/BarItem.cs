using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// A menu button described by a view model (an event's camera and floorplan buttons, a
    /// controller's commands); the views turn each into a bar button.
    /// </summary>
    public class BarItem
    {
        public object Content { get; set; }

        public ImageSource Glyph { get; set; }

        public ICommand Command { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public bool? IsChecked { get; set; }

        public bool IsSeparator { get; set; }

        /// <summary>
        /// Sub-items: the item is then a sub-menu.
        /// </summary>
        public ObservableCollection<BarItem> Items { get; set; }
    }
}
