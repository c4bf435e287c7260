/*
 * Shows the latest access event for a fixed set of readers in a folder: who was involved, their ID
 * photo, the event text and buttons that open linked camera or view video. Create sets the folder
 * and readers and subscribes to the messenger. Initialize then loads three lookups in parallel:
 * alarm priority defaults, camera and view links on hardware, and an optional list of extra event
 * types. Each incoming EventMessageReceived is filtered against the readers and event types, then
 * applied on the dispatcher under a lock. Grant, Deny and Pulse publish command events that link
 * back to the current event's controller and reader.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;

namespace Lanmerel.Keep.Windows;

/// <summary>
/// Panel view model. Its virtual auto-properties raise change notifications because instances are
/// built through ViewModelSource.
/// </summary>
public class VisualVerificationViewModel : PanelViewModel
{
    /// <summary>
    /// Guards the group of property writes that publish one event, so PersonCommonName, Person,
    /// ImageData, MessageLong and EventMessage stay consistent with each other.
    /// </summary>
    readonly object EventLock = new object();
    /// <summary>
    /// Null until the first load succeeds. The same collection is handed to each new EventMessage
    /// and again after a refresh.
    /// </summary>
    ObservableCollection<AlarmPriorityDefaultItemViewModel> AlarmPriorityDefaults = null;
    /// <summary>
    /// One document per Camera or View link on a matching hardware object. It is null until loaded,
    /// and InitializeCameraButton treats null as empty.
    /// </summary>
    IEnumerable<BsonDocument> CameraObjectLinksOnHardware = null;
    /// <summary>
    /// Stays null unless LoadEngageEventTypes finds both the service app and an EngageReaderInfo
    /// reader. In that case the event filter never matches on this list.
    /// </summary>
    ObservableCollection<Lanmerel.Keep.WebApi.Model.EventTypeInfo> EngageEventTypes = null;
    /// <summary>
    /// Assigned once by Create. It is used for the panel Key and to decide which incoming events
    /// belong to this panel.
    /// </summary>
    Lanmerel.Keep.WebApi.Model.BaseInfo[] Readers = null;

    /// <summary>
    /// Used to marshal each incoming event onto the UI thread. If it yields null,
    /// OnEventMessageReceived does nothing.
    /// </summary>
    public virtual IDispatcherService DispatcherService { get; } = null;

    /// <summary>
    /// Shown photo bytes. They are written both by LoadPhotoId and by the event handler, which uses
    /// the placeholder image when there is no person.
    /// </summary>
    public virtual byte[]? ImageData { get; set; }

    public virtual string? Color { get; set; }

    public virtual Lanmerel.Keep.WebApi.Model.PersonInfo? Person { get; set; }

    /// <summary>
    /// Not virtual, so it gets no automatic notification; OnEventMessageReceived raises its change
    /// by hand after setting Person.
    /// </summary>
    public bool HasPerson
    {
        get
        {
            return Person != null;
        }
    }

    public virtual EventMessageViewModel? EventMessage { get; set; }

    /// <summary>
    /// Computed from EventMessage and, like HasPerson, notified by hand after each applied event.
    /// </summary>
    public bool HasEvent
    {
        get
        {
            return EventMessage != null;
        }
    }

    public virtual string? PersonCommonName { get; set; }

    public virtual string? MessageLong { get; set; }

    /// <summary>
    /// True only while the current event is the waiting-for-host-confirmation type.
    /// </summary>
    public virtual bool IsHostResponseExpected { get; set; }

    public virtual bool IsAccessDenied { get; set; }

    public override string Key
    {
        get
        {
            // Reader keys are sorted before joining, so the key does not depend on reader order.
            // For example, folder "F1" with readers "R2" and "R1" gives
            // "VisualVerificationViewModelF1R1R2".
            return $"VisualVerificationViewModel{Folder.Key}{string.Join(string.Empty, Readers.Select(x=>x.Key).OrderBy(x=>x))}";
        }
    }

    /// <summary>
    /// Completes synchronously: it builds the panel, fills its state and subscribes before
    /// returning an already finished task.
    /// </summary>
    public static Task<VisualVerificationViewModel> Create(Lanmerel.Keep.WebApi.Model.FolderInfo folder, Lanmerel.Keep.WebApi.Model.BaseInfo[] readers)
    {
        // Built through ViewModelSource so that the virtual properties notify the view when they
        // change.
        var panel = ViewModelSource.Create(() => new VisualVerificationViewModel());
        // With one reader the caption ends with that reader's CommonName. With three readers it
        // ends with "3" followed by the Readers resource text.
        panel.Caption = $"{Properties.Resources.Visual_Verification} {Properties.Resources.For} {(readers.Count()==1?readers.Single().CommonName:$"{readers.Count()} {Properties.Resources.Readers}")}";
        panel.CaptionImage = DXImageHelper.GetImageSource("Images/Business Objects/BOResume_16x16.png");
        panel.TargetName = PanelViewModel.PanelRightHostKey;
        panel.Folder = folder;
        panel.Readers = readers;
        // Subscribed here, before Initialize has run. Events arriving this early see null lookups,
        // so they get no camera buttons, no alarm defaults and no matches on the extra event
        // types.
        panel.Subscribe();
        return Task.FromResult(panel);
    }

    protected override async Task Initialize()
    {
        try
        {
            // Runs the three loads in parallel. Before initialization completes, each load
            // rethrows its failure, so any one of them lands in this catch.
            await Task.WhenAll(LoadAlarmPriorityDefaults(), LoadCameraObjectLinksOnHardware(), LoadEngageEventTypes());
        }
        catch (Exception exception)
        {
            // A first load failure is shown to the user and the panel closes rather than staying
            // open half loaded.
            DXMessageBox.Show(GlobalContext.HandleException(exception, nameof(VisualVerificationViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
    }
    /// <summary>
    /// Reassigns the field only on success. A failed reload after initialization keeps the previous
    /// defaults and only reports the error.
    /// </summary>
    async Task LoadAlarmPriorityDefaults()
    {
        try
        {
            AlarmPriorityDefaults=await GlobalContext.GetAlarmPriorityDefaults(Folder);
        }
        catch (Exception exception)
        {
            // While IsInitialized is false the error propagates to Initialize. Later, for example
            // during a refresh, it is handled here and swallowed.
            if (!IsInitialized)
            {
                throw exception;
            }
            GlobalContext.HandleException(exception,nameof(VisualVerificationViewModel),nameof(LoadAlarmPriorityDefaults));
        }
    }
    /// <summary>
    /// Builds the list that InitializeCameraButton matches against each event's object links.
    /// </summary>
    async Task LoadCameraObjectLinksOnHardware()
    {
        try
        {
			// The pipeline keeps objects whose discriminator "_t" is one of the seven listed
			// types. It unwinds ObjectLinks so each output document holds one link, keeps only
			// links with relation Camera or View, and projects just "_id" and that single link.
			var result=await GlobalContext.Client.AggregateAsync(Folder,"KeepObjects",new [] { 
                new BsonDocument() {
                    { 
                        "$match",new BsonDocument() {
                        { 
                            "$or", new BsonArray {
                                new BsonDocument() {
                                    {"_t", "DorveviaReader"}
                                },
                                new BsonDocument() {
                                    {"_t", "DorveviaInput"}
                                },
                                new BsonDocument() {
                                    {"_t", "DorveviaOutput"}
                                },
                                new BsonDocument() {
                                    {"_t", "BoschArea"}
                                },
                                new BsonDocument() {
                                    {"_t", "BoschPoint"}
                                },
                                new BsonDocument() {
                                    {"_t", "BoschOutput"}
                                },
                                new BsonDocument() {
                                    {"_t", "EngageReader"}
                                },
                            }
                        }
                        }
                    }
                },
                new BsonDocument() {
                    {"$unwind","$ObjectLinks"}
                },
                new BsonDocument() {
                    {
                        "$match",new BsonDocument() {
                        { 
                            "$or", new BsonArray {
                                new BsonDocument() {
                                    {"ObjectLinks.Relation", "Camera"}
                                },
                                new BsonDocument() {
                                    {"ObjectLinks.Relation", "View"}
                                },
                            }
                        }
                        }
                    }
                },
                new BsonDocument() {
                    {
                        "$project",new BsonDocument() {
                        {"_id",1},
                        {"ObjectLinks",1},
                        }
                    }
                }

            },60);
            // Replaced as a whole; on failure the previous list stays in place.
            CameraObjectLinksOnHardware=result;
        }
        catch (Exception exception)
        {
            // Same rule as the other loads: rethrow during initialization, otherwise report and
            // keep going.
            if (!IsInitialized)
            {
                throw exception;
            }
            GlobalContext.HandleException(exception,nameof(VisualVerificationViewModel),nameof(LoadCameraObjectLinksOnHardware));
        }
    }
    /// <summary>
    /// Fetches event types only when the service app is configured and at least one of this panel's
    /// readers is an EngageReaderInfo.
    /// </summary>
    async Task LoadEngageEventTypes()
    {
        try
        {
            if (GlobalContext.EngageServiceApp != null)
            {
                if (Readers.Any(x => x is Lanmerel.Keep.WebApi.Model.EngageReaderInfo))
                {
                    var result = await GlobalContext.Client.GetEventTypesAsync(GlobalContext.EngageServiceApp!);
                    // Keeps only event types whose CommonName exactly equals one of the listed
                    // names. A type with any other name, even one differing only in spacing, is
                    // left out and its events will not reach this panel through this list.
                    EngageEventTypes = new ObservableCollection<Lanmerel.Keep.WebApi.Model.EventTypeInfo>(result.Where(x => x.CommonName == "Lockdown Event" ||
                                                                                                                        x.CommonName == "Lockdown Canceled Event" ||
                                                                                                                        x.CommonName == "Passage Event" ||
                                                                                                                        x.CommonName == "Secured Event" ||
                                                                                                                        x.CommonName == "Toggle Passage Event" ||
                                                                                                                        x.CommonName == "Toggle Secured Event" ||
                                                                                                                        x.CommonName == "Delete With Alarm Event" ||
                                                                                                                        x.CommonName == "Pass Through Event" ||
                                                                                                                        x.CommonName == "Access Denied - Not Within Schedule" ||
                                                                                                                        x.CommonName == "Access Denied - Before Activation Date" ||
                                                                                                                        x.CommonName == "Access Denied - Credential Expired " ||
                                                                                                                        x.CommonName == "Unknown Credential Presented" ||
                                                                                                                        x.CommonName == "Access attempt while in Restricted Secured" ||
                                                                                                                        x.CommonName == "Access attempt while in Lockout" ||
                                                                                                                        x.CommonName == "One-Time-Use Credential Presented" ||
                                                                                                                        x.CommonName == "Secured - From Restricted Secured" ||
                                                                                                                        x.CommonName == "Passage - From Restricted Secured" ||
                                                                                                                        x.CommonName == "Restricted Secured - From Secured" ||
                                                                                                                        x.CommonName == "Restricted Secured - From Passage" ||
                                                                                                                        x.CommonName == "Freeze Passage" ||
                                                                                                                        x.CommonName == "Freeze Secured" ||
                                                                                                                        x.CommonName == "Privacy On" ||
                                                                                                                        x.CommonName == "Privacy Off" ||
                                                                                                                        x.CommonName == "Access Denied" ||
                                                                                                                        x.CommonName == "Access Blocked" ||
                                                                                                                        x.CommonName == "Door Forced Open" ||
                                                                                                                        x.CommonName == "Door Held Open" ||
                                                                                                                        x.CommonName == "Lock State Override Event"));
                }
            }
        }
        catch (Exception exception)
        {
            if (!IsInitialized)
            {
                throw exception;
            }
            GlobalContext.HandleException(exception, nameof(VisualVerificationViewModel), nameof(LoadEngageEventTypes));
        }
    }
    /// <summary>
    /// Returns null in three cases: when there is no key, when the result holds no PersonInfo, or
    /// when the call fails (after the error has been handled). SingleOrDefault throws if more than
    /// one PersonInfo comes back, and the catch turns that into null too.
    /// </summary>
    async Task<Lanmerel.Keep.WebApi.Model.PersonInfo?> LoadPerson(string? personKey)
    {
        try
        {
            return personKey != null ? (await GlobalContext.Client.GetByIdsAsync(personKey)).OfType<Lanmerel.Keep.WebApi.Model.PersonInfo>().SingleOrDefault() : null;
        }
        catch (Exception exception)
        {
            GlobalContext.HandleException(exception, nameof(VisualVerificationViewModel), nameof(LoadPerson));
        }
        return null;
    }
    /// <summary>
    /// Writes ImageData directly instead of returning it. The event handler therefore leaves its
    /// own imageData null for found people, so it does not overwrite the photo.
    /// </summary>
    async Task LoadPhotoId(Lanmerel.Keep.WebApi.Model.PersonInfo person)
    {
        try
        {
            ImageData = (await GlobalContext.Client.GetImageByCategoryAsync(person, "ID Photo")).Image;
        }
        catch (Exception exception)
        {
            // Any failure shows the placeholder first, so the previous person's photo never stays
            // on screen.
            ImageData = GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png"));
            // A NotFound status means the person has no ID photo. The placeholder is enough and no
            // error is reported.
            if (exception is FailedOutcomeException failure && failure.HttpStatus==System.Net.HttpStatusCode.NotFound)
            {
                return;
            }
            GlobalContext.HandleException(exception, nameof(VisualVerificationViewModel), nameof(LoadPhotoId));
        }
    }
    void Subscribe()
    {
        // Registered for this instance; Close removes it through UnSubscribe.
        Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
    }

    void UnSubscribe()
    {
        Messenger.Default.Unregister<EventMessageReceived>(this);
    }

    /// <summary>
    /// An event is applied only if it links to one of this panel's readers and its type is
    /// waiting-for-host-confirmation, access granted, access denied, pulse, or one of the loaded
    /// extra types.
    /// </summary>
    void OnEventMessageReceived(EventMessageReceived eventMessageReceived)
    {
        try
        {
            // The whole check and update runs later on the dispatcher. The surrounding try
            // therefore only covers the scheduling, not the work inside the lambda.
            DispatcherService?.BeginInvoke(async () =>
            {
                // The comparison with true turns a null EngageEventTypes into "no match" instead
                // of an error.
                if (eventMessageReceived.Data.ObjectLinks.Any(x => Readers.Any(y => y.Key == x.LinkedObjectKey)) &&
                   (eventMessageReceived.Data.EventTypeKey == GlobalContext.WaitingForHostConfirmationEventType.Key ||
                    eventMessageReceived.Data.EventTypeKey == GlobalContext.AccessGrantedEventType.Key ||
                    eventMessageReceived.Data.EventTypeKey == GlobalContext.AccessDeniedEventType.Key ||
                    eventMessageReceived.Data.EventTypeKey == GlobalContext.PulseEventType.Key ||
                    EngageEventTypes?.Any(x => x.Key == eventMessageReceived.Data.EventTypeKey) == true))
                {
                    // Locals are gathered first, across the awaits, and written to the bound
                    // properties together inside the lock.
                    string personCommonName = string.Empty;
                    byte[]? imageData = null;
                    Lanmerel.Keep.WebApi.Model.PersonInfo? person = null;
                    // Pulse events skip the person lookup and always show Unknown with the
                    // placeholder image.
                    if (eventMessageReceived.Data.EventTypeKey != GlobalContext.PulseEventType.Key)
                    {
                        // Uses the event's single Person link. With no such link the key is null
                        // and LoadPerson returns null, which leads to the Unknown branch below.
                        person = await LoadPerson(eventMessageReceived.Data.ObjectLinks.SingleOrDefault(x => x.Relation == "Person")?.LinkedObjectKey);
                        if (person != null)
                        {
                            // Sets ImageData itself, which is why imageData stays null on this
                            // path.
                            await LoadPhotoId(person);
                            personCommonName = person.CommonName ?? "";
                        }
                        else
                        {
                            // A missing or failed person lookup shows Unknown with the placeholder
                            // image.
                            personCommonName = Lanmerel.Keep.Windows.Properties.Resources.Unknown;
                            imageData = GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png"));
                        }
                    }
                    else
                    {
                        personCommonName = Lanmerel.Keep.Windows.Properties.Resources.Unknown;
                        imageData = GlobalContext.UriToByteArray(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png"));
                    }
                    // Steps from here to the end of the block must stay together so no partly
                    // updated event is visible.
                    lock (EventLock)
                    {
                        PersonCommonName = personCommonName;
                        Person = person;
                        // Null here means LoadPhotoId has already set the image, so the existing
                        // value is kept.
                        if (imageData != null)
                        {
                            ImageData = imageData;
                        }
                        // Prefixes the message with the local long time of the event, for example
                        // "2:05:17 PM - " followed by the message text.
                        MessageLong = $"{eventMessageReceived.Data.OccurredOn.ToLocalTime().ToLongTimeString()} - {eventMessageReceived.Data.MessageLong}";
                        EventMessage = EventMessageViewModel.Create(eventMessageReceived.Data);
                        // Hands over the shared defaults loaded at initialization or by the latest
                        // refresh. These may still be null.
                        EventMessage.AlarmPriorityDefaults = AlarmPriorityDefaults;

                        // Builds the camera and view buttons for this event from the hardware
                        // links loaded so far.
                        InitializeCameraButton(EventMessage);

                        // These two flags are recomputed on every event, so a later event of
                        // another type clears them.
                        IsHostResponseExpected = EventMessage.EventTypeKey == GlobalContext.WaitingForHostConfirmationEventType.Key;
                        IsAccessDenied = EventMessage.EventTypeKey == GlobalContext.AccessDeniedEventType.Key;                       
                    }
                    // HasPerson and HasEvent are computed properties, so their changes are raised
                    // explicitly after Person and EventMessage change.
                    this.RaisePropertyChanged(() => HasPerson);
                    this.RaisePropertyChanged(() => HasEvent);
                    EventMessage.OnCameraBarItemsChanged(); 
             imageData = null;
                }
            });
        }
        catch (Exception exception)
        {
            GlobalContext.HandleException(exception, nameof(VisualVerificationViewModel), nameof(OnEventMessageReceived));
        }
    }
    /// <summary>
    /// Replaces the event's CameraBarItems with a new list each time. It is called for each new
    /// event and again after the camera links reload.
    /// </summary>
    private void InitializeCameraButton(EventMessageViewModel eventMessage)
    {
        List<BarItem> items =new List<BarItem>();
        // An event gets a button for each Camera or View link on hardware that the event itself
        // links to; none while those links are still loading.
        foreach (var cameraObjectLink in (CameraObjectLinksOnHardware ?? Enumerable.Empty<BsonDocument>()).Where(x => eventMessage.ObjectLinks.Any(y => y.LinkedObjectKey==x["_id"].ToString())))
        {
            // After the unwind, "ObjectLinks" is a single subdocument. Its Relation picks the
            // camera or view glyph, and its CommonName becomes the button text.
            items.Add(new BarItem() {Glyph= ((BsonDocument)cameraObjectLink["ObjectLinks"])["Relation"].ToString()== "Camera"? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/camera.png")): new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/32/view.png")), 
                                    Content=((BsonDocument)cameraObjectLink["ObjectLinks"])["CommonName"]?.ToString(), 
                                    Command=new DelegateCommand(() =>
                                                                {
                                                                    // The button plays video from the link's
                                                                    // LinkedObjectId for this event's time.
                                                                    VideoPlayer(eventMessage, ((BsonDocument)cameraObjectLink["ObjectLinks"])["LinkedObjectId"].ToString());
                                                                })
            });
        }
        // Assigned as a whole; OnCameraBarItemsChanged is raised afterwards by the event handler.
        eventMessage.CameraBarItems = items;
    }
    /// <summary>
    /// Async void, so failures cannot reach the caller; they are caught and shown through
    /// DisplayError. An unknown source key does nothing.
    /// </summary>
    public async void VideoPlayer(EventMessageViewModel eventMessage, string sourceKey)
    {
        try
        {
        var source= (await GlobalContext.Client.GetByIdsAsync(sourceKey)).SingleOrDefault();

        if (source != null)
        {
            
            // One player is shared through GlobalContext. The dialog is opened only when none
            // exists, otherwise the open player is reused.
            if (GlobalContext.VideoPlayer == null)
            {
                // ShowDialog may leave the player null; the next check then skips playback.
                GlobalContext.VideoPlayer = VideoPlayerViewModel.ShowDialog(Folder, eventMessage);
            }
            if (GlobalContext.VideoPlayer != null)
            {
                // Cameras supply their own pre- and post-event seconds; any other source is
                // wrapped in ViewItemViewModel to read its defaults.
                int preEventDefault = source is Lanmerel.Keep.WebApi.Model.CameraInfo cam ? cam.PreEventDeafult : new ViewItemViewModel((Lanmerel.Keep.WebApi.Model.GenericInfo)source).PreEventDefault;
            int postEventDefault = source is Lanmerel.Keep.WebApi.Model.CameraInfo camera ? camera.PostEventDefault : new ViewItemViewModel((Lanmerel.Keep.WebApi.Model.GenericInfo)source).PostEventDefault;
            GlobalContext.VideoPlayer.IsPlayback = true;
            // Start is the event time cut to the whole second minus the pre-event seconds. For
            // example, 10:15:42.368 with 10 pre-event seconds gives 10:15:32.000.
            GlobalContext.VideoPlayer.Start = eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddSeconds(-preEventDefault);
            GlobalContext.VideoPlayer.End = eventMessage.OccurredOnLocal.AddMilliseconds(-eventMessage.OccurredOnLocal.Millisecond).AddMilliseconds(999).AddSeconds(postEventDefault);
            // End runs to the last millisecond of the event's second plus the post-event seconds.
            // With 20 post-event seconds the same event gives 10:16:02.999, and Total truncates
            // 30.999 seconds to 30.
            GlobalContext.VideoPlayer.Total =(int)(GlobalContext.VideoPlayer.End.Value-GlobalContext.VideoPlayer.Start.Value).TotalSeconds;
                GlobalContext.VideoPlayer.EventMessage = eventMessage;
                // The camera is set only after the window and event are assigned, and playback
                // starts after that.
                await GlobalContext.VideoPlayer.SetCamera(source);
                GlobalContext.VideoPlayer?.Playback(true);
            }
        }
        }
        catch (Exception exception)
        {
            GlobalContext.DisplayError(nameof(VisualVerificationViewModel), nameof(VideoPlayer), exception);
        }
    }
    /// <summary>
    /// Requires a non-null Person. The document request is keyed by the person's key, and the
    /// factory builds the person view on demand.
    /// </summary>
    public void ViewPerson()
    {
        Messenger.Default.Send(new ShowDocumentRequest()
        {
            Key = Person!.Key,
            ViewModelFactory = async () => await PersonViewModel.Create(Folder, Person, false)
        });
    }
    /// <summary>
    /// Requires an EventMessage. The request key depends only on the folder, and the factory opens
    /// details for this single event.
    /// </summary>
    public void ViewEvent()
    {
        Messenger.Default.Send(new ShowDocumentRequest()
        {
            Key = $"EventDetailsViewModel{Folder.Key}",
            ViewModelFactory = async () => await EventDetailsViewModel.Create(Folder, new EventMessageViewModel[] { EventMessage! }, null)
        });
    }
    /// <summary>
    /// Sends an accepting host response. It expects the current event to carry exactly one
    /// EncodedCardNumber data item and exactly one Controller and one Reader link; otherwise Single
    /// throws.
    /// </summary>
    public async Task Grant()
    {
        // The command event is stamped with the current UTC time and linked to the same controller
        // and reader as the event being answered.
        await GlobalContext.Client.PublishEventAsync(folder: Folder, apiKey: "DorveviaCommands", eventTypeMoniker: new Lanmerel.Keep.WebApi.Model.MonikerItem(){Namespace= "DorveviaServiceCommands",Nickname="dorvevia:command-sendHostResponse"}, occuredOn: DateTime.UtcNow, data: new 
            {
                encodedCardNumber=EventMessage!.EventData.Single(x=>x.Key=="EncodedCardNumber").Value,
                operatorResponse=true
            },linkedObjects:[
            EventMessage!.ObjectLinks.Single(x=>x.Relation=="Controller"),
            EventMessage!.ObjectLinks.Single(x=>x.Relation=="Reader")
            ]);
    }
    /// <summary>
    /// Same as Grant but sends operatorResponse as false. It has the same requirements on the
    /// event's data and links.
    /// </summary>
    public async Task Deny()
    {
        await GlobalContext.Client.PublishEventAsync(folder: Folder, apiKey: "DorveviaCommands", eventTypeMoniker: new Lanmerel.Keep.WebApi.Model.MonikerItem(){Namespace= "DorveviaServiceCommands",Nickname="dorvevia:command-sendHostResponse"}, occuredOn: DateTime.UtcNow, data: new 
            {
                encodedCardNumber=EventMessage!.EventData.Single(x=>x.Key=="EncodedCardNumber").Value,
                operatorResponse=false
            },linkedObjects:[
            EventMessage!.ObjectLinks.Single(x=>x.Relation=="Controller"),
            EventMessage!.ObjectLinks.Single(x=>x.Relation=="Reader")
            ]);
    }
    /// <summary>
    /// Publishes a pulse command for the current event's controller. It needs exactly one
    /// Controller link and exactly one Reader link on the event.
    /// </summary>
    public async Task Pulse()
    {
        await GlobalContext.Client.PublishEventAsync(folder: Folder, apiKey: "DorveviaCommands", eventTypeMoniker: new Lanmerel.Keep.WebApi.Model.MonikerItem(){Namespace= "DorveviaServiceCommands",Nickname="dorvevia:command-pulse"}, occuredOn: DateTime.UtcNow, data: new 
            {
                controllerKey=EventMessage!.ObjectLinks.Single(x=>x.Relation=="Controller").LinkedObjectKey,
            },linkedObjects:[
            EventMessage!.ObjectLinks.Single(x=>x.Relation=="Controller"),
            EventMessage!.ObjectLinks.Single(x=>x.Relation=="Reader")
            ]);
    }
    /// <summary>
    /// Unregisters first, so no event arriving during teardown is applied to a closing panel.
    /// </summary>
    public override void Close()
    {
        UnSubscribe();
        base.Close();
    }
    /// <summary>
    /// Reacts only to refreshes for this panel's folder. It reloads whichever lookups the changed
    /// type affects and pushes the result into the event currently shown.
    /// </summary>
    async void OnRefreshRequired(RefreshRequired x)
    {
        if (x.FolderKey == Folder.Key)
        {
            // Changed alarm priority defaults are reloaded and handed to the current event, if
            // there is one.
            if (x.ForType == typeof(Lanmerel.Keep.WebApi.Model.GenericInfo) && x.GenericTypeName == "AlarmPriorityDefault")
            {
                await LoadAlarmPriorityDefaults();
                if (EventMessage != null)
                {
                    EventMessage.AlarmPriorityDefaults = AlarmPriorityDefaults;
                }
            }
            // Changes to cameras, views or either reader type can alter the hardware links. They
            // trigger a reload of those links and a rebuild of the current event's buttons.
            if (x.ForType == typeof(Lanmerel.Keep.WebApi.Model.CameraInfo)||
               (x.ForType == typeof(Lanmerel.Keep.WebApi.Model.GenericInfo) && x.GenericTypeName == "View")||
               (x.ForType == typeof(Lanmerel.Keep.WebApi.Model.DorveviaReaderInfo) || x.ForType == typeof(Lanmerel.Keep.WebApi.Model.EngageReaderInfo)))
            {
                await LoadCameraObjectLinksOnHardware();
                if (EventMessage != null)
                {
                    InitializeCameraButton(EventMessage);
                }
            }
        }
    }
}
