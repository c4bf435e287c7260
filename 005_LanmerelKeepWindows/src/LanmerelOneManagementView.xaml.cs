/*
 * Backs the Lanmerel One management panel. It prints the PendingInvites grid when a print message
 * carries this panel's key. It forwards the control's Loaded and Unloaded events to the
 * PanelViewModel in its data context. It also follows data context changes so it can unregister
 * from the messenger once the view model reports IsClosed.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows;

/// <summary>
/// Interaction logic for LanmerelOneManagementView.xaml
/// </summary>
public partial class LanmerelOneManagementView : UserControl
{
    private LanmerelOneManagementViewModel LanmerelOneManagementViewModel { get; set; }

    public LanmerelOneManagementView()
    {
        InitializeComponent();
        // The handler casts DataContext to LanmerelOneManagementViewModel, so any other non-null
        // context throws.
        DataContextChanged += OnDataContextChanged;

        // Print support.
        Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
        {
            if (x.ItemKey == ((PanelViewModel)DataContext).Key)
            {
                GlobalContext.PrintTableView(
                    PendingInvites.View as TableView,
                    $"{Properties.Resources.Lanmerel_One_Management} {Properties.Resources._in} {LanmerelOneManagementViewModel.Folder.CommonName}",
                    false);
            }
        });

        // Loaded and Unloaded both read DataContext when the event fires, so they act on whichever
        // panel view model is current then.
        Loaded += async (sender, e) =>
        {
            await ((PanelViewModel)DataContext).Loaded();
        };

        Unloaded += (sender, e) =>
        {
            ((PanelViewModel)DataContext).Unloaded();
        };
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (LanmerelOneManagementViewModel != null)
            LanmerelOneManagementViewModel.PropertyChanged -= PropertyChanged;
        LanmerelOneManagementViewModel = (LanmerelOneManagementViewModel)DataContext;
        if (LanmerelOneManagementViewModel != null)
            LanmerelOneManagementViewModel.PropertyChanged += PropertyChanged;
    }

    private void PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Unregistering drops the print handler of a closed panel.
        if (e.PropertyName == nameof(LanmerelOneManagementViewModel.IsClosed) && LanmerelOneManagementViewModel.IsClosed)
        {
            Messenger.Default.Unregister(this);
        }
    }
}
