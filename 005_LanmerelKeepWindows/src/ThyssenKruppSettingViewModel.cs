/*
 * Keeps an elevator user setting whose preferred cars are stored as a bit mask on the underlying
 * settings item. Assigning SetCars turns a list of car numbers into the CarPreference mask, and
 * SetPreferredCars, called from the constructor, turns the stored mask back into that list. Cars
 * offers the car numbers 1 to 16 as choices. Flags is reported as an error only while IsSubmitting
 * is true, and setting IsSubmitting also raises a change for Flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class ThyssenKruppSettingViewModel : ElevatorSettingViewModel
    {
        /// <summary>
        /// The sixteen choices match the sixteen bits that SetPreferredCars reads from the mask.
        /// </summary>
        public virtual List<object> Cars
        {
            get;
            set;
        } = new List<object>
        {
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
            12,
            13,
            14,
            15,
            16
        };

        public virtual List<object> Flags
        {
            get { return _Flags; }
            set
            {
                // A new list replaces the old one only if it has a different count or a member the
                // old list lacks, so the same cars in another order raise no change.
                if (value.All(x => _Flags.Contains(x)) == false || value.Count() != _Flags.Count())
                {
                    _Flags = value;
                    RaisePropertyChanged(() => Flags);
                }
            }
        }

        private List<object> _Flags { get; set; } = new List<object>();


        public virtual List<object> SetCars
        {
            get { return _SetCars; }
            set
            {
                // Null clears the selection and sets the mask to 0.
                if (value is null)
                {
                    _SetCars = value;
                    CarPreference = 0;
                }
                else if (_SetCars is null || value.All(x => _SetCars.Contains(x)) == false || value.Count() != _SetCars.Count())
                {
                    _SetCars = value;
                    CarPreference = 0;
                    foreach (ElevatorCar car in _SetCars)
                    {
                        // Adds each car's bit into the mask, so cars 1, 2 and 8 give 131; a car
                        // listed twice would be added twice.
                        CarPreference += 1 << ((int)car - 1);
                    }
                }
            }
        }

        private List<object> _SetCars { get; set; } = new List<object>();


        public override bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => Flags);
            }
        }

        public int CarPreference
        {
            // The mask lives on Item, so Item must be a ThyssenKruppElevatorUserSettingsInfo or
            // both accessors throw on the cast.
            get { return ((ThyssenKruppElevatorUserSettingsInfo) Item).CarPreference; }
            set
            {
                ((ThyssenKruppElevatorUserSettingsInfo) Item).CarPreference = value;
                RaisePropertyChanged(() => CarPreference);
            }
        }

        public ThyssenKruppSettingViewModel(ElevatorUserSettingsInfo setting) : base(setting)
        {
            SettingType = "ThyssenKrupp User Setting";
            // A stored mask of 0 leaves SetCars as its initial empty list.
            SetPreferredCars();
        }

        /// <summary>
        /// Rebuilds SetCars from the stored CarPreference mask by testing bits 0 to 15, so a mask
        /// of 5 selects cars 1 and 3; bits above 15 are ignored.
        /// </summary>
        public void SetPreferredCars()
        {
            List<object> selectedCars = new List<object>();
            // A mask of 0 or below leaves SetCars unchanged.
            if (CarPreference > 0)
            {
                for (var i = 0; i < 16; i++)
                {
                    if (Convert.ToBoolean(CarPreference & (int)Math.Pow(2, i)))
                    {
                        selectedCars.Add(i + 1);
                    }
                }

                // The setter recomputes CarPreference from this list, so bits above 15 are
                // dropped: a mask of 65541 (bits 0, 2 and 16) comes back as 5.
                SetCars = selectedCars;
            }
        }

        public override System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // A null property name asks for errors on the whole object, so the flag check runs
            // then as well.
            if (propertyName is null || propertyName == nameof(Flags))
            {
                // The flag error is reported only during submission, and a null list and an empty
                // list give the same message; otherwise the base class decides.
                if (IsSubmitting && Flags is null)
                {
                    return new[] { Resources.Please_select_at_least_one_flag };
                }
                else if (IsSubmitting && !Flags.Any())
                {
                    return new[] { Resources.Please_select_at_least_one_flag };
                }
            }

            return base.GetErrors(propertyName);
        }
    }
}
