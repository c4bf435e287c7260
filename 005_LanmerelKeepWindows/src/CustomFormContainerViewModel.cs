/*
 * Layout group view model whose Orientation, read by LayoutControl, makes its children a row or a
 * column; Create returns a POCO proxy.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm.POCO;
    using System.Windows.Controls;

    public class CustomFormContainerViewModel : CustomFormControlViewModel
    {
        public static CustomFormContainerViewModel Create() { return ViewModelSource.Create(() => new CustomFormContainerViewModel()); }

        public CustomFormContainerViewModel() { }

        public Orientation Orientation { get; set; }
    }
}
