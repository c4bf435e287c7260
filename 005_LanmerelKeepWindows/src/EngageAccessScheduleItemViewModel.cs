/*
 * A selectable access schedule slot that is labelled by its position and reports its later
 * property changes to a handler supplied by its owner.
 */
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanmerel.Keep.Windows
{
    public class EngageAccessScheduleItemViewModel : ViewModel
    {
        public string CommonName
        {
            get
            {
                // Numbering shown to the user starts at one, so Index 0 displays as the Schedule
                // text followed by 1.
                return $"{Properties.Resources.Schedule} {Index+1}";
            }
        }

        public int Index
        {
            get { return GetProperty(() => Index); }
            set { SetProperty(() => Index, value); }
        }

        public bool IsSelected
        {
            get { return GetProperty(() => IsSelected); }
            set { SetProperty(() => IsSelected, value); }
        }

        public EngageAccessScheduleItemViewModel(int index, bool isSelected, PropertyChangedEventHandler propertyChangedEventHandler)
        {
            Index = index;
            IsSelected = isSelected;
            // The handler is attached after Index and IsSelected are set, so it hears only later
            // changes.
            this.PropertyChanged += propertyChangedEventHandler;
        }
    }
}
