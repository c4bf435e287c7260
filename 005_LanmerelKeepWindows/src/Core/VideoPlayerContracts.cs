using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows.Contracts.VideoPlayer
{
    /// <summary>
    /// The contract a video player plug-in exports (MEF) to the client.
    /// </summary>
    public interface IVideoPlayerPlugin
    {
        string PluginName { get; }

        PluginType PluginType { get; }

        event EventHandler<SaveUserCredentialsEventArgs> SaveUserCredentials;

        event EventHandler<VideoPlayerMouseUpEventArgs> VideoPlayerMouseUp;

        Task<Camera[]> ImportCamerasAsync();

        void SetUserCredentials(string userCredentials);

        void ShowVideoPlayer(object videoPlayerContainer);

        Task SetCameraAsync(Camera camera);

        void Live();

        void Playback(DateTime start, DateTime end);

        DateTime PlaybackPosition();

        void Seek(DateTime position);

        void Play();

        void Pause();

        double Rewind();

        double Forward();

        byte[] TakeSnapshot();

        void ExportClip(string fileName);

        void PanTilt(PanTiltType panTilt);

        void Zoom(ZoomType zoom);

        void Disconnect();

        void Dispose();
    }

    /// <summary>
    /// A camera as a plug-in knows it; its JSON is kept in the Keep camera's metadata under the plug-in's name.
    /// </summary>
    public class Camera
    {
        public string Id { get; set; }

        public string CommonName { get; set; }

        public bool IsPTZ { get; set; }

        public string Metadata { get; set; }
    }

    public enum PluginType
    {
        Video,
        PTZ,
        Overlay,
        Windows,
        Dorvevia
    }

    public enum PanTiltType
    {
        None,
        MoveUp,
        MoveDown,
        MoveLeft,
        MoveRight,
        MoveUpLeft,
        MoveUpRight,
        MoveDownLeft,
        MoveDownRight
    }

    public enum ZoomType
    {
        None,
        ZoomIn,
        ZoomOut
    }


    public class VideoPlayerMouseUpEventArgs : EventArgs
    {
        public Camera SelectedCamera { get; set; }
    }

    public class SaveUserCredentialsEventArgs : EventArgs
    {
        public object UserCredentials { get; set; }
    }
}

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The layouts of a video view: panes across by panes down.
    /// </summary>
    public enum TemplateType
    {
        _1,
        _1x1,
        _2x2,
        _3x3,
        _1x5
    }
}
