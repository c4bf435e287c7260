/*
 * Modal dialog for choosing a temporary reader mode and its duration for one reader or a group of
 * readers. ShowDialog fills Status from the reader or readers, blocks until the view closes, and
 * returns the view model. The caller then reads Status, DurationType, CommandDuration and
 * ButtonResult from it; only Ok sets ButtonResult.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class TemporaryReaderModeViewModel : ViewModel
    {
        private TemporaryReaderModeView TemporaryReaderModeView { get; set; }
        public virtual int DurationType { get; set; } = 1;
        public virtual TimeSpan CommandDuration { get; set; } = TimeSpan.FromHours(1);
        public DorveviaReaderAccessMethods Status { get => GetProperty(() => Status); set => SetProperty(() => Status, value); }

        public String Title => IsFromAccessLevel == true ? Properties.Resources.Multiple_Readers_Temporary_Reader_Mode : Properties.Resources.Temporary_Reader_Mode;
        public static TemporaryReaderModeViewModel ShowDialog(DorveviaReaderInfo reader)
        {
            var vm = ViewModelSource.Create<TemporaryReaderModeViewModel>();
            vm.Status = reader.OfflineAccessMethod;
            vm.TemporaryReaderModeView = new TemporaryReaderModeView() { Owner = GlobalContext.MainView };
            vm.TemporaryReaderModeView.DataContext = vm;
            vm.TemporaryReaderModeView.ShowDialog();
            return vm;
        }

        /// <summary>
        /// The static ReaderCount and IsFromAccessLevel are set before the view is built so that
        /// Title and the bindings show group mode, and they are reset after the view closes. For
        /// example, four readers set ReaderCount to "4)". Status ends up as the last reader's
        /// method.
        /// </summary>
        public static TemporaryReaderModeViewModel ShowDialog(DorveviaReaderInfo[] readers)
        {
            int listCount = readers.Length;
            ReaderCount = $"{listCount})";
            IsFromAccessLevel = true;
            var vm = ViewModelSource.Create<TemporaryReaderModeViewModel>();
            foreach (var item in readers)
            {
                vm.Status = item.OfflineAccessMethod;
            }
            vm.TemporaryReaderModeView = new TemporaryReaderModeView() { Owner = GlobalContext.MainView };
            vm.TemporaryReaderModeView.DataContext = vm;
            vm.TemporaryReaderModeView.ShowDialog();
            ReaderCount = "1";
            IsFromAccessLevel = false;
            return vm;
        }

        public PromptButtons ButtonResult { get; set; }
        /// <summary>
        /// Closing the view any other way leaves ButtonResult at its default value.
        /// </summary>
        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            TemporaryReaderModeView.Close();
        }

        /// <summary>
        /// Static, so this value and IsFromAccessLevel are shared by every instance and are only
        /// meaningful while a group dialog is open.
        /// </summary>
        public static String ReaderCount { get; set; } = "1";
        public static bool IsFromAccessLevel { get; set; } = false;
    }
}
