using DevExpress.Mvvm;
using System;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The view models' short forms for the default messenger: this.Messenger(), this.Register&lt;T&gt;(handler), this.Send(message), this.PropertyName(() => X) and viewModel.Set(x => x.Property, value).
    /// </summary>
    public static class ViewModelMessengerExtensions
    {
        public static IMessenger Messenger(this object viewModel) => DevExpress.Mvvm.Messenger.Default;

        public static void Register<TMessage>(this object recipient, Action<TMessage> action) => DevExpress.Mvvm.Messenger.Default.Register(recipient, action);

        public static void Send<TMessage>(this object sender, TMessage message) => DevExpress.Mvvm.Messenger.Default.Send(message);

        public static string PropertyName<T>(this object viewModel, Expression<Func<T>> property) => BindableBase.GetPropertyName(property);

        public static T Set<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> property, TProperty value)
        {
            ((System.Reflection.PropertyInfo)((MemberExpression)property.Body).Member).SetValue(viewModel, value);
            return viewModel;
        }
    }
}
