/*
 * Shows one floorplan as a live document: the image, the items placed on it, and their alarm and
 * connection state. The static Create builds the view model and the search filter, and Initialize
 * then loads the image, items, custom icons, alarm priority defaults and per-floorplan default
 * icons in parallel. After that it loads active alarms, assigns icons and subscribes to live
 * events. Three inputs then keep the shared FloorplanItems and AlarmItems current: RefreshRequired
 * messages, EventMessageReceived messages and a periodic last-ping timer, which also rewrites
 * OfflineControllers. Close unregisters the live-event handler and disposes the timer.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Office;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Document view model keyed per floorplan; every item drawn on the canvas lives in
    /// FloorplanItems, and the alarm-capable hardware among them is mirrored in AlarmItems.
    /// </summary>
    public class ViewFloorplanViewModel : ListViewModel<BaseViewModel<BaseInfo>>
    {
        /// <summary>
        /// Default collection view over FloorplanItems, assigned in Create, whose filter applies
        /// SearchText; it is null until Create has run.
        /// </summary>
        public virtual ICollectionView FloorplanItemsView { get; set; }
        /// <summary>
        /// Hardware, label, link and procedure item view models, plus one extra hardware entry per
        /// related controller or gateway added in LoadFloorplanItems.
        /// </summary>
        public virtual ObservableCollection<IDragResize> FloorplanItems { get;set; } = new ObservableCollection<IDragResize>();
        /// <summary>
        /// Raw server records from the last LoadFloorplanItems; LiveMonitoring and EventHistory
        /// read their Hardware and Procedure links from here rather than from the view models.
        /// </summary>
        public virtual IEnumerable<FloorplanItemInfo> FloorItems { get;set; }
        public virtual FloorplanInfo Item { get; set; }
        public virtual BitmapImage FloorplanImage { get; set; }
        /// <summary>
        /// Set once the image load attempt ends, whether or not an image came back, so the view can
        /// tell a finished load from one still running.
        /// </summary>
        public virtual bool HasFloorplanImage { get; set; }
        public virtual int Width { get; set; } = 0;
        public virtual int Height { get; set; } = 0;
        /// <summary>
        /// Same key format that GoToFloorplan builds for a linked floorplan, so both paths name a
        /// floorplan document identically.
        /// </summary>
        public override string Key { get { return $"{nameof(ViewFloorplanViewModel)}{Item.Key}"; } }
        public virtual string SearchText { get; set; }
        /// <summary>
        /// Called by the POCO proxy whenever SearchText changes, which re-runs the filter installed
        /// in Create over every item.
        /// </summary>
        public void OnSearchTextChanged() { FloorplanItemsView.Refresh(); }

        /// <summary>
        /// Called by the POCO proxy when Zoom changes; ZoomPercent has no setter of its own, so the
        /// binding only updates through this notification.
        /// </summary>
        public void OnZoomChanged()
        {
            RaisePropertyChanged(() => ZoomPercent);
        }

        /// <summary>
        /// Zoom as a two-decimal percentage, for example Zoom 1.1 formats as 110.00 % in an
        /// invariant-style culture.
        /// </summary>
        public virtual string ZoomPercent
        {
            get
            {
                return string.Format("{0:P2}", Zoom); 
            }
        }

        /// <summary>
        /// Reader, Input and Station hardware items that can show alarms, rebuilt by
        /// LoadActiveAlarms and sorted by their active alarm count.
        /// </summary>
        public virtual ObservableCollection<FloorplanHardwareItemViewModel> AlarmItems { get; set; } = new ObservableCollection<FloorplanHardwareItemViewModel>();
        public virtual ObservableCollection<HgProcedureInfo> Procedures { get; set; } = new ObservableCollection<HgProcedureInfo>();
        public virtual ObservableCollection<GenericInfo> CustomIcons { get; set; } = new ObservableCollection<GenericInfo>();
        /// <summary>
        /// Images for the CustomIcon generics; SetIcons finds an item's custom image here by the
        /// CustomIcon link key.
        /// </summary>
        public virtual ObservableCollection<ImageInfo> CustomIconsImages { get; set; } = new ObservableCollection<ImageInfo>();
        /// <summary>
        /// Minimum event priority that OnEventMessageReceived will show; before initialization
        /// LoadAlarmPriorityDefaults replaces it with the lowest configured default.
        /// </summary>
        public virtual int Priority { get; set; } = 50;
        /// <summary>
        /// When true, live events that need no acknowledgement are ignored.
        /// </summary>
        public virtual bool ShowAlarmsOnly { get; set; }
        public virtual bool ActiveAlarms { get; set; }
        /// <summary>
        /// Canvas scale factor, kept between 0.1 and 2 by ZoomIn and ZoomOut.
        /// </summary>
        public virtual double Zoom { get; set; } = 1.0;
        public virtual DelegateCommand FitToWindowCommand { get; set; }
        public virtual bool ShowStatus { get; set; } = true;

        /// <summary>
        /// Per-floorplan default icons per hardware category; a null entry makes
        /// GetDefaultFloorplanItemImage fall back to a bundled image.
        /// </summary>
        public ImageInfo ReaderImageItem { get; set; }
        public ImageInfo InputImageItem { get; set; }
        public ImageInfo OutputImageItem { get; set; }
        public ImageInfo CameraImageItem { get; set; }
        public ImageInfo AreaImageItem { get; set; }
        public ImageInfo PointImageItem { get; set; }
        public ImageInfo IntrusionOutputImageItem { get; set; }
        public ImageInfo StationImageItem { get; set; }
        public ImageInfo FloorplanLinkImageItem { get; set; }
        public ImageInfo ProcedureImageItem { get; set; }

        /// <summary>
        /// Polls last-ping data every CHECK_LAST_PING_INTERVAL milliseconds, starting one interval
        /// after construction; disposed in Close.
        /// </summary>
        private Timer CheckLastPingTimer { get; set; }

        public virtual ObservableCollection<AlarmPriorityDefaultItemViewModel> AlarmPriorityDefaults { get; set; } = new ObservableCollection<AlarmPriorityDefaultItemViewModel>();

        /// <summary>
        /// Controller, gateway and panel items that the last poll returned; the next poll compares
        /// against this set to find the ones no longer returned.
        /// </summary>
        public virtual ObservableCollection<IHardwareStatus> OfflineControllers { get; set; } = new ObservableCollection<IHardwareStatus>();
        /// <summary>
        /// Registers the refresh handler and starts the ping timer at construction, so both can
        /// fire before Create finishes configuring the instance.
        /// </summary>
        public ViewFloorplanViewModel(FloorplanInfo item) 
        {
            this.Item = item;

            TargetName = DocumentHostKey;

            // Reacts to refresh broadcasts, but only for this view model's folder; any exception
            // is routed to the global handler instead of escaping the async lambda.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                try
                {
                    if (x.FolderKey == Folder.Key)
                    {
                        // A change to any supported hardware type, or to Zenitel stations,
                        // triggers removal from the canvas of every floorplan item that no longer
                        // has a Hardware link; a failure there is swallowed.
                        if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "AlarmPriorityDefault")
                            await LoadAlarmPriorityDefaults();
                        else if (x.ForType == typeof(DorveviaReaderInfo) || x.ForType == typeof(DorveviaInputInfo) || x.ForType == typeof(DorveviaOutputInfo) || x.ForType == typeof(CameraInfo) || x.ForType == typeof(BoschPanelInfo) || x.ForType == typeof(BoschAreaInfo) || x.ForType == typeof(BoschPointInfo) || x.ForType == typeof(BoschOutputInfo) || x.ForType == typeof(EngageReaderInfo) || x.ForType == typeof(GenericInfo) && x.GenericTypeName == "ZenitelStationInfo")
                        {
                            try
                            {
                                // The filter keeps server items whose links contain no Hardware
                                // relation, and each one found in FloorplanItems by key is
                                // removed.
                                var items = (await GlobalContext.Client.GetFloorplanItemsAsync(this.Item)).Where(y => y.ObjectLinks.Any(z => z.Relation == "Hardware") != true);
                                foreach (var floorplanItem in items)
                                {
                                    var itemDelete = FloorplanItems.SingleOrDefault(y => y.Key == floorplanItem.Key);
                                    if (itemDelete != null) FloorplanItems.Remove(itemDelete);
                                }
                            }
                            catch
                            {

                            }
                        }
                        // A refresh of this very floorplan discards all items and reloads
                        // everything. Custom icons are loaded first, the remaining loads run in
                        // parallel, and icons are then reassigned.
                        if (x.ForType == typeof(FloorplanInfo) && x.ItemKey == Item.Key)
                        {
                            FloorplanItems.Clear();
                            await LoadGeneric();
                            await Task.WhenAll(
                                LoadFloorplanImage(),
                                LoadFloorplanItems(),
                                LoadAlarmPriorityDefaults(),
                                LoadDefaultFloorplanItemImage()
                            );
                            SetIcons();
                        }
                        else if (x.ForType == typeof(EventMessageData))
                        {
                            // For event refreshes, the message object tells whether the event
                            // should be treated as closed: a true boolean clears it from every
                            // alarm item showing it.
                            var item = x.Object;
                            if (item is bool && (bool)item)
                            {
                                foreach (var alarm in this.AlarmItems.Where(p => p.ActiveAlarms.Any(z => z.Item.Key == x.ItemKey)))
                                {
                                    var message = alarm.ActiveAlarms.SingleOrDefault(z => z.Item.Key == x.ItemKey);
                                    if (message != null)
                                    {
                                        RemoveActiveAlarm(message, alarm);
                                        alarm.RaisePropertiesChanged();
                                    }
                                }
                            }
                            else
                            {
                                // Any other event refresh fetches the event details and clears it
                                // from the alarm items only when one of its acknowledgements
                                // closes the event.
                                var alarms = this.AlarmItems.Where(y => y.ActiveAlarms.Any(z => z.Item.Key == x.ItemKey));
                                if (alarms.Any())
                                {
                                    var item1 = alarms.FirstOrDefault().ActiveAlarms.SingleOrDefault(y => y.Item.Key == x.ItemKey);
                                    var itemDetails = await GlobalContext.Client.GetByHrefAsync<EventMessageData>(item1.Item.Href);
                                    // Only the first matching alarm's entry is used to fetch
                                    // details, because every matching item refers to the same
                                    // event key.
                                    if (itemDetails.AlarmAcknowledgements.Any(y => y.CloseEvent))
                                        foreach (var alarm in alarms)
                                        {
                                            var message = alarm.ActiveAlarms.SingleOrDefault(y => y.Item.Key == x.ItemKey);

                                            RemoveActiveAlarm(message, alarm);
                                            alarm.RaisePropertiesChanged();
                                        }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    GlobalContext.HandleException(e, "ViewFloorplanViewModel", "Initialize");
                }
            });

            // Timer callbacks run on a thread-pool thread, so the work is posted to the dispatcher
            // before it touches the bound collections.
            CheckLastPingTimer = new Timer(state =>
            {
                DispatcherService.BeginInvoke(async () =>
                {
                    try
                    {
                        // Skips the server query entirely when the floorplan holds no panel,
                        // gateway or controller items.
                        if (FloorplanItems.OfType<FloorplanHardwareItemViewModel>().Any(x => x.Hardware is BoschPanelInfo || x.Hardware is EngageIpGatewayInfo || x.Hardware is ControllerInfo) == true)
                        {
                            // The interval is passed in whole seconds, for example 30000 ms
                            // becomes 30; the result is raw BSON documents read by their _id and
                            // LastPing fields.
                            var keepObjects = await GlobalContext.Client.GetHardwareByLastPingAsync(Folder, new[] { "Controller", "BoschPanel", "EngageIpGateway" }, GlobalContext.CHECK_LAST_PING_INTERVAL / 1000, true);

                            var newOfflineControllers = new ObservableCollection<IHardwareStatus>();
                            foreach (var keepObject in keepObjects)
                            {
                                // Each returned document is matched to a floorplan item by
                                // comparing its ObjectId string with the hardware key, and its
                                // LastPing is copied onto that hardware before the matching status
                                // helper is called.
                                FloorplanHardwareItemViewModel alarm = FloorplanItems.OfType<FloorplanHardwareItemViewModel>().Where(x => x.Hardware is BoschPanelInfo || x.Hardware is EngageIpGatewayInfo || x.Hardware is ControllerInfo).SingleOrDefault(x => keepObject["_id"].AsObjectId.ToString() == x.Hardware.Key);
                                if (alarm != null)
                                    newOfflineControllers.Add(alarm);

                                if (alarm?.Hardware is BoschPanelInfo panel)
                                {
                                    panel.LastPing = keepObject["LastPing"].ToNullableUniversalTime();
                                    GlobalContext.SetPanelStatus(alarm, FloorplanItems.OfType<FloorplanHardwareItemViewModel>(), true);
                                }

                                if (alarm?.Hardware is EngageIpGatewayInfo gateway)
                                {
                                    gateway.LastPing = keepObject["LastPing"].ToNullableUniversalTime();
                                    GlobalContext.SetGatewayStatus(alarm, FloorplanItems.OfType<FloorplanHardwareItemViewModel>(), true);
                                }

                                if (alarm?.Hardware is ControllerInfo controller)
                                {
                                    controller.LastPing = keepObject["LastPing"].ToNullableUniversalTime();
                                    GlobalContext.SetControllerStatus(alarm, FloorplanItems.OfType<FloorplanHardwareItemViewModel>(), true);
                                }
                            }

                            // Items returned by the previous poll but not by this one get LastPing
                            // set to now and their status recomputed; for example, a panel present
                            // last time and absent now is refreshed with the current time.
                            foreach (var controller in OfflineControllers.Where(x => newOfflineControllers.All(y => y.Hardware.Key != x.Hardware.Key)))
                            {
                                if (controller?.Hardware is BoschPanelInfo panel)
                                {
                                    panel.LastPing = DateTime.UtcNow;
                                    GlobalContext.SetPanelStatus(controller, FloorplanItems.OfType<FloorplanHardwareItemViewModel>(), true);
                                }

                                if (controller?.Hardware is EngageIpGatewayInfo gateway)
                                {
                                    gateway.LastPing = DateTime.UtcNow;
                                    GlobalContext.SetGatewayStatus(controller, FloorplanItems.OfType<FloorplanHardwareItemViewModel>(), true);
                                }

                                if (controller?.Hardware is DorveviaControllerInfo dorveviaController)
                                {
                                    dorveviaController.LastPing = DateTime.UtcNow;
                                    GlobalContext.SetControllerStatus(controller, FloorplanItems.OfType<FloorplanHardwareItemViewModel>(), true);
                                }
                            }
                            // Replacing the whole collection, rather than editing it, leaves the
                            // set used by the comparison above unchanged during the loop.
                            OfflineControllers = newOfflineControllers;
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalContext.HandleException(e, "HardwareViewModel", "CheckLastPingTimer");
                    }
                });
            }, null,
                GlobalContext.CHECK_LAST_PING_INTERVAL,
                GlobalContext.CHECK_LAST_PING_INTERVAL
            );
        }

        /// <summary>
        /// Assigns each item's image from its custom icon if it has one, otherwise from the
        /// per-floorplan default or bundled icon for its kind; labels are left untouched.
        /// </summary>
        public void SetIcons()
        {
            foreach (var item in FloorplanItems)
            {
                var hardware = item as FloorplanHardwareItemViewModel;
                if (hardware != null)
                {
                    // A CustomIcon link whose image is not in CustomIconsImages falls back to the
                    // default for the hardware type.
                    if (hardware.Item.ObjectLinks.Any(y => y.Relation == "CustomIcon"))
                    {
                        var imageKey = hardware.Item.ObjectLinks.SingleOrDefault(y => y.Relation == "CustomIcon").LinkedObjectKey;
                        // Clearing first makes the following assignment a real change even when
                        // the same image comes back, so the view redraws.
                        hardware.Image = null;
                        hardware.Image = (CustomIconsImages.Where(y => y.ObjectLinks.Any(z => z.LinkedObjectKey == imageKey))
                            .FirstOrDefault())?.Image ?? GetDefaultFloorplanItemImage(hardware.HardwareType);
                    }
                    else if (hardware.HardwareType == "Input")
                    {
                        // Without a per-floorplan Input image, inputs show a bundled active or
                        // inactive icon chosen by status colour; with one, that single image is
                        // used for both states.
                        if(InputImageItem == null)
                        {
                            // Only this exact StatusColor string picks the active icon; any other
                            // value, including null, picks the inactive one.
                            if(hardware.StatusColor == "#28B542")
                            {
                                hardware.Image = GetDefaultFloorplanItemImage("active Input");
                            }
                            else
                            {
                                hardware.Image = GetDefaultFloorplanItemImage("inactive Input");
                            }
                        }
                        else
                        {
                                hardware.Image = GetDefaultFloorplanItemImage("Input");
                        }
                    }
                    else
                    {
                        hardware.Image = GetDefaultFloorplanItemImage(hardware.HardwareType);
                    }
                }

                // Floorplan links use their custom icon, else the Floorplan Link default.
                var link = item as FloorplanLinkItemViewModel;
                if (link != null)
                {
                    if (link.Item.ObjectLinks.Any(y => y.Relation == "CustomIcon"))
                    {
                        var imageKey = link.Item.ObjectLinks.SingleOrDefault(x => x.Relation == "CustomIcon").LinkedObjectKey;
                        link.Image = null;
                        link.Image = (CustomIconsImages?.Where(y => y.ObjectLinks.Any(z => z.LinkedObjectKey == imageKey))
                            .FirstOrDefault())?.Image ?? GetDefaultFloorplanItemImage("Floorplan Link");
                    }
                    else
                    {
                        link.Image = GetDefaultFloorplanItemImage("Floorplan Link");
                    }
                }

                // Procedure items follow the same rule with the Procedure default.
                var procedure = item as FloorplanProcedureItemViewModel;
                if (procedure != null)
                {
                    if (procedure.Item.ObjectLinks.Any(y => y.Relation == "CustomIcon"))
                    {
                        var imageKey = procedure.Item.ObjectLinks.SingleOrDefault(x => x.Relation == "CustomIcon").LinkedObjectKey;
                        procedure.Image = null;
                        procedure.Image = (CustomIconsImages.Where(y => y.ObjectLinks.Any(z => z.LinkedObjectKey == imageKey))
                            .FirstOrDefault())?.Image ?? GetDefaultFloorplanItemImage("Procedure");
                    }
                    else
                    {
                        procedure.Image = GetDefaultFloorplanItemImage("Procedure");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the POCO proxy, sets caption, folder and the filtered view, then subscribes to
        /// live events; the work is synchronous and only wrapped in a completed task.
        /// </summary>
        public static Task<ViewFloorplanViewModel> Create(FolderInfo folder, FloorplanInfo floorplan)
        {
            // The proxy adds change notification to the virtual properties and wires the
            // On…Changed methods such as OnSearchTextChanged and OnZoomChanged.
            var viewModel = ViewModelSource.Create(() => new ViewFloorplanViewModel(floorplan));
                
            viewModel.Caption = floorplan.CommonName;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png");
            viewModel.Folder = folder;
            // The view must be built after FloorplanItems exists; reassigning FloorplanItems later
            // would leave this view on the old collection.
            viewModel.FloorplanItemsView = CollectionViewSource.GetDefaultView(viewModel.FloorplanItems);
            // With empty SearchText every item passes; otherwise the match is a case-insensitive
            // substring test, for example "door" matches "Front Door".
            viewModel.FloorplanItemsView.Filter = o =>
            {
                if (!string.IsNullOrEmpty(viewModel.SearchText))
                {
                    if (o is FloorplanHardwareItemViewModel)
                    {
                        // Hardware items are matched on their Hardware link name and links on
                        // their FloorplanLink name; a missing link yields false.
                        return ((FloorplanHardwareItemViewModel)o).Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Hardware")?.CommonName.ToLower().Contains(viewModel.SearchText.ToLower()) ?? false;
                    }
                    else if (o is FloorplanLabelItemViewModel)
                    {
                        return ((FloorplanLabelItemViewModel)o).CommonName.ToLower().Contains(viewModel.SearchText.ToLower());
                    }
                    else if (o is FloorplanLinkItemViewModel)
                    {
                        return ((FloorplanLinkItemViewModel)o).Item.ObjectLinks.SingleOrDefault(x => x.Relation == "FloorplanLink")?.CommonName.ToLower().Contains(viewModel.SearchText.ToLower()) ?? false;
                    }
                }
                // Procedure items and any other type are never hidden by the search.
                return true;
            };
            viewModel.Subscribe();
            return Task.FromResult(viewModel);
        }
        /// <summary>
        /// Loads run in parallel, and the Load methods rethrow while the model is not yet
        /// initialized, so any one failure lands in the catch below, shows an error and closes the
        /// document.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(
                    LoadFloorplanImage(),
                    LoadFloorplanItems(),
                    LoadGeneric(),
                    LoadAlarmPriorityDefaults(),
                    LoadDefaultFloorplanItemImage()
                );
                // Active alarms depend on FloorplanItems and AlarmPriorityDefaults, so they load
                // only after the parallel batch completes.
                await LoadActiveAlarms();
                // Runs only if the view has supplied the command, so the whole floorplan fits once
                // items are in place.
                FitToWindowCommand?.Execute(null);
                SetIcons();
                // Seeds OfflineControllers with the controllers, gateways and panels whose status
                // currently reports them offline.
                this.OfflineControllers = new ObservableCollection<IHardwareStatus>(this.FloorplanItems.OfType<FloorplanHardwareItemViewModel>().Where(x => (x.Hardware is DorveviaControllerInfo { Status.IsOnline: false } ||
                                                                                                                                                           x.Hardware is EngageIpGatewayInfo { Status.IsOnline: false } ||
                                                                                                                                                           x.Hardware is BoschPanelInfo { Status.IsOnline: false })));
                Subscribe();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "ViewFloorplanViewModel", "Initialize"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
            }
        }
        /// <summary>
        /// Loads the floorplan's image and takes Width and Height from its pixel size; without read
        /// permission or a key, the size stays 0.
        /// </summary>
        private async Task LoadFloorplanImage() 
        {
            try
            {
                // A new floorplan with no key has nothing stored on the server, so no request is
                // made.
                if (Item.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
                {
                    var image = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Floorplan");
                    if (image.Image != null)
                    {
                        FloorplanImage = image.Image.ToBitmapImage();
                        Height = FloorplanImage.PixelHeight;
                        Width = FloorplanImage.PixelWidth;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, "ViewFloorplanViewModel", "LoadFloorplanImage");
            }
            // Reached after success, no image or a handled error alike.
            HasFloorplanImage = true;
        }

        /// <summary>
        /// Reloads CustomIcons for the folder and rebuilds CustomIconsImages, adding only icons
        /// that return an image.
        /// </summary>
        private async Task LoadGeneric()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var customIcons = await GlobalContext.Client.GetGenericsAsync(Folder, "CustomIcon");
                    CustomIcons = new ObservableCollection<GenericInfo>(customIcons);
                    CustomIconsImages = new ObservableCollection<ImageInfo>();

                    foreach (var customIcon in CustomIcons)
                        if (await GlobalContext.Client.GetImageByCategoryAsync(customIcon, "CustomIcon") != null)
                            CustomIconsImages.Add(await GlobalContext.Client.GetImageByCategoryAsync(customIcon, "CustomIcon"));
                }
            }
            catch (Exception e)
            {
                // Before initialization the error is rethrown so Initialize can close the
                // document; afterwards it is only reported.
                if(!IsInitialized)
                    throw e;
                GlobalContext.HandleException(e, "ViewFloorplanViewModel", "LoadGeneric");
            }
        }

        /// <summary>
        /// Turns server floorplan items into view models by runtime type name, then adds entries
        /// for related controllers and Engage gateways and computes hardware status over all
        /// hardware items.
        /// </summary>
        private async Task LoadFloorplanItems()
        {
            try
            {
                if (Item.Key != null && GlobalContext.HasReadPermission("FloorplanItem"))
                {
                    FloorItems = await GlobalContext.Client.GetFloorplanItemsAsync(Item);
                    foreach (var floorplanItem in FloorItems)
                    {
                        switch (floorplanItem.GetType().Name)
                        {
                            case nameof(FloorplanHardwareItemInfo):
                                // A hardware item whose Hardware link is gone is deleted on the
                                // server rather than shown.
                                if (floorplanItem.ObjectLinks.Any(x => x.Relation == "Hardware"))
                                {
                                    var floorplanHardwareItem = FloorplanHardwareItemViewModel.Create((FloorplanHardwareItemInfo)floorplanItem);
                                    floorplanHardwareItem.Hardware = (await GlobalContext.Client.GetConnectedObjectsAsync(floorplanHardwareItem.Item, "Hardware")).SingleOrDefault();
                                    FloorplanItems.Add(floorplanHardwareItem);
                                }
                                else
                                    await GlobalContext.Client.DeleteFloorplanItemAsync(floorplanItem);
                                break;
                            case nameof(FloorplanLabelItemInfo):
                                FloorplanItems.Add(FloorplanLabelItemViewModel.Create((FloorplanLabelItemInfo)floorplanItem));
                                break;
                            // One plain item can produce both a link view model and a procedure
                            // view model if it carries both relations.
                            case nameof(FloorplanItemInfo):
                                if (floorplanItem.ObjectLinks.Any(x => x.Relation == "FloorplanLink"))
                                {
                                    var floorplanLinkItem = FloorplanLinkItemViewModel.Create(floorplanItem);
                                    floorplanLinkItem.FloorplanLink = (await GlobalContext.Client.GetConnectedObjectsAsync(floorplanLinkItem.Item, "FloorplanLink")).OfType<FloorplanInfo>().SingleOrDefault();
                                    FloorplanItems.Add(floorplanLinkItem);
                                }
                                if (floorplanItem.ObjectLinks.Any(x => x.Relation == "Procedure"))
                                {
                                    var floorplanLinkItem = FloorplanProcedureItemViewModel.Create(floorplanItem);
                                    floorplanLinkItem.Procedure = (await GlobalContext.Client.GetConnectedObjectsAsync(floorplanLinkItem.Item, "Procedure")).OfType<HgProcedureInfo>().SingleOrDefault();
                                    FloorplanItems.Add(floorplanLinkItem);
                                }
                                break;
                        }
                    }

                    // Collects the distinct Controller, Downstream and BoschPanel keys linked from
                    // each hardware item; distinctness is per item, so a key shared by two items
                    // appears twice.
                    var keepObjectKeys = FloorplanItems.OfType<FloorplanHardwareItemViewModel>().SelectMany(x => x.Hardware.ObjectLinks.Where(y => y.Relation == "Controller" || y.Relation == "Downstream" || y.Relation == "BoschPanel").Select(y => y.LinkedObjectKey).Distinct()).ToArray();
                    IEnumerable<BaseInfo> controllers;
                    if (keepObjectKeys.Any())
                        controllers = await GlobalContext.Client.GetByIdsAsync(keepObjectKeys);
                    else
                        controllers = new BaseInfo[] { };

                    // Gateways are fetched for the whole folder, not only those linked from items
                    // on this floorplan.
                    var engageGateways = await GlobalContext.Client.GetEngageIpGatewayAsync(Folder);
                    foreach (var controller in controllers.Concat(engageGateways))
                    {
                        // These entries come from a null record with empty links, so they have no
                        // Hardware link and the search filter never matches them.
                        var floorplanHardwareItem = FloorplanHardwareItemViewModel.Create(null);
                        floorplanHardwareItem.Item.ObjectLinks = new ObjectLinkItem[] { };
                        floorplanHardwareItem.Hardware = controller;
                        FloorplanItems.Add(floorplanHardwareItem);
                    }
                    // Status is computed only after every hardware item and its controllers are
                    // present, because the helper receives the full set.
                    GlobalContext.SetHardwareStatus(FloorplanItems.OfType<FloorplanHardwareItemViewModel>(), true);
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;
                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadFloorplanItems");
            }
        }

        /// <summary>
        /// Loads the folder's priority-to-colour defaults; before initialization Priority becomes
        /// the lowest configured priority, or 0 if there are none.
        /// </summary>
        private async Task LoadAlarmPriorityDefaults()
        {
            try
            {
                AlarmPriorityDefaults = await GlobalContext.GetAlarmPriorityDefaults(Folder);
                if (!IsInitialized)
                    this.Priority = AlarmPriorityDefaults.Select(x => x.Priority).OrderBy(x => x).FirstOrDefault();
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;
                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadAlarmPriorityDefaults");
            }
        }

        /// <summary>
        /// Fetches ten per-floorplan default icons concurrently on the thread pool; each slot is
        /// written only by its own task.
        /// </summary>
        private async Task LoadDefaultFloorplanItemImage()
        {
            try
            {
                if (this.Item.Key != null)
                {
                    // A FailedOutcomeException of any status is caught inside its task, and only
                    // NotFound explicitly clears the slot; other exception types fail Task.WhenAll
                    // and reach the catch below.
                    await Task.WhenAll(
                        Task.Run(async () => { try { ReaderImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Reader Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) ReaderImageItem = null; } }),
                        Task.Run(async () => { try { InputImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Input Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) InputImageItem = null; } }),
                        Task.Run(async () => { try { OutputImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Output Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) OutputImageItem = null; } }),
                        Task.Run(async () => { try { CameraImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Camera Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) CameraImageItem = null; } }),
                        Task.Run(async () => { try { AreaImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Area Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) AreaImageItem = null; } }),
                        Task.Run(async () => { try { PointImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Point Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) PointImageItem = null; } }),
                        Task.Run(async () => { try { IntrusionOutputImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Intrusion Output Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) IntrusionOutputImageItem = null; } }),
                        Task.Run(async () => { try { StationImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Station Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) StationImageItem = null; } }),
                        Task.Run(async () => { try { FloorplanLinkImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Floorplan Link Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) FloorplanLinkImageItem = null; } }),
                        Task.Run(async () => { try { ProcedureImageItem = await GlobalContext.Client.GetImageByCategoryAsync(Item, "Procedure Image"); } catch (FailedOutcomeException e) { if (e.HttpStatus == HttpStatusCode.NotFound) ProcedureImageItem = null; } })
                    );
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;
                GlobalContext.HandleException(e, "ViewFloorplanViewModel", "LoadDefaultFloorplanItemImage");
            }
        }

        /// <summary>
        /// Rebuilds AlarmItems and attaches to each the unclosed acknowledgement-required events of
        /// the last seven days that link to its hardware.
        /// </summary>
        private async Task LoadActiveAlarms()
        {
            try
            {
                // Reader, Input and Station items only; a null HardwareType is excluded.
                AlarmItems = new ObservableCollection<FloorplanHardwareItemViewModel>(FloorplanItems.Where(x => x is FloorplanHardwareItemViewModel).Cast<FloorplanHardwareItemViewModel>().Where(x => x.HardwareType?.Equals("Reader") == true || x.HardwareType?.Equals("Input") == true || x.HardwareType?.Equals("Station") == true));
                // The window is seven days back from the current UTC time, so older open alarms
                // are not shown.
                var alarms = (await GlobalContext.Client.GetEventsAsync(Folder, requiresAck: true, startingOn: DateTime.UtcNow.AddDays(-7), endingOn: DateTime.UtcNow)).ToList();

                foreach (var alarm in AlarmItems)
                {
                    // An event drops out if any acknowledgement closes it; each remaining event
                    // gets the colour of the highest default priority not above its own priority.
                    alarm.ActiveAlarms = new ObservableCollection<FloorPlanAlarmItemViewModel>(alarms.Where(eventItem => eventItem.ObjectLinks.Any(item => item.LinkedObjectKey == alarm.Hardware.Key))
                    .Where(x => x.AlarmAcknowledgements.Any(alarmAcknowledgement => alarmAcknowledgement.CloseEvent) != true)
                    .Select(a => FloorPlanAlarmItemViewModel.Create(a, alarm, AlarmPriorityDefaults.OrderByDescending(p => p.Priority).FirstOrDefault(priority => priority.Priority <= a.Priority)?.Color.ToString() ?? "White", a.MessageLong)));
                    if (alarm.ActiveAlarms.Any())
                    {
                        // The highest-priority open event decides the message, colour and event
                        // key shown on the item.
                        var message = alarm.ActiveAlarms.OrderByDescending(x => x.Item.Priority).FirstOrDefault();
                        if (message != null)
                        {
                            alarm.Message = message.Item.MessageLong;
                            // With defaults 10, 50 and 90, an event of priority 60 takes the
                            // colour of 50, while priority 5 matches none and falls back to
                            // "White".
                            alarm.DisplayColour = AlarmPriorityDefaults.OrderByDescending(x => x.Priority).FirstOrDefault(x => x.Priority <= message.Item.Priority)?.Color.ToString() ?? "White";
                            alarm.EventKey = message.Item.Key;
                            alarm.IsAlarm = message.Item.RequiresAcknowledgement;
                            alarm.EventReceived();
                        }
                    }
                    alarm.RaisePropertiesChanged();
                }

                // Items with the most open alarms come first.
                AlarmItems = new ObservableCollection<FloorplanHardwareItemViewModel>(AlarmItems.OrderByDescending(x => x.ActiveAlarms.Count));

            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw e;
                GlobalContext.HandleException(e, "EditFloorplanViewModel", "LoadActiveAlarms");
            }
        }

        /// <summary>
        /// Maps a hardware type name to icon bytes, preferring the per-floorplan image for that
        /// category and otherwise a bundled resource.
        /// </summary>
        public byte[] GetDefaultFloorplanItemImage(string hardwareType)
        {
            switch (hardwareType)
            {
                case "Reader":
                    return ReaderImageItem?.Image ??
                        GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/reader.png"));
                case "Input":
                    return InputImageItem?.Image ??
                        GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/input.png"));
                // The active and inactive variants share InputImageItem, so a floorplan Input
                // image overrides both states.
                case "active Input":
                    return InputImageItem?.Image ??
                        GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/active_input.png"));
                case "inactive Input":
                    return InputImageItem?.Image ??
                        GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/inactive_input.png"));
                case "Output":
                    return OutputImageItem?.Image ??
                        GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Support/Suggestion_32x32.png"));
                case "Camera":
                    return CameraImageItem?.Image ??
                        GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/camera.png"));
                case "Area":
                    return AreaImageItem?.Image ??
                        GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/zone.png"));
                case "Point":
                    return PointImageItem?.Image ??
                        GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Maps/GeoPoint_32x32.png"));
                case "Intrusion Output":
                    return IntrusionOutputImageItem?.Image ??
                        GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Programming/Technology_32x32.png"));
                case "Station":
                    return StationImageItem?.Image ??
                        GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Business Objects/BOContact_32x32.png"));
                case "Floorplan Link":
                    return FloorplanLinkImageItem?.Image ??
                        GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Maps/Map_32x32.png"));
                case "Procedure":
                    return ProcedureImageItem?.Image ??
                        GlobalContext.UriToByteArray(DXImageHelper.GetImageUri("/Images/Programming/Scripts_32x32.png"));
                // Unknown types, including a null type, get the reader icon.
                default:
                    return ReaderImageItem?.Image ??
                        GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/reader.png"));
            }
        }

        /// <summary>
        /// Opens the linked floorplan as its own document; a link whose target was not resolved
        /// does nothing.
        /// </summary>
        public void GoToFloorplan(FloorplanLinkItemViewModel floorplanLink)
        {
            if (floorplanLink.FloorplanLink != null)
            {
                // The key matches the target's Key property, so the request names the same
                // document that floorplan would create.
                Messenger.Default.Send(new ShowDocumentRequest
                {
                    Key = $"{nameof(ViewFloorplanViewModel)}{floorplanLink.FloorplanLink.Key}",
                    ViewModelFactory = async () =>
                    {
                        return await ViewFloorplanViewModel.Create(Folder, floorplanLink.FloorplanLink);
                    }
                });
            }
        }

        /// <summary>
        /// Steps up by 0.1, with 2 as the ceiling; for example 1.95 is above 1.9 and becomes
        /// exactly 2.
        /// </summary>
        public void ZoomIn()
        {
            if(Zoom <= 1.9)
                Zoom += 0.1;
            else
                Zoom = 2;
        }

        /// <summary>
        /// Steps down by 0.1, with 0.1 as the floor; for example 0.15 is below 0.2 and becomes
        /// exactly 0.1.
        /// </summary>
        public void ZoomOut()
        {
            if(Zoom >= 0.2) 
                Zoom -= 0.1;
            else
                Zoom = 0.1;
        }

        public void ResetZoom()
        {
            Zoom = 1;
        }

        /// <summary>
        /// Opens live monitoring scoped to every hardware and procedure object linked from this
        /// floorplan's items.
        /// </summary>
        public void LiveMonitoring()
        {
            // Takes the one Hardware or Procedure link of each qualifying item; the sequence is
            // lazy and is evaluated again when the key and the factory read it.
            var selectedFloorItems = FloorItems.Where(x => x.ObjectLinks.Any(y => y.Relation == "Hardware" || y.Relation == "Procedure")).Select(x => x.ObjectLinks.SingleOrDefault(y => y.Relation == "Hardware" || y.Relation == "Procedure"));

            // The document key joins the folder key with the linked keys in item order, so a
            // different set of objects produces a different key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(LiveMonitoringViewModel)}{Folder.Key}{string.Join(string.Empty, selectedFloorItems.Select(x => x.LinkedObjectKey))}",
                ViewModelFactory = async () =>
                {
                    return await LiveMonitoringViewModel.Create(Folder, selectedFloorItems.Select(x => new BaseInfo
                    {
                        CommonName = x.CommonName,
                        Key = x.LinkedObjectKey
                    }).ToArray());
                }
            });
        }

        /// <summary>
        /// Opens event history scoped the same way as LiveMonitoring.
        /// </summary>
        public void EventHistory()
        {
            var selectedFloorItems = FloorItems.Where(x => x.ObjectLinks.Any(y => y.Relation == "Hardware" || y.Relation == "Procedure")).Select(x => x.ObjectLinks.SingleOrDefault(y => y.Relation == "Hardware" || y.Relation == "Procedure"));

            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(EventHistoryViewModel)}{Folder.Key}{string.Join(string.Empty, selectedFloorItems.Select(x => x.LinkedObjectKey))}",
                ViewModelFactory = async () =>
                {
                    return await EventHistoryViewModel.Create(Folder, selectedFloorItems.Select(x => new BaseInfo
                    {
                        CommonName = x.CommonName,
                        Key = x.LinkedObjectKey
                    }).ToArray());
                }
            });
        }

        /// <summary>
        /// Clears the alarm from its hardware item only when it is the event currently shown there,
        /// then opens event details for it.
        /// </summary>
        public void Acknowledge(FloorPlanAlarmItemViewModel data)
        {
            var eventData = data.Item;

            // An acknowledged event that is not the one on display leaves the item's current
            // message and colour alone.
            if (data.Hardware.EventKey == eventData.Key) 
            {
                RemoveActiveAlarm(data);
            }

            data.RaisePropertiesChanged();
            // One key per folder, so every acknowledgement in this folder targets the same
            // event-details document.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(EventDetailsViewModel)}{Folder.Key}",
                ViewModelFactory = async () =>
                {
                    return await EventDetailsViewModel.Create(Folder, new[] { new EventMessageViewModel(eventData) }, null);
                }
            });
        }    

        /// <summary>
        /// Resets the message, event key and colour of the hardware item the alarm belongs to and
        /// notifies it; the alarm leaves the list only when removeAndClear is true and an item is
        /// given.
        /// </summary>
        public void RemoveActiveAlarm(FloorPlanAlarmItemViewModel data, FloorplanHardwareItemViewModel alarm = null, bool removeAndClear = false)
        {
            data.Hardware.Message = null;
            data.Hardware.EventKey = null;
            data.Hardware.DisplayColour = null;
            data.Hardware.EventReceived();
            // Calls in this class pass neither flag, so ActiveAlarms keeps the entry after the
            // display is cleared.
            if (removeAndClear && alarm != null)
                alarm.ActiveAlarms.Remove(data);
        }

        /// <summary>
        /// Registration is keyed by this instance, which is what UnSubscribe removes.
        /// </summary>
        private void Subscribe()
        {
            Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
        }

        /// <summary>
        /// Removes every EventMessageReceived registration made for this instance.
        /// </summary>
        private void UnSubscribe()
        {
            Messenger.Default.Unregister<EventMessageReceived>(this);
        }

        /// <summary>
        /// Handles live events from the Dorvevia, Bosch, Engage and Zenitel service apps on the
        /// dispatcher. The outer catch drops failures to dispatch.
        /// </summary>
        private void OnEventMessageReceived(EventMessageReceived message)
        {
            try
            {
                // Messages can arrive off the UI thread, so all handling is posted to the
                // dispatcher; with no dispatcher service, nothing runs.
                this.DispatcherService?.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Only events from the four known service apps update alarm displays; the
                        // Dorvevia app is read without a null check, unlike the others.
                        if (message.Data.AppKey == GlobalContext.DorveviaServiceApp.Key || message.Data.AppKey == GlobalContext.BoschServiceApp?.Key || message.Data.AppKey == GlobalContext.EngageServiceApp?.Key || message.Data.AppKey == GlobalContext.ZenitelServiceApp?.Key)
                        {
                            // Events pass when alarms-only is off, or when it is on and the event
                            // needs acknowledgement.
                            if (!ShowAlarmsOnly || ShowAlarmsOnly && message.Data.RequiresAcknowledgement)
                            {
                                // Events below the Priority threshold are ignored; for example,
                                // with Priority 50 an event of 40 changes nothing.
                                if (message.Data.Priority >= Priority)
                                {
                                    // Selects the alarm items whose Hardware link key is among the
                                    // keys the event links to.
                                    var alarms = AlarmItems.Where(x => message.Data.ObjectLinks.Select(y => y.LinkedObjectKey).Contains(x.Item.ObjectLinks.SingleOrDefault(y => y.Relation == "Hardware")?.LinkedObjectKey));
                                    if (alarms.Any())
                                    {
                                        // Event data is BSON in base64; an optional Person entry
                                        // is appended to the shown message.
                                        var info = ObjectPersistence.BsonBase64To<IDictionary<string, object>>(message.Data.EventDataBsonBase64);
                                        var person = info.ContainsKey("Person") ? (string)info["Person"] : null;
                                        foreach (var item in alarms)
                                        {
                                            // Priority of the event now on display, or 0 when the
                                            // item shows nothing or that event is not in its list.
                                            var currentPriority = item.ActiveAlarms.SingleOrDefault(x => x.Item.Key == item.EventKey)?.Item.Priority ?? 0;
                                            // An idle item always takes the new event, and a busy
                                            // one takes it only at equal or higher priority; for
                                            // example, 60 replaces 40 but 30 does not.
                                            if (item.EventKey == null)
                                            {
                                                item.Message = message.Data.MessageLong + (person != null ? " - " + person : null);
                                                item.DisplayColour = AlarmPriorityDefaults.OrderByDescending(x => x.Priority).FirstOrDefault(x => x.Priority <= message.Data.Priority)?.Color.ToString() ?? "White";
                                                item.EventKey = message.Data.Key;
                                                item.IsAlarm= message.Data.RequiresAcknowledgement;
                                                item.EventReceived();
                                            }
                                            else if (message.Data.Priority >= currentPriority)
                                            {
                                                // Same update as the idle case, replacing the
                                                // displayed event.
                                                item.Message = message.Data.MessageLong + (person != null ? " - " + person : null);
                                                item.DisplayColour = AlarmPriorityDefaults.OrderByDescending(x => x.Priority).FirstOrDefault(x => x.Priority <= message.Data.Priority)?.Color.ToString() ?? "White";
                                                item.EventKey = message.Data.Key;
                                                item.IsAlarm = message.Data.RequiresAcknowledgement;
                                                item.EventReceived();
                                            }

                                            // Events needing acknowledgement join the item's list
                                            // once per event key, even when a higher-priority
                                            // event stays on display.
                                            if (message.Data.RequiresAcknowledgement)
                                            {
                                                if (item.ActiveAlarms.All(x => x.Item.Key != message.Data.Key))
                                                {
                                                    item.ActiveAlarms.Add(FloorPlanAlarmItemViewModel.Create(message.Data, item, item.DisplayColour, item.Message));
                                                    item.RaisePropertiesChanged();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Runs for every event, including those from other apps and those filtered
                        // out above, so hardware status and icons stay current.
                        GlobalContext.SetHardwareStatus(message, FloorplanItems.OfType<IHardwareStatus>());
                        SetIcons();
                    }
                    catch (Exception e)
                    {
                        GlobalContext.HandleException(e, "LiveMonitoringViewModel", "OnEventMessageReceived");
                    }
                }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stops both the live-event handler and the ping timer before the base close.
        /// </summary>
        public override void Close()
        {
            UnSubscribe();
            // After disposal no further ping callbacks are scheduled.
            CheckLastPingTimer.Dispose();
            base.Close();
        }
    }
}
