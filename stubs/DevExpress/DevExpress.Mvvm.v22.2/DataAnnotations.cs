// Stand-in for DevExpress.Mvvm.DataAnnotations attributes (DevExpress.Mvvm v22.2) read by ViewModelSource.
using System;

namespace DevExpress.Mvvm {
    // The client names [POCOViewModel] in files that import DevExpress.Mvvm but not DevExpress.Mvvm.DataAnnotations (and never
    // the other way round), so the marker is declared here.
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class POCOViewModelAttribute : Attribute {
        public bool ImplementIDataErrorInfo { get; set; }
        public bool ImplementINotifyPropertyChanging { get; set; }
    }
}

namespace DevExpress.Mvvm.DataAnnotations {
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BindablePropertyAttribute : Attribute {
        public BindablePropertyAttribute() : this(true) { }
        public BindablePropertyAttribute(bool isBindable) { IsBindable = isBindable; }
        public bool IsBindable { get; }
        public string OnPropertyChangedMethodName { get; set; }
        public string OnPropertyChangingMethodName { get; set; }
    }
}
