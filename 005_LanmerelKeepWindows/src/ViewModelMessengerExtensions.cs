using DevExpress.Mvvm;
using System;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The view models' short forms for the default messenger: this.Messenger(), this.Register&lt;T&gt;(handler) and this.Send(message).
    /// </summary>
    public static class ViewModelMessengerExtensions
    {
        public static IMessenger Messenger(this object viewModel) => DevExpress.Mvvm.Messenger.Default;

        public static void Register<TMessage>(this object recipient, Action<TMessage> action) => DevExpress.Mvvm.Messenger.Default.Register(recipient, action);

        public static void Send<TMessage>(this object sender, TMessage message) => DevExpress.Mvvm.Messenger.Default.Send(message);
    }
}
