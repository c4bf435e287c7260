/*
 * Bindable display-name value edited in the rename dialog, with its label taken from the
 * Display_Name resource.
 */
using V = Lanmerel.Keep.Windows.Properties.Resources;
using DevExpress.Mvvm;
using System.ComponentModel.DataAnnotations;

namespace Lanmerel.Keep.Windows
{
    public class RenameModel : BindableBase
    {
        [Display(Name = "Display_Name", ResourceType = typeof(V))]
        public string DisplayName
        {
            get { return GetProperty(() => DisplayName); }
            set { SetProperty(() => DisplayName, value); }
        }
    }
}
