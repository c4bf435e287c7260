/*
 * Modal dialog for choosing holiday templates to import. It keeps a running count of ticked
 * templates and blocks import when those plus the existing local holidays would exceed 255.
 * Importing tells the caller afterwards whether the dialog closed through import.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows
{
    public class HolidayTemplateViewModel : ViewModel
    {
        public HolidayTemplateView HolidayTemplateView { get; set; }

        public ObservableCollection<NewHolidayListItemViewModel> Templates { get; set; }

        public virtual int SelectedTemplates { get; set; }

        /// <summary>
        /// A computed property, so it raises no change notice itself; SelectTemplate raises it by
        /// hand.
        /// </summary>
        public bool CanImport => SelectedTemplates != 0 && !BlockImport;

        public int TotalLocalHolidays { get; set; }

        public virtual bool BlockImport { get; set; }

        public virtual bool Importing { get; set; }

        public HolidayTemplateViewModel(NewHolidayListItemViewModel[] templates, int totalLocalHolidays)
        {
            Templates = new ObservableCollection<NewHolidayListItemViewModel>(templates);
            TotalLocalHolidays = totalLocalHolidays;
            SelectedTemplates = Templates.Count(x => x.IsSetForImport);
        }

        public static HolidayTemplateViewModel ShowDialog(NewHolidayListItemViewModel[] templates, int totalLocalHolidays)
        {
            var viewModel = ViewModelSource.Create(() => new HolidayTemplateViewModel(templates, totalLocalHolidays));
            viewModel.HolidayTemplateView = new HolidayTemplateView { Owner = GlobalContext.MainView, DataContext = viewModel };
            viewModel.HolidayTemplateView.ShowDialog();
            return viewModel;
        }

        public void ImportTemplates()
        {
            // Set before closing so the caller can tell an import apart from any other way the
            // window closed.
            Importing = true;
            HolidayTemplateView.Close();
        }

        public void SelectTemplate(NewHolidayListItemViewModel template)
        {
            // Expects IsSetForImport to already hold the new state, so ticking adds one and
            // unticking subtracts one.
            SelectedTemplates = template.IsSetForImport ? SelectedTemplates + 1 : SelectedTemplates - 1;
            // With 250 local holidays, 5 selected gives 255 and is allowed, while 6 gives 256 and
            // blocks import.
            BlockImport = SelectedTemplates + TotalLocalHolidays > 255;
            RaisePropertyChanged(() => CanImport);
        }
    }
}
