/*
 * Shows a modal dialog where the user picks one controller and reports which button closed it.
 * ShowDialog builds a DevExpress POCO proxy and a new view, makes the proxy the view's
 * DataContext, and fills AllControllers with only the Lp4502Info and Ep4502Info entries. It then
 * blocks until Ok or Cancel stores the result in prompt and closes the window. The caller reads
 * prompt and SelectedController from the returned instance.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class AddElevatorSettingViewModel : PanelViewModel
    {
        /// <summary>
        /// Holds the default PromptButtons value until Ok or Cancel assigns it, so closing the
        /// window any other way leaves it unassigned.
        /// </summary>
        public PromptButtons prompt;
        public AddElevatorSettingView AddElevatorSettingView { get; set; }

        public virtual ObservableCollection<ControllerInfo> AllControllers { get; set; }
        public virtual ControllerInfo selectedController { get; set; }
        public virtual ControllerInfo SelectedController
        {
            get
            {
                return this.selectedController;
            }
            set
            {
                this.selectedController = value;
                // IsDirty is computed from SelectedController, so this notification makes anything
                // bound to IsDirty re-read it whenever the selection changes.
                this.RaisePropertyChanged(() => IsDirty);
            }
        }

        public bool IsDirty => this.SelectedController != null;

        #region "小试牛刀"

        public static AddElevatorSettingViewModel ShowDialog(ObservableCollection<ControllerInfo> controllers)
        {
            //ViewModelSource.Create创建自动实现的POCO视图模型代理
            AddElevatorSettingViewModel vm = ViewModelSource.Create<AddElevatorSettingViewModel>();
            vm.AddElevatorSettingView = new AddElevatorSettingView();
            vm.AddElevatorSettingView.DataContext = vm;
            // Filled before the blocking ShowDialog call so the list is ready when the window
            // opens; an empty input gives an empty list.
            vm.AllControllers = new ObservableCollection<ControllerInfo>(controllers.Where(x => x is Lp4502Info || x is Ep4502Info));
            vm.AddElevatorSettingView.ShowDialog();
            return vm;
        }
        public void Ok()
        {
            this.prompt = PromptButtons.Ok;
            this.AddElevatorSettingView.Close();
        }
        public void Cancel()
        {
            this.prompt = PromptButtons.Cancel;
            this.AddElevatorSettingView.Close();
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }
        #endregion


    }
}
