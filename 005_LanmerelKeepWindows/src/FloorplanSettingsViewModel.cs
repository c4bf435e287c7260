/*
 * Lets the user replace or clear the icon shown for each kind of floorplan item, then passes the
 * choices back to the caller. ShowDialog copies the ten current images and the editor's dirty-name
 * list in, opens the view with this object as its DataContext, and returns the view model once the
 * view's ShowDialog call returns. While the view is open, Upload and Delete change one image by
 * its type name, raise the dependent display and flag properties, and record the name in the dirty
 * list. Ok and AddIcon set ButtonResult and close the view.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Created through ViewModelSource in ShowDialog, so the virtual auto-properties below get
    /// change notification from the generated proxy.
    /// </summary>
    public class FloorplanSettingsViewModel : ViewModel
    {
        /// <summary>
        /// Set only by ShowDialog; Ok and AddIcon close it, so both rely on this view model having
        /// been opened through ShowDialog.
        /// </summary>
        private FloorplanSettingsView FloorplanSettingsView;

        #region Properties and Fields

        #region Images

        /// <summary>
        /// Image bytes for each item type; null means no custom image, and the matching
        /// ...ForBinding property then falls back to a built-in icon.
        /// </summary>
        public virtual byte[] ReaderImage { get; set; }
        public virtual byte[] InputImage { get; set; }
        public virtual byte[] OutputImage { get; set; }
        public virtual byte[] CameraImage { get; set; }
        public virtual byte[] AreaImage { get; set; }
        public virtual byte[] PointImage { get; set; }
        public virtual byte[] IntrusionOutputImage { get; set; }
        public virtual byte[] StationImage { get; set; }
        public virtual byte[] FloorplanLinkImage { get; set; }
        public virtual byte[] ProcedureImage { get; set; }

        /// <summary>
        /// Get-only and computed, so it raises no change notification of its own; Upload and Delete
        /// raise it by hand after changing ReaderImage. The same holds for every ...ForBinding and
        /// Has... property below.
        /// </summary>
        public virtual byte[] ReaderImageForBinding
        {
            get
            {
                return ReaderImage ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/reader.png"));
            }
        }

        public virtual byte[] InputImageForBinding
        {
            get
            {
                return InputImage ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/input.png"));
            }
        }

        public virtual byte[] OutputImageForBinding
        {
            get
            {
                // The reader, input, camera and area fallbacks come from this application's packed
                // resources, but this one and the rest come from the DevExpress image set through
                // DXImageHelper.
                return OutputImage ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Support/Suggestion_32x32.png"));
            }
        }

        public virtual byte[] CameraImageForBinding
        {
            get
            {
                return CameraImage ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/camera.png"));
            }
        }

        public virtual byte[] AreaImageForBinding
        {
            get
            {
                return AreaImage ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/zone.png"));
            }
        }

        public virtual byte[] PointImageForBinding
        {
            get
            {
                return PointImage ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Maps/GeoPoint_32x32.png"));
            }
        }

        public virtual byte[] IntrusionOutputImageForBinding
        {
            get
            {
                return IntrusionOutputImage ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Programming/Technology_32x32.png"));
            }
        }

        public virtual byte[] StationImageForBinding
        {
            get
            {
                return StationImage ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Business Objects/BOContact_32x32.png"));
            }
        }

        public virtual byte[] FloorplanLinkImageForBinding
        {
            get
            {
                return FloorplanLinkImage ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Maps/Map_32x32.png"));
            }
        }

        public virtual byte[] ProcedureImageForBinding
        {
            get
            {
                return ProcedureImage ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Programming/Scripts_32x32.png"));
            }
        }

        /// <summary>
        /// Flag form of the null check the ...ForBinding getters make; false means the fallback
        /// icon is being shown.
        /// </summary>
        public bool HasReaderImage { get { return ReaderImage != null; } }

        public bool HasInputImage { get { return InputImage != null; } }

        public bool HasOutputImage { get { return OutputImage != null; } }

        public bool HasCameraImage { get { return CameraImage != null; } }

        public bool HasAreaImage { get { return AreaImage != null; } }

        public bool HasPointImage { get { return PointImage != null; } }

        public bool HasIntrusionOutputImage { get { return IntrusionOutputImage != null; } }

        public bool HasStationImage { get { return StationImage != null; } }

        public bool HasFloorplanLinkImage { get { return FloorplanLinkImage != null; } }

        public bool HasProcedureImage { get { return ProcedureImage != null; } }
        #endregion

        #region Other

        /// <summary>
        /// Set to true only by AddIcon; it stays false when the dialog is closed with Ok or in any
        /// other way.
        /// </summary>
        public bool AddIconToLibrary { get; set; }

        /// <summary>
        /// Names of item types whose image was uploaded or deleted, spelled exactly as the
        /// hardwareType cases, spaces included ("Intrusion Output", "Floorplan Link"); each name
        /// appears at most once. ShowDialog assigns the list the editor exposes, so names are added
        /// to that list object, and it must be non-null before Upload or Delete runs.
        /// </summary>
        public List<string> DirtyDefaultFloorplanItemImages { get; set; }

        /// <summary>
        /// Ok when set by Ok, No when set by AddIcon; if the view is closed without either command
        /// it keeps its default value.
        /// </summary>
        public PromptButtons ButtonResult { get; set; }
        #endregion

        #endregion

        #region Commands

        /// <summary>
        /// Records that the user wants to add an icon, sets ButtonResult to No rather than Ok, and
        /// closes the view so ShowDialog returns to its caller.
        /// </summary>
        public void AddIcon()
        {
            this.AddIconToLibrary = true;
            this.ButtonResult = PromptButtons.No;
            this.FloorplanSettingsView.Close();
        }

        /// <summary>
        /// Replaces one item type's image with the bytes of a file the user picks. The type name
        /// selects the property; an unmatched name, or a cancelled dialog, leaves every image and
        /// the dirty list unchanged.
        /// </summary>
        public void Upload(string hardwareType)
        {
            // The filter limits the picker to .jpg, .png and .bmp by extension only; the file's
            // contents are not checked before being stored.
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Filter = $"{Properties.Resources.Images} (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp"
            };

            bool? result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true means a file was chosen,
            // so false and null both skip the update.
            if (result == true)
            {
                // Case-sensitive exact match: "reader" or "IntrusionOutput" hits no case and the
                // chosen file is dropped.
                switch(hardwareType)
                {
                    case "Reader":
                        // Nothing here catches a read failure, so an I/O or access error
                        // propagates out of Upload before any property or the dirty list changes.
                        ReaderImage = File.ReadAllBytes(dialog.FileName);
                        // The image setter notifies only for ReaderImage itself; without these
                        // explicit raises the computed ForBinding and Has properties would keep
                        // showing the old icon and state.
                        RaisePropertyChanged(() => ReaderImageForBinding);
                        RaisePropertyChanged(() => HasReaderImage);
                        // Contains keeps names unique: uploading a reader image twice leaves
                        // "Reader" in the list once.
                        if (!DirtyDefaultFloorplanItemImages.Contains("Reader"))
                            DirtyDefaultFloorplanItemImages.Add("Reader");
                        break;
                    case "Input":
                        InputImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => InputImageForBinding);
                        RaisePropertyChanged(() => HasInputImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Input"))
                            DirtyDefaultFloorplanItemImages.Add("Input");
                        break;
                    case "Output":
                        OutputImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => OutputImageForBinding);
                        RaisePropertyChanged(() => HasOutputImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Output"))
                            DirtyDefaultFloorplanItemImages.Add("Output");
                        break;
                    case "Camera":
                        CameraImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => CameraImageForBinding);
                        RaisePropertyChanged(() => HasCameraImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Camera"))
                            DirtyDefaultFloorplanItemImages.Add("Camera");
                        break;
                    case "Area":
                        AreaImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => AreaImageForBinding);
                        RaisePropertyChanged(() => HasAreaImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Area"))
                            DirtyDefaultFloorplanItemImages.Add("Area");
                        break;
                    case "Point":
                        PointImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => PointImageForBinding);
                        RaisePropertyChanged(() => HasPointImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Point"))
                            DirtyDefaultFloorplanItemImages.Add("Point");
                        break;
                    case "Intrusion Output":
                        IntrusionOutputImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => IntrusionOutputImageForBinding);
                        RaisePropertyChanged(() => HasIntrusionOutputImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Intrusion Output"))
                            DirtyDefaultFloorplanItemImages.Add("Intrusion Output");
                        break;
                    case "Station":
                        StationImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => StationImageForBinding);
                        RaisePropertyChanged(() => HasStationImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Station"))
                            DirtyDefaultFloorplanItemImages.Add("Station");
                        break;
                    case "Floorplan Link":
                        FloorplanLinkImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => FloorplanLinkImageForBinding);
                        RaisePropertyChanged(() => HasFloorplanLinkImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Floorplan Link"))
                            DirtyDefaultFloorplanItemImages.Add("Floorplan Link");
                        break;
                    case "Procedure":
                        ProcedureImage = File.ReadAllBytes(dialog.FileName);
                        RaisePropertyChanged(() => ProcedureImageForBinding);
                        RaisePropertyChanged(() => HasProcedureImage);
                        if (!DirtyDefaultFloorplanItemImages.Contains("Procedure"))
                            DirtyDefaultFloorplanItemImages.Add("Procedure");
                        break;
                }
            }
        }

        /// <summary>
        /// Clears one item type's custom image so the view falls back to its built-in icon. Name
        /// matching and notifications are the same as in Upload, without a file dialog; an
        /// unmatched name does nothing.
        /// </summary>
        public void Delete(string hardwareType)
        {
            switch (hardwareType)
            {
                case "Reader":
                    // Setting null makes ReaderImageForBinding return the packed reader.png and
                    // HasReaderImage return false.
                    ReaderImage = null;
                    RaisePropertyChanged(() => ReaderImageForBinding);
                    RaisePropertyChanged(() => HasReaderImage);
                    // A deletion counts as a change even if no custom image was set:
                    // Delete("Reader") with ReaderImage already null still adds "Reader".
                    if (!DirtyDefaultFloorplanItemImages.Contains("Reader"))
                        DirtyDefaultFloorplanItemImages.Add("Reader");
                    break;
                case "Input":
                    InputImage = null;
                    RaisePropertyChanged(() => InputImageForBinding);
                    RaisePropertyChanged(() => HasInputImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Input"))
                        DirtyDefaultFloorplanItemImages.Add("Input");
                    break;
                case "Output":
                    OutputImage = null;
                    RaisePropertyChanged(() => OutputImageForBinding);
                    RaisePropertyChanged(() => HasOutputImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Output"))
                        DirtyDefaultFloorplanItemImages.Add("Output");
                    break;
                case "Camera":
                    CameraImage = null;
                    RaisePropertyChanged(() => CameraImageForBinding);
                    RaisePropertyChanged(() => HasCameraImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Camera"))
                        DirtyDefaultFloorplanItemImages.Add("Camera");
                    break;
                case "Area":
                    AreaImage = null;
                    RaisePropertyChanged(() => AreaImageForBinding);
                    RaisePropertyChanged(() => HasAreaImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Area"))
                        DirtyDefaultFloorplanItemImages.Add("Area");
                    break;
                case "Point":
                    PointImage = null;
                    RaisePropertyChanged(() => PointImageForBinding);
                    RaisePropertyChanged(() => HasPointImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Point"))
                        DirtyDefaultFloorplanItemImages.Add("Point");
                    break;
                case "Intrusion Output":
                    IntrusionOutputImage = null;
                    RaisePropertyChanged(() => IntrusionOutputImageForBinding);
                    RaisePropertyChanged(() => HasIntrusionOutputImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Intrusion Output"))
                        DirtyDefaultFloorplanItemImages.Add("Intrusion Output");
                    break;
                case "Station":
                    StationImage = null;
                    RaisePropertyChanged(() => StationImageForBinding);
                    RaisePropertyChanged(() => HasStationImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Station"))
                        DirtyDefaultFloorplanItemImages.Add("Station");
                    break;
                case "Floorplan Link":
                    FloorplanLinkImage = null;
                    RaisePropertyChanged(() => FloorplanLinkImageForBinding);
                    RaisePropertyChanged(() => HasFloorplanLinkImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Floorplan Link"))
                        DirtyDefaultFloorplanItemImages.Add("Floorplan Link");
                    break;
                case "Procedure":
                    ProcedureImage = null;
                    RaisePropertyChanged(() => ProcedureImageForBinding);
                    RaisePropertyChanged(() => HasProcedureImage);
                    if (!DirtyDefaultFloorplanItemImages.Contains("Procedure"))
                        DirtyDefaultFloorplanItemImages.Add("Procedure");
                    break;
            }
        }

        /// <summary>
        /// Confirms the dialog; AddIconToLibrary is left untouched.
        /// </summary>
        public void Ok()
        {
            this.ButtonResult = PromptButtons.Ok;
            this.FloorplanSettingsView.Close();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the settings view for the given floorplan editor, which must be non-null, and
        /// returns this view model after the view's ShowDialog call returns, so the caller can read
        /// the edited images, ButtonResult and AddIconToLibrary.
        /// </summary>
        public static FloorplanSettingsViewModel ShowDialog(EditFloorplanViewModel editFloorplanViewModel)
        {
            // ViewModelSource.Create builds the generated subclass that supplies the property
            // change notifications; constructing the class with new would not provide them.
            var viewModel = ViewModelSource.Create<FloorplanSettingsViewModel>();
            // The ?. operator turns a missing image item into a null image, which shows the
            // fallback icon with HasReaderImage false; the nine lines below work the same way.
            viewModel.ReaderImage = editFloorplanViewModel.ReaderImageItem?.Image;
            viewModel.InputImage = editFloorplanViewModel.InputImageItem?.Image;
            viewModel.OutputImage = editFloorplanViewModel.OutputImageItem?.Image;
            viewModel.CameraImage = editFloorplanViewModel.CameraImageItem?.Image;
            viewModel.AreaImage = editFloorplanViewModel.AreaImageItem?.Image;
            viewModel.PointImage = editFloorplanViewModel.PointImageItem?.Image;
            viewModel.IntrusionOutputImage = editFloorplanViewModel.IntrusionOutputImageItem?.Image;
            viewModel.StationImage = editFloorplanViewModel.StationImageItem?.Image;
            viewModel.FloorplanLinkImage = editFloorplanViewModel.FloorplanLinkImageItem?.Image;
            viewModel.ProcedureImage = editFloorplanViewModel.ProcedureImageItem?.Image;
            // The list is assigned here, not copied, so Upload and Delete add names to whatever
            // list object the editor returned.
            viewModel.DirtyDefaultFloorplanItemImages = editFloorplanViewModel.DirtyDefaultFloorplanItemImages;

            // Owning the view by the main view ties the dialog to that window.
            viewModel.FloorplanSettingsView = new FloorplanSettingsView
            {
                Owner = GlobalContext.MainView
            };
            // DataContext is set before showing, so bindings to the images and commands resolve
            // when the view first renders.
            viewModel.FloorplanSettingsView.DataContext = viewModel;
            viewModel.FloorplanSettingsView.ShowDialog();

            // By this point the images hold any Upload or Delete changes, and the dirty list has
            // recorded which types changed.
            return viewModel;
        }
        #endregion
    }
}
