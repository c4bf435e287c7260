/*
 * Generic input dialog that shows an editable model of type T, modal or modeless. The button that
 * closes it is stored in ButtonResult, and the CallBack is called with that result once the window
 * has closed.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class InputDialogViewModel<T> : ViewModel
    {
        public InputDialogView InputDialogView { get; set; }

        public virtual T Model { get; set; }

        public static InputDialogViewModel<T> ShowDialog(string title, T model, bool showModal = false)
        {
            var viewModel = ViewModelSource.Create(() => new InputDialogViewModel<T>());
            viewModel.Model = model;
            viewModel.InputDialogView = new InputDialogView { Owner = GlobalContext.MainView, Title = title };
            viewModel.InputDialogView.DataContext = viewModel;
            // The callback runs from the window's Closed event. In modeless mode it can be
            // assigned after this method returns, but in modal mode it has to be set beforehand.
            viewModel.InputDialogView.Closed += viewModel.Closed;
            if (showModal)
            {
                viewModel.InputDialogView.ShowDialog();
            }
            else
            {
                viewModel.InputDialogView.Show();
            }
            return viewModel;
        }

        public void Closed(object sender, EventArgs e)
        {
            if (CallBack != null)
            {
                CallBack(ButtonResult);
            }
        }

        public void Pressed(PromptButtons promptButton)
        {
            ButtonResult = promptButton;
            InputDialogView.Close();
        }

        public Action<PromptButtons> CallBack { get; set; }

        /// <summary>
        /// Defaults to Cancel, so closing the window without pressing a button reports Cancel.
        /// </summary>
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;
    }
}
