/*
 * Backs a modal dialog that shows a title and label and lets the user edit a filter string. After
 * ShowDialog returns, the caller reads Filter and ButtonResult.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows {
    public class SetFilterViewModel : ViewModel {

        SetFilterView setFilterView { get; set; }

        public virtual string Title { get; set; }
        public virtual string Filter { get; set; }
        public virtual string FilterLabel { get; set; }
        /// <summary>
        /// Defaults to Cancel, so closing the window any other way than Ok reads as a cancel.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        /// <summary>
        /// Properties are set before the window is shown so its bindings start with the caller's
        /// values. ShowDialog blocks until Ok or Cancel closes the window.
        /// </summary>
        public static SetFilterViewModel ShowDialog(string title, string filter, string filterLabel) {
            var result = ViewModelSource.Create(() => new SetFilterViewModel());
            result.Title = title;
            result.Filter = filter;
            result.FilterLabel = filterLabel;
            result.setFilterView = new SetFilterView { Owner = GlobalContext.MainView, Title = title };
            result.setFilterView.DataContext = result;
            result.setFilterView.ShowDialog();
            return result;
        }

        public void Ok() {
            ButtonResult = PromptButtons.Ok;
            setFilterView.Close();
        }

        public void Cancel() {
            ButtonResult = PromptButtons.Cancel;
            setFilterView.Close();
        }

    }

}
