using System.Globalization;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The client's start: the language and theme from UserSettings, the splash screen (the IdP one
    /// when an IdP token was passed), then MainView with its MainViewModel. MainView closes the
    /// splash once loaded and shows the login on ContentRendered; Tokens.Shutdown ends the program.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            GlobalContext.StartUpArguments = e.Args;

            if (UserSettings.Default.Language != null)
                TranslationSource.Instance.CurrentCulture = new CultureInfo(UserSettings.Default.Language);
            GlobalContext.ChangedTheme(UserSettings.Default.Theme);

            if (GlobalContext.ParseIdpToken(e.Args) != null)
                DXSplashScreen.Show<SplashScreenViewIdp>();
            else
                DXSplashScreen.Show<SplashScreenView>();

            Messenger.Default.Register<string>(this, Tokens.Shutdown, x => Shutdown());

            GlobalContext.MainView = new MainView { DataContext = ViewModelSource.Create(() => new MainViewModel()) };
            MainWindow = GlobalContext.MainView;
            GlobalContext.MainView.Show();
        }
    }
}
