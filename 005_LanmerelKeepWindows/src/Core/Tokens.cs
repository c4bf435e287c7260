namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Messenger tokens shared by the views and view models.
    /// </summary>
    public static class Tokens
    {
        public const string LoggedIn = nameof(LoggedIn);
        public const string Shutdown = nameof(Shutdown);
        public const string FolderChanged = nameof(FolderChanged);
        public const string PanelClosed = nameof(PanelClosed);
        public const string Favorites = nameof(Favorites);
        public const string Print = nameof(Print);
        public const string Export = nameof(Export);
    }
}
