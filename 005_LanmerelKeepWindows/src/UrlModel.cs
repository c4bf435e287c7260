/*
 * Bindable URL string for an input dialog, with its label taken from the Url resource key.
 */
using V = Lanmerel.Keep.Windows.Properties.Resources;
using DevExpress.Mvvm;
using System.ComponentModel.DataAnnotations;

namespace Lanmerel.Keep.Windows
{
    public class UrlModel : BindableBase
    {
        [Display(Name = "Url", ResourceType = typeof(V))]
        public string Url
        {
            get { return GetProperty(() => Url); }
            set { SetProperty(() => Url, value); }
        }
    }
}
