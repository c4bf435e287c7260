/*
 * Presents one device, a gateway or a reader, for display and editing. It gives readable labels
 * for type, version and lock type, an icon and tooltip for a signal quality fixed at construction,
 * and an added flag. Validation of the display name is tied to submission: GetErrors reports a
 * missing CommonName only once IsSubmitting is true.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class EngageDeviceItemViewModel : BaseViewModel<EngageDeviceInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Only the constructor sets this. The recognised values are "High", "Med" and "Low", and
        /// anything else, null included, counts as unknown.
        /// </summary>
        private string SignalQuality;

        public System.Windows.Media.ImageSource SignalQualityImage
        {
            get
            {
                // The icons sit one step below the key names: "High" shows signal_full, "Med"
                // shows signal_high, "Low" shows signal_medium, and any other value shows
                // signal_low. Each read builds a new BitmapImage.
                switch (SignalQuality)
                {
                    case "High":
                        return new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_full.png"));
                    case "Med":
                        return new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_high.png"));
                    case "Low":
                        return new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_medium.png"));
                    default:
                        return new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_low.png"));
                }
            }
        }

        public string SignalQualityTooltip
        {
            get
            {
                switch (SignalQuality)
                {
                    case "High":
                        return Properties.Resources.High;
                    case "Med":
                        return Properties.Resources.Medium;
                    case "Low":
                        return Properties.Resources.Low;
                    default:
                        return Properties.Resources.Unknown;
                }
            }
        }

        public string Version
        {
            // A null version reads as the localized Unknown text.
            get { return Item.Version ?? Properties.Resources.Unknown; }
        }

        public string Type
        {
            get
            {
                // Only a DeviceType of "gwe" is labelled Gateway; every other value, null
                // included, reads as Reader.
                switch (Item.DeviceType)
                {
                    case "gwe":
                        return Properties.Resources.Gateway;
                    default:
                        return Properties.Resources.Reader;
                }
            }
        }

        public string EngageLockType
        {
            // This is null when the item is not an EngageReaderInfo.
            get { return (Item as EngageReaderInfo)?.EngageLockType.ToString(); }
        }

        public bool IsAdded
        {
            get { return GetProperty(() => IsAdded); }
            set { SetProperty(() => IsAdded, value); }
        }

        public string SerialNumberShort
        {
            get { return GetItemProperty(() => SerialNumberShort); }
            set { SetItemProperty(() => SerialNumberShort, value); }
        }

        public EngageDeviceItemViewModel(EngageDeviceInfo item, string signalQuality = null) : base(item)
        {
            SignalQuality = signalQuality;
        }

        private bool isSubmitting;

        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Re-raises CommonName so its validation state is read again when submission
                // starts or stops.
                RaisePropertyChanged(() => CommonName);
            }
        }

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // Both null and empty names fail, but only while submitting, so a new device that
                // has not been touched shows no error before the first submit.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }
            return null;
        }

        public bool HasErrors
        {
            // This relies on GetErrors returning null, not an empty list, when everything is
            // valid.
            get { return GetErrors(null) != null; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
