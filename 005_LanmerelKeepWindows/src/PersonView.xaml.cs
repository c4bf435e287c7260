/*
 * Forwards this control's lifecycle to the view model in its DataContext: Loaded awaits the
 * PanelViewModel's Loaded and Unloaded calls its Unloaded, so DataContext must be a PanelViewModel
 * at both times. Each DataContext change moves a PropertyChanged subscription to the current
 * PersonViewModel. The other handlers commit grid edits as values change, stop mouse-wheel
 * scrolling, pass printing to the view model, and provide helpers for matching orientations and
 * parsing colours.
 */
using System;
using System.ComponentModel;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Printing;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonView : UserControl
    {
        private PersonViewModel PersonViewModel { get; set; }

        public PersonView()
        {
           InitializeComponent();
           this.DataContextChanged += OnDataContextChanged;
           // The async lambda runs on a void event, so the Loaded event returns before the view
           // model's Loaded task completes.
           this.Loaded += async (sender, e) =>
           {
               await ((PanelViewModel)this.DataContext).Loaded();
           };
           this.Unloaded += (sender, e) =>
           {
               ((PanelViewModel)this.DataContext).Unloaded();
           };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the previous model first stops an old view model from still
            // calling into this view.
            if (PersonViewModel != null)
                PersonViewModel.PropertyChanged -= PersonViewModelPropertyChanged;
            // Every DataContext change moves the PropertyChanged handler, and a DataContext
            // that is not a PersonViewModel throws here.
            PersonViewModel = (PersonViewModel)this.DataContext;

            if (PersonViewModel != null)
                PersonViewModel.PropertyChanged += PersonViewModelPropertyChanged;
        }

        private void PersonViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            (sender as TableView).PostEditor();
        }

        private void DisableMouseWheelScroll(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled stops its routing, so it does not scroll the element
            // or its parents.
            e.Handled = true;
        }

        private bool CompareOrientation(PageOrientation? page, BadgeTypeOrientations badge)
        {
            // Only equal orientations match; a null page orientation matches neither case and
            // gives false.
            return (badge == BadgeTypeOrientations.Portrait && page == PageOrientation.Portrait) ||
                   (badge == BadgeTypeOrientations.Landscape && page == PageOrientation.Landscape);
        }

        private void Print(object sender, RoutedEventArgs e)
        {
            ((PersonViewModel)DataContext).Print();
        }

        private SolidColorBrush SolidColorBrushConverter(string color, SolidColorBrush defaultColor)
        {
            try
            {
                // Accepts colour names or hex strings such as "#FF0000"; a null string gives the
                // default, as does text that raises FormatException.
                return color != null ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(color)) : defaultColor;
            }
            catch (FormatException)
            {
                return defaultColor;
            }
        }

        private void Controllers_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Console.WriteLine(sender);
            Console.WriteLine(e);
        }
    }
}
