// Stand-in for DevExpress.Mvvm.IMessenger / Messenger / MessengerExtensions (DevExpress.Mvvm v22.2):
// synchronous delivery on the sender's thread, tokens, receiveInheritedMessages; the recipient is held weakly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Mvvm {
    // The client also calls the short forms on a fully qualified DevExpress.Mvvm.Messenger.Default (no using, so no extension
    // methods), hence they are members here as well.
    public interface IMessenger {
        void Register<TMessage>(object recipient, object token, bool receiveInheritedMessages, Action<TMessage> action);
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Register<TMessage>(object recipient, object token, Action<TMessage> action);
        void Register<TMessage>(object recipient, bool receiveInheritedMessagesToo, Action<TMessage> action);
        void Send<TMessage>(TMessage message, Type messageTargetType, object token);
        void Send<TMessage>(TMessage message);
        void Send<TMessage>(TMessage message, object token);
        void Unregister(object recipient);
        void Unregister<TMessage>(object recipient, object token, Action<TMessage> action);
    }

    public class Messenger : IMessenger {
        static IMessenger defaultMessenger;
        public static IMessenger Default {
            get => defaultMessenger ?? (defaultMessenger = new Messenger());
            set => defaultMessenger = value;
        }

        sealed class Registration {
            public WeakReference Recipient;
            public Type MessageType;
            public object Token;
            public bool ReceiveInherited;
            public Delegate StrongAction;           // an action whose target is not the recipient (a closure) is kept as is
            public MethodInfo Method;               // an action on the recipient itself is kept through the recipient
            public bool OnRecipient;

            public bool IsAlive => Recipient == null || Recipient.IsAlive;

            public void Invoke(object message) {
                if (!OnRecipient) { StrongAction.DynamicInvoke(message); return; }
                var target = Recipient.Target;
                if (target != null) Method.Invoke(target, new[] { message });
            }

            public bool Matches(Delegate action) =>
                action == null || (OnRecipient ? action.Method == Method : Equals(StrongAction, action));
        }

        readonly List<Registration> registrations = new List<Registration>();
        readonly object sync = new object();

        public void Register<TMessage>(object recipient, object token, bool receiveInheritedMessages, Action<TMessage> action) {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var onRecipient = recipient != null && ReferenceEquals(action.Target, recipient);
            var registration = new Registration {
                Recipient = recipient == null ? null : new WeakReference(recipient),
                MessageType = typeof(TMessage),
                Token = token,
                ReceiveInherited = receiveInheritedMessages,
                StrongAction = onRecipient ? null : action,
                Method = action.Method,
                OnRecipient = onRecipient,
            };
            lock (sync) registrations.Add(registration);
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action) => Register(recipient, null, false, action);
        public void Register<TMessage>(object recipient, object token, Action<TMessage> action) => Register(recipient, token, false, action);
        public void Register<TMessage>(object recipient, bool receiveInheritedMessagesToo, Action<TMessage> action) =>
            Register(recipient, null, receiveInheritedMessagesToo, action);
        public void Send<TMessage>(TMessage message) => Send(message, null, null);
        public void Send<TMessage>(TMessage message, object token) => Send(message, null, token);

        public void Send<TMessage>(TMessage message, Type messageTargetType, object token) {
            var messageType = message == null ? typeof(TMessage) : message.GetType();
            List<Registration> targets;
            lock (sync) {
                registrations.RemoveAll(r => !r.IsAlive);
                targets = registrations.Where(r =>
                    (r.MessageType == typeof(TMessage) || r.MessageType == messageType || (r.ReceiveInherited && r.MessageType.IsAssignableFrom(messageType)))
                    && Equals(r.Token, token)
                    && (messageTargetType == null || (r.Recipient?.Target != null && messageTargetType.IsInstanceOfType(r.Recipient.Target)))).ToList();
            }
            foreach (var registration in targets) {
                try {
                    registration.Invoke(message);
                } catch (TargetInvocationException e) when (e.InnerException != null) {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        public void Unregister(object recipient) {
            if (recipient == null) return;
            lock (sync) registrations.RemoveAll(r => r.Recipient != null && ReferenceEquals(r.Recipient.Target, recipient));
        }

        public void Unregister<TMessage>(object recipient, object token, Action<TMessage> action) {
            lock (sync) registrations.RemoveAll(r => r.Recipient != null && ReferenceEquals(r.Recipient.Target, recipient)
                && r.MessageType == typeof(TMessage) && (token == null || Equals(r.Token, token)) && r.Matches(action));
        }
    }

    public static class MessengerExtensions {
        public static void Register<TMessage>(this IMessenger messenger, object recipient, Action<TMessage> action) =>
            messenger.Register(recipient, null, false, action);
        public static void Register<TMessage>(this IMessenger messenger, object recipient, bool receiveInheritedMessagesToo, Action<TMessage> action) =>
            messenger.Register(recipient, null, receiveInheritedMessagesToo, action);
        public static void Register<TMessage>(this IMessenger messenger, object recipient, object token, Action<TMessage> action) =>
            messenger.Register(recipient, token, false, action);
        public static void Send<TMessage>(this IMessenger messenger, TMessage message) =>
            messenger.Send(message, null, null);
        public static void Send<TMessage>(this IMessenger messenger, TMessage message, object token) =>
            messenger.Send(message, null, token);
        public static void Unregister<TMessage>(this IMessenger messenger, object recipient) =>
            messenger.Unregister<TMessage>(recipient, null, null);
        public static void Unregister<TMessage>(this IMessenger messenger, object recipient, Action<TMessage> action) =>
            messenger.Unregister(recipient, null, action);
    }
}
