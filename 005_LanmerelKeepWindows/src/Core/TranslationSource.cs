using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The culture the client's strings are read in; setting it switches Resources and the UI thread.
    /// </summary>
    public class TranslationSource : INotifyPropertyChanged
    {
        public static TranslationSource Instance { get; } = new TranslationSource();

        public string this[string key] => Resources.ResourceManager.GetString(key, CurrentCulture);

        private CultureInfo currentCulture;

        public CultureInfo CurrentCulture
        {
            get => currentCulture ?? CultureInfo.CurrentUICulture;
            set
            {
                if (Equals(currentCulture, value))
                    return;
                currentCulture = value;
                Resources.Culture = value;
                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
