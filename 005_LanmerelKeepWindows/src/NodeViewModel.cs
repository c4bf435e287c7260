/*
 * Base tree node with an id, expansion state, a display name that raises change notifications, and
 * a list of child nodes from which placeholder nodes can be removed.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class NodeViewModel : ViewModel
    {
        #region Public properties

        protected string Id { get; set; }
        public virtual bool IsExpanded { get; set; }

        private string commonName = null;

        public string CommonName
        {
            get
            {
                return commonName;
            }
            set
            {
                // Setting the same name again raises no notification.
                if (commonName == value)
                    return;

                commonName = value;
                RaisePropertyChanged(() => CommonName);
            }
        }

        public void ClearDummyNode()
        {
            // The placeholders are copied to a list first, because removing them while enumerating
            // Nodes would throw.
            Nodes.OfType<DummyNodeViewModel>().ToList().ForEach(x => Nodes.Remove(x));
        }


        public virtual ObservableCollection<NodeViewModel> Nodes { get; set; } = new ObservableCollection<NodeViewModel>();

        #endregion

    }
}
