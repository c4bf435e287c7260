namespace OscarWpfSample.Model
{
    /// <summary>
    /// What an export writes: a video clip (StartExport) or a still image (StartExportImage).
    /// </summary>
    public enum ExportSettingType
    {
        Video,
        Image
    }
}
