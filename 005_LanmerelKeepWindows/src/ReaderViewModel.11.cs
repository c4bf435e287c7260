using DevExpress.Mvvm;
using Lanmerel.Keep.UserControls.Extensions;
using Lanmerel.Keep.UserControls.Mvvm.Validation;
using Lanmerel.Keep.UserControls.OfflineLock.Services;
using Lanmerel.Keep.UserControls.OfflineLockV2.Services;
using Lanmerel.Keep.UserControls.Tasks;
using Lanmerel.Keep.UserControls.ViewModelFactories;
using Lanmerel.Keep.Utilities;
using Lanmerel.Keep.Utilities.Collections;
using Lanmerel.Keep.Utilities.Extensions;
using Lanmerel.Keep.Validation;
using Lanmerel.Keep.WebApi.Client;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Model.Authorization;
using Lanmerel.Keep.Windows.Conversion;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Values are explicit and 1 is unused; renumbering changes what any code casting or
        /// comparing these integers sees.
        /// </summary>
        public enum Tab
        {
            Default = 0,
            DoorContact = 2,
            REX = 3,
            Strike = 4,
            Elevator = 5,
        }
    }
}
