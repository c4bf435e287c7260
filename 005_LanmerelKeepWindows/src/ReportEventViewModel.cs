/*
 * Holds one report event: its message and a name-keyed dictionary of extra data, both raising
 * change notifications through GetProperty and SetProperty.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class ReportEventViewModel : ViewModelBase
    {
        public EventMessageData Event { get => GetProperty(() => Event); set => SetProperty(() => Event, value); }
        public IDictionary<string, object> EventData { get => GetProperty(() => EventData); set => SetProperty(() => EventData, value); }
    }
}
