/*
 * Check box element of a custom form that adds an editable Label in the Content category; Create
 * builds it through ViewModelSource so its virtual properties get change notification.
 */
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace Lanmerel.Keep.Windows
{        
    public class CustomFormCheckBoxViewModel : CustomFormControlViewModel, ILabel
    {
        [Category("Content")]
        public virtual string Label { get; set; }

        public static CustomFormCheckBoxViewModel Create()
        {
            return ViewModelSource.Create(() => new CustomFormCheckBoxViewModel());
        }
    }
}
