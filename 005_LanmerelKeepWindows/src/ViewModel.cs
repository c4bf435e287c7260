/*
 * Empty view model built on the DevExpress MVVM base class.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    public class ViewModel : ViewModelBase
    {
        public ViewModel()
        {
            
        }

    }
}
