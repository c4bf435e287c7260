/*
 * Base for tree nodes tied to a folder, plus an empty placeholder node.
 */
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public abstract class ContainerNodeViewModel : NodeViewModel
    {
        protected ContainerNodeViewModel(FolderInfo folder)
        {
            Folder = folder;
            // The folder key plus the runtime type name gives each kind of container its own id
            // under the same folder.
            Id = folder.Key + GetType().Name;
        }

        public FolderInfo Folder { get; set; }

        public abstract Task ExpandingAsync();
    }

    public class DummyNodeViewModel : NodeViewModel
    {

    }
}
