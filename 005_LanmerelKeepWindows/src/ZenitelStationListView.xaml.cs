/*
 * Code-behind for a WPF user control; the constructor only loads the layout from its XAML.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Windows;
using System.Windows.Controls;
using MongoDB.Bson;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
    public partial class ZenitelStationListView : UserControl
    {
        public ZenitelStationListView()
        {
            // Must run before any code touches named elements, which are null until the markup
            // loads.
            InitializeComponent();
        }
    }
}
