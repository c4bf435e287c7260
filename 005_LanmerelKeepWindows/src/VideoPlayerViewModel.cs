/*
 * Drives a video player window that shows either one camera or a multi-camera view, in live or
 * recorded playback mode, by sending commands to each assigned camera's video player plugin.
 * ShowDialog creates the view model through the DevExpress POCO factory, so its virtual properties
 * raise change notifications and call their matching On…Changed methods. SetCamera picks the
 * source, rebuilds AssignedCameras and configures every plugin. A 500 ms timer then polls the
 * first plugin's playback position into Position and stops playback at the end of the window.
 * Access events from the messenger appear as EventMessage, but only in live mode and only for
 * readers that reference the current source.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    public class VideoPlayerViewModel : PanelViewModel
    {
        public virtual EventMessageViewModel EventMessage { get; set; }

        /// <summary>
        /// Called by the POCO proxy when EventMessage changes, because HasEventMessage is computed
        /// and has no notification of its own.
        /// </summary>
        public void OnEventMessageChanged()
        {
            RaisePropertyChanged(() => HasEventMessage);
        }

        public virtual bool HasEventMessage
        {
            get
            {
                return EventMessage != null;
            }
        }

        public VideoPlayerView VideoPlayerView { get; set; }

        public virtual BaseInfo Source { get; set; }

        /// <summary>
        /// IsView depends on Source, so its notification is raised here whenever Source changes.
        /// </summary>
        public void OnSourceChanged()
        {
            RaisePropertyChanged(() => IsView);
        }

        /// <summary>
        /// True when the source is a view (GenericInfo); false for a single camera or no source.
        /// </summary>
        public bool IsView
        {
            get
            {
                return Source is GenericInfo;
            }
        }

        public virtual TemplateType Template { get; set; }

        /// <summary>
        /// Start and End bound the playback window. Playback trims Start to a whole second and
        /// gives End 999 ms, so a window chosen as 10:00 to 10:05 becomes 10:00:00.000 to
        /// 10:05:00.999.
        /// </summary>
        public DateTime? Start { get; set; }

        public DateTime? End { get; set; }

        /// <summary>
        /// Last absolute time reported by the first assigned plugin with a video player, read on
        /// each timer tick.
        /// </summary>
        private DateTime PlaybackPosition { get; set; }

        /// <summary>
        /// Seconds elapsed since Start in playback mode; the slider binds to it.
        /// </summary>
        public virtual int Position { get; set; }

        /// <summary>
        /// Reads Start.Value, so Start must be set before Position changes. For example, Position
        /// 75, Total 3600 and Start 14:00:00 give ElapsedTime "0:01:15 / 1:00:00" and CurrentTime
        /// "2:01:15 PM", with the AM/PM designator taken from the current culture.
        /// </summary>
        public void OnPositionChanged()
        {
            ElapsedTime = TimeSpan.FromSeconds(Position).ToString("h\\:mm\\:ss") + " / " + TimeSpan.FromSeconds(Total).ToString("h\\:mm\\:ss");
            CurrentTime = Start.Value.AddSeconds(Position).ToString("h:mm:ss tt");
        }

        public virtual string ElapsedTime { get; set; }

        public virtual string CurrentTime { get; set; }

        public virtual bool IsPlaying { get; set; }

        /// <summary>
        /// Any explicit play or pause clears the finished flag, so the tick handler must set
        /// IsPlaybackFinished after calling Pause.
        /// </summary>
        public void OnIsPlayingChanged()
        {
            IsPlaybackFinished = false;
        }

        public virtual bool IsPlaybackFinished { get; set; }

        public virtual bool IsPlaybackSelected { get; set; }

        /// <summary>
        /// Implemented by hand rather than as an auto property, so the setter can also refresh
        /// IsPTZ. OnIsPlaybackChanged runs on every assignment, even when the value does not
        /// change, so each set resets Position to 0.
        /// </summary>
        public virtual bool IsPlayback
        {
            get
            {
                return GetProperty(() => IsPlayback);
            }
            set
            {
                SetProperty(() => IsPlayback, value);
                
                OnIsPlaybackChanged();

                RaisePropertyChanged(() => IsPTZ);
            }
        }

        /// <summary>
        /// Keeps the toggle state in step with the mode. Leaving playback sets Total to 1, and
        /// entering playback keeps the Total that Playback computed before it set IsPlayback.
        /// </summary>
        public void OnIsPlaybackChanged()
        {
            IsPlaybackSelected = IsPlayback;
            if (!IsPlayback) Total = 1;
            Position = 0;
        }

        /// <summary>
        /// Length of the playback window in whole seconds; it is 1 outside playback.
        /// </summary>
        public virtual int Total { get; set; }

        /// <summary>
        /// Returns null here. Because OnEventMessageReceived calls it with ?., incoming events are
        /// dropped when no dispatcher service replaces this value.
        /// </summary>
        protected virtual IDispatcherService DispatcherService
        {
            get { return null; }
        }

        /// <summary>
        /// Readers that reference the current Source, filled by LoadReaders after each SetCamera;
        /// OnEventMessageReceived matches event links against their keys.
        /// </summary>
        public IEnumerable<DorveviaReaderInfo> Readers { get; set; }

        public virtual ObservableCollection<CameraItemViewModel> Cameras { get; set; }

        /// <summary>
        /// May contain null entries for view slots whose camera is missing, which is why every loop
        /// filters with x?.VideoPlayerPlugin.
        /// </summary>
        public virtual ObservableCollection<CameraItemViewModel> AssignedCameras { get; set; }

        public virtual CameraItemViewModel SelectedCamera { get; set; }

        public void OnSelectedCameraChanged()
        {
            RaisePropertyChanged(() => HasSelectedCamera);
            RaisePropertyChanged(() => IsPTZ);
        }

        public bool HasSelectedCamera
        {
            get
            {
                return SelectedCamera != null;
            }
        }

        /// <summary>
        /// Depends on both SelectedCamera and IsPlayback, so both of those raise its notification.
        /// It is false when no camera is selected, because there is nothing to control.
        /// </summary>
        public bool IsPTZ
        {
            get
            {
                return HasSelectedCamera && (SelectedCamera.IsPTZ || IsPlayback);
            }
        }

        /// <summary>
        /// Polls the plugin position twice a second. Its Tick handler is attached in Initialize,
        /// and Play, Pause, Playback and Live start or stop it.
        /// </summary>
        public DispatcherTimer PlaybackTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        public virtual string Speed { get; set; } = $"{Properties.Resources.Speed}: 1x";

        public virtual ObservableCollection<AlarmPriorityDefaultItemViewModel> AlarmPriorityDefaults { get; set; } = new ObservableCollection<AlarmPriorityDefaultItemViewModel>();

        /// <summary>
        /// Reloads alarm priority defaults when a RefreshRequired message names this folder and the
        /// AlarmPriorityDefault generic type. Failures are reported instead of thrown, because the
        /// async handler has no caller to receive them.
        /// </summary>
        public VideoPlayerViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "AlarmPriorityDefault")
                {
                    try
                    {
                        await LoadAlarmPriorityDefaults();
                    }
                    catch (Exception ex)
                    {
                        GlobalContext.HandleException(ex, nameof(VideoPlayerViewModel), nameof(LoadAlarmPriorityDefaults));
                    }
                }
            });
        }

        /// <summary>
        /// Creates the view model through ViewModelSource so that change notifications work, binds
        /// it to a new window owned by the main view, and returns while the window stays open,
        /// because Window.Show does not block.
        /// </summary>
        public static VideoPlayerViewModel ShowDialog(FolderInfo folder, EventMessageViewModel eventMessage = null)
        {
            var viewModel = ViewModelSource.Create(() => new VideoPlayerViewModel());
            viewModel.Folder = folder;
            viewModel.EventMessage = eventMessage;
            viewModel.VideoPlayerView = new VideoPlayerView { Owner = GlobalContext.MainView };
            viewModel.VideoPlayerView.DataContext = viewModel;
            viewModel.VideoPlayerView.Show();
            return viewModel;
        }

        /// <summary>
        /// Loads the defaults before subscribing, so that events received afterwards can be given
        /// AlarmPriorityDefaults.
        /// </summary>
        protected override async Task Initialize()
        {
            await LoadAlarmPriorityDefaults();
            Subscribe();
            PlaybackTimer.Tick += PlaybackTimerTick;
        }

        /// <summary>
        /// Like the other loaders, it rethrows while the view model is not yet initialized so that
        /// initialization fails; after that, errors are only reported.
        /// </summary>
        private async Task LoadReaders()
        {
            try
            {
                Readers = await GlobalContext.Client.GetReferencingObjectsAsync<DorveviaReaderInfo>(Source);
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, nameof(VideoPlayerViewModel), nameof(LoadReaders));
            }
        }

        private async Task LoadAlarmPriorityDefaults()
        {
            try
            {
                AlarmPriorityDefaults = await GlobalContext.GetAlarmPriorityDefaults(Folder);
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, nameof(VideoPlayerViewModel), nameof(LoadAlarmPriorityDefaults));
            }
        }

        public async Task LoadCameras()
        {
            try
            {
                var cameraInfos = await GlobalContext.Client.GetCamerasAsync(Folder);
                Cameras = new ObservableCollection<CameraItemViewModel>(cameraInfos.Select(x => new CameraItemViewModel(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, nameof(VideoPlayerViewModel), nameof(LoadCameras));
            }
        }

        /// <summary>
        /// Uses the first assigned camera that has a plugin as the clock for all cameras. Example:
        /// Start 10:00:00 and End 10:05:00.999 give a stop threshold of 10:05:00, so a reported
        /// position of 10:05:00 pauses, rewinds every plugin to Start and marks playback finished.
        /// The Position &gt; 0 guard keeps the first ticks, before the plugin moves, from counting
        /// as finished.
        /// </summary>
        private void PlaybackTimerTick(object sender, EventArgs e)
        {
            if (AssignedCameras.Any(x => x?.VideoPlayerPlugin != null))
            {
                try
                {
                    PlaybackPosition = AssignedCameras.First(x => x?.VideoPlayerPlugin != null).VideoPlayerPlugin.PlaybackPosition();
                    // Lifted comparisons with a null Start or End are false, so Position stays
                    // unchanged when no window is set.
                    if (PlaybackPosition >= Start) Position = (int)PlaybackPosition.Subtract((DateTime)Start).TotalSeconds;
                    if (Position > 0 && (PlaybackPosition < Start || PlaybackPosition >= End?.AddMilliseconds(-End.Value.Millisecond)))
                    {
                        Pause();
                        foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
                        {
                            camera.VideoPlayerPlugin.Seek(Start.Value);
                        }
                        IsPlaybackFinished = true;
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(VideoPlayerViewModel), nameof(PlaybackTimerTick));
                }
            }
        }

        /// <summary>
        /// With a null source, the user picks from the cameras and views they may read, with the
        /// current Source key passed to the search dialog. A cancelled dialog leaves everything
        /// unchanged. Single throws if the chosen key is not in the list.
        /// </summary>
        public async Task SetCamera(BaseInfo source = null)
        {
            try
            {
                bool useDefault = false;
                if (source == null)
                {
                    useDefault = true;

                    IEnumerable<CameraInfo> cameras;
                    if (GlobalContext.HasReadPermission("Camera"))
                    {
                        cameras = await GlobalContext.Client.GetCamerasAsync(Folder);
                    }
                    else
                    {
                        cameras = new CameraInfo[] { };
                    }

                    IEnumerable<GenericInfo> views;
                    if (GlobalContext.HasReadPermission("Generic"))
                    {
                        views = await GlobalContext.Client.GetGenericsAsync(Folder, "View");
                    }
                    else
                    {
                        views = new GenericInfo[] { };
                    }

                    var allowed = cameras.OfType<BaseInfo>().Concat(views);

                    var searchViewModel = SearchViewModel.ShowDialog(typeof(CameraInfo), Properties.Resources.Camera_View, allowed.Select(x => new BaseViewModel<BaseInfo>(x)), Source?.Key, VideoPlayerView);
                    if (searchViewModel.ButtonResult == PromptButtons.Ok)
                    {
                        source = allowed.Single(x => x.Key == searchViewModel.ItemKey);
                    }
                }
                if (source != null)
                {
                    Source = source;
                    
                    // The old plugins are disconnected before AssignedCameras is replaced, because
                    // afterwards they can no longer be reached.
                    if (AssignedCameras != null)
                    {
                        foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
                        {
                            camera.VideoPlayerPlugin.Disconnect();
                        }
                    }

                    Position = 0;
                    if (source is CameraInfo)
                    {
                        Template = TemplateType._1;
                        SelectedCamera = new CameraItemViewModel((CameraInfo)source);
                        AssignedCameras = new ObservableCollection<CameraItemViewModel> { SelectedCamera };
                    }
                    else if (source is GenericInfo)
                    {
                        // Cameras must be reloaded first, because the view's slots are resolved
                        // against this list.
                        await LoadCameras();

                        var view = new ViewItemViewModel((GenericInfo)source);
                        // Clears each slot whose key has no object link with a relation containing
                        // "Camera". This keeps the slot position in the template while leaving
                        // that slot empty.
                        for (int i = 0; i < view.AssignedCameraKeys.Count(); i++)
                        {
                            if (!view.Item.ObjectLinks.Any(y => y.Relation.Contains("Camera") && y.LinkedObjectKey == view.AssignedCameraKeys[i]))
                            {
                                view.AssignedCameraKeys[i] = null;
                            }
                        }

                        Template = view.Template;
                        SelectedCamera = null;
                        // SingleOrDefault yields null for keys with no loaded camera, and null
                        // slots keep their place in the layout. It throws if two loaded cameras
                        // share a key.
                        AssignedCameras = new ObservableCollection<CameraItemViewModel>(view.AssignedCameraKeys.Select(x => Cameras.SingleOrDefault(y => y.Key == x)));
                    }

                    await LoadReaders();

                    // The credential-save handler stays attached only while SetCameraAsync runs,
                    // so credentials saved during connection are stored and the handler does not
                    // pile up across calls.
                    foreach (var id in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null).Where(x => x.VideoPlayerPlugin != null))
                    {
                        id.VideoPlayerPlugin.SetUserCredentials(await GlobalContext.GetPluginMetadata(id.PluginId));
                        id.VideoPlayerPlugin.SaveUserCredentials += GlobalContext.OnSaveUserCredentials;
                        await id.VideoPlayerPlugin.SetCameraAsync(id.Camera);
                        id.VideoPlayerPlugin.SaveUserCredentials -= GlobalContext.OnSaveUserCredentials;
                    }

                    // Only a source picked through the dialog resumes the current mode.
                    // Playback(true) reuses the existing Start and End without asking. A caller
                    // that passes a source must start live or playback itself.
                    if (useDefault)
                    {
                        if (IsPlayback)
                        {
                            Playback(true);
                        }
                        else
                        {
                            Live();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized) throw ex;
                GlobalContext.HandleException(ex, nameof(VideoPlayerViewModel), nameof(SetCamera));
            }
        }

        public void Play()
        {
            PlaybackTimer.Start();
            foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
            {
                camera.VideoPlayerPlugin.Play();
            }
            IsPlaying = true;
        }

        public void Pause()
        {
            PlaybackTimer.Stop();
            foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
            {
                camera.VideoPlayerPlugin.Pause();
            }
            IsPlaying = false;
        }

        /// <summary>
        /// Sends the command to every plugin, but Speed shows the value returned by the last one.
        /// </summary>
        public void Rewind()
        {
            foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
            {
                Speed = $"{Properties.Resources.Speed}: {camera.VideoPlayerPlugin.Rewind()}x";
            }
        }

        public void Forward()
        {
            foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
            {
                Speed = $"{Properties.Resources.Speed}: {camera.VideoPlayerPlugin.Forward()}x";
            }
        }

        /// <summary>
        /// While dragging the slider, seeks only when paused, so that a running playback is not
        /// interrupted for each intermediate Position.
        /// </summary>
        public void Seeking()
        {
            if (!IsPlaying)
            {
                foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
                {
                    camera.VideoPlayerPlugin.Seek(Start.Value.AddSeconds(Position));
                }
            }
        }

        /// <summary>
        /// Seeks every plugin to Start plus Position seconds when the drag ends, whether playing or
        /// not.
        /// </summary>
        public void EndSeek()
        {
            foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
            {
                camera.VideoPlayerPlugin.Seek(Start.Value.AddSeconds(Position));
            }
        }

        /// <summary>
        /// Requires SelectedCamera to be non-null; in a view it is null until a camera is selected.
        /// Nothing is written if the plugin returns no image data.
        /// </summary>
        public void TakeSnapshot()
        {
            if (SelectedCamera.VideoPlayerPlugin != null)
            {
                    var saveFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".png",
                    Filter = "PNG|*.png",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                if (saveFileDialog.ShowDialog() == true)
                {
                    byte[] data = SelectedCamera.VideoPlayerPlugin.TakeSnapshot();
                    if (data != null)
                    {
                        System.IO.File.WriteAllBytes(saveFileDialog.FileName, data);
                    }
                }
            }
        }

        /// <summary>
        /// The plugin writes the clip file itself to the chosen path.
        /// </summary>
        public void ExportClip()
        {
            if (SelectedCamera.VideoPlayerPlugin != null)
            {
                var saveFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".mkv",
                    Filter = $"{Properties.Resources.Video_Clip}|*.mkv",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                if (saveFileDialog.ShowDialog() == true)
                {
                    SelectedCamera.VideoPlayerPlugin.ExportClip(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread so that the UI does not wait for the camera. The ZoomType.None
        /// command is sent only after a 100 ms delay. Also requires a non-null SelectedCamera.
        /// </summary>
        public void Zoom(ZoomType zoom)
        {
            if (SelectedCamera.VideoPlayerPlugin != null)
            {
                Task.Run(() =>
                {
                    if (zoom == ZoomType.None) System.Threading.Thread.Sleep(100);
                    SelectedCamera.VideoPlayerPlugin.Zoom(zoom);
                });
            }
        }

        /// <summary>
        /// Same pattern as Zoom: worker thread, and a 100 ms delay before PanTiltType.None.
        /// </summary>
        public void PanTilt(PanTiltType panTilt)
        {
            if (SelectedCamera.VideoPlayerPlugin != null)
            {
                Task.Run(() =>
                {
                    if (panTilt == PanTiltType.None) System.Threading.Thread.Sleep(100);
                    SelectedCamera.VideoPlayerPlugin.PanTilt(panTilt);
                });
            }
        }

        /// <summary>
        /// With useDefault false, asks for a window, defaulting to the last hour ending at the
        /// current minute. Cancelling restores the toggle to the actual mode and leaves playback
        /// unchanged. Example: 10:00:00.400 to 10:05:00.700 becomes 10:00:00.000 to 10:05:00.999,
        /// so Total is (int)300.999 = 300.
        /// </summary>
        public void Playback(bool useDefault)
        {
            if (!useDefault)
            {
                var playbackSettings = PlaybackSettingsViewModel.ShowDialog(Start ?? DateTime.Now.AddSeconds(-DateTime.Now.Second).AddHours(-1), End ?? DateTime.Now.AddSeconds(-DateTime.Now.Second));
                if (playbackSettings.ButtonResult == PromptButtons.Ok)
                {
                    Start = playbackSettings.Start.AddMilliseconds(-playbackSettings.Start.Millisecond);
                    End = playbackSettings.End.AddMilliseconds(-playbackSettings.End.Millisecond).AddMilliseconds(999);
                    // Total is computed before IsPlayback is set to true, and OnIsPlaybackChanged
                    // keeps Total in playback mode, so this value survives.
                    Total = (int)((DateTime)End).Subtract((DateTime)Start).TotalSeconds;
                    // A previously shown live event no longer applies to recorded video.
                    EventMessage = null;
                }
                else
                {
                    IsPlaybackSelected = IsPlayback;
                    return;
                }
            }
            // With useDefault true and no window ever chosen, nothing happens and the current mode
            // stays.
            if (Start != null && End != null)
            {
                try
                {
                    IsPlayback = true;
                    PlaybackTimer.Start();
                    foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
                    {
                        camera.VideoPlayerPlugin.Playback(Start.Value, End.Value);
                    }
                    IsPlaying = true;
                    Speed = $"{ Properties.Resources.Speed}: 1x";
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(VideoPlayerViewModel), nameof(Playback));
                }
            }
        }

        /// <summary>
        /// Setting IsPlayback to false also resets Total to 1 and Position to 0. Stopping the timer
        /// keeps the tick handler from reading positions during live viewing.
        /// </summary>
        public void Live()
        {
            IsPlayback = false;
            PlaybackTimer.Stop();
            foreach (var camera in AssignedCameras.Where(x => x?.VideoPlayerPlugin != null))
            {
                camera.VideoPlayerPlugin.Live();
            }
            IsPlaying = true;
            EventMessage = null;
        }

        /// <summary>
        /// The document key contains the folder key, so each folder has its own event details
        /// document. The snapshot is taken when the factory runs and is null without a selected
        /// camera or plugin.
        /// </summary>
        public void Acknowledge()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(EventDetailsViewModel)}{Folder.Key}",
                ViewModelFactory = async () =>
                {
                    return await EventDetailsViewModel.Create(Folder, new EventMessageViewModel[] { EventMessage }, SelectedCamera?.VideoPlayerPlugin?.TakeSnapshot());
                }
            });
        }

        #region Subscription

        private void Subscribe()
        {
            Messenger.Default.Register<EventMessageReceived>(this, OnEventMessageReceived);
        }

        /// <summary>
        /// Removes only the EventMessageReceived registration; the RefreshRequired handler
        /// registered in the constructor stays registered.
        /// </summary>
        public void UnSubscribe()
        {
            Messenger.Default.Unregister<EventMessageReceived>(this);
        }

        /// <summary>
        /// The handler is marshalled to the dispatcher because it updates bound properties. Any
        /// exception inside is discarded.
        /// </summary>
        private void OnEventMessageReceived(EventMessageReceived message)
        {
            DispatcherService?.BeginInvoke(() =>
            {
                try
                {
                    // Events are shown only in live mode, only from the Dorvevia service app, and
                    // only when they link to one of the readers that reference the current source.
                    if (!IsPlayback && Readers != null && message.Data.ObjectLinks.Any(x => Readers.Select(y => y.Key).Contains(x.LinkedObjectKey)) && message.Data.AppKey == GlobalContext.DorveviaServiceApp.Key)
                    {
                        // Only access granted, access denied and waiting-for-host-confirmation
                        // events are shown. Each one replaces the current EventMessage and carries
                        // the current alarm priority defaults.
                        if (message.Data.EventTypeKey == GlobalContext.AccessGrantedEventType.Key || message.Data.EventTypeKey == GlobalContext.AccessDeniedEventType.Key || message.Data.EventTypeKey == GlobalContext.WaitingForHostConfirmationEventType.Key)
                        {
                            var eventMessage = EventMessageViewModel.Create(message.Data);
                            eventMessage.AlarmPriorityDefaults = AlarmPriorityDefaults;
                            EventMessage = eventMessage;
                        }
                    }
                }
                catch { }
            });
        }

        #endregion
    }
}
