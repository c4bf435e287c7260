/*
 * Hosts the area assignment editor and passes its Loaded and Unloaded events to the data context's
 * Loaded and Unloaded methods, awaiting Loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class AreaAssignmentView : UserControl
    {
        public AreaAssignmentView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }
    }
}
