/*
 * Connects the host's video player to cloud-registered recorders through a native streaming
 * library whose context runs on one background thread shared by all plugin instances. Camera
 * import logs in over HTTP with basic authentication, lets the user pick a company and device,
 * registers a cloud recorder and returns its cameras with server, company and device packed into
 * JSON metadata. SetCameraAsync reads that metadata back to find stored credentials and a
 * recorder, ShowVideoPlayer builds the render surface, and Live or Playback start a stream on a
 * worker task that first probes the frame size and then restarts the stream for display.
 * Disconnect and Dispose release the player and stop the shared thread once its usage count falls
 * to zero.
 */
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Camera = Lanmerel.Keep.Windows.Contracts.VideoPlayer.Camera;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using OscarWpfSample.Model;
using OscarWpfSample.Wrapper;
using static OscarWpfSample.Wrapper.ApiDefs;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows.Plugins.OpenEye
{
    /// <summary>
    /// Exported through MEF as an IVideoPlayerPlugin, so the host finds it by composition rather
    /// than by direct construction.
    /// </summary>
    [Export(typeof(IVideoPlayerPlugin))]
    public class OpenEyePlugin : IVideoPlayerPlugin, IDisposable
    {
        /// <summary>
        /// The thread, counter, context and recorder manager are static, so every plugin instance
        /// shares one running context and one set of registered recorders.
        /// </summary>
        private static Thread OscarThread;
        /// <summary>
        /// Usage count of the shared context: InitializeOscarContext adds one per call, while
        /// ImportCamerasAsync and Disconnect each take one away. Dispose stops the thread only when
        /// the count is zero.
        /// </summary>
        private static int OscarCount = 0;
        private static OscarContext OscarContext = new OscarContext();
        private static DvrManager DvrManager;
        private OscarPlayer OscarPlayer;
        private Dvr Dvr;
        private const string StunServer = "stun.u5fgb.com";
        private UserCredentials.RootObject UserCredentialsList;
        private string CompanyId;
        private string DeviceId;
        private Border VideoPlayerContainer;
        private Window VideoPlayerWindow;
        private ControlHost ControlHost;
        private RenderPane RenderPane;
        private RenderSurface RenderSurface;
        private VideoStream VideoStream;
        private Camera Camera;
        private OscarFrameInfo Frame;
        private DateTime Start;
        private DateTime End;
        /// <summary>
        /// Stays false until the second, displayed stream has started recorded playback, so
        /// PlaybackPosition returns Start during the size probe instead of asking the player.
        /// </summary>
        private bool IsPlaybackStarted = false;
        /// <summary>
        /// Cancelled by Disconnect to end a polling loop in StartStream; each StartStream call
        /// captures the token current at that moment.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Signed playback speed that Rewind and Forward step through, kept between -16 and 16 and
        /// never zero.
        /// </summary>
        private double PlaybackRate = 1;
        /// <summary>
        /// Kept in a field so Disconnect can unsubscribe the same delegate from
        /// CompositionTarget.Rendering.
        /// </summary>
        private EventHandler RenderingHandler;

        public string PluginName => "OpenEye";

        public PluginType PluginType => PluginType.PTZ;

        public event EventHandler<SaveUserCredentialsEventArgs> SaveUserCredentials;
        public event EventHandler<VideoPlayerMouseUpEventArgs> VideoPlayerMouseUp;

        /// <summary>
        /// Returns null when the login dialog is cancelled, the login fails or the library reports
        /// an error; the last case also shows a message.
        /// </summary>
        public async Task<Camera[]> ImportCamerasAsync()
        {
            try
            {
                var login = new Login();
                if (login.ShowDialog() == true && await Login(login.ServerAddress, login.Username, login.Password))
                {
                    // The context is started only for the time needed to register the recorder;
                    // the finally block gives the reference back whether or not registration
                    // succeeds.
                    InitializeOscarContext();
                    try
                    {
                        Dvr = DvrManager.GetDvr(await DvrManager.AddCloudDvr(login.ServerAddress, StunServer, CompanyId, login.Username, login.Password, DeviceId));
                    }
                    finally
                    {
                        // Dispose does not decrement here because Disconnect only does so when a
                        // player exists, so this decrement balances the increment made by
                        // InitializeOscarContext just above.
                        OscarCount--;
                        Dispose();
                    }
                    // The metadata JSON holds server, company and device so SetCameraAsync can
                    // later match the camera to stored credentials without asking the user again.
                    return Dvr.Cameras.Select(x => new Camera() { CommonName = x.Name, Id = x.Id, IsPTZ = true, Metadata = JsonConvert.SerializeObject(new Metadata() { Server = login.ServerAddress, CompanyId = CompanyId, DeviceId = DeviceId }) }).ToArray();
                }
            }
            catch (ApiException ex)
            {
                if (ex.ErrorCode == OscarResultCodes.ORESULT_CLOUD_CONNECT_FAILED)
                {
                    MessageBox.Show(Properties.Resources.Unable_to_connect_to_device);
                }
                else
                {
                    MessageBox.Show(ex.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Needs SetUserCredentials to have run first, because the credential list is read and
        /// extended here. Returns true only when a company and device were chosen; any HTTP failure
        /// shows a message and returns false.
        /// </summary>
        private async Task<bool> Login(string serverAddress, string username, string password)
        {
            try
            {
                var companies = await serverAddress.AppendPathSegment("api").AppendPathSegment("companies").WithBasicAuth(username, password).GetJsonAsync<Companies>();
                var devices = new Dictionary<string, Devices>();
                foreach (var company in companies.Content)
                {
                    // The devices endpoint is queried once per company, with the company id joined
                    // to the user name by two dots in the basic-auth user.
                    devices.Add(company.Id, await serverAddress.AppendPathSegment("api").AppendPathSegment("devices").WithBasicAuth(username + ".." + company.Id, password).GetJsonAsync<Devices>());
                }

                // With exactly one company the dictionary has one entry, so a single device in it
                // is picked silently; every other case, including no companies, opens the
                // selection dialog.
                if (companies.Content.Count() == 1)
                {
                    if (devices.Any(x => x.Value.Content.Count() == 1))
                    {
                        CompanyId = companies.Content.Single().Id;
                        DeviceId = devices.Values.Single().Content.Single().Id;
                    }
                    else
                    {
                        var selectDevice = new SelectDevice(companies, devices);
                        if (selectDevice.ShowDialog() == true)
                        {
                            CompanyId = selectDevice.CompanyId;
                            DeviceId = selectDevice.DeviceId;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    var selectDevice = new SelectDevice(companies, devices);
                    if (selectDevice.ShowDialog() == true)
                    {
                        CompanyId = selectDevice.CompanyId;
                        DeviceId = selectDevice.DeviceId;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Credentials are keyed by server, company and device, so a second login to the
                // same device keeps the first stored entry and raises no save event.
                if (!UserCredentialsList.UserCredentials.Any(x => x.Server == serverAddress && x.CompanyId == CompanyId && x.DeviceId == DeviceId))
                {
                    UserCredentialsList.UserCredentials.Add(new UserCredentials() { Server = serverAddress, CompanyId = CompanyId, DeviceId = DeviceId, Username = username, Password = password });
                    SaveUserCredentials?.Invoke(this, new SaveUserCredentialsEventArgs() { UserCredentials = UserCredentialsList });
                }
            }
            catch (Flurl.Http.FlurlHttpException ex)
            {
                // 401 and 403 get their own messages; any other HTTP failure shows the exception
                // text.
                if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                {
                    DXMessageBox.Show(Properties.Resources.The_username_or_password_is_incorrect, Properties.Resources.Error);
                }
                else if (ex.Call.HttpStatus == HttpStatusCode.Forbidden)
                {
                    DXMessageBox.Show(Properties.Resources.You_do_not_have_permisson_to_access_this_resource, Properties.Resources.Error, MessageBoxButton.OK);
                }
                else
                {
                    DXMessageBox.Show(ex.Message, Properties.Resources.Unexpected_exception, MessageBoxButton.OK);
                }

                return false;
            }
            return true;
        }

        public void SetUserCredentials(string userCredentials)
        {
            // A null string starts an empty list, so later lookups and additions work before any
            // credentials have been saved.
            UserCredentialsList = userCredentials != null ? JsonConvert.DeserializeObject<UserCredentials.RootObject>(userCredentials) : new UserCredentials.RootObject();
        }

        private void InitializeOscarContext()
        {
            // The context is initialised and its thread started only when no live thread exists;
            // every call still increments the usage count.
            if (OscarThread?.IsAlive != true)
            {
                OscarContext.Init();
                DvrManager = new DvrManager(OscarContext);
                OscarThread = new Thread(OscarContext.Run) { Name = "Oscar Thread" };
                OscarThread.Start();
            }
            OscarCount++;
        }

        /// <summary>
        /// Must run before SetCameraAsync, Live or Playback, since it starts the shared context,
        /// creates the player and builds the render surface and pane that the streams attach to.
        /// </summary>
        public void ShowVideoPlayer(object videoPlayerContainer)
        {
            InitializeOscarContext();

            OscarPlayer = OscarContext.CreatePlayer();

            // The container must be a Border, otherwise the cast throws; its child is replaced
            // with a new ControlHost that the render surface draws into.
            VideoPlayerContainer = (Border)videoPlayerContainer;
            VideoPlayerContainer.UpdateLayout();
            // Mouse clicks on the container are forwarded to the host together with the camera
            // that is selected at click time.
            VideoPlayerContainer.MouseUp += (sender, e) => VideoPlayerMouseUp?.Invoke(this, new VideoPlayerMouseUpEventArgs() { SelectedCamera = Camera });
            VideoPlayerContainer.Child = new ControlHost(0, 0);
            VideoPlayerWindow = VideoPlayerContainer.FindVisualParent<Window>();
            ControlHost = (ControlHost)VideoPlayerContainer.Child;
            RenderSurface = OscarContext.CreateRenderSurface((ControlHost)VideoPlayerContainer.Child);
            RenderPane = RenderSurface.CreateRenderPane();

            // The surface is rendered on every WPF frame. The null check covers frames that arrive
            // before a surface exists or after Disconnect has disposed it.
            RenderingHandler = (sender, e) => RenderSurface?.Render();
            CompositionTarget.Rendering += RenderingHandler;
        }

        /// <summary>
        /// Finds credentials from the camera's metadata, asking for a login when none match, then
        /// reuses the recorder already registered for that device or registers a new one. On an
        /// authorisation error the stored entry is removed and the method calls itself, which leads
        /// to the login prompt.
        /// </summary>
        public async Task SetCameraAsync(Camera camera)
        {
            UserCredentials userCredentials = null;
            try
            {
                Camera = camera;
                Frame = new OscarFrameInfo();
                var metadata = JsonConvert.DeserializeObject<Metadata>(Camera.Metadata);
                userCredentials = UserCredentialsList.UserCredentials.SingleOrDefault(x => (x.Server == metadata.Server && x.CompanyId == metadata.CompanyId && x.DeviceId == metadata.DeviceId));
                if (userCredentials == null)
                {
                    var login = new Login();
                    if (login.ShowDialog() == true && await Login(login.ServerAddress, login.Username, login.Password))
                    {
                        userCredentials = UserCredentialsList.UserCredentials.SingleOrDefault(x => (x.Server == metadata.Server && x.CompanyId == metadata.CompanyId && x.DeviceId == metadata.DeviceId));
                        if (userCredentials == null)
                        {
                            MessageBox.Show(Properties.Resources.Login_sucessful_but_unable_to_find_camera_Please_try_a_different_login);
                        }
                    }
                }

                if (userCredentials != null)
                {
                    // Recorders live in the static manager, so a device registered by another
                    // instance or an earlier call is reused instead of being added again.
                    if (!DvrManager.GetAllDvrs().Any(x => x.Value.DeviceId == metadata.DeviceId))
                    {
                        Dvr = DvrManager.GetDvr(await DvrManager.AddCloudDvr(metadata.Server, StunServer, metadata.CompanyId, userCredentials.Username, userCredentials.Password, metadata.DeviceId));
                    }
                    else
                    {
                        Dvr = DvrManager.GetDvr(DvrManager.GetAllDvrs().First(x => x.Value.DeviceId == metadata.DeviceId).Key);
                    }
                }
            }
            catch(ApiException ex)
            {
                if(ex.ErrorCode == OscarResultCodes.ORESULT_NOT_AUTHORIZED)
                {
                    UserCredentialsList.UserCredentials.Remove(userCredentials);
                    await SetCameraAsync(Camera);
                }
                else
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// The host is hidden until StartStream has sized the pane and the displayed stream is
        /// running.
        /// </summary>
        public void Live()
        {
            ControlHost.Visibility = Visibility.Hidden;
            StartStream(OscarStreamType.OscarLiveHigh);
        }

        /// <summary>
        /// Resets the started flag so PlaybackPosition returns the requested start until the new
        /// playback is actually running.
        /// </summary>
        public void Playback(DateTime start, DateTime end)
        {
            ControlHost.Visibility = Visibility.Hidden;
            Start = start;
            End = end;
            IsPlaybackStarted = false;
            StartStream(OscarStreamType.OscarSearchHigh);
        }

        /// <summary>
        /// Does nothing when no recorder is set. Otherwise it streams in two phases on a worker
        /// task: first with user rendering enabled, polling every 100 ms until a frame with a
        /// nonzero timestamp gives the width and height; then it resizes the pane, starts the
        /// stream again without user rendering and shows the host 500 ms later.
        /// </summary>
        private void StartStream(OscarStreamType streamType)
        {
            if (Dvr != null)
            {
                var token = CancellationTokenSource.Token;
                // If the task faults, the continuation shows the first inner exception's message
                // on the UI thread.
                Task.Run(async () =>
                {
                    StopVideoStream();
                    InitializeVideoStream(streamType, true);
                    if (streamType == OscarStreamType.OscarLiveHigh)
                    {
                        OscarPlayer.StartLive();
                    }
                    else
                    {
                        OscarPlayer.StartRecorded(Start.ToUniversalTime());
                    }

                    // Cancellation is checked only after a frame poll finds no frame yet, so
                    // Disconnect ends a probe that is still waiting for its first frame.
                    while (true)
                    {
                        await Task.Delay(100);
                        Frame = VideoStream.GetCurrentFrame();
                        if (Frame.timestamp != 0)
                        {
                            StopVideoStream();
                            RenderSurface.ResizeRenderPane(Frame.width, Frame.height);
                            // Example: a first frame of 1920 by 1080 gives a pane from (0,0) to
                            // (1920,1080).
                            RenderPane.MoveRenderPane(new RECT() { top = 0, left = 0, right = Frame.width, bottom = Frame.height });
                            break;
                        }
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                    }

                    // The second stream is created without user rendering and attached to the
                    // resized pane.
                    InitializeVideoStream(streamType, false);
                    if (streamType == OscarStreamType.OscarLiveHigh)
                    {
                        OscarPlayer.StartLive();
                    }
                    else
                    {
                        OscarPlayer.StartRecorded(Start.ToUniversalTime());
                        IsPlaybackStarted = true;
                    }

                    await Task.Delay(500);
                    // The host is reached through the container's dispatcher because this runs on
                    // the worker task, not the UI thread.
                    VideoPlayerContainer.Dispatcher.Invoke(() => ((ControlHost)VideoPlayerContainer.Child).Visibility = Visibility.Visible);
                }).ContinueWith(t => VideoPlayerContainer.Dispatcher.Invoke(() => MessageBox.Show(t.Exception.InnerException.Message)), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Detaches and disposes the current stream when one exists; the field keeps pointing at
        /// the disposed stream until InitializeVideoStream replaces it.
        /// </summary>
        private void StopVideoStream()
        {
            if (VideoStream != null)
            {
                OscarPlayer.RemoveStream(VideoStream);
                VideoStream.Dispose();
            }
        }

        /// <summary>
        /// The stream is attached to the render pane before it is added to the player.
        /// </summary>
        private void InitializeVideoStream(OscarStreamType streamType, bool enableUserRendering)
        {
            VideoStream = Dvr.OscarDvr.CreateStream(Camera.Id, streamType);
            RenderPane.AttachStream(VideoStream);
            if (enableUserRendering) VideoStream.EnableUserRendering();
            OscarPlayer.AddStream(VideoStream);
        }

        /// <exception cref="ApiException"/>
        public DateTime PlaybackPosition()
        {
            // Converts the player's position to local time, the same kind of time as the Start
            // value passed to Playback.
            if (!IsPlaybackStarted) return Start;

            return OscarPlayer.GetCurrentPosition().ToLocalTime();
        }

        /// <exception cref="ApiException"/>
        public void Seek(DateTime position)
        {
            OscarPlayer?.StartRecorded(position);
        }

        public void Play()
        {
            OscarPlayer.Resume();
        }

        public void Pause()
        {
            OscarPlayer.Pause();
        }

        /// <summary>
        /// Halves the rate down to 0.25, then crosses zero to -0.25 and doubles the reverse speed.
        /// Example from 1: 0.5, 0.25, -0.25, -0.5, -1 … -16, after which calls leave the rate
        /// unchanged.
        /// </summary>
        public double Rewind()
        {
            if (PlaybackRate > -16)
            {
                if (PlaybackRate < 0.5)
                {
                    // Math.Abs keeps the result negative whether the current rate is a small
                    // positive or an already negative value.
                    PlaybackRate = PlaybackRate == 0.25 ? -0.25 : -Math.Abs(PlaybackRate * 2);
                }
                else
                {
                    PlaybackRate /= 2;
                }
                OscarPlayer.SetSpeed(PlaybackRate);
            }
            return PlaybackRate;
        }

        /// <summary>
        /// Mirror of Rewind. Example from -16: -8 … -0.5, -0.25, then 0.25, 0.5, 1 … 16, which is
        /// the upper limit.
        /// </summary>
        public double Forward()
        {
            if (PlaybackRate < 16)
            {
                if (PlaybackRate > -0.5)
                {
                    PlaybackRate = PlaybackRate == -0.25 ? 0.25 : PlaybackRate * 2;
                }
                else
                {
                    // For rates of -0.5 or below, halving moves toward zero, so -1 becomes -0.5.
                    PlaybackRate = -Math.Abs(PlaybackRate / 2);
                }
                OscarPlayer.SetSpeed(PlaybackRate);
            }
            return PlaybackRate;
        }

        /// <exception cref="ApiException"/>
        public byte[] TakeSnapshot()
        {
            try
            {
                // The player's current position is converted into the library's timestamp, and
                // that frame is exported as a JPEG that is waited for and read from the working
                // directory.
                var dt = OscarPlayer.GetCurrentPosition();
                ulong timestamp = 0;
                ApiWrapper.oscarTimeFromParts(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, ref timestamp);
                Dvr.OscarDvr.StartExportImage(Camera.Id, OscarStreamType.OscarSearchHigh, timestamp, 0, 0, "snapshot.jpg").Wait();
                return File.ReadAllBytes(Directory.GetCurrentDirectory() + "\\snapshot.jpg");
            }
            catch (AggregateException)
            {
                MessageBox.Show(Properties.Resources.Take_snapshot_failed);
            }
            return null;
        }

        /// <exception cref="ApiException"/>
        public void ExportClip(string fileName)
        {
            // Exports only once StartStream has made the host visible, which means a stream is
            // running.
            if (VideoPlayerContainer.Child.Visibility == Visibility.Visible)
            {
                var exportProgressDialog = new ExportProgressDialog() { Owner = VideoPlayerWindow };
                exportProgressDialog.Closed += (sender, e) => { if (exportProgressDialog.IsCanceled) Dvr.OscarDvr.CancelExport(); };
                exportProgressDialog.Show();
                ulong timestamp = 0;
                ApiWrapper.oscarTimeFromParts(Start.ToUniversalTime().Year, Start.ToUniversalTime().Month, Start.ToUniversalTime().Day, Start.ToUniversalTime().Hour, Start.ToUniversalTime().Minute, Start.ToUniversalTime().Second, Start.ToUniversalTime().Millisecond, ref timestamp);
                Dvr.OscarDvr.ExportFinished += (sender, e) => { exportProgressDialog.Dispatcher.Invoke(new Action(() => exportProgressDialog.Close())); };
                // Duration is sent in microseconds; TotalSeconds is truncated to whole seconds
                // before scaling, so a 90.7 s range becomes 90,000,000.
                Dvr.OscarDvr.StartExport(Camera.Id, OscarStreamType.OscarSearchHigh, timestamp, (long)End.Subtract(Start).TotalSeconds * 1000000, false, true, 10, fileName);
            }
        }

        /// <summary>
        /// The first argument is the horizontal direction (-1 left, 1 right) and the second the
        /// vertical (1 up, -1 down). Nothing is sent when no recorder is set, and library errors
        /// are ignored.
        /// </summary>
        public void PanTilt(PanTiltType panTilt)
        {
            try
            {
                switch (panTilt)
                {
                    case PanTiltType.MoveUpLeft:
                        Dvr?.PanTilt(Camera.Id, -1, 1);
                        break;
                    case PanTiltType.MoveUp:
                        Dvr?.PanTilt(Camera.Id, 0, 1);
                        break;
                    case PanTiltType.MoveUpRight:
                        Dvr?.PanTilt(Camera.Id, 1, 1);
                        break;
                    case PanTiltType.MoveRight:
                        Dvr?.PanTilt(Camera.Id, 1, 0);
                        break;
                    case PanTiltType.MoveDownRight:
                        Dvr?.PanTilt(Camera.Id, 1, -1);
                        break;
                    case PanTiltType.MoveDown:
                        Dvr?.PanTilt(Camera.Id, 0, -1);
                        break;
                    case PanTiltType.MoveDownLeft:
                        Dvr?.PanTilt(Camera.Id, -1, -1);
                        break;
                    case PanTiltType.MoveLeft:
                        Dvr?.PanTilt(Camera.Id, -1, 0);
                        break;
                }
            }
            catch (ApiException) { }
        }

        /// <summary>
        /// Sends 1 to zoom in and -1 to zoom out; library errors are ignored.
        /// </summary>
        public void Zoom(ZoomType zoom)
        {
            try
            {
                switch (zoom)
                {
                    case ZoomType.ZoomIn:
                        Dvr?.Zoom(Camera.Id, 1);
                        break;
                    case ZoomType.ZoomOut:
                        Dvr?.Zoom(Camera.Id, -1);
                        break;
                }
            }
            catch (ApiException) { }
        }

        public void Disconnect()
        {
            // A cancelled token's wait handle is signalled, so this wait returns once Cancel has
            // taken effect.
            CancellationTokenSource.Cancel();
            CancellationTokenSource.Token.WaitHandle.WaitOne();
            // A fresh source replaces the cancelled one so that later StartStream calls receive a
            // token that is not already cancelled.
            CancellationTokenSource = new CancellationTokenSource();
            // Teardown and the decrement happen only when a player exists, so a second Disconnect
            // changes nothing.
            if (OscarPlayer != null)
            {
                OscarPlayer.RemoveStream(VideoStream);
                CompositionTarget.Rendering -= RenderingHandler;
                OscarPlayer.Dispose();
                OscarPlayer = null;
                RenderSurface.Dispose();
                RenderSurface = null;
                RenderPane.Dispose();
                VideoStream?.Dispose();
                OscarCount--;
            }
        }

        public void Dispose()
        {
            Disconnect();

            // The context is stopped and its thread joined only after the last user has released
            // it.
            if (OscarCount == 0)
            {
                OscarContext.Stop();
                OscarThread.Join();
            }
        }
    }
}
