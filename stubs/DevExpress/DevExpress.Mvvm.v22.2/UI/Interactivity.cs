// Stand-in for DevExpress.Mvvm.UI.Interactivity (DevExpress.Mvvm v22.2): behaviors attached through Interaction.Behaviors.
using System;
using System.Collections.Specialized;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity {
    public abstract class Behavior : Freezable {
        readonly Type associatedType;
        protected Behavior(Type associatedType) { this.associatedType = associatedType; }

        public DependencyObject AssociatedObject { get; private set; }
        public bool IsAttached => AssociatedObject != null;

        public void Attach(DependencyObject obj) {
            if (obj == AssociatedObject) return;
            if (obj != null && !associatedType.IsInstanceOfType(obj))
                throw new InvalidOperationException(GetType().Name + " can only be attached to " + associatedType.Name);
            AssociatedObject = obj;
            OnAttached();
        }

        public void Detach() {
            if (AssociatedObject == null) return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject {
        protected Behavior() : base(typeof(T)) { }
        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior> {
        internal DependencyObject Owner { get; set; }

        internal BehaviorCollection() {
            ((INotifyCollectionChanged)this).CollectionChanged += (sender, e) => {
                if (e.OldItems != null) foreach (Behavior behavior in e.OldItems) behavior.Detach();
                if (e.NewItems != null && Owner != null) foreach (Behavior behavior in e.NewItems) behavior.Attach(Owner);
            };
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }

    public static class Interaction {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("BehaviorsInternal",
            typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject d) {
            var behaviors = (BehaviorCollection)d.GetValue(BehaviorsProperty);
            if (behaviors == null) {
                behaviors = new BehaviorCollection { Owner = d };
                d.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
