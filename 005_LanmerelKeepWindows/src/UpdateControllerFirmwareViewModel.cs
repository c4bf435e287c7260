/*
 * Runs a modal dialog that lists controller firmware versions newer than the current one and
 * records whether the user confirmed an update. ShowDialog fetches the list from the service
 * before showing the window. GetFirmware downloads the versions, filters them through
 * VersionCompareer and enables the update only when at least one version is left. The caller then
 * reads Result and Version from the returned instance.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class UpdateControllerFirmwareViewModel : PanelViewModel
    {
        private UpdateControllerFirmwareView UpdateControllerFirmwareView { get; set; }
        public PromptButtons Result { get; set; } = PromptButtons.Cancel;
        public virtual string Version { get; set; }
        public virtual ObservableCollection<string> Versions { get; set; } = new ObservableCollection<string>();
        public virtual DorveviaControllerInfo Controller { get; set; }
        public virtual bool CanUpdateFirmware { get; set; } = false;

        public static async Task<UpdateControllerFirmwareViewModel> ShowDialog(FolderInfo folder, string version, DorveviaControllerInfo controller)
        {
            var viewModel = ViewModelSource.Create(() => new UpdateControllerFirmwareViewModel
            {
                Version = version,
                Controller = controller,
                Folder = folder
            });

            viewModel.UpdateControllerFirmwareView = new UpdateControllerFirmwareView
            {
                Owner = GlobalContext.MainView,
                DataContext = viewModel
            };

            // Fetching happens before ShowDialog, because ShowDialog blocks. This way the list and
            // CanUpdateFirmware are ready when the window appears.
            await viewModel.GetFirmware();
            viewModel.UpdateControllerFirmwareView.ShowDialog();

            return viewModel;
        }

        protected override async Task Initialize()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// With nothing to update, the dialog still closes, but Result keeps its Cancel default.
        /// </summary>
        public void Ok()
        {
            if (CanUpdateFirmware)
            {
                Result = PromptButtons.Ok;
            }

            UpdateControllerFirmwareView.Close();
        }

        public void Cancel()
        {
            Result = PromptButtons.Cancel;
            UpdateControllerFirmwareView.Close();
        }

        protected async Task GetFirmware()
        {
            var stringUrl = GlobalContext.Client.BaseAddress;
            // Builds the URL from the folder Href and the controller key, using empty segments
            // when either is null, and reads the body as raw text.
            var versions = await stringUrl.AppendPathSegments(Folder.Href ?? "", "controllers", Controller.Key ?? "", "firmwareversions")
                                                .WithClient(GlobalContext.Client.FlurlClient).GetStringAsync();

            // The text is split by hand rather than parsed. For example, ["1.2.4.crc","1.2.2.crc"]
            // becomes 1.2.4.crc and 1.2.2.crc after the brackets and quotes are trimmed.
            Versions = new ObservableCollection<string>(versions.Split(',').Select(x => x.Trim('[', ']', '\"'))
                     .Where(v => VersionCompareer(v))
                     .Select(b => b));

            if (Versions?.Any() == true)
            {
                // This flag only ever changes from false to true.
                CanUpdateFirmware = true;
            }
        }

        public bool VersionCompareer(string versionValue)
        {

            try
            {
                // The current version is taken from the text after the first hyphen in Version.
                // With a current version of "x-1.2.3", "1.2.4.crc" becomes 1.2.4, which compares
                // greater, so it is kept; 1.2.2 is dropped.
                Version v1 = new Version(versionValue.Replace(".crc", ""));
                Version v2 = new Version(Version.Split('-')[1]);

                if (v1.CompareTo(v2) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, nameof(UpdateControllerFirmwareViewModel), nameof(VersionCompareer));
                return false;
            }
        }
    }
}
