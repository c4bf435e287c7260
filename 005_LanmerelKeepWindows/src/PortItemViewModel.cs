/*
 * Wraps a communication port definition and combines it with an optional active-port setting and a
 * downstream flag. IsActive, BaudRate and HasDownstreams live in the view model, not the item.
 * Their setters refresh the dependent IsBaudRateReadOnly and IsActiveEnabled.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class PortItemViewModel : BaseViewModel<CommunicationPortDefinitionItem>
    {
        public override string CommonName
        {
            get => GetItemProperty(() => CommonName);
            set => SetItemProperty(() => CommonName, value);
        }

        public bool IsActive
        {
            get => GetProperty(() => IsActive);
            set
            {
                SetProperty(() => IsActive, value);
                RaisePropertyChanged(() => IsBaudRateReadOnly);
            }
        }

        public int BaudRate
        {
            // Internal and network ports always report 0. Otherwise a stored 0 reads as 38400; for
            // example, constructing the view model without an active port stores 0 and the getter
            // returns 38400.
            get => Item.IsInternal || Item.IsNetwork ? 0 : GetProperty(() => BaudRate) != 0 ? GetProperty(() => BaudRate) : 38400;
            set
            {
                if (Item.IsInternal || Item.IsNetwork)
                {
                    return;
                }

                SetProperty(() => BaudRate, value);
            }
        }

        public bool HasDownstreams
        {
            get => GetProperty(() => HasDownstreams);
            set
            {
                SetProperty(() => HasDownstreams, value);
                RaisePropertyChanged(() => IsActiveEnabled);
            }
        }

        /// <summary>
        /// True when exactly one of IsActive and HasDownstreams holds.
        /// </summary>
        public bool IsActiveEnabled => IsActive && !HasDownstreams || !IsActive && HasDownstreams;
        public bool IsBaudRateReadOnly => !IsActive || Item.IsInternal || Item.IsNetwork;

        /// <summary>
        /// Exposes the base string overload publicly, so code outside the class can raise change
        /// notifications by name.
        /// </summary>
        public new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        public PortItemViewModel(CommunicationPortDefinitionItem communicationPortDefinition, ActivePortItem activePort, bool hasDownstreams) : base(communicationPortDefinition)
        {
            IsActive = activePort != null;
            BaudRate = activePort?.BaudRate ?? 0;
            HasDownstreams = hasDownstreams;
        }
    }
}
