/*
 * Wraps one AppInfo as a list row, adding nothing to the InfoViewModel base.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ApplicationsListItemViewModel : InfoViewModel<AppInfo>
    {
        public ApplicationsListItemViewModel(AppInfo application) : base(application) 
        {
        }
    }
}
