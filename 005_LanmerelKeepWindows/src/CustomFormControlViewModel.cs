/*
 * Base view model for items on a designed form: size, alignment, selection and AssignedControls,
 * the child list that nests items into a tree. Its virtual properties let a DevExpress POCO proxy,
 * as built by the subclasses' Create methods, raise change notifications and call the matching
 * On...Changed methods by name. Those hooks keep each axis consistent: switching an axis to
 * Stretch clears the fixed size on that axis.
 */
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormControlViewModel : ViewModelBase, ICustomForm
    {        
        public virtual bool IsSelected { get; set; }
        /// <summary>
        /// Children in display order; LayoutControl's drops reorder, insert and remove entries
        /// here.
        /// </summary>
        public virtual ObservableCollection<CustomFormControlViewModel> AssignedControls { get; set; } = new ObservableCollection<CustomFormControlViewModel>();
        
        [System.ComponentModel.Category("Size")]
        public virtual int? Width { get; set; }
        [System.ComponentModel.Category("Size")]
        public virtual int? Height { get; set; }        
        public virtual string SharedGroupSize { get; set; } = "_0";

        [Display(Name = nameof(Properties.Resources.Vertical_Alignment), ResourceType = typeof(Properties.Resources))]
        [System.ComponentModel.Category("Position")]
        public virtual VerticalAlignment VerticalAlignment { get; set; }

        public void OnHeightChanged()
        {
            if (VerticalAlignment == VerticalAlignment.Stretch && Height.HasValue)
            {
                VerticalAlignment = VerticalAlignment.Stretch;
            }
        }
             
        public void OnHorizontalAlignmentChanged()
        {
            if (HorizontalAlignment == System.Windows.HorizontalAlignment.Stretch)
            {
                Width = null;
            }
        }
        public void OnVerticalAlignmentChanged()
        {
            if(VerticalAlignment == VerticalAlignment.Stretch)
            {
                Height = null;
            }
        }

        [Display(Name = nameof(Properties.Resources.Horizontal_Alignment), ResourceType = typeof(Properties.Resources))]
        [System.ComponentModel.Category("Position")]
        public virtual HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
    }
}
