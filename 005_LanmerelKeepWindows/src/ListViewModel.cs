/*
 * Base for folder panels that keep a list of child view models. Subclasses fill ItemsCollection in
 * Initialize, while the UI binds to the read-only Items view.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Dialogs;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public abstract class ListViewModel<T> : PanelViewModel where T: ViewModel
    {
        private ReadOnlyObservableCollection<T> readonlyItems;

        public virtual IDispatcherService DispatcherService => null;

        public ReadOnlyObservableCollection<T> Items
        {
            get
            {
                return readonlyItems ?? (readonlyItems = new ReadOnlyObservableCollection<T>(ItemsCollection));
            }
        }

        protected readonly ObservableCollection<T> ItemsCollection = new ObservableCollection<T>();

        public ListViewModel() : base()
        {
            // Documents opened from this panel go to the host named by DocumentHostKey.
            TargetName = DocumentHostKey;
        }

        protected abstract override Task Initialize();

        /// <summary>
        /// When the runtime type's base is not ListViewModel&lt;T&gt;, such as a subclass generated
        /// from a concrete list model, the base type's name is used. A FooListViewModel in folder
        /// F1 gives "FooListViewModelF1". Folder must be set before Key is read.
        /// </summary>
        public override string Key { get { return (GetType().BaseType != typeof(ListViewModel<T>) ? GetType().BaseType.Name : GetType().Name) + Folder.Key; } }
    }
}
