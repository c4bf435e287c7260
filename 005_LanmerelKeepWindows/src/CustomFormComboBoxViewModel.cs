/*
 * Combo box element of a custom form with a label, a string item list and a sort order that starts
 * as None, created through ViewModelSource.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormComboBoxViewModel : CustomFormControlViewModel, ILabel
    {
        [Category("Content")]
        public virtual string Label { get; set; }

        [Category("Content")]
        [Display(Name = nameof(Properties.Resources.Items), ResourceType = typeof(Properties.Resources))]
        public virtual string ItemsForBinding => $"Count: {Items?.Count() ?? 0}";

        public virtual string[] Items { get; set; }

        [Category("Sorting")]
        public virtual SortingMethods Order { get; set; } = SortingMethods.None;

        public static CustomFormComboBoxViewModel Create()
        {
            return ViewModelSource.Create(() => new CustomFormComboBoxViewModel());
        }
    }
}
