/*
 * Backs a modal dialog for picking a time, which opens at the moment the view model is created,
 * along with a Disabled flag. ShowDialog blocks until Ok or Cancel closes the window. The caller
 * then reads Time, Disabled and ButtonResult. No validation is done.
 */
using DevExpress.Mvvm.POCO;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows {
    public class SetSkedTimeViewModel : PanelViewModel {
        SetSkedTimeView SetSkedTimeView { get; set; }

        public virtual DateTime Time { get; set; } = DateTime.Now;
        public virtual bool Disabled { get; set; }
        /// <summary>
        /// Defaults to Cancel, so closing the window without Ok reads as cancelled.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static SetSkedTimeViewModel ShowDialog() {
            var result = ViewModelSource.Create(() => new SetSkedTimeViewModel());
            result.SetSkedTimeView = new SetSkedTimeView { Owner = GlobalContext.MainView };
            result.SetSkedTimeView.DataContext = result;
            result.SetSkedTimeView.ShowDialog();
            return result;
        }

        protected override Task Initialize() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The new modifier hides the base Ok, so only calls made on this type, such as bound
        /// commands, reach it.
        /// </summary>
        public new void Ok() {
            ButtonResult = PromptButtons.Ok;
            SetSkedTimeView.Close();
        }

        public new void Cancel() {
            ButtonResult = PromptButtons.Cancel;
            SetSkedTimeView.Close();
        }
    }
}
