/*
 * Code-behind for a form control that exposes two bindable FrameworkElement dependency properties,
 * RootContainer and Container. It also keeps a reference to whichever LayoutGroup raises the
 * Loaded event wired to LayoutGroupLoaded.
 */
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.LayoutControl;


namespace Lanmerel.Keep.Windows
{
    public partial class CustomForm
    {
        public FrameworkElement RootContainer
        {
            get { return (FrameworkElement)GetValue(RootContainerProperty); }
            set { SetValue(RootContainerProperty, value); }
        }
        public static readonly DependencyProperty RootContainerProperty =
            DependencyProperty.Register("RootContainer", typeof(FrameworkElement), typeof(CustomForm));

        public FrameworkElement Container
        {
            get { return (FrameworkElement)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }
        public static readonly DependencyProperty ContainerProperty =
            DependencyProperty.Register("Container", typeof(FrameworkElement), typeof(CustomForm));

        /// <summary>
        /// Plain property with no change notification; it is null until LayoutGroupLoaded runs and
        /// is overwritten each time that handler runs.
        /// </summary>
        public LayoutGroup ItemsPanelTemplate { get; set; }

        public CustomForm()
        {
            InitializeComponent();
        }

        private void LayoutGroupLoaded(object sender, RoutedEventArgs e)
        {
            ItemsPanelTemplate = (LayoutGroup)sender;
        }
    }
}
