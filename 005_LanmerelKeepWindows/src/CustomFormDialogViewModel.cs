/*
 * Wraps a CustomFormViewModel in a modal dialog and records whether the user confirmed it.
 * ButtonResult stays Cancel unless Ok succeeds.
 */
namespace Lanmerel.Keep.Windows
{
    public class CustomFormDialogViewModel
    {
        private CustomFormDialogView CustomFormDialogView;

        public virtual CustomFormViewModel CustomFormViewModel { get; set; }

        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static CustomFormDialogViewModel ShowDialog(CustomFormViewModel customFormViewModel)
        {
            var vm = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new CustomFormDialogViewModel());
            vm.CustomFormViewModel = customFormViewModel;
            vm.CustomFormDialogView = new CustomFormDialogView { Owner = (System.Windows.Window)GlobalContext.MainView };
            vm.CustomFormDialogView.DataContext = vm;
            // Blocks until the window closes, so the returned view model already holds
            // ButtonResult.
            vm.CustomFormDialogView.ShowDialog();
            return vm;
        }

        public void Ok()
        {
            // IsSubmitting is set before HasErrors is read. If errors remain, the dialog stays
            // open and ButtonResult keeps its Cancel default.
            CustomFormViewModel.IsSubmitting = true;

            if (!CustomFormViewModel.HasErrors)
            {
                ButtonResult = PromptButtons.Ok;
                CustomFormDialogView.Close();
            }
        }
    }
}
