/*
 * Connects this user control's Loaded and Unloaded events to its PanelViewModel data context,
 * awaiting the asynchronous Loaded call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>Interaction logic for <see cref="CompanyView"/> view.</summary>
    public partial class CompanyView : UserControl
    {
        #region Constructor, destructor

        /// <summary>Constructor.</summary>
        public CompanyView()
        {
            InitializeComponent();
            // The cast expects DataContext to be a PanelViewModel when the event fires.
            Loaded += async (sender, e) => await ((PanelViewModel)this.DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)this.DataContext).Unloaded();
            return;
        }

        #endregion
    }
}
