/*
 * Shows a modal picker of holiday exception types for an instance. The type names come from the
 * server's holiday configuration, and each name is paired with a flag value. Result stays Cancel
 * unless Ok is pressed, so the caller checks it after the awaited call returns.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using V = Lanmerel.Keep.Windows.Properties.Resources;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class HolidayGroupPickerViewModel
    {
        public HolidayGroupPickerView HolidayGroupPickerView { get; set; }

        public ObservableCollection<TwoWayBindableTuple<HolidayExceptionTypes, string>> ExceptionTypes { get; set; }

        /// <summary>
        /// Starts empty and is not filled by this class.
        /// </summary>
        public List<object> SelectedExceptions { get; set; } = new List<object>();

        public PromptButtons Result { get; set; } = PromptButtons.Cancel;

        public InstanceInfo Instance { get; set; }

        public string Title { get; set; }

        public static async Task<HolidayGroupPickerViewModel> ShowDialog(InstanceInfo instance)
        {
            var viewModel = ViewModelSource.Create(() => new HolidayGroupPickerViewModel());
            viewModel.Title = V.Holiday_Group_Membership;
            viewModel.Instance = instance;
            var index = 0;
            var config = await GlobalContext.Client.GetHolidayTypesConfigurationAsync(instance);
            // The captured index gives each name a single bit by position: the first gets 1, the
            // second 2, the third 4, so several types can be combined as flags.
            viewModel.ExceptionTypes = new ObservableCollection<TwoWayBindableTuple<HolidayExceptionTypes, string>>(config.TypeNames.Select(x => new TwoWayBindableTuple<HolidayExceptionTypes, string> { Label = x, Item = (HolidayExceptionTypes)(1 << index++) }));
            viewModel.HolidayGroupPickerView = new HolidayGroupPickerView { Owner = GlobalContext.MainView, DataContext = viewModel };
            viewModel.HolidayGroupPickerView.ShowDialog();
            return viewModel;
        }

        public void Ok()
        {
            Result = PromptButtons.Ok;
            HolidayGroupPickerView.Close();
        }

        public void Cancel()
        {
            HolidayGroupPickerView.Close();
        }
    }
}
