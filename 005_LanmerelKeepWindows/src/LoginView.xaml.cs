/*
 * Login dialog that closes itself when the default messenger delivers a LoggedIn message, and
 * passes a mouse click on to the view model's QR login.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : DialogWindow
    {
        public LoginView()
        {
            this.InitializeComponent();
            // The handler is keyed on the LoggedIn token, and the string payload is ignored.
            Messenger.Default.Register<string>(this, Tokens.LoggedIn, x => this.LoggedIn());
        }

        private void LoggedIn()
        {
            Close();
            
        }
        private async void QrLogin(object sender, MouseButtonEventArgs e)
        {
            await ((LoginViewModel)DataContext).QRLogin();
        }

    }
}
