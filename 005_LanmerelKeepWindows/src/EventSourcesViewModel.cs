/*
 * Shows the given objects in a modal grid window with caller-supplied text. The objects are sorted
 * by CommonName and wrapped as AssociationViewModel items. ButtonResult starts as Cancel and
 * becomes Ok only through Ok, so closing the window any other way leaves Cancel.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class EventSourcesViewModel : PanelViewModel
    {
        public EventSourcesView EventSourcesView { get; set; }

        /// <summary>
        /// Designer properties.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedEventSources { get; set; }
        public virtual string GridText { get; set; }

        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static EventSourcesViewModel ShowDialog(BaseInfo[] keepObjects, string gridText)
        {
            var vm = ViewModelSource.Create(() => new EventSourcesViewModel());
            // A null array gives an empty collection rather than an exception.
            vm.AssignedEventSources = new ObservableCollection<AssociationViewModel>(
                (keepObjects ?? Array.Empty<BaseInfo>())
                .OrderBy(x => x.CommonName)
                .Select(x => new AssociationViewModel(x, true)));

            vm.GridText = gridText;
            vm.EventSourcesView = new EventSourcesView();
            vm.EventSourcesView.Owner = (Window)GlobalContext.MainView;
            vm.EventSourcesView.DataContext = vm;
            vm.EventSourcesView.ShowDialog();

            return vm;
        }

        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            EventSourcesView.Close();
        }

        /// <summary>
        /// Nothing is loaded asynchronously; all content comes from ShowDialog before the window
        /// opens.
        /// </summary>
        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
