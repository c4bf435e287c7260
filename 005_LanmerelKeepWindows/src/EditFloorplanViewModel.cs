/*
 * Backs the floorplan editor: it loads the floorplan's background image, its placed items and
 * every list of items that can be placed, then gives each placed item its icon and flags the
 * hardware already on the plan. Create builds the POCO instance and sets the folder; Initialize
 * then runs all loads at once, applies icons, falls back to a blank 1440x700 image when none was
 * loaded, and only then attaches collection-change handling to FloorplanItems. A messenger
 * subscription for the same folder reloads the lists a change affects. After hardware changes it
 * also drops placed hardware items whose source is gone. The property and collection change
 * overrides choose which notifications reach the base document.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ImageInfo = Lanmerel.Keep.WebApi.Model.ImageInfo;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Input;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public partial class EditFloorplanViewModel : DocumentViewModel<FloorplanInfo>
    {
        /// <summary>
        /// Builds a new collection on every read, holding only the label items from FloorplanItems,
        /// sorted by CommonName. It is a snapshot rather than a live view, so CollectionChanged
        /// raises a change for it to make bindings read it again.
        /// </summary>
        public virtual ObservableCollection<IDragResize> AvailableItems => new ObservableCollection<IDragResize>(FloorplanItems.OfType<FloorplanLabelItemViewModel>().OrderBy(x => x.CommonName));

        public virtual ObservableCollection<IDragResize> FloorplanItems { get; set; } = new ObservableCollection<IDragResize>();

        public virtual BitmapImage FloorplanImage { get; set; }
        public virtual ImageInfo ImageInfo { get; set; } = new ImageInfo();
        public virtual bool HasFloorplanImage { get; set; }
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }
        /// <summary>
        /// Under the DevExpress POCO convention this runs when the virtual Zoom property changes.
        /// ZoomPercent is computed and raises nothing of its own, so without this call its display
        /// would go stale.
        /// </summary>
        public void OnZoomChanged() => RaisePropertyChanged(() => ZoomPercent);
        /// <summary>
        /// Percent format with two decimals: a Zoom of 1.5 shows as "150.00 %" in en-US; the exact
        /// spacing and separator depend on the culture.
        /// </summary>
        public virtual string ZoomPercent => $"{Zoom:P2}";
        public virtual double Zoom { get; set; } = 1;

        public virtual ObservableCollection<HardwareItemViewModel> Readers { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Inputs { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Outputs { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Cameras { get; set; }  = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Areas { get; set; }  = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Points { get; set; }  = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> IntrusionOutputs { get; set; }  = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> EngageReaders { get; set; }  = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<HardwareItemViewModel> Stations { get; set; }  = new ObservableCollection<HardwareItemViewModel>();
        public virtual ObservableCollection<FloorplanInfo> Floorplans { get; set; }  = new ObservableCollection<FloorplanInfo>();
        public virtual ObservableCollection<HgProcedureInfo> Procedures { get; set; }  = new ObservableCollection<HgProcedureInfo>();
        /// <summary>
        /// Lookup list for placed hardware. The constructor handler and SetFloorPlanIcons match
        /// entries on Item.Key and set IsAdded. SingleOrDefault throws if two entries share a key.
        /// </summary>
        public virtual ObservableCollection<HardwareItemViewModel> Hardware { get; set; } = new ObservableCollection<HardwareItemViewModel>();
        public ImageInfo ReaderImageItem { get; set; }
        public ImageInfo InputImageItem { get; set; }
        public ImageInfo OutputImageItem { get; set; }
        public ImageInfo CameraImageItem { get; set; }
        public ImageInfo AreaImageItem { get; set; }
        public ImageInfo PointImageItem { get; set; }
        public ImageInfo IntrusionOutputImageItem { get; set; }
        public ImageInfo FloorplanLinkImageItem { get; set; }
        public ImageInfo ProcedureImageItem { get; set; }
        public ImageInfo StationImageItem { get; set; }

        public virtual DelegateCommand DefaultCommand { get; set; }
        public virtual IDragResize SelectedItem { get; set; }
        public virtual DelegateCommand FitToWindowCommand { get; set; }


        public virtual bool IsHardwareSelected { get; set; } = true;
        public virtual bool IsPropertiesSelected { get; set; }
        public virtual ObservableCollection<GenericInfo> CustomIcons { get; set; } = new ObservableCollection<GenericInfo>();
        public virtual ObservableCollection<ImageInfo> CustomIconsImages { get; set; } = new ObservableCollection<ImageInfo>();
        public virtual Dictionary<string, GenericInfo> NewCustomIconConnections { get; set; } = new Dictionary<string, GenericInfo>();
        public virtual Dictionary<string, GenericInfo> ResetCustomIconConnections { get; set; } = new Dictionary<string, GenericInfo>();

        public List<string> DirtyDefaultFloorplanItemImages { get; set; } = new List<string>();

        /// <summary>
        /// The base receives the floorplan passed to Create, which may be null for a new floorplan.
        /// The handler registered here lives as long as the messenger keeps this instance
        /// registered.
        /// </summary>
        public EditFloorplanViewModel(FloorplanInfo item) : base(item)
        {
                // Listen for changes to main objects to update this view model
                Messenger.Default.Register<RefreshRequired>(this, async x =>
                {
                    // Folder is set by Create after construction but is read only when a message
                    // arrives, so messages for other folders are ignored.
                    if (x.FolderKey == Folder.Key)
                    {
                        if (x.ForType == typeof(DorveviaReaderInfo)) await LoadReaders();
                        if (x.ForType == typeof(DorveviaInputInfo)) await LoadInputs();
                        if (x.ForType == typeof(DorveviaOutputInfo)) await LoadOutputs();
                        if (x.ForType == typeof(CameraInfo)) await LoadCameras();
                        // A panel change can affect areas, points and intrusion outputs, so the
                        // three reloads run in parallel and the handler waits for all of them.
                        if (x.ForType == typeof(BoschPanelInfo)) await Task.WhenAll(LoadAreas(), LoadPoints(), LoadIntrusionOutputs());
                        if (x.ForType == typeof(EngageReaderInfo)) await LoadEngageReader();
                        // GenericInfo covers several kinds of object, so GenericTypeName picks
                        // which list to reload.
                        if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo") await LoadStations();
                        // The steps run in order: icons are reloaded first, then the placed items,
                        // and SetFloorPlanIcons runs last so it reads both fresh collections.
                        if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomIcon")
                        {
                            await LoadGeneric();
                            await LoadFloorplanItems();
                            SetFloorPlanIcons();
                        }
                        // An image change reloads only the generic data; icons on placed items are
                        // not applied again here.
                        if (x.ForType == typeof(ImageInfo)) await LoadGeneric();
                        if (x.ForType == typeof(HgProcedureInfo)) await LoadProcedures();

                        // The Bosch area, point and output types have no reload above but still
                        // lead to hardware being rebuilt and placed items being checked.
                        if (x.ForType == typeof(DorveviaReaderInfo) ||
                            x.ForType == typeof(DorveviaInputInfo) ||
                            x.ForType == typeof(DorveviaOutputInfo) ||
                            x.ForType == typeof(CameraInfo) ||
                            x.ForType == typeof(BoschPanelInfo) ||
                            x.ForType == typeof(BoschAreaInfo) ||
                            x.ForType == typeof(BoschPointInfo) ||
                            x.ForType == typeof(BoschOutputInfo) ||
                            x.ForType == typeof(EngageReaderInfo))
                        {
                            SetHardware();

                            // ToList takes a snapshot because the loop may remove from
                            // FloorplanItems, and removing from a collection while enumerating it
                            // throws.
                            foreach (var floorplanItem in FloorplanItems.OfType<FloorplanHardwareItemViewModel>().ToList())
                            {
                                // A placed item whose hardware key still appears in Hardware is
                                // marked as added. Any other placed item is taken off the plan.
                                var hardwareItem = Hardware.SingleOrDefault(y => y.Item.Key == floorplanItem.Hardware?.Key);
                                if (hardwareItem != null)
                                    hardwareItem.IsAdded = true;
                                else
                                    FloorplanItems.Remove(floorplanItem);
                            }

                        }
                    }
                });
            
        }

        /// <summary>
        /// Returns an already completed task; no asynchronous work happens here. ViewModelSource
        /// creates the generated POCO subclass, so the virtual properties raise change
        /// notifications.
        /// </summary>
        public static Task<EditFloorplanViewModel> Create(FolderInfo folder, FloorplanInfo floorplan = null)
        {
            var viewModel = ViewModelSource.Create(() => new EditFloorplanViewModel(floorplan)); // POCO view model
            // With no name, as for a new floorplan, the caption falls back to the New_Floorplan
            // resource.
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Floorplan;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Maps/ColorizerMap_16x16.png");
            viewModel.Folder = folder;
            // Cleared last so the new document starts clean whatever the assignments above did.
            viewModel.IsDirty = false;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// If any load throws, the error is shown and the document closes. Loaders that catch their
        /// own errors, such as LoadFloorplanImage, do not trigger this.
        /// </summary>
        protected override async Task Initialize()
        {

            try
            {
                    // All loads start together and are awaited as a group. The steps after this
                    // need the items, hardware lists and icons to be present.
                    await Task.WhenAll(
                        LoadItem(),
                        LoadFloorplanImage(),
                        LoadFloorplanItems(),
                        LoadFloorplans(),
                        LoadReaders(),
                        LoadInputs(),
                        LoadOutputs(),
                        LoadCameras(),
                        LoadAreas(),
                        LoadPoints(),
                        LoadIntrusionOutputs(),
                        LoadEngageReader(),
                        LoadStations(),
                        LoadProcedures(),
                        LoadDefaultFloorplanItemImage(),
                        LoadGeneric());
                // The null-conditional skips the fit when no command has been assigned.
                FitToWindowCommand?.Execute(null);
                SetHardware();
                SetFloorPlanIcons();

                // HasFloorplanImage stays false when the item has no key, read permission is
                // missing, no image bytes came back, or the fetch failed. Every one of these cases
                // falls through to the blank image.
                if (!HasFloorplanImage)
                {
                    LoadBlankFloorplanImage();
                }

                // Attached only after loading and icon assignment, so the setup above is not seen
                // as edits through CollectionChanged.
                AddCollectionChangedEventHandler(FloorplanItems);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EditFloorplanViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }

        }

        /// <summary>
        /// For hardware, link and procedure items, this picks a custom icon if the item has a
        /// "CustomIcon" object link, and otherwise the default image for the kind. Hardware uses
        /// its HardwareType, links use "Floorplan Link" and procedures use "Procedure". Other item
        /// kinds, such as labels, are left alone. It can be called again after a reload.
        /// </summary>
        public void SetFloorPlanIcons()
        {
            foreach (var floorplanItem in FloorplanItems)
            {


                if (floorplanItem is FloorplanHardwareItemViewModel floorplanHardwareItem)
                {
                    // SingleOrDefault throws if an item carries more than one "CustomIcon" link.
                    var floorPlanObjectLink = floorplanHardwareItem.Item.ObjectLinks.SingleOrDefault(y => y.Relation == "CustomIcon");
                    if (floorPlanObjectLink != null)
                    {
                        floorplanHardwareItem.IconContainer = CustomIcons.SingleOrDefault(x => x.Key == floorPlanObjectLink.LinkedObjectKey);

                        // If IconContainer is null because the linked icon is no longer in
                        // CustomIcons, no icon image matches. When no
                        // icon image matches, the default image for the hardware type is used.
                        floorplanHardwareItem.Image = CustomIconsImages
                            .Where(y => floorplanHardwareItem.IconContainer != null && y.ObjectLinks.Any(z => z.LinkedObjectKey == floorplanHardwareItem.IconContainer.Key))
                            .FirstOrDefault()?.Image ??  GetDefaultFloorplanItemImage(floorplanHardwareItem.HardwareType);
                    }
                    else
                    {
                        floorplanHardwareItem.Image = GetDefaultFloorplanItemImage(floorplanHardwareItem.HardwareType);
                    }
                    // Marks the source hardware as already on the plan; hardware with no matching
                    // entry is left as it is.
                    var hardwareItem = Hardware.SingleOrDefault(y => y.Item.Key == floorplanHardwareItem.Hardware?.Key);
                    if (hardwareItem != null)
                        hardwareItem.IsAdded = true;

                }

                if (floorplanItem is FloorplanLinkItemViewModel floorplanLinkItem)
                {
                    var floorPlanObjectLink = floorplanLinkItem.Item.ObjectLinks.SingleOrDefault(y => y.Relation == "CustomIcon");
                    if (floorPlanObjectLink != null)
                    {
                        floorplanLinkItem.IconContainer = CustomIcons.SingleOrDefault(x => x.Key == floorPlanObjectLink.LinkedObjectKey);

                        // Uses the first image linked to the container's key; with no container or
                        // no linked image it falls back to the "Floorplan Link" default.
                        floorplanLinkItem.Image = CustomIconsImages
                            .Where(y => floorplanLinkItem.IconContainer != null && y.ObjectLinks.Any(z => z.LinkedObjectKey == floorplanLinkItem.IconContainer.Key))
                            .FirstOrDefault()?.Image ??  GetDefaultFloorplanItemImage("Floorplan Link");
                    }
                    else
                    {
                        floorplanLinkItem.Image = floorplanLinkItem.Image = GetDefaultFloorplanItemImage("Floorplan Link");
                    }
                }

                if (floorplanItem is FloorplanProcedureItemViewModel floorplanProcedureItem)
                {
                    var floorPlanObjectLink = floorplanProcedureItem.Item.ObjectLinks.SingleOrDefault(y => y.Relation == "CustomIcon");
                    if (floorPlanObjectLink != null)
                    {
                        // Same lookup as for links, keyed by the icon link's LinkedObjectKey; a
                        // missing icon leaves IconContainer null and the image falls back to the
                        // "Procedure" default.
                        floorplanProcedureItem.IconContainer = CustomIcons.SingleOrDefault(y => y.Key == floorPlanObjectLink.LinkedObjectKey);

                        floorplanProcedureItem.Image = CustomIconsImages
                            .Where(y => floorplanProcedureItem.IconContainer != null && y.ObjectLinks.Any(z => z.LinkedObjectKey == floorplanProcedureItem.IconContainer.Key))
                            .FirstOrDefault()?.Image ??  GetDefaultFloorplanItemImage("Procedure");
                    }
                    else
                    {
                        floorplanProcedureItem.Image = GetDefaultFloorplanItemImage("Procedure");
                    }
                }

            }


        }


        /// <summary>
        /// Changes to the source lists, commands, selection, the computed AvailableItems and the
        /// icon collections are not passed to the base. All other property changes are.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName!=nameof(Readers)&&
                e.PropertyName!=nameof(Inputs)&&
                e.PropertyName!=nameof(Outputs)&&
                e.PropertyName!= nameof(Cameras)&&
                e.PropertyName!=nameof(Hardware)&&
                e.PropertyName!=nameof(Areas)&&
                e.PropertyName!=nameof(Points)&&
                e.PropertyName!=nameof(IntrusionOutputs)&&
                e.PropertyName!=nameof(EngageReaders)&&
                e.PropertyName!=nameof(Stations)&&
                e.PropertyName!= nameof(DefaultCommand)&&
                e.PropertyName!=nameof(SelectedItem)&&
                e.PropertyName!=nameof(AvailableItems)&&
                e.PropertyName!=nameof(CustomIconsImages) && 
                e.PropertyName!=nameof(CustomIcons)) base.OnPropertyChanged(sender, e);

            // Checked apart from the filter so the caption follows the name: a blank or whitespace
            // name shows New_Floorplan.
            if (e.PropertyName == nameof(CommonName)) Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Floorplan;
        }

        protected override void CollectionChanged(object sender, EventArgs e)
        {
            if (!(e is PropertyChangedEventArgs) || ((PropertyChangedEventArgs) (object) e).PropertyName != "Image")
                base.CollectionChanged(sender, e);
            else if (!(e is PropertyChangedEventArgs) || ((PropertyChangedEventArgs) (object) e).PropertyName != "IconContainer")
                base.CollectionChanged(sender, e);

            // Only structural changes (add, remove, reset) raise AvailableItems; a property change
            // on one item does not rebuild the label list.
            if (e is NotifyCollectionChangedEventArgs) RaisePropertyChanged(() => AvailableItems);
        }

        #region Load

        /// <summary>
        /// Replaces ImageInfo with the "Floorplan" category image for a saved item (non-null Key)
        /// when the user may read "ImagePointer". The size comes from pixel counts, not DIPs.
        /// Errors are reported through HandleException and then swallowed, so Initialize carries on
        /// and the blank image is used.
        /// </summary>
        private async Task LoadFloorplanImage()
        {

            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
                {
                    ImageInfo = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Floorplan");

                    if (ImageInfo.Image != null)
                    {
                        FloorplanImage = ImageInfo.Image.ToBitmapImage();
                        Height = FloorplanImage.PixelHeight;
                        Width = FloorplanImage.PixelWidth;
                        HasFloorplanImage = true;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(EditFloorplanViewModel), nameof(LoadFloorplanImage));
            }
        }

       

        #endregion // Load



        /// <summary>
        /// Draws a white 1440x700 canvas with a 2-pixel black border and shows it as a frozen
        /// BitmapImage. It then stores a JPEG encoding of it in ImageInfo.Image, so the held bytes
        /// match what is on screen.
        /// </summary>
        public void LoadBlankFloorplanImage()
        {
            try
            {
                var bitmap = new Bitmap(1440, 700);
                // The using block disposes the Graphics before the bitmap is saved.
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    var rectZero = new Rectangle(0, 0, 1440, 700);

                    g.FillRectangle(new SolidBrush(Color.White), rectZero);

                    Pen borderStyle = new Pen(Color.Black, 2);
                    // Inset alignment keeps the whole 2-pixel stroke inside the rectangle; centred
                    // on the bitmap's edges, half of it would fall outside the image.
                    borderStyle.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;

                    g.DrawRectangle(borderStyle, rectZero);

                }

                var floorplanimage = new BitmapImage();
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Png);
                    // The stream is rewound after Save so decoding starts at the first byte.
                    ms.Position = 0;
                    floorplanimage.BeginInit();
                    floorplanimage.StreamSource = ms;
                    // OnLoad decodes the whole stream during EndInit, so the image still works
                    // after the MemoryStream is disposed at the end of the using block.
                    floorplanimage.CacheOption = BitmapCacheOption.OnLoad;
                    floorplanimage.EndInit();
                    // Freezing makes the image read-only, so other threads can use it.
                    floorplanimage.Freeze();
                }


                FloorplanImage = floorplanimage;
                // Taken from the decoded image, these come out as 700 and 1440, the size drawn
                // above.
                Height = FloorplanImage.PixelHeight;
                Width = FloorplanImage.PixelWidth;
                HasFloorplanImage = true;



              // JPEG encoding is used here, so ImageInfo.Image holds JPEG bytes, not the PNG used
              // for display.
              BitmapEncoder encoder = new JpegBitmapEncoder();
              encoder.Frames.Add(BitmapFrame.Create(floorplanimage));
              byte[] fibytes;
              using (var ms2 = new MemoryStream())
              {
                  encoder.Save(ms2);
                  fibytes = ms2.ToArray();
              }
              // Writes into whichever ImageInfo instance is current: the default one, or the one
              // set by LoadFloorplanImage when it fetched no image bytes.
              ImageInfo.Image = fibytes;
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(EditFloorplanViewModel), nameof(LoadBlankFloorplanImage));
            }
        }
    }
}
