/*
 * Base class for video player plugins that gets cameras from a JSON file the user picks, and can
 * write a CSV header template for any given type. Subclasses supply only BuildUrl and LoadRecords.
 * ImportCamerasAsync shows the prompt and file dialog, then hands the chosen file to LoadRecords.
 * The playback, pan-tilt, zoom, snapshot and connection members do nothing here and return fixed
 * values.
 */
using CsvHelper;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.Windows.Properties;

using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows {
    public abstract class VideoPlayerWrapper : IVideoPlayerPlugin, IDisposable {
        public string PluginName { get; set; }
        public VideoPlayerWrapper() {
            VideoPlayerMouseUp += (s, e) => VideoPlayerMouseUp?.Invoke(this, new VideoPlayerMouseUpEventArgs());
            SaveUserCredentials += (s, e) => SaveUserCredentials?.Invoke(this, new SaveUserCredentialsEventArgs());
        }
        /// <summary>
        /// The type parameter named Type hides System.Type inside this method. WriteHeader builds
        /// the header row from that type's members, so the file gets column names and no data rows.
        /// </summary>
        public void LoadSampleCSV<Type>() {
            SaveFileDialog sfd = new SaveFileDialog {
                DefaultExt = "csv",
                Filter = "CSV " + Resources.Files + " (*.csv)|*.csv"
            };

            if (sfd.ShowDialog(GlobalContext.MainView) == true) {
                // Overwrites any existing file because append is false, and writes UTF-8 with a
                // byte order mark.
                using (StreamWriter sw = new StreamWriter(sfd.FileName, false, new UTF8Encoding(true) /*encoding in UTF-8 with BOM*/)) {
                    // Invariant culture keeps the header format the same whatever the user's
                    // locale settings.
                    using (CsvWriter csv = new CsvWriter(sw, CultureInfo.InvariantCulture, false)) {
                        csv.WriteHeader<Type>();
                    }
                }
                // Runs only after both using blocks have closed the file, so the program the shell
                // associates with .csv opens the finished header.
                Process.Start(sfd.FileName);
            }
        }
        public PluginType PluginType => PluginType.Video;

        public event EventHandler<SaveUserCredentialsEventArgs> SaveUserCredentials;

        public event EventHandler<VideoPlayerMouseUpEventArgs> VideoPlayerMouseUp;

        public abstract string BuildUrl(dynamic obj);

        public void Disconnect() {
        }

        public void Dispose() {
        }

        public void ExportClip(string fileName) {
        }

        public double Forward() {
            return 0;
        }

        public async Task<Camera[]> ImportCamerasAsync() {
            // Cancelling this prompt or the file dialog below falls through to the empty array at
            // the end.
            if (DXMessageBox.Show("Importing cameras for " + PluginName + " requires a JSON file, please select the JSON file that you generated from the " + PluginName + " camera export.", "Import Cameras", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK) {
                OpenFileDialog ofd = new OpenFileDialog {
                    DefaultExt = "json",
                    Filter = "JSON " + Resources.Files + " (*.json)|*.json"
                };

                if (ofd.ShowDialog(GlobalContext.MainView) == true) {
                    // LoadRecords runs synchronously on the calling thread, and returning here
                    // skips the await below.
                    return LoadRecords(ofd);
                }
            }

            // Awaiting an already completed task doesn't yield, so the method finishes
            // synchronously on every path.
            await Task.CompletedTask;

            return new Camera[] { };
        }
        public abstract Camera[] LoadRecords(OpenFileDialog fileDialog);
        public void Live() {
        }

        public void PanTilt(PanTiltType panTilt) {
        }

        public void Pause() {
        }

        public void Play() {
        }

        public void Playback(DateTime start, DateTime end) {
        }

        public DateTime PlaybackPosition() {
            // Returns the current local time, not a position in any recording.
            return DateTime.Now;
        }

        public double Rewind() {
            return 0;
        }

        public void Seek(DateTime position) {
        }

        public Task SetCameraAsync(Camera camera) {
            return Task.CompletedTask;
        }

        public void SetUserCredentials(string userCredentials) {
        }

        public void ShowVideoPlayer(object videoPlayerContainer) {
        }

        public byte[] TakeSnapshot() {
            // Returns an empty array rather than null, so callers always get zero bytes.
            return new byte[0];
        }

        public void Zoom(ZoomType zoom) {
        }
    }
}
