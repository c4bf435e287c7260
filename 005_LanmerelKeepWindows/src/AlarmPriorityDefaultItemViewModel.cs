/*
 * Wraps one alarm priority default as an editable row: a GenericInfo paired with an
 * AlarmPriorityDefaultModel, exposing Priority and Color. The Color setter writes the color into
 * the model and re-serializes the whole model to JSON in Values. Validation runs through
 * INotifyDataErrorInfo, but every check applies only while IsSubmitting is true, so a row reports
 * no errors until a save sets that flag.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System.Collections;
using System.ComponentModel;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public class AlarmPriorityDefaultItemViewModel : GenericBaseViewModel<GenericInfo, AlarmPriorityDefaultModel>, INotifyDataErrorInfo
    {
        bool isSubmitting;
        public int Priority
        {
            get
            {
                return GetGenericProperty(() => Priority);
            }
            set
            {
                SetGenericProperty(() => Priority, value);
            }
        }

        public Color Color
        {
            // A null stored color shows as white; otherwise the stored string is parsed with the
            // WPF ColorConverter.
            get => GenericModel.Color == null ? Colors.White : (Color)ColorConverter.ConvertFromString(GenericModel.Color);
            set
            {
                GenericModel.Color = value.ToString();
                // Values is rebuilt from the whole model after each color change, so it matches
                // the model after every edit.
                Values = Newtonsoft.Json.JsonConvert.SerializeObject(GenericModel);
                RaisePropertyChanged(() => Color);
            }
        }

        public AlarmPriorityDefaultItemViewModel(GenericInfo item = null) : base(item)
        {
        }

        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising change notices for CommonName and Priority makes bindings query
                // GetErrors again, so switching submission on or off shows or hides their errors.
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => Priority);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name asks for all errors; only the first failing check is returned,
            // so a missing name hides a bad priority.
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            if (propertyName == null || propertyName == nameof(Priority))
            {
                // Accepted range is 0 to 255 inclusive: 255 passes, 256 or -1 fails.
                if (IsSubmitting && (Priority < 0 || Priority > (int)byte.MaxValue))
                {
                    return new[] { Resources.Please_enter_a_value_between_0_to_255 };
                }
            }

            return null;
        }

        public bool HasErrors => GetErrors(null) != null;

        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
