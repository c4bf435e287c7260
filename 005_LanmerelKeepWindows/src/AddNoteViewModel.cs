/*
 * Shows a modal note dialog owned by the main window, with its title prefilled. The view edits
 * Title and Text through binding. Ok only closes the window, so the caller reads both values from
 * the returned instance and cannot tell Ok from another way of closing.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class AddNoteViewModel : ViewModelBase
    {
        private AddNoteView AddNoteView { get; set; }

        public virtual string Title { get; set; }
        public virtual string Text { get; set; }

        #region "小试牛刀"
        public static AddNoteViewModel ShowDialog(string title)
        {
            //ViewModelSource.Create创建自动实现的POCO视图模型代理
            AddNoteViewModel vm = ViewModelSource.Create<AddNoteViewModel>();
            vm.Title = title;
            // Setting Owner keeps the dialog tied to and above the main window.
            vm.AddNoteView = new AddNoteView {Owner = GlobalContext.MainView };
            vm.AddNoteView.DataContext = vm;
            vm.AddNoteView.ShowDialog();
            return vm;
        }
        public void Ok()
        {
            this.AddNoteView.Close();
        }
        #endregion


    }
}
