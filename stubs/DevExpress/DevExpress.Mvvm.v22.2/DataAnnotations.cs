// Stand-in for DevExpress.Mvvm.DataAnnotations attributes (DevExpress.Mvvm v22.2) read by ViewModelSource.
using System;

namespace DevExpress.Mvvm.DataAnnotations {
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class POCOViewModelAttribute : Attribute {
        public bool ImplementIDataErrorInfo { get; set; }
        public bool ImplementINotifyPropertyChanging { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BindablePropertyAttribute : Attribute {
        public BindablePropertyAttribute() : this(true) { }
        public BindablePropertyAttribute(bool isBindable) { IsBindable = isBindable; }
        public bool IsBindable { get; }
        public string OnPropertyChangedMethodName { get; set; }
        public string OnPropertyChangingMethodName { get; set; }
    }
}
