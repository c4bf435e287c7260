/*
 * Code-behind for a view showing a DevExpress rich-text document: it pads the simple view once the
 * document loads and trims the right-click menu down to Copy.
 */
using System;
using System.Windows;

using DevExpress.Portable;
using DevExpress.Xpf.RichEdit;
using DevExpress.Xpf.RichEdit.Menu;

namespace Lanmerel.Keep.Windows
{
    ///<summary>
    /// Interaction logic for EulaView.xaml
    ///</summary>
    public partial class EulaView
    {
        #region --Constructors--

        /// <summary>
        /// Default constructor used for Deployment.
        /// </summary>
        public EulaView()
        {
            InitializeComponent();
        }

        #endregion
        #region --Event Handlers--
        private void RichEdit_DocumentLoaded(object sender, EventArgs e)
        {
            RichEdit.Views.SimpleView.Padding = new PortablePadding(5, 0, 10, 0);
        }
        private void OnRightClick(object sender, PopupMenuShowingEventArgs e)
        {
            // Removes every entry that is not a RichEditMenuItem whose Content equals "Copy", so
            // the menu ends up empty if no such item exists.
            e.Menu.Items.RemoveAll(x => !(x is RichEditMenuItem item) || !item.Content.Equals("Copy"));
        }

        #endregion
    }
}
