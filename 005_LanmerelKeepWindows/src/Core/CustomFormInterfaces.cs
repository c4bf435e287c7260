namespace Lanmerel.Keep.Windows
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// A custom form designer item that holds other items.
    /// </summary>
    public interface ICustomForm
    {
        ObservableCollection<CustomFormControlViewModel> AssignedControls { get; set; }
    }

    /// <summary>
    /// A custom form input that carries a label (the label becomes the property name).
    /// </summary>
    public interface ILabel
    {
        string Label { get; set; }
    }
}
