/*
 * Decides whether a mouse-button event on the sender should be handled, and for tree views also
 * stores the clicked node's Object, Folder and Parameter. Other senders outside the listed element
 * types defer to SpecialSupported.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        bool IsSupported(object sender, MouseButtonEventArgs e)
        {
            if (sender is GridControl grid)
            {
                var rowHandle = grid.View.GetRowHandleByMouseEventArgs(e);
                // Clicks outside any row or on a group header are rejected; data rows fall through
                // to true.
                if (rowHandle == GridControl.InvalidRowHandle || grid.IsGroupRowHandle(rowHandle))
                {
                    return false;
                }
            }
            else if (sender is TreeView treeView)
            {
                var fe = e.OriginalSource as FrameworkElement;
                if (fe != null)
                {
                    // Matched by type name, so any view model whose name contains this text takes
                    // this path, and Item and Folder must exist at runtime.
                    if (fe.DataContext.GetType().Name.Contains("ItemNodeViewModel"))
                    {
                        // Only the edit-floorplans node sets "Edit"; other item nodes clear
                        // Parameter.
                        Parameter = fe.DataContext as EditFloorplansItemNodeViewModel != null ? "Edit" : null;
                        Object = ((dynamic)fe.DataContext).Item;
                        Folder = ((dynamic)fe.DataContext).Folder;
                    }
                    else if (fe.DataContext is FolderNodeViewModel folderNodeViewModel)
                    {
                        Object = folderNodeViewModel.Folder;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (!(sender is ComboBoxEdit || sender is Canvas || sender is TextBlock || sender is Grid))
            {
                if (SpecialSupported)
                    return true;

                return false;
            }

            return true;
        }
    }
}
