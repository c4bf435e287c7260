using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Opens in the browser the address held by the property TargetPropertyName of PropertyOwner.
    /// </summary>
    public class OpenWebPageCommand : Freezable, ICommand
    {
        public static readonly DependencyProperty PropertyOwnerProperty = DependencyProperty.Register(nameof(PropertyOwner), typeof(object), typeof(OpenWebPageCommand));

        public object PropertyOwner { get => GetValue(PropertyOwnerProperty); set => SetValue(PropertyOwnerProperty, value); }

        public string TargetPropertyName { get; set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            var url = PropertyOwner?.GetType().GetProperty(TargetPropertyName)?.GetValue(PropertyOwner) as string;
            if (!string.IsNullOrWhiteSpace(url))
                Process.Start(url);
        }

        protected override Freezable CreateInstanceCore() => new OpenWebPageCommand();
    }
}
