/*
 * Dialog window that passes its load handler on to the view model, awaiting the view model's
 * asynchronous Loaded step.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for InstanceView.xaml
    /// </summary>
    public partial class InstanceView : DialogWindow
    {
        public InstanceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// As an async void handler, any exception from Loaded() reaches the dispatcher rather than
        /// a caller.
        /// </summary>
        private async void InstanceLoaded(object sender, RoutedEventArgs e)
        {
            await ((InstanceViewModel)DataContext).Loaded();
        }
    }
}
