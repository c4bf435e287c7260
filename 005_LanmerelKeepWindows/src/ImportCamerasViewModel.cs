/*
 * Builds a document that fetches a camera list from a video player plugin, lets the user remove
 * entries, and on save creates the remaining cameras in a folder on the server. Create sets the
 * caption, the folder and the plugin. ImportCameras appends one item view model per returned
 * camera and marks the document dirty. Saving first checks licence headroom, then adds every
 * pending camera at once, with each one leaving the list as it succeeds, and finally broadcasts a
 * RefreshRequired for cameras in that folder. ImportCameras and ImportTemplate show their failures
 * in a message box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
  public class ImportCamerasViewModel : DocumentViewModel<CameraInfo>
  {
    public virtual ObservableCollection<CameraItemViewModel> Cameras { get; set; } = new ObservableCollection<CameraItemViewModel>();
    public virtual IVideoPlayerPlugin VideoPlayerPlugin { get; set; }

    public ImportCamerasViewModel() : base(null)
    {
    }

    /// <summary>
    /// Returns an already completed task so it fits async factory signatures. The instance comes
    /// from ViewModelSource, so its virtual properties raise change notifications.
    /// </summary>
    public static Task<ImportCamerasViewModel> Create(FolderInfo folder, IVideoPlayerPlugin videoPlayerPlugin)
    {
      var viewModel = ViewModelSource.Create(() => new ImportCamerasViewModel());
      viewModel.Caption = Properties.Resources.Import_Cameras;
      viewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png"));
      viewModel.Folder = folder;
      viewModel.TargetName = DocumentHostKey;
      viewModel.VideoPlayerPlugin = videoPlayerPlugin;
      return Task.FromResult(viewModel);
    }

    protected override Task Initialize()
    {
      // Only a VideoPlayerWrapper plugin sets IsSeries2Plugin; every other plugin leaves it false.
      if (VideoPlayerPlugin is VideoPlayerWrapper)
      {
        IsSeries2Plugin = true;
        RaisePropertyChanged(() => IsSeries2Plugin);
      }
      return Task.CompletedTask;
    }

    public virtual bool IsSeries2Plugin { get; set; }

    public async Task ImportCameras()
    {
      try
      {
        // A null or empty result leaves both Cameras and IsDirty unchanged. Each call appends to
        // the list, and existing entries are not checked against the new ones.
        var cameras = await VideoPlayerPlugin.ImportCamerasAsync();
        if (cameras != null && cameras.Any())
        {
          foreach (var camera in cameras)
          {
            // Pre-event and post-event defaults both start at 15. PluginId records which plugin
            // produced the camera, and AddCamera later passes it to SetMetadataAsync.
            Cameras.Add(new CameraItemViewModel(null)
            {
              PluginId = VideoPlayerPlugin.PluginName,
              CameraId = camera.Id,
              CommonName = camera.CommonName,
              IsPTZ = camera.IsPTZ,
              Camera = camera,
              PreEventDeafult = 15,
              PostEventDefault = 15
            });
          }
          IsDirty = true;
        }
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ImportCamerasViewModel), "ImportCameras"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
      }
    }

    public void ImportTemplate()
    {
      try
      {
        // Only YourSixPlugin and AVAPlugin load a sample CSV; any other plugin type does nothing
        // here.
        if (VideoPlayerPlugin is YourSixPlugin yourSixPlugin)
        {
          yourSixPlugin.LoadSampleCSV<YourSixModel>();
        }
        else if (VideoPlayerPlugin is AVAPlugin aVAPlugin)
        {
          aVAPlugin.LoadSampleCSV<AVAModel>();
        }

      }
      catch (Exception ex)
      {
       
        DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ImportCamerasViewModel), "ImportCameras"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
      }
    }

    public void DeleteCamera(CameraItemViewModel camera)
    {
      Cameras.Remove(camera);
    }

    /// <summary>
    /// Creates the camera on the server and replaces Item with the returned object, then stores the
    /// plugin's own camera object as metadata under the plugin id. The entry leaves Cameras only
    /// after both calls succeed, so a failed camera stays in the list for the next save.
    /// </summary>
    private async Task AddCamera(CameraItemViewModel camera)
    {
      camera.Item = await GlobalContext.Client.AddCameraAsync(Folder, camera.Item);
      await GlobalContext.Client.SetMetadataAsync(camera.Item, camera.PluginId, camera.Camera);

      Cameras.Remove(camera);
    }

    /// <summary>
    /// Import is allowed only when the pending count fits within the licensed count minus the
    /// cameras already in the folder. For example, with 50 licences, 45 existing cameras and 6
    /// pending, 6 &gt; 5, so the limit message is shown and the method returns false.
    /// </summary>
    private async Task<bool> HasCameraLicenses()
    {
      long camerasToImportCount = Cameras.Count();
      long camerasLicenseCount = GlobalContext.GetLicenseCameraCount(Folder);
      long totalCameraCount = await GlobalContext.Client.GetObjectCountsAsync(Folder, "Camera");

      if (camerasToImportCount > (camerasLicenseCount - totalCameraCount))
      {
        DXMessageBox.Show(Properties.Resources.Unable_to_add_camera_The_license_limit_has_been_reached_Please_increase_camera_licenses_to_add_another_camera, Properties.Resources.License_Limit_Reached, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        return false;
      }

      return true;
    }

    public override async Task Saving()
    {
      try
      {
        if (await HasCameraLicenses())
        {
          // All additions run concurrently. If one fails, the exception reaches the catch below,
          // while cameras that were already added have left the list.
          await Task.WhenAll(Cameras.Select(x => AddCamera(x)));
          Cameras.Clear();
          Messenger.Default.Send(new RefreshRequired() { ForType = typeof(CameraInfo), FolderKey = Folder.Key });
          IsDirty = false;
        }
      }
      catch (FailedOutcomeException ex)
      {
        // The server's JSON body is inspected for Error "LicenseLimitViolation". In that case the
        // camera list is refreshed, because cameras added before the failure are already on the
        // server, and the licence message is shown. Any other failure goes to DisplayError.
        if (GlobalContext.IsValidJson(ex.ResponseString))
        {
          var msg = JsonConvert.DeserializeAnonymousType(ex.ResponseString, new { Error = "" }).Error;
          if (msg == "LicenseLimitViolation")
          {
            Messenger.Default.Send(new RefreshRequired() { ForType = typeof(CameraInfo), FolderKey = Folder.Key });
            DXMessageBox.Show(Properties.Resources.Unable_to_add_camera_The_license_limit_has_been_reached_Please_increase_camera_licenses_to_add_another_camera, Properties.Resources.License_Limit_Reached, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            return;
          }
        }
        GlobalContext.DisplayError(nameof(ImportCamerasViewModel), nameof(Saving), ex);
      }
    }
  }
}
