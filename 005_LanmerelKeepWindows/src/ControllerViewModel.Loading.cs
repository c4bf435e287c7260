/*
 * Loads the card formats assigned to the current controller through the web API client and
 * replaces AssignedCardFormats with them, sorted by common name. Failures are rethrown before
 * initialization and reported through the global handler after it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public partial class ControllerViewModel
    {
        public async Task LoadAssignedCardFormats()
        {
            try
            {
                if (Item.Key == null || !GlobalContext.HasReadPermission("CardFormat"))
                    return;

                var cardFormats = (await GlobalContext.Client.GetCardFormatsForControllerAsync(Item))
                    .Select(x => x.CardFormatInfo);

                // A new collection is built instead of editing the old one, and
                // IsMaximumCardFormatsReached is raised again so its bindings read it anew.
                AssignedCardFormats = new ObservableCollection<AssociationViewModel>(
                    cardFormats.OrderBy(x => x.CommonName).Select(x => new AssociationViewModel(x, true)));
                RaisePropertyChanged(() => IsMaximumCardFormatsReached);
            }
            catch (Exception exception)
            {
                // Before initialization the exception goes to the caller; afterwards it goes to
                // the global handler and the method returns normally.
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(exception, nameof(ControllerViewModel), nameof(LoadAssignedCardFormats));
            }
        }
    }
}
