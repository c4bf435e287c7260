/*
 * Hosts the welcome page's WebView2 and ties it to its view model's life cycle. The constructor
 * forwards Loaded and Unloaded to the DataContext and starts creating the browser environment
 * without waiting for it to finish. The DataContext is tracked so that, once the view model
 * reports IsInitialized, the banner row is sized and script errors are set to be hidden. Completed
 * navigations reveal the web view and hide the loading image.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Lanmerel.Keep.WebApi.Wrapper;
using System.IO;
using WpfApp = System.Windows.Application;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for WelcomePageView.xaml
    /// </summary>
    public partial class WelcomePageView : UserControl
    {
        private WelcomePageViewModel WelcomePageViewModel { get; set; }

        public WelcomePageView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            // Both handlers cast DataContext to PanelViewModel. The control must therefore have
            // such a DataContext when it loads and unloads, or the cast throws.
            Loaded += async (sender, e) => { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };

            // InitializeAsync is async void, so construction finishes before the browser is ready
            // and its errors never reach the caller.
            InitializeAsync();
        }

        private async void InitializeAsync()
        {
            try
            {
                // A null first argument lets WebView2 use the installed runtime. The user data
                // folder is the system temp path, because Path.Combine given a single path returns
                // it unchanged.
                var env = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath()), null);
                await webView.EnsureCoreWebView2Async(env);
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(WelcomePageView), nameof(InitializeAsync));
                System.Console.WriteLine(e.Message);
            }
            
        }
        
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (WelcomePageViewModel != null)
                WelcomePageViewModel.PropertyChanged -= PropertyChanged;
            // A DataContext that is not a WelcomePageViewModel makes this cast throw. A null
            // DataContext leaves no view model subscribed.
            WelcomePageViewModel = (WelcomePageViewModel)DataContext;

            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (WelcomePageViewModel != null)
                WelcomePageViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(WelcomePageViewModel.IsInitialized):
                    if (WelcomePageViewModel.IsInitialized)
                    {
                        try
                        {
                            // The banner row is 100 pixels high when ShowBanner is set and
                            // collapses to zero otherwise.
                            BannerRow.Height = WelcomePageViewModel.WelcomePage.ShowBanner ? new GridLength(100) : new GridLength(0);
                            HideScriptErrors(webView, true);
                        }
                        catch(System.Exception ex)
                        {
                            GlobalContext.HandleException(ex, nameof(WelcomePageView), nameof(PropertyChanged));
                        }
                    }
                    break;
            }
        }
        
        public void HideScriptErrors(WebView2 wb, bool hide)
        {
            // The private field is looked up by name through reflection. When WebView2 has no such
            // field, the call returns and changes nothing.
            var fiComWebBrowser = typeof(WebView2).GetField("_axIWebBrowser2",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            var objComWebBrowser = fiComWebBrowser.GetValue(wb);
            // If the field is not yet set, the call is repeated when the control's Loaded event
            // fires.
            if (objComWebBrowser == null) {
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide); 
                return;
            }
            // The late-bound COM property Silent is set to the hide flag.
            objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] {hide});
        }
        private void WebBrowserLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            LoadingImage.Visibility = Visibility.Hidden;
        }
        private void WebBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
        }
        private void webView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Runs for every completed navigation, whatever its outcome.
            webView.Visibility = Visibility.Visible;
            LoadingImage.Visibility = Visibility.Hidden;
        }
    }
}
