/*
 * Designer view model for a date-time field that adds a Label, grouped under Content; Create
 * returns a DevExpress POCO proxy.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm.POCO;

    public class CustomFormDateTimeViewModel : CustomFormControlViewModel, ILabel
    {
        public static CustomFormDateTimeViewModel Create() { return ViewModelSource.Create(() => new CustomFormDateTimeViewModel()); }

        public CustomFormDateTimeViewModel() { }

        [System.ComponentModel.Category("Content")]
        public virtual string Label { get; set; }
    }
}
