/*
 * Shows a modal confirmation before a folder or instance is deleted. The caller reads IsAccepted
 * on the returned view model, and it is true only if Ok was pressed.
 */
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Keep_Windows = Lanmerel.Keep.Windows.Properties.Resources;
namespace Lanmerel.Keep.Windows
{
    public class DeleteAgreementViewModel : PanelViewModel
    {
        DeleteAgreementView DeleteAgreementView { get; set; }
        /// <summary>
        /// An InstanceInfo gets the instance wording, and any other FolderInfo gets the folder
        /// wording.
        /// </summary>
        public string Title { get => Folder is InstanceInfo ? Keep_Windows.Delete_Instance_Agreement : Keep_Windows.Delete_Folder_Agreement; }
        public string Disclaimer
        {
            // Joins the delete warning, the folder's CommonName and the permanence notice, then
            // puts the longer disclaimer after a blank line.
            get =>
                $"{(Folder is InstanceInfo ? @Keep_Windows.You_are_about_to_delete_the_instance : Keep_Windows.You_are_about_to_delete_the_folder)} {Folder.CommonName}. {Keep_Windows.This_is_permanent_and_cannot_be_undone} \n \n{Keep_Windows.Delete_Disclaimer}";
        }

        public bool IsAccepted { get; set; }

        public static DeleteAgreementViewModel ShowDialog(FolderInfo folder)
        {
            var vm = ViewModelSource.Create(() => new DeleteAgreementViewModel());
            vm.Folder = folder;
            vm.DeleteAgreementView = new DeleteAgreementView { Owner = (System.Windows.Window)GlobalContext.MainView };
            vm.DeleteAgreementView.DataContext = vm;
            // Modal, so the user's answer is already recorded in IsAccepted when the view model is
            // returned.
            vm.DeleteAgreementView.ShowDialog();
            return vm;
        }

        protected override Task Initialize()
        {
            return Task.CompletedTask; 
        }

        public void Ok()
        {
            IsAccepted = true;
            DeleteAgreementView.Close();
        }
    }
}
