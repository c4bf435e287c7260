using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Interaction logic for CopyCardPinView.xaml
    /// </summary>
    public partial class CopyCardPinView : DialogWindow {
        /// <summary>
        /// Builds the element tree from CopyCardPinView.xaml, so the SearchBox field is null until
        /// this call returns.
        /// </summary>
        public CopyCardPinView() {
            InitializeComponent();
        }
    }
}

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Interaction logic for CreateFloorView.xaml
    /// </summary>
    public partial class CreateFloorView : DialogWindow {
        /// <summary>
        /// Layout comes from CreateFloorView.xaml, whose root must stay local:DialogWindow to match
        /// this base class.
        /// </summary>
        public CreateFloorView() {
            InitializeComponent();
        }
    }
}
