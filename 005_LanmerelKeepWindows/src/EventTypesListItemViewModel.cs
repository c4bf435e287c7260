/*
 * Grid row for one event type, plus the name of the application it was loaded for, so a mixed list
 * can show each row's origin.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows;

public class EventTypesListItemViewModel : InfoViewModel<EventTypeInfo>
{
    public EventTypesListItemViewModel(EventTypeInfo eventType, string application) : base(eventType)
    {
        Application = application;
    }

    public string Application
    {
        get => GetProperty<string>(() => Application);
        set => SetProperty(() => Application, value);
    }
}
