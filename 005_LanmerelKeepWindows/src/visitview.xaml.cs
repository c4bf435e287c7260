/*
 * Code-behind for the visit view. The constructor ties the view's load and unload events to the
 * view model. Update clears the search box's chosen person when that person is already a new,
 * non-removed visitor or a host.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows;

public partial class VisitView
{
    public VisitView()
    {
        InitializeComponent();

        // Both handlers cast DataContext when the event fires, so it must be a PanelViewModel by
        // then or the cast throws.
        Loaded += async (_, _) => await ((PanelViewModel)DataContext).Loaded();
        Unloaded += (_, _) => ((PanelViewModel)DataContext).Unloaded();
    }

    private void Update(object sender, EditValueChangedEventArgs e)
    {
        var searchBox = (SearchBox)sender;
        var shouldClear = false;

        // A null selection ends the handler at once, and so does the null that is set below.
        if (searchBox.EditValue != null && ((VisitViewModel)DataContext).IsInitialized)
        {
            if (((VisitViewModel)DataContext).Visitors.Any())
            {
                // Removed visitors and visitors that aren't new are not counted, so choosing one
                // of them again is not blocked.
                if (((VisitViewModel)DataContext)
                    .Visitors
                    .Where(x => x.Item != null)
                    .Count(y =>
                        y.Status != AttendeeStatus.Removed &&
                        y.IsNewVisitor &&
                        y.Item.Key != null &&
                        y.Item.Key == ((PersonInfo)searchBox.EditValue).Key) > 0)
                {
                    shouldClear = true;
                }
            }

            if (((VisitViewModel)DataContext).Hosts.Any())
            {
                // Hosts are matched on key alone, with no status check.
                if (((VisitViewModel)DataContext)
                    .Hosts
                    .Where(x => x.Item != null)
                    .Count(y => y.Item.Key == ((PersonInfo)searchBox.EditValue).Key) > 0)
                {
                    shouldClear = true;
                }
            }

            if (shouldClear)
            {
                searchBox.EditValue = null;
            }
        }
    }
}
