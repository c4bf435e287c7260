/*
 * Wraps a peripheral and presents its type label, its image and its BACnet settings. The nullable
 * Item.BacnetReadOnly is split into two flags: null means BACnet is off, and a value holds the
 * read-only choice. Each flag's change handler writes the result back to the item.
 */
using System.Windows.Media;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class PeripheralViewModel : BaseViewModel<DorveviaPeripheralInfo>
    {
        public ImageSource Image => GlobalContext.GetImageForType(Item);

        public string Type
        {
            get
            {
                // Matched by runtime type; any other subtype, and the base type itself, shows as
                // Unknown.
                switch (Item)
                {
                    case DorveviaReaderInfo _:
                        return Properties.Resources.Reader;
                    case DorveviaInputInfo _:
                        return Properties.Resources.Input;
                    case DorveviaOutputInfo _:
                        return Properties.Resources.Output;

                    default:
                        return Properties.Resources.Unknown;
                }
            }
        }

        public virtual bool EnableBacnet { get; set; }
        public virtual bool BacnetReadOnly { get; set; }

        public void OnEnableBacnetChanged()
        {
            // Turning BACnet on starts it as writable (false), and turning it off stores null.
            // Resetting BacnetReadOnly afterwards can fire its handler, which writes the same
            // value again.
            Item.BacnetReadOnly = EnableBacnet ? (bool?) false : null;
            BacnetReadOnly = false;
        }

        public void OnBacnetReadOnlyChanged()
        {
            Item.BacnetReadOnly = EnableBacnet ? (bool?) BacnetReadOnly : null;
        }
        
        protected PeripheralViewModel(DorveviaPeripheralInfo peripheral) : base(peripheral)
        {
            EnableBacnet = Item.BacnetReadOnly != null;
            BacnetReadOnly = Item.BacnetReadOnly.GetValueOrDefault();
        }

        public static PeripheralViewModel Create(DorveviaPeripheralInfo peripheral)
        {
            return ViewModelSource.Create(() => new PeripheralViewModel(peripheral));
        }
    }
}
