/*
 * Designer view model for a text-box field carrying a Label, listed under Content in a property
 * grid; Create builds it as a POCO proxy.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm.POCO;

    public class CustomFormTextBoxViewModel : CustomFormControlViewModel, ILabel
    {
        public static CustomFormTextBoxViewModel Create() { return ViewModelSource.Create(() => new CustomFormTextBoxViewModel()); }

        public CustomFormTextBoxViewModel() { }
        
        [System.ComponentModel.Category("Content")]
        public virtual string Label { get; set; }
    }
}
