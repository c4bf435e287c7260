/*
 * Lists item associations in a non-modal window and runs one of two caller callbacks when the
 * window closes. The yes action runs if Yes was clicked; the no action runs otherwise, including
 * when the window is closed some other way. ShowDialog returns right after Show, so callers learn
 * the outcome only through the callbacks.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;

namespace Lanmerel.Keep.Windows
{
    public class ItemAssociationsViewModel : ViewModel
    {
        public ItemAssociationsView ItemAssociationsView { get; set; }
        public virtual ObservableCollection<InfoViewModel<BaseInfo>> ItemAssociations { get; set; }
#pragma warning disable
        private Action YesAction { get; set; }
#pragma warning restore
#pragma warning disable
        private Action NoAction { get; set; }
#pragma warning restore
        public virtual DelegateCommand DefaultCommand { get; set; }

        public static ItemAssociationsViewModel ShowDialog(ObservableCollection<InfoViewModel<BaseInfo>> itemAssociations, Action yesAction, Action noAction)
        {
            
            var viewmodel = ViewModelSource.Create(() => new ItemAssociationsViewModel());
            viewmodel.ItemAssociationsView = new ItemAssociationsView() { Owner = GlobalContext.MainView };
            viewmodel.ItemAssociationsView.DataContext = viewmodel;
            // The handler reads YesAction and NoAction when the window closes, so assigning them
            // after subscribing still works; a null callback would throw at that point.
            viewmodel.ItemAssociationsView.Closed += (sender, e) => { (viewmodel.ButtonResult == PromptButtons.Yes ? viewmodel.YesAction : viewmodel.NoAction)(); };
            viewmodel.ItemAssociations = itemAssociations;
            viewmodel.YesAction = yesAction;
            viewmodel.NoAction = noAction;
            viewmodel.ItemAssociationsView.Show();
            return viewmodel;
        }

        public void Yes()
        {
            ButtonResult = PromptButtons.Yes;
            ItemAssociationsView.Close();
        }

        public void No()
        {
            ItemAssociationsView.Close();
        }

        /// <summary>
        /// Starts as No, so every close except Yes runs NoAction.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.No;
    }
}
