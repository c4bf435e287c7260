/*
 * Fills the floorplan editor's collections from the server and supplies the icons its items use.
 * Most Load methods replace one collection with a fresh ObservableCollection built from a search
 * or generic query, usually scoped to the instance that owns Folder, and wrap each result in a
 * view model. Saved floorplan items are rebuilt by type, and the objects they link to are fetched
 * one by one. All loaders share one error rule keyed on IsInitialized. Category icons are fetched
 * in parallel and read back with built-in fallbacks, and UploadFloorplan swaps the background
 * picture for a local file and sizes the canvas from it.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Keep.Zenitel.Model;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using QRCoder;
using System;
using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;
using Size = System.Drawing.Size;

namespace Lanmerel.Keep.Windows
{
    public partial class EditFloorplanViewModel : DocumentViewModel<FloorplanInfo>
    {
        /// <summary>
        /// Rebuilds FloorplanItems from the items saved for this floorplan. Each item becomes a
        /// view model chosen by its type, and the object it links to is attached, at the cost of
        /// one awaited server call per linked item.
        /// </summary>
        private async Task LoadFloorplanItems()
        {
            try
            {
                // The collection is replaced before any check. So a floorplan without a Key, or a
                // user without read permission on FloorplanItem, ends with an empty list rather
                // than the previous one.
                FloorplanItems = new ObservableCollection<IDragResize>();

                if (Item.Key != null && GlobalContext.HasReadPermission("FloorplanItem"))
                {
                    foreach (var floorplanItem in await GlobalContext.Client.GetFloorplanItemsAsync(Item))
                    {
                        // Dispatches on the runtime type's simple name, so only these exact type
                        // names are handled. A subclass of one of them, or any other type, matches
                        // no case and is skipped.
                        switch (floorplanItem.GetType().Name)
                        {
                            case nameof(FloorplanHardwareItemInfo):
                                // A hardware item without a Hardware link is deleted on the server
                                // rather than loaded, so just opening the editor removes such
                                // items.
                                if (floorplanItem.ObjectLinks.Any(x => x.Relation == "Hardware"))
                                {
                                    var floorplanHardwareItem =
                                        FloorplanHardwareItemViewModel.Create((FloorplanHardwareItemInfo)floorplanItem);

                                    // SingleOrDefault gives null when no connected object comes
                                    // back and throws when more than one does. That throw lands in
                                    // the catch below and stops the remaining items from loading.
                                    floorplanHardwareItem.Hardware =
                                        (await GlobalContext.Client.GetConnectedObjectsAsync(floorplanHardwareItem.Item,"Hardware")).SingleOrDefault();
                                        
                                    FloorplanItems.Add(floorplanHardwareItem);
                                }
                                else
                                {
                                    await GlobalContext.Client.DeleteFloorplanItemAsync(floorplanItem);
                                }

                                break;
                            case nameof(FloorplanLabelItemInfo):
                                FloorplanItems.Add(FloorplanLabelItemViewModel.Create((FloorplanLabelItemInfo)floorplanItem));

                                break;
                            // A plain item is kept only through its links. One with both a
                            // FloorplanLink and a Procedure link yields two view models on the
                            // canvas. One with neither is left out of the list but, unlike a
                            // hardware item, is not deleted.
                            case nameof(FloorplanItemInfo):
                                if (floorplanItem.ObjectLinks.Any(x => x.Relation == "FloorplanLink"))
                                {
                                    var floorplanLinkItem =
                                        FloorplanLinkItemViewModel.Create(floorplanItem);

                                    // OfType keeps only FloorplanInfo results, so a link to any
                                    // other kind of object leaves FloorplanLink null while the
                                    // item is still added.
                                    floorplanLinkItem.FloorplanLink = (await GlobalContext.Client.GetConnectedObjectsAsync(floorplanLinkItem.Item,"FloorplanLink")).OfType<FloorplanInfo>().SingleOrDefault();

                                    FloorplanItems.Add(floorplanLinkItem);
                                }

                                if (floorplanItem.ObjectLinks.Any(x => x.Relation == "Procedure"))
                                {
                                    var floorplanLinkItem =
                                        FloorplanProcedureItemViewModel.Create(floorplanItem);

                                    // As above, a connected object that is not an HgProcedureInfo
                                    // leaves Procedure null but the item is still shown.
                                    floorplanLinkItem.Procedure = (await GlobalContext.Client.GetConnectedObjectsAsync(floorplanLinkItem.Item, "Procedure")).OfType<HgProcedureInfo>().SingleOrDefault();
                                    
                                    FloorplanItems.Add(floorplanLinkItem);
                                }

                                break;
                        }
                    }
                }

                // This sits inside the try, so it is raised only when the whole loop finishes
                // without an exception.
                RaisePropertyChanged(() => AvailableItems);
            }
            catch (Exception e)
            {
                // While the view model is still initializing, the error is rethrown to the caller.
                // Once initialized, it goes to the shared handler instead, and FloorplanItems
                // keeps whatever items were added before the failure. Every loader below follows
                // this rule, and a failed search there leaves its collection at its previous value
                // because the assignment never runs.
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadFloorplanItems");
            }
        }

        /// <summary>
        /// Readers are taken unfiltered, unlike the inputs and outputs below, which drop anything
        /// linked to a reader.
        /// </summary>
        private async Task LoadReaders()
        {
            try
            {
                    // The search runs against the instance that owns the folder, not the folder
                    // itself. Only devices of type DorveviaReader are returned.
                    Readers = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder),"type:DorveviaReader")).Select(x => HardwareItemViewModel.Create((x))));
                
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadReaders");
            }
        }

        private async Task LoadInputs()
        {
            try
            {
                // Inputs that carry a Reader link are excluded, leaving only those not attached to
                // a reader.
                Inputs = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder),"type:DorveviaInput")).Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => HardwareItemViewModel.Create((x))));
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadInputs");
            }
        }
        private async Task LoadOutputs()
        {
            try
            {
                // Outputs use the same Reader-link exclusion as inputs.
                Outputs = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder),"type:DorveviaOutput")).Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader")).Select(x => HardwareItemViewModel.Create((x))));
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadOutputs");
            }
        }

        public async Task LoadCameras()
        {
            try
            {
                
                    Cameras = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder),"type:Camera")).Select(x => HardwareItemViewModel.Create(x)));
                
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "CameraViewModel", "LoadCameras");
            }
        }

        private async Task LoadAreas()
        {
            try
            {
                    // Areas, points and intrusion outputs use the same instance-scoped search as
                    // readers, differing only in the type filter.
                    Areas = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder),"type:BoschArea")).Select(x => HardwareItemViewModel.Create(x)));
                
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "CameraViewModel", "LoadAreas");
            }
        }

        private async Task LoadPoints()
        {
            try
            {
                Points = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder),"type:BoschPoint")).Select(x => HardwareItemViewModel.Create(x)));
                
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "CameraViewModel", "LoadAreas");
            }
        }
        private async Task LoadIntrusionOutputs()
        {
            try
            {
                IntrusionOutputs = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(await GlobalContext.GetInstanceForFolder(Folder),"type:BoschOutput")).Select(x => HardwareItemViewModel.Create(x)));
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "CameraViewModel", "LoadAreas");
            }
        }
        private async Task LoadEngageReader()
        {
            try
            {
                // Engage readers are searched in Folder directly, not in the instance that owns it
                // as the Dorvevia and Bosch searches do.
                EngageReaders = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.SearchAsync(Folder, "type:EngageReader")).Select(x => HardwareItemViewModel.Create(x)));
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "HardwareViewModel", "LoadEngageReader");
            }
        }

        private async Task LoadStations()
        {
            try
            {
                // Stations come from the generic-object endpoint, queried by the station info
                // type's name in Folder, rather than from a search query.
                Stations = new ObservableCollection<HardwareItemViewModel>((await GlobalContext.Client.GetGenericsAsync(Folder, nameof(ZenitelStationInfo))).Select(x => HardwareItemViewModel.Create((x))));
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "HardwareViewModel", "LoadStations");
            }
        }

        private async Task LoadFloorplans()
        {
            try
            {
                // Fetched from Folder directly and stored as plain FloorplanInfo objects, with no
                // filtering and no view-model wrapping.
                var floorplans = await GlobalContext.Client.GetFloorplansAsync(Folder);

                Floorplans = new ObservableCollection<FloorplanInfo>(floorplans);
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadFloorplans");
            }
        }  

        public async Task LoadProcedures()
        {
            try
            {
                // Keeps procedures whose Metadata.Application is anything other than IsReadOnly.
                // It also keeps those tagged IsReadOnly whose Metadata.Values.IsReadOnly is the
                // string false. A procedure tagged IsReadOnly with the value true is therefore
                // excluded.
                var procedures = await GlobalContext.Client.SearchAsync(
                    Folder, "type:HgProcedure { $or : [{ \"Metadata.Application\" : { $ne: \"IsReadOnly\" }}, { \"Metadata.Application\" : \"IsReadOnly\", \"Metadata.Values.IsReadOnly\": \"false\" }] }");

                // OfType drops any result that is not an HgProcedureInfo instead of failing on a
                // cast.
                Procedures = new ObservableCollection<HgProcedureInfo>(procedures.OfType<HgProcedureInfo>());
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadProcedures");
            }
        }       

        /// <summary>
        /// Fetches the icon images stored on this floorplan per category, one property per
        /// category; GetDefaultFloorplanItemImage reads these properties.
        /// </summary>
        private async Task LoadDefaultFloorplanItemImage()
        {
            try
            {
                // A floorplan without a Key is not queried, so every image property stays as it
                // was and the built-in icons are used.
                if (Item.Key != null)
                {
                    // The ten category lookups run in parallel, and all of them are awaited before
                    // returning. Inside each one, a FailedOutcomeException of any status, NotFound
                    // or otherwise, ends that task quietly and leaves its property unchanged, so
                    // the built-in icon is used. Any other exception faults its task, and awaiting
                    // WhenAll rethrows it into the outer catch.
                    await Task.WhenAll(
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Because of Task.Run, each property is assigned from a thread-pool
                            // thread rather than the caller's context.
                            ReaderImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Reader Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            InputImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Input Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            OutputImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Output Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            CameraImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Camera Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            AreaImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Area Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            PointImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Point Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            IntrusionOutputImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Intrusion Output Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            StationImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Station Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            FloorplanLinkImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Floorplan Link Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        try
                        {
                            ProcedureImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Procedure Image");
                        }
                        catch (FailedOutcomeException e)
                        {
                            if (e.HttpStatus == HttpStatusCode.NotFound)
                            {
                                return;
                            }
                        }
                    }));

                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadDefaultFloorplanItemImage");
            }
        }

        /// <summary>
        /// Loads the custom icon generics from Folder, then fetches their images one at a time in
        /// sequence.
        /// </summary>
        private async Task LoadGeneric()
        {
            try
            {
                // Without read permission on Generic, both icon collections keep their previous
                // values.
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var Icons = await GlobalContext.Client.GetGenericsAsync(Folder, "CustomIcon");

                    CustomIcons = new ObservableCollection<GenericInfo>(Icons);
                    CustomIconsImages = new ObservableCollection<ImageInfo>();
                    // Icons whose CustomIcon image comes back null are skipped. So
                    // CustomIconsImages can be shorter than CustomIcons, and positions in the two
                    // lists need not line up.
                    foreach (var icon in CustomIcons)
                    {
                        if (await GlobalContext.Client.GetImageByCategoryAsync(icon, "CustomIcon") != null)
                        {
                            CustomIconsImages.Add(await GlobalContext.Client.GetImageByCategoryAsync(icon, "CustomIcon"));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }

                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadGeneric");
            }
        }

        /// <summary>
        /// Returns icon bytes for a hardware type label: the category image loaded from the server
        /// when present, otherwise a built-in image. Labels match exactly and case-sensitively. For
        /// example, "Camera" with CameraImageItem null yields the bytes of the bundled camera.png.
        /// </summary>
        public byte[] GetDefaultFloorplanItemImage(string hardwareType)
        {
            switch (hardwareType)
            {
                case "Reader": return this.ReaderImageItem?.Image ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/reader.png"));
                case "Input": return this.InputImageItem?.Image ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/input.png"));
                // Some labels, such as Output, Point, Intrusion Output, Floorplan Link, Procedure
                // and Station, fall back to library images resolved through DXImageHelper instead
                // of bundled pack URIs.
                case "Output": return this.OutputImageItem?.Image ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Support/Suggestion_32x32.png"));
                case "Camera": return this.CameraImageItem?.Image ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/camera.png"));
                case "Area": return this.AreaImageItem?.Image ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/zone.png"));
                case "Point": return this.PointImageItem?.Image ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Maps/GeoPoint_32x32.png"));
                case "Intrusion Output": return this.IntrusionOutputImageItem?.Image ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Programming/Technology_32x32.png"));
                case "Floorplan Link": return this.FloorplanLinkImageItem?.Image ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Maps/Map_32x32.png"));
                case "Procedure": return this.ProcedureImageItem?.Image ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Programming/Scripts_32x32.png"));
                case "Station": return this.StationImageItem?.Image ?? GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Business Objects/BOContact_32x32.png"));
            }

            // Any label not matched above, including null or a label such as "Door", gets the
            // reader image, server copy first.
            return this.ReaderImageItem?.Image ?? GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/reader.png"));
        }

        /// <summary>
        /// Lets the user pick a jpg, png or bmp file and makes it the floorplan background.
        /// Cancelling the dialog changes nothing.
        /// </summary>
        public void UploadFloorplan()
        {
            var openFileDialog = new OpenFileDialog()
            {
                Filter = Properties.Resources.Images + " (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp",
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Any exception here is swallowed. Assignments made before the failure stay, and
                // later ones are skipped; for instance, ImageInfo.Image may be updated while
                // Height and Width keep their old values.
                try
                {
                    var data = File.ReadAllBytes(openFileDialog.FileName);
                    // The bytes are resized first, then rotation-corrected using the file's
                    // extension. ImageInfo.Image must be set before FloorplanImage because the
                    // bitmap is decoded from it. Height and Width then take the decoded bitmap's
                    // pixel size, for example 1920 by 1080, and HasFloorplanImage is set only
                    // after all of that succeeds.
                    ImageInfo.Image = GlobalContext.FixImageRotation(GlobalContext.AutoResizeImage(data), Path.GetExtension(openFileDialog.FileName));
                    FloorplanImage = ImageInfo.Image.ToBitmapImage();
                    Height = FloorplanImage.PixelHeight;
                    Width = FloorplanImage.PixelWidth;
                    HasFloorplanImage = true;
                }
                catch
                {
                }
            }
        }
    }
}
