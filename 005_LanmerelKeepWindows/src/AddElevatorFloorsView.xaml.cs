/*
 * Code-behind for a dialog that passes its Loaded and Unloaded events to a PanelViewModel
 * DataContext, and sets AllComponentsLoaded on its AddElevatorFloorsViewModel once that model is
 * initialised and the window has been activated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Ribbon;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AddElevatorFloorsView.xaml
    /// </summary>
    public partial class AddElevatorFloorsView : DialogWindow
    {
        public bool IsRendered { get; set; }

        public AddElevatorFloorsView()
        {
            InitializeComponent();
            // The casts need the DataContext to be a PanelViewModel by the time the window loads.
            Loaded += async (object sender, RoutedEventArgs e) =>
            {
                await ((PanelViewModel)this.DataContext).Loaded();
            };
            Unloaded += (object sender, RoutedEventArgs e) =>
            {
                ((PanelViewModel)this.DataContext).Unloaded();
            };
        }

        /// <summary>
        /// IsRendered makes this happen only once. Activations that come before vm.IsInitialized is
        /// true are ignored, so a later activation sets the flag.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            if (base.DataContext is AddElevatorFloorsViewModel vm)
            {
                if (!IsRendered && vm.IsInitialized)
                {
                    IsRendered = true;
                    vm.AllComponentsLoaded = true;
                }
            }
        }
    }
}
