// Stand-in for the DevExpress.Mvvm commands (CommandBase, DelegateCommand, DelegateCommand<T>, AsyncCommand) of DevExpress.Mvvm v22.2.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DevExpress.Mvvm {
    // CanExecute is asked again on the explicit RaiseCanExecuteChanged and, under WPF, whenever CommandManager suggests a requery.
    public abstract class CommandBase : ICommand {
        EventHandler canExecuteChanged;

        public event EventHandler CanExecuteChanged {
            add { canExecuteChanged += value; Requery(value, true); }
            remove { canExecuteChanged -= value; Requery(value, false); }
        }

        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);
        public void RaiseCanExecuteChanged() => canExecuteChanged?.Invoke(this, EventArgs.Empty);

        static void Requery(EventHandler handler, bool add) {
            try { RequeryCore(handler, add); } catch (System.IO.IOException) { }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RequeryCore(EventHandler handler, bool add) {
            if (add) CommandManager.RequerySuggested += handler;
            else CommandManager.RequerySuggested -= handler;
        }
    }

    public class DelegateCommand<T> : CommandBase {
        readonly Action<T> executeMethod;
        readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null) { }
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod;
        }

        public bool CanExecute(T parameter) => canExecuteMethod == null || canExecuteMethod(parameter);
        public void Execute(T parameter) { if (CanExecute(parameter)) executeMethod(parameter); }
        public override bool CanExecute(object parameter) => CanExecute(Convert(parameter));
        public override void Execute(object parameter) => Execute(Convert(parameter));

        static T Convert(object parameter) => parameter == null ? default(T) : (T)parameter;
    }

    public class DelegateCommand : DelegateCommand<object> {
        public DelegateCommand(Action executeMethod) : this(executeMethod, null) { }
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(_ => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : _ => canExecuteMethod()) { }
        public void Execute() => Execute(null);
        public bool CanExecute() => CanExecute(null);
    }

    public class AsyncCommand<T> : CommandBase {
        readonly Func<T, Task> executeMethod;
        readonly Func<T, bool> canExecuteMethod;
        bool isExecuting;

        public AsyncCommand(Func<T, Task> executeMethod, Func<T, bool> canExecuteMethod = null) {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod;
        }

        public bool IsExecuting {
            get => isExecuting;
            private set { isExecuting = value; RaiseCanExecuteChanged(); }
        }

        public override bool CanExecute(object parameter) =>
            !IsExecuting && (canExecuteMethod == null || canExecuteMethod(parameter == null ? default(T) : (T)parameter));

        public override async void Execute(object parameter) => await ExecuteAsync(parameter == null ? default(T) : (T)parameter);

        public async Task ExecuteAsync(T parameter) {
            if (!CanExecute(parameter)) return;
            IsExecuting = true;
            try { await executeMethod(parameter); } finally { IsExecuting = false; }
        }
    }

    public class AsyncCommand : AsyncCommand<object> {
        public AsyncCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod = null)
            : base(_ => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : _ => canExecuteMethod()) { }
    }
}
