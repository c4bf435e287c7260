/*
 * Wraps one station generic as a row of an exchange's station list. The name is read through the
 * item's CommonName, and the directory number is parsed once from the Values JSON. Unlike the
 * exchange form, an empty name counts as an error at once, with no submit step.
 */
using DevExpress.Mvvm;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;
using System.Collections;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    public class ZenitelStationItemViewModel : BaseViewModel<GenericInfo>, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public string DisplayName
        {
            get
            {
                return GetItemProperty(() => this.CommonName);
            }
            set
            {
                SetItemProperty(() => this.CommonName, value);
            }
        }
        public string DirectoryNumber
        {
            get; set;
        }
        public ZenitelStationItemViewModel(GenericInfo station) : base(station)
        {
            var zStation = JsonConvert.DeserializeObject<global::Keep.Zenitel.Model.ZenitelStationInfo>(station.Values);
            // Copied once at construction; nothing here writes it back into Values.
            DirectoryNumber = zStation.DirectoryNumber;
        }
        #region Validation

        /// <summary>
        /// Virtual, so a subclass can add rules; HasErrors goes through this override.
        /// </summary>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "DisplayName")
            {

                if (string.IsNullOrEmpty(DisplayName))
                {
                    return new string[] { Resources.Please_enter_a_display_name };
                }
            }
            return null;
        }

        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
