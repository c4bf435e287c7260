using System;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The dialog that marks a person as a restricted visitor: why, on whose authority, and how to reach it. The restriction
    /// is made by the signed-in user, as of now.
    /// </summary>
    public class RestrictVisitorViewModel : PanelViewModel
    {
        private RestrictVisitorView RestrictVisitorView { get; set; }

        public virtual RestrictedVisitor Data { get; set; } = new RestrictedVisitor();

        public PromptButtons Result { get; set; } = PromptButtons.Cancel;

        /// <summary>
        /// Shows the dialog modally; Result is Ok once the user confirmed.
        /// </summary>
        public static RestrictVisitorViewModel ShowDialog()
        {
            var vm = ViewModelSource.Create(() => new RestrictVisitorViewModel());
            vm.Data = new RestrictedVisitor { RestrictedBy = GlobalContext.CurrentUser?.CommonName, RestrictedAsOf = DateTime.Now };
            vm.RestrictVisitorView = new RestrictVisitorView { Owner = GlobalContext.MainView, DataContext = vm };
            vm.RestrictVisitorView.ShowDialog();
            return vm;
        }

        public void Ok()
        {
            Result = PromptButtons.Ok;
            RestrictVisitorView?.Close();
        }

        public void Cancel()
        {
            Result = PromptButtons.Cancel;
            RestrictVisitorView?.Close();
        }
    }
}
