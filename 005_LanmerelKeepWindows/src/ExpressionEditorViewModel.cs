/*
 * Opens a modal dialog for editing one string value, with an expressions collection available to
 * the view, and returns the view model once the dialog closes. ShowDialog stores the incoming
 * value as both OldValue and the editable NewValue, then blocks until the window closes. The
 * caller reads NewValue afterwards. Only Cancel restores OldValue, so closing the window any other
 * way keeps whatever was edited.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using System.Linq.Expressions;

#pragma warning disable CS8618

namespace Lanmerel.Keep.Windows
{
    public class ExpressionEditorViewModel : PanelViewModel
    {   
        private ExpressionEditorView ExpressionEditorView { get; set; }

        private PersonInfo CurrentPerson { get; set; }

        private string OldValue { get; set; }

        public virtual ObservableCollection<ExpressionModel> Expressions { get; set; } = new ObservableCollection<ExpressionModel>();

        /// <summary>
        /// Returns the updated value for the provided value.
        /// Note: Reset to the original value if user clicks cancel button.
        /// </summary>
        public virtual string NewValue { get; set; }

        public static ExpressionEditorViewModel ShowDialog(string value,
            ObservableCollection<ExpressionModel> expressions)
        {
            var vm = ViewModelSource.Create<ExpressionEditorViewModel>(() => new ExpressionEditorViewModel());
            vm.OldValue = value;
            vm.NewValue = value;

            // The caller's collection instance is assigned, not a new one.
            vm.Expressions = expressions;

            // Create/show expression editor dialog allowing user to create or edit the value.
            vm.ExpressionEditorView = new ExpressionEditorView { 
                Owner = GlobalContext.MainView,
                DataContext = vm
            };
            vm.ExpressionEditorView.ShowDialog();

            return vm;
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask;
        }

        public void Ok()
        {
            ExpressionEditorView.Close();
        }

        public void Cancel()
        {
            // Undo any edits before closing, so the caller sees the value it passed in.
            NewValue = OldValue;
            ExpressionEditorView.Close();
        }
    }

}
