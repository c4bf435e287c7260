using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.Xpf.LayoutControl;

namespace Lanmerel.Keep.Windows {
    public partial class LayoutGroup : LayoutControl {
        public string Header {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
        /// <summary>
        /// Header defaults to null, and each change runs OnHeaderChanged to resize the top drop
        /// area row.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(LayoutGroup), new PropertyMetadata(null, new PropertyChangedCallback(OnHeaderChanged)));
        static void OnHeaderChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            // FindName returns null before the template is applied, so the resize is skipped until
            // OnLoaded calls this again.
            var topDropAreaRow = ((LayoutGroup)target).Template.FindName("TopDropAreaRow", (LayoutGroup)target) as RowDefinition;
            if(topDropAreaRow != null) {
                // Any non-null header gives the row 34 pixels; a null header gives it 18.
                topDropAreaRow.Height = ((LayoutGroup)target).Header != null ? new GridLength(34) : new GridLength(18);
            }
        }

        public LayoutGroup() { InitializeComponent(); }

        protected override void OnLoaded(object sender, RoutedEventArgs e) {
            base.OnLoaded(sender, e);
            // Reapplies the header sizing now that the template parts exist; the callback ignores
            // its event args, so default ones are passed.
            OnHeaderChanged(this, new DependencyPropertyChangedEventArgs());
            // Null args are passed because this override never reads them; it only needs to
            // refresh the center drop area.
            AssignedControlsCollectionChanged(sender, null);
        }
        protected override void AssignedControlsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            base.AssignedControlsCollectionChanged(sender, e);
            var centerDropArea = Template.FindName("CenterDropArea", this) as Border;
            if(centerDropArea != null) {
                // With no assigned controls, the area gets a red border and a transparent
                // background, which WPF hit-tests; once any control is assigned, both are cleared
                // to null.
                centerDropArea.BorderBrush = CustomFormControl.AssignedControls.Any() ? null : Brushes.Red;
                centerDropArea.Background = CustomFormControl.AssignedControls.Any() ? null : Brushes.Transparent;
            }
        }
    }
}
