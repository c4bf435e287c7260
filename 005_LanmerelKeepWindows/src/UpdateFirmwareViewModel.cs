/*
 * Lets the user pick one firmware version from a supplied list in a modal window. ShowDialog
 * preselects the first version, or null when the list is empty. ButtonResult stays Cancel unless
 * Ok runs, so closing the window any other way means no version was chosen.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection.Emit;

namespace Lanmerel.Keep.Windows
{
    public class UpdateFirmwareViewModel : ViewModel
    {
        private UpdateFirmwareView UpdateFirmwareView { get; set; }

        public virtual ObservableCollection<string> Versions { get; set; }
        public virtual string Version { get; set; }

        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static UpdateFirmwareViewModel ShowDialog(IEnumerable<string> versions)
        {
            var viewModel = ViewModelSource.Create<UpdateFirmwareViewModel>(() => new UpdateFirmwareViewModel
            {
                Versions = new ObservableCollection<string>(versions),
                Version = versions.FirstOrDefault(),
                UpdateFirmwareView = new UpdateFirmwareView()
                {
                    Owner = GlobalContext.MainView
                }
            });
            viewModel.UpdateFirmwareView.DataContext = viewModel;
            viewModel.UpdateFirmwareView.ShowDialog();

            return viewModel;
        }

        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            UpdateFirmwareView.Close();
        }
    }
}
