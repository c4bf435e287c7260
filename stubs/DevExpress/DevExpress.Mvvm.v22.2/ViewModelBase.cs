// Stand-in for DevExpress.Mvvm.ViewModelBase (DevExpress.Mvvm v22.2): BindableBase plus services and command refresh.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using DevExpress.Mvvm.POCO;

namespace DevExpress.Mvvm {
    public abstract class ViewModelBase : BindableBase, ISupportServices {
        IServiceContainer serviceContainer;

        public static bool IsInDesignMode => false;

        IServiceContainer ISupportServices.ServiceContainer => ServiceContainer;
        protected IServiceContainer ServiceContainer => serviceContainer ?? (serviceContainer = new ServiceContainer(this));

        protected T GetService<T>() where T : class => ServiceContainer.GetService<T>();

        protected void RaiseCanExecuteChanged(Expression<Action> commandMethodExpression) =>
            POCOHelper.RaiseCanExecuteChanged(this, POCOHelper.GetMethodName(commandMethodExpression));
    }
}
