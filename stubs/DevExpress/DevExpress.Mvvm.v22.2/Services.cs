// Stand-in for the DevExpress.Mvvm services (IDispatcherService, IMessageBoxService, service container) of DevExpress.Mvvm v22.2.
// No view registers services, so the container answers the built-in defaults below.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DevExpress.Mvvm {
    public enum MessageButton { OK, OKCancel, YesNoCancel, YesNo }
    public enum MessageIcon { None, Error, Question, Warning, Information }
    public enum MessageResult { None, OK, Cancel, Yes, No }

    public interface IDispatcherService {
        Task BeginInvoke(Action action);
        void Invoke(Action action);
    }

    public interface IMessageBoxService {
        MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult);
    }

    public static class MessageBoxServiceExtensions {
        public static MessageResult Show(this IMessageBoxService service, string messageBoxText) =>
            service.Show(messageBoxText, string.Empty, MessageButton.OK, MessageIcon.None, MessageResult.None);
        public static MessageResult Show(this IMessageBoxService service, string messageBoxText, string caption) =>
            service.Show(messageBoxText, caption, MessageButton.OK, MessageIcon.None, MessageResult.None);
        public static MessageResult Show(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button) =>
            service.Show(messageBoxText, caption, button, MessageIcon.None, MessageResult.None);
        public static MessageResult Show(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon) =>
            service.Show(messageBoxText, caption, button, icon, MessageResult.None);
    }

    public interface IServiceContainer {
        T GetService<T>() where T : class;
        object GetService(Type type);
    }

    public interface ISupportServices {
        IServiceContainer ServiceContainer { get; }
    }

    // No view registers services: every container answers the default services.
    public class ServiceContainer : IServiceContainer {
        public ServiceContainer(object owner) { }

        public static IServiceContainer Default { get; set; } = new ServiceContainer(null);

        public T GetService<T>() where T : class => (T)GetService(typeof(T));

        public object GetService(Type type) => DefaultServices.Get(type);
    }

    static class DefaultServices {
        public static object Get(Type type) {
            if (type == typeof(IDispatcherService)) return new DispatcherService();
            if (type == typeof(IMessageBoxService)) return new MessageBoxService();
            return null;
        }
    }

    // Marshals to the WPF application's dispatcher; with no application running (no UI thread) the action runs at once.
    sealed class DispatcherService : IDispatcherService {
        readonly Dispatcher dispatcher = ApplicationDispatcher();

        static Dispatcher ApplicationDispatcher() {
            try { return CurrentApplicationDispatcher(); } catch (System.IO.IOException) { return null; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static Dispatcher CurrentApplicationDispatcher() => Application.Current?.Dispatcher;

        public Task BeginInvoke(Action action) {
            var done = new TaskCompletionSource<object>();
            void Run() { try { action(); done.SetResult(null); } catch (Exception e) { done.SetException(e); } }
            if (dispatcher == null) Run();
            else dispatcher.BeginInvoke(new Action(Run));
            return done.Task;
        }

        public void Invoke(Action action) {
            if (dispatcher == null) action();
            else dispatcher.Invoke(action);
        }
    }

    sealed class MessageBoxService : IMessageBoxService {
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult) {
            var result = MessageBox.Show(messageBoxText, caption, (MessageBoxButton)ToButton(button), ToImage(icon), ToResult(defaultResult));
            switch (result) {
                case MessageBoxResult.OK: return MessageResult.OK;
                case MessageBoxResult.Cancel: return MessageResult.Cancel;
                case MessageBoxResult.Yes: return MessageResult.Yes;
                case MessageBoxResult.No: return MessageResult.No;
                default: return MessageResult.None;
            }
        }

        static int ToButton(MessageButton button) {
            switch (button) {
                case MessageButton.OKCancel: return (int)MessageBoxButton.OKCancel;
                case MessageButton.YesNoCancel: return (int)MessageBoxButton.YesNoCancel;
                case MessageButton.YesNo: return (int)MessageBoxButton.YesNo;
                default: return (int)MessageBoxButton.OK;
            }
        }

        static MessageBoxImage ToImage(MessageIcon icon) {
            switch (icon) {
                case MessageIcon.Error: return MessageBoxImage.Error;
                case MessageIcon.Question: return MessageBoxImage.Question;
                case MessageIcon.Warning: return MessageBoxImage.Warning;
                case MessageIcon.Information: return MessageBoxImage.Information;
                default: return MessageBoxImage.None;
            }
        }

        static MessageBoxResult ToResult(MessageResult result) {
            switch (result) {
                case MessageResult.OK: return MessageBoxResult.OK;
                case MessageResult.Cancel: return MessageBoxResult.Cancel;
                case MessageResult.Yes: return MessageBoxResult.Yes;
                case MessageResult.No: return MessageBoxResult.No;
                default: return MessageBoxResult.None;
            }
        }
    }
}
