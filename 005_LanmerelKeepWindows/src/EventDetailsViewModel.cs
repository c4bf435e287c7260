/*
 * Backs a side panel that shows one or more event messages and lets the operator acknowledge them.
 * Create sets the caption, folder and messages, and Initialize then loads floorplans, floorplan
 * hardware items, camera links, the person's photo, earlier acknowledgements and alarm definitions
 * in parallel. After that it loads acknowledgement images, takes instructions and predefined
 * acknowledgements from the first message's alarm definitions, posts a "viewed" acknowledgement
 * for every message, and builds the floorplan and camera buttons from the loaded data. Later steps
 * read properties that earlier loaders fill, so the order inside Initialize matters. Saving posts
 * the operator's comment, close flag and optional image to every message, and the comment is
 * checked through INotifyDataErrorInfo while IsSubmitting is set.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// ViewModelSource builds a subclass of this type whose virtual auto-properties raise change
    /// notifications, which is why Create goes through ViewModelSource.Create and why the
    /// non-virtual properties raise their own notifications.
    /// </summary>
    [POCOViewModel]
    public class EventDetailsViewModel : DocumentViewModel<BaseInfo>, INotifyDataErrorInfo
    {
        public virtual AlarmAcknowledgementViewModel AlarmAcknowledgement { get; set; } = AlarmAcknowledgementViewModel.Create(null);

        /// <summary>
        /// Holds the acknowledgement history for the first message only. LoadAlarmAcknowledgements
        /// replaces the whole collection, and Initialize and Saving append to it.
        /// </summary>
        public virtual ObservableCollection<AlarmAcknowledgementViewModel> AlarmAcknowledgements { get; set; } = new ObservableCollection<AlarmAcknowledgementViewModel>();

        /// <summary>
        /// Filled by LoadAlarmDefinitions and matched by key against the first message's
        /// PublishingAlarmDefinition links.
        /// </summary>
        ObservableCollection<AlarmDefinitionInfo> AlarmDefinitions { get; set; } = new ObservableCollection<AlarmDefinitionInfo>();

        /// <summary>
        /// Predefined acknowledgement choices read from an alarm definition's UserAcknowledgements
        /// metadata. Picking one through SelectedAcknowledgement copies its description into
        /// Comment.
        /// </summary>
        public virtual ObservableCollection<AlarmDefinitionViewModel.AcknowledgementItemViewModel> PreAcknowledgements { get; set; } = new ObservableCollection<AlarmDefinitionViewModel.AcknowledgementItemViewModel>();

        /// <summary>
        /// Starts as an empty array so InitializeFloorplanButton can still query it when
        /// LoadFloorplans skips the search for lack of permission.
        /// </summary>
        IEnumerable<FloorplanInfo> Floorplans { get; set; } = new FloorplanInfo[0];

        public virtual List<BarItem> FloorplanBarItems { get; set; } = new List<BarItem>();

        public virtual List<BarItem> CameraBarItems { get; set; } = new List<BarItem>();

        /// <summary>
        /// The base item is null because the event data arrives through EventMessages, which Create
        /// sets.
        /// </summary>
        public EventDetailsViewModel() : base(null)
        {
        }

        private byte[] imageData;
        /// <summary>
        /// When no photo has been loaded, the getter returns the embedded placeholder, which is
        /// read from the resource again on every get. The setter compares array references, so a
        /// new array holding the same bytes still raises a change.
        /// </summary>
        public byte[] ImageData
        {
            get { return imageData ?? GetPlaceholderImage(); }
            set
            {
                if (imageData == value)
                {
                    return;
                }
                imageData = value;
                RaisePropertyChanged(nameof(ImageData));
            }
        }

        /// <summary>
        /// These two drive the full-size image view. OnPropertyChanged keeps changes to them away
        /// from the base handler.
        /// </summary>
        public virtual byte[] EventImageData { get; set; }

        public virtual bool ViewingImage { get; set; }

        public virtual IEnumerable<EventMessageViewModel> EventMessages { get; set; }

        public virtual string Comment { get; set; }

        public virtual bool CloseEvent { get; set; }

        public virtual byte[] AttachedImage { get; set; }

        /// <summary>
        /// Called by the generated POCO subclass after AttachedImage changes. HasAttachedImage is
        /// computed, so bindings to it only refresh through this call.
        /// </summary>
        public void OnAttachedImageChanged() => RaisePropertyChanged(() => HasAttachedImage);

        public bool HasAttachedImage => AttachedImage != null;

        public virtual string Instructions { get; set; }

        /// <summary>
        /// Stays null until LoadFloorplanHardwareItems succeeds.
        /// </summary>
        IEnumerable<FloorplanHardwareItemInfo> FloorplanHardwareItems { get; set; }

        public virtual BarItem FloorplanBarItem => FloorplanBarItems.FirstOrDefault();

        public virtual BarItem CameraBarItem => CameraBarItems.FirstOrDefault();

        /// <summary>
        /// Exactly one button gives a single direct button through FloorplanBarItem, and more than
        /// one gives a list. For example, 0 items makes both flags false, 1 makes HasFloorplan
        /// true, and 3 makes HasFloorplans true. The flags are computed, so the button builders
        /// raise them explicitly.
        /// </summary>
        public virtual bool HasFloorplan => FloorplanBarItems?.Count() == 1;

        public virtual bool HasFloorplans => FloorplanBarItems?.Count() > 1;

        public bool HasCamera => CameraBarItems?.Count() == 1;

        public bool HasCameras => CameraBarItems?.Count() > 1;

        /// <summary>
        /// Filled by the aggregation in LoadCameraObjectLinksOnHardware. It holds one document per
        /// pair of hardware object and camera or view link, each with _id and a single ObjectLinks
        /// subdocument.
        /// </summary>
        IEnumerable<BsonDocument> CameraObjectLinksOnHardware;

        /// <summary>
        /// The setter also copies the chosen item's description into Comment and raises Comment, so
        /// both the bound text and its validation follow the selection.
        /// </summary>
        public virtual AlarmDefinitionViewModel.AcknowledgementItemViewModel SelectedAcknowledgement
        {
            get { return GetProperty(() => SelectedAcknowledgement); }
            set
            {
                SetProperty(() => SelectedAcknowledgement, value);
                Comment = SelectedAcknowledgement.AcknowledgementDescription;
                RaisePropertyChanged(() => Comment);
            }
        }

        /// <summary>
        /// Shows the loading indicator while the panel is active and Initialize has not yet
        /// finished.
        /// </summary>
        public override bool ShowLoading => IsActive && !IsInitialized;

        /// <summary>
        /// eventMessages must contain at least one item, because First throws on an empty sequence.
        /// One message gives its short text as the caption, and several give the first message's
        /// event type with the count, for example three messages of one type give "Type (3)". No
        /// async work happens here, so a completed task is returned and all loading waits for
        /// Initialize.
        /// </summary>
        public static Task<EventDetailsViewModel> Create(FolderInfo folder, IEnumerable<EventMessageViewModel> eventMessages, byte[] attachedImage = null)
        {
            var viewModel = ViewModelSource.Create(() => new EventDetailsViewModel());
            viewModel.Caption = eventMessages.Count() == 1
                ? (eventMessages.First().MessageShort)
                : $"{eventMessages.First().EventType} ({eventMessages.Count()})";
            viewModel.Folder = folder;
            viewModel.EventMessages = eventMessages;
            viewModel.AttachedImage = attachedImage;
            viewModel.TargetName = PanelRightHostKey;
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // The loaders run concurrently and each writes its own property. Acknowledgement
                // images are loaded afterwards because they iterate AlarmAcknowledgements, which
                // one of these loaders replaces.
                await Task.WhenAll(
                    LoadFloorplans(),
                    LoadFloorplanHardwareItems(),
                    LoadCameraObjectLinksOnHardware(),
                    LoadPhotoId(),
                    LoadAlarmAcknowledgements(),
                    LoadAlarmDefinitions());
                await LoadAlarmAcknowledgementImages();

                // Only the first message's alarm definition links are read. Each matched
                // definition reassigns PreAcknowledgements and Instructions, so when there are
                // several links the last definition that carries values wins.
                foreach (var alarmDefinitionLink in EventMessages.First().Item.ObjectLinks.Where(x => x.Relation == "PublishingAlarmDefinition"))
                {
                    var alarmDefinition = AlarmDefinitions.SingleOrDefault(x => x.Key == alarmDefinitionLink.LinkedObjectKey);
                    if (alarmDefinition != null)
                    {
                        LoadMetadata(alarmDefinition);
                        if (alarmDefinition != null)
                        {
                            if (alarmDefinition.Metadata != null)
                            {
                                if (alarmDefinition.Metadata.Any(x => x.Application == "Instructions" && x.Values != null))
                                {
                                    // Instructions metadata holds JSON with a Value field, unlike
                                    // UserAcknowledgements, which LoadMetadata reads as BSON.
                                    Instructions = JsonConvert.DeserializeObject<ValueModel>(alarmDefinition.Metadata.Single(x => x.Application == "Instructions")?.Values).Value;
                                }
                            }
                        }
                    }
                }

                // Opening the panel posts a "viewed" acknowledgement to the server for every
                // message. Only the first message's acknowledgement is added to the visible list,
                // but each message gets its own new item appended through a fresh array rather
                // than an in-place change.
                foreach (var eventMessage in EventMessages)
                {
                    var alarmAcknowledgement = AlarmAcknowledgementViewModel.Create(await GlobalContext.Client.AddAlarmAcknowledgementAsync(eventMessage.Item, new AlarmAcknowledgementItem { Comment = Resources.Alarm_viewed }));
                    if (EventMessages.First() == eventMessage)
                    {
                        AlarmAcknowledgements.Add(alarmAcknowledgement);
                    }
                    eventMessage.AlarmAcknowledgements = eventMessage.AlarmAcknowledgements != null
                        ? eventMessage.AlarmAcknowledgements.Concat(new[] { alarmAcknowledgement.Item }).ToArray()
                        : new[] { alarmAcknowledgement.Item };
                    // Each call replaces the bar item lists, so after the loop the buttons reflect
                    // the last message in EventMessages.
                    InitializeFloorplanButton(eventMessage);
                    InitializeCameraButton(eventMessage);
                }
            }
            catch (Exception ex)
            {
                // Reached when a loader rethrows before initialization or when posting a viewed
                // acknowledgement fails. The error is shown and the panel is closed.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EventDetailsViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Changes to ViewingImage and EventImageData are not passed to the base handler, so
        /// switching the image view does not reach the document's change handling.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ViewingImage))
            {
                if (e.PropertyName != nameof(EventImageData))
                {
                    base.OnPropertyChanged(sender, e);
                }
            }
        }

        private void InitializeFloorplanButton(EventMessageViewModel eventMessage)
        {
            var floorplanBarItems = new List<BarItem>();
            // Selects hardware items whose Hardware link key equals any key the message links to.
            // SingleOrDefault means an item with more than one Hardware link throws here.
            foreach (var floorplanHardwareItem in FloorplanHardwareItems.Where(x => eventMessage.ObjectLinks.Any(y => y.LinkedObjectKey == x.ObjectLinks.SingleOrDefault(z => z.Relation == "Hardware")?.LinkedObjectKey)))
            {
                var floorplan = Floorplans.SingleOrDefault(x => x.Key == floorplanHardwareItem.ObjectLinks.SingleOrDefault(y => y.Relation == "Floorplan").LinkedObjectKey);
                // Hardware placed on a floorplan that is not in Floorplans, for example because
                // the user lacks read permission, gets no button.
                if (floorplan != null)
                {
                    // The command sends a document request whose key embeds the floorplan key, so
                    // each floorplan gets its own document key. The factory delays building the
                    // floorplan view model until the request is handled.
                    floorplanBarItems.Add(new BarItem
                    {
                        Glyph = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png"),
                        Content = floorplan.CommonName,
                        Command = new DelegateCommand(() => Messenger.Default.Send(new ShowDocumentRequest
                        {
                            Key = $"ViewFloorplanViewModel{floorplan.Key}",
                            ViewModelFactory = async () => await ViewFloorplanViewModel.Create(Folder, floorplan)
                        }))
                    });
                }
            }
            FloorplanBarItems = floorplanBarItems;
            RaisePropertiesChanged(nameof(HasFloorplan), nameof(HasFloorplans), nameof(FloorplanBarItem));
        }

        public async Task LoadFloorplans()
        {
            try
            {
                // Without read permission the search is skipped and Floorplans stays empty.
                if (GlobalContext.HasReadPermission("Floorplan"))
                {
                    var floorplans = await GlobalContext.Client.SearchAsync(Folder, "type:Floorplan");
                    Floorplans = floorplans.OfType<FloorplanInfo>();
                }
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown, which faults Task.WhenAll so
                // Initialize shows it and closes the panel. After initialization it is only
                // reported through HandleException. The other loaders below use the same rule.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(EventDetailsViewModel), nameof(LoadFloorplans));
            }
        }

        public async Task LoadFloorplanHardwareItems()
        {
            try
            {
                var floorplanHardwareItems = await GlobalContext.Client.SearchAsync(Folder, "type:FloorplanHardwareItem");
                FloorplanHardwareItems = floorplanHardwareItems.OfType<FloorplanHardwareItemInfo>();
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(EventDetailsViewModel), nameof(LoadFloorplanHardwareItems));
            }
        }

        private void InitializeCameraButton(EventMessageViewModel eventMessage)
        {
            var cameraBarItems = new List<BarItem>();
            // Matches aggregation documents whose _id string equals a key the message links to.
            // After the unwind, ObjectLinks is a single subdocument rather than an array, hence
            // the cast.
            foreach (var cameraObjectLink in CameraObjectLinksOnHardware.Where(x => eventMessage.ObjectLinks.Any(y => y.LinkedObjectKey == x["_id"].ToString())))
            {
                // A Camera relation gets the camera icon and anything else gets the view icon, and
                // after the pipeline filter that can only be View. The command opens video for the
                // linked object's id.
                cameraBarItems.Add(new BarItem
                {
                    Glyph = ((BsonDocument)cameraObjectLink["ObjectLinks"])["Relation"].ToString() == "Camera"
                        ? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/camera.png"))
                        : new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/view.png")),
                    Content = ((BsonDocument)cameraObjectLink["ObjectLinks"])["CommonName"]?.ToString(),
                    Command = new DelegateCommand(() => VideoPlayer(eventMessage, ((BsonDocument)cameraObjectLink["ObjectLinks"])["LinkedObjectId"].ToString()))
                });
            }
            CameraBarItems = cameraBarItems;
            RaisePropertiesChanged(nameof(HasCamera), nameof(HasCameras), nameof(CameraBarItem));
        }

        /// <summary>
        /// Runs from a button command that cannot await it, so every failure is reported through
        /// DisplayError here rather than propagated.
        /// </summary>
        public async void VideoPlayer(EventMessageViewModel eventMessage, string sourceKey)
        {
            try
            {
                var baseInfo = (await GlobalContext.Client.GetByIdsAsync(new[] { sourceKey })).SingleOrDefault();
                if (baseInfo != null)
                {
                    if (baseInfo is CameraInfo camera)
                    {
                        // For cameras with this plugin id and a URL, an external URL opens at a
                        // Unix timestamp equal to the event time cut to the whole second minus the
                        // pre-event seconds. The method then returns without using the built-in
                        // player.
                        if (camera.PluginId == "YourSix")
                        {
                            var url = GlobalContext.GetUrl(camera);
                            if (url != null)
                            {
                                System.Diagnostics.Process.Start(url + string.Format("&timestamp={0}", new DateTimeOffset(eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddSeconds(-camera.PreEventDeafult)).ToUnixTimeSeconds()));
                                return;
                            }
                        }
                    }
                    // Only one shared player dialog is opened. ShowDialog can yield null, which
                    // the next check handles.
                    if (GlobalContext.VideoPlayer == null)
                    {
                        GlobalContext.VideoPlayer = VideoPlayerViewModel.ShowDialog(Folder, eventMessage);
                    }
                    if (GlobalContext.VideoPlayer != null)
                    {
                        // Pre and post seconds come from the camera itself, or for other objects
                        // from a ViewItemViewModel built over the GenericInfo.
                        var pre = baseInfo is CameraInfo ci
                            ? ci.PreEventDeafult
                            : new ViewItemViewModel(baseInfo as GenericInfo).PreEventDefault;
                        var post = baseInfo is CameraInfo ci2
                            ? ci2.PostEventDefault
                            : new ViewItemViewModel(baseInfo as GenericInfo).PostEventDefault;

                        GlobalContext.VideoPlayer.IsPlayback = true;
                        // The event time is cut to the whole second, then Start steps back by pre
                        // and End steps forward by 999 ms plus post. For example, an event at
                        // 12:00:05.730 with pre 10 and post 20 gives Start 11:59:55.000, End
                        // 12:00:25.999 and Total (int)30.999 = 30.
                        GlobalContext.VideoPlayer.Start = eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddSeconds(-pre);
                        GlobalContext.VideoPlayer.End = eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddMilliseconds(999).AddSeconds(post);
                        GlobalContext.VideoPlayer.Total = (int)GlobalContext.VideoPlayer.End.Value.Subtract(GlobalContext.VideoPlayer.Start.Value).TotalSeconds;
                        GlobalContext.VideoPlayer.EventMessage = eventMessage;
                        await GlobalContext.VideoPlayer.SetCamera(baseInfo);
                        // The player is read again after the awaited SetCamera, and the
                        // null-conditional skips playback if it is null by then.
                        GlobalContext.VideoPlayer?.Playback(true);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(EventDetailsViewModel), nameof(VideoPlayer), ex);
            }
        }

        public async Task LoadCameraObjectLinksOnHardware()
        {
            try
            {
                // The pipeline matches hardware documents with any of seven _t discriminators,
                // then unwinds ObjectLinks so each link becomes its own document. It keeps only
                // Camera or View relations and projects _id and the link. A reader with two camera
                // links therefore yields two documents and two buttons.
                var aggregate = await GlobalContext.Client.AggregateAsync(
                    Folder,
                    "KeepObjects",
                    new[]
                    {
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$or",
                                        new BsonArray
                                        {
                                            new BsonDocument { { "_t", "DorveviaReader" } },
                                            new BsonDocument { { "_t", "DorveviaInput" } },
                                            new BsonDocument { { "_t", "DorveviaOutput" } },
                                            new BsonDocument { { "_t", "BoschArea" } },
                                            new BsonDocument { { "_t", "BoschPoint" } },
                                            new BsonDocument { { "_t", "BoschOutput" } },
                                            new BsonDocument { { "_t", "EngageReader" } },
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$unwind",
                                "$ObjectLinks"
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$match",
                                new BsonDocument
                                {
                                    {
                                        "$or",
                                        new BsonArray
                                        {
                                            new BsonDocument { { "ObjectLinks.Relation", "Camera" } },
                                            new BsonDocument { { "ObjectLinks.Relation", "View" } }
                                        }
                                    }
                                }
                            }
                        },
                        new BsonDocument
                        {
                            {
                                "$project",
                                new BsonDocument
                                {
                                    { "_id", 1 },
                                    { "ObjectLinks", 1 }
                                }
                            }
                        }
                    });
                CameraObjectLinksOnHardware = aggregate;
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(EventDetailsViewModel), nameof(LoadCameraObjectLinksOnHardware));
            }
        }

        /// <summary>
        /// Earlier acknowledgements are loaded only for a single message that has an Href. Errors
        /// are always reported and never rethrown, so Initialize continues without the history.
        /// </summary>
        public async Task LoadAlarmAcknowledgements()
        {
            try
            {
                if (EventMessages.Count() == 1 && EventMessages.First().Item.Href != null)
                {
                    var eventMessageData = await GlobalContext.Client.GetByHrefAsync<EventMessageData>(EventMessages.First().Item.Href);
                    AlarmAcknowledgements = new ObservableCollection<AlarmAcknowledgementViewModel>(eventMessageData.AlarmAcknowledgements.Select(x => AlarmAcknowledgementViewModel.Create(x)));
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, GetType().Name, nameof(LoadAlarmAcknowledgements));
            }
        }

        /// <summary>
        /// Each image is fetched separately and a failure is swallowed for that item only, so one
        /// missing image does not stop the rest.
        /// </summary>
        async Task LoadAlarmAcknowledgementImages()
        {
            foreach (var alarmAcknowledgement in AlarmAcknowledgements)
            {
                try
                {
                    if (EventMessages.Count() == 1)
                    {
                        alarmAcknowledgement.AttachedImage = await GlobalContext.Client.GetAlarmAcknowledgementImageAsync(EventMessages.First().Item, alarmAcknowledgement.Key);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The photo is loaded only for a single message linked to a Person. A NotFound outcome,
        /// such as a person without an ID photo, is ignored by the filter below, which leaves
        /// ImageData null so the placeholder shows.
        /// </summary>
        public async Task LoadPhotoId()
        {
            try
            {
                if (EventMessages.Count() == 1)
                {
                    if (EventMessages.First().Item.ObjectLinks.Any(x => x.Relation == "Person"))
                    {
                        var relatedPerson = (await GlobalContext.Client.GetConnectedObjectsAsync(EventMessages.First().Item, "Person")).OfType<PersonInfo>().SingleOrDefault();
                        if (relatedPerson != null)
                        {
                            ImageData = (await GlobalContext.Client.GetImageByCategoryAsync(relatedPerson, "ID Photo")).Image;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is Lanmerel.Keep.WebApi.Wrapper.FailedOutcomeException failedOutcomeException && failedOutcomeException.HttpStatus == HttpStatusCode.NotFound)
            {
                // Not a problem
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(ex, nameof(EventDetailsViewModel), nameof(LoadPhotoId));
            }
        }

        /// <summary>
        /// Uses the same rule as the other loaders: rethrow before initialization, report after it.
        /// </summary>
        async Task LoadAlarmDefinitions()
        {
            try
            {
                var alarmDefinitions = await GlobalContext.Client.GetAlarmDefinitionsAsync(Folder);
                AlarmDefinitions = new ObservableCollection<AlarmDefinitionInfo>(alarmDefinitions);
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(LiveMonitoringViewModel), nameof(LoadAlarmDefinitions));
            }
        }

        /// <summary>
        /// Runs synchronously inside Initialize's loop. The UserAcknowledgements values are
        /// BSON-deserialized into an AcknowledgementModel, and its items replace
        /// PreAcknowledgements. Without that entry, PreAcknowledgements is left unchanged.
        /// </summary>
        void LoadMetadata(AlarmDefinitionInfo alarmDefinition)
        {
            try
            {
                var useracknowledgements = alarmDefinition.Metadata.SingleOrDefault(x => x.Application == "UserAcknowledgements");
                if (useracknowledgements != null)
                {
                    PreAcknowledgements = new ObservableCollection<AlarmDefinitionViewModel.AcknowledgementItemViewModel>(MongoDB.Bson.Serialization.BsonSerializer.Deserialize<AlarmDefinitionViewModel.AcknowledgementModel>(useracknowledgements.Values).AcknowledgementItems);
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(AlarmDefinitionViewModel), nameof(LoadMetadata));
            }
        }

        /// <summary>
        /// Reads the embedded no_image PNG into a new array on each call.
        /// </summary>
        byte[] GetPlaceholderImage()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Lanmerel.Keep.Windows.Images.no_image.png";
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                return buffer;
            }
        }

        /// <summary>
        /// The chosen file's bytes go through FixImageRotation with the file extension before they
        /// are stored. Cancelling leaves AttachedImage unchanged.
        /// </summary>
        public void AttachImage()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = Resources.Images + " (*.jpg, *.png, *.bmp)|*.jpg;*.png;*.bmp"
            };
            if (dialog.ShowDialog() == true)
            {
                AttachedImage = GlobalContext.FixImageRotation(System.IO.File.ReadAllBytes(dialog.FileName), System.IO.Path.GetExtension(dialog.FileName));
            }
        }

        public void RemoveImage(AlarmAcknowledgementViewModel alarmAcknowledgement)
        {
            // Clears the image pending for the next acknowledgement, and HasAttachedImage follows
            // through OnAttachedImageChanged.
            AttachedImage = null;
        }

        /// <summary>
        /// Switches the panel to the full-size view of that acknowledgement's image. Back returns
        /// to the details.
        /// </summary>
        public void ViewImage(AlarmAcknowledgementViewModel alarmAcknowledgement)
        {
            ViewingImage = true;
            EventImageData = alarmAcknowledgement.AttachedImage;
        }

        public void Back()
        {
            ViewingImage = false;
        }

        /// <summary>
        /// IsSubmitting is set first so GetErrors starts enforcing the comment. With an empty
        /// comment HasErrors is true, IsSubmitting stays true so the error remains visible, and
        /// nothing is posted.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                IsSubmitting = true;
                if (!HasErrors)
                {
                    IsSubmitting = false;
                    foreach (var eventMessage in EventMessages)
                    {
                        var alarmAcknowledgementItem = await GlobalContext.Client.AddAlarmAcknowledgementAsync(eventMessage.Item, new AlarmAcknowledgementItem { Comment = Comment, CloseEvent = CloseEvent });
                        var alarmAcknowledgement = AlarmAcknowledgementViewModel.Create(alarmAcknowledgementItem);
                        // Sends one refresh per message and passes CloseEvent as the payload.
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(EventMessageData), Object = CloseEvent, ItemKey = eventMessage.Item.Key });
                        alarmAcknowledgement.AttachedImage = AttachedImage;
                        if (EventMessages.First() == eventMessage)
                        {
                            AlarmAcknowledgements.Add(alarmAcknowledgement);
                        }
                        // The image is uploaded after the acknowledgement is created because the
                        // upload needs its key.
                        if (AttachedImage != null)
                        {
                            await GlobalContext.Client.AddAlarmAcknowledgementImageAsync(eventMessage.Item, alarmAcknowledgement.Key, AttachedImage);
                        }
                        eventMessage.AlarmAcknowledgements = eventMessage.AlarmAcknowledgements != null
                            ? eventMessage.AlarmAcknowledgements.Concat(new[] { alarmAcknowledgement.Item }).ToArray()
                            : new[] { alarmAcknowledgement.Item };
                    }
                    // The form is cleared only after every message succeeds. A failure partway
                    // leaves earlier messages acknowledged and keeps the form contents.
                    Comment = null;
                    CloseEvent = false;
                    AttachedImage = null;
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(EventDetailsViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        bool isSubmitting;
        /// <summary>
        /// The setter also raises Comment so anything bound to Comment is checked again against the
        /// new submit state.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => Comment);
            }
        }

        /// <summary>
        /// Only Comment is validated. A null name means object-level errors and counts Comment too,
        /// so HasErrors reflects it. A valid state returns null rather than an empty sequence, and
        /// HasErrors depends on that.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(Comment))
            {
                if (IsSubmitting && string.IsNullOrEmpty(Comment))
                {
                    return new[] { Resources.Please_enter_an_acknowledgement_comment };
                }
            }
            return null;
        }

        /// <summary>
        /// For example, IsSubmitting true with an empty Comment gives one error, so this is true.
        /// False IsSubmitting gives null, so it is false.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
