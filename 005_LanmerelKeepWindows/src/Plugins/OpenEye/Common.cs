/*
 * Lets a user pick a company and then one of that company's devices in a dialog. It also holds a
 * helper that searches up the visual tree, and plain property classes for companies, devices,
 * metadata and stored credentials. The dialog gets the company list and a device list per company
 * up front. It swaps the device list whenever the company changes, and exposes the chosen IDs
 * after OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows.Plugins.OpenEye
{
    public partial class SelectDevice : Window 
    {
        /// <summary>
        /// Keyed by company Id; looked up each time the company selection changes.
        /// </summary>
        private Dictionary<string, Devices> DevicesForCompanies;

        public SelectDevice(Companies companies, Dictionary<string, Devices> devicesForCompanies)
        {
            InitializeComponent();
            CompanyComboBox.ItemsSource = companies.Content;
            CompanyComboBox.SelectedValue = companies.Content.FirstOrDefault()?.Id;
            // The handler is attached after the first company is selected, so that initial
            // selection does not run it.
            CompanyComboBox.SelectionChanged += CompanyComboBoxSelectionChanged;

            // The first device list comes from the dictionary's first entry, not from a lookup by
            // the selected company; with an empty dictionary the device box starts with no items.
            DeviceComboBox.ItemsSource =     devicesForCompanies.Any() == true ? 
                                                devicesForCompanies.First().Value.Content : 
                                                null;
            DeviceComboBox.SelectedValue = devicesForCompanies.Any() == true ?
                                                devicesForCompanies.First().Value.Content.FirstOrDefault()?.Id : 
                                                null;
            DevicesForCompanies = devicesForCompanies;
        }

        private void CompanyComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Single needs an entry whose key equals the selected company Id, and throws
            // InvalidOperationException when there is none.
            DeviceComboBox.ItemsSource = DevicesForCompanies.Single(x => x.Key == (string)CompanyComboBox.SelectedValue).Value.Content;
            DeviceComboBox.SelectedValue = DevicesForCompanies.Single(x => x.Key == (string)CompanyComboBox.SelectedValue).Value.Content.FirstOrDefault()?.Id;
        }

        public string CompanyId => (string)CompanyComboBox.SelectedValue;

        public string DeviceId => (string)DeviceComboBox.SelectedValue;

        private void Ok(object sender, RoutedEventArgs e)
        {
            // Makes ShowDialog return true, so the caller can then read CompanyId and DeviceId.
            DialogResult = true;
            Close();
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Returns the nearest ancestor of type T, never the child itself, or null once the root is
        /// passed; for a Button inside a Grid inside a Window, asking for Window skips the Grid.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);

            if (parent is null)
                return null;

            if (parent is T p)
                return p;

            return FindVisualParent<T>(parent);
        }
    }

    public class Companies
    {
        public Company[] Content { get; set; }
    }

    public class Company
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class Devices
    {
        public Device[] Content { get; set; }
    }

    public class Device
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Host { get; set; }

        public int? Port { get; set; }

        public string Protocol { get; set; }

        public string RvtSeconds { get; set; }

        public string Mfg { get; set; }

        public string Oem { get; set; }

        public string ProdLine { get; set; }

        public string SoftVer { get; set; }
    }

    public class Metadata
    {
        public string Server { get; set; }

        public string CompanyId { get; set; }

        public string DeviceId { get; set; }
    }

    public class UserCredentials
    {
        public string Server { get; set; }

        public string CompanyId { get; set; }

        public string DeviceId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public class RootObject
        {
            /// <summary>
            /// Starts as an empty list, so it can be added to without a null check.
            /// </summary>
            public List<UserCredentials> UserCredentials { get; set; } = new List<UserCredentials>();

        }
    }
}
