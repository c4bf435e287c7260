/*
 * Holds the settings for one export: which camera and stream, the time span, quality, the output
 * size, whether audio is included, and the target file. It is a plain data holder with no logic.
 */
using OscarWpfSample.Wrapper;

namespace OscarWpfSample.Model
{
    public class ExportSettings
    {
        public string StartTime { get; set; }
        public string Duration { get; set; }
        public int Quality { get; set; }
        public bool OriginalResolution { get; set; }
        public bool IncludeAudio { get; set; }
        public string FileName { get; set; }
        public ApiDefs.OscarStreamType StreamType { get; set; }
        public string CameraId { get; set; }
        public ExportSettingType SelectedExportSettingType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
