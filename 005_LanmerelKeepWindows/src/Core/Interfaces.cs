using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// A view model standing for one Keep object, found by its key.
    /// </summary>
    public interface IInfoViewModel
    {
        string Key { get; }
    }

    /// <summary>
    /// A document that can hold unsaved changes; MainViewModel asks it to save when its panel closes.
    /// </summary>
    public interface IEditorViewModel
    {
        bool CanSave();

        Task Saving();
    }
}

