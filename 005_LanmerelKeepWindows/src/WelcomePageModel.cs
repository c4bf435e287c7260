/*
 * Holds the settings of a welcome page: a content address, whether a banner shows, the banner
 * image address and its horizontal alignment, and whether favorites show. Each setter stores the
 * new value and then calls one private helper that raises PropertyChanged with that property's
 * name, so bound views can refresh.
 */
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public class WelcomePageModel : INotifyPropertyChanged
    {
        private string contentUrl = "http://www.vendor.example/blog/";
        private bool showBanner = true;
        private string bannerUrl = "https://downloads.vendor.example/images/vendor-logo-tag.png";
        /// <summary>
        /// Alignment is kept as a plain string, and no setter checks its value.
        /// </summary>
        private string bannerHorizontalAlignment = "Left";
        private bool showFavorites = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ContentUrl
        {
            get
            {
                return contentUrl;
            }
            set
            {
                contentUrl = value;
                // Raised on every assignment, even when the new value equals the current one.
                RaisePropertyChanged("ContentUrl");
            }
        }
        public bool ShowBanner
        {
            get
            {
                return showBanner;
            }
            set
            {
                showBanner = value;
                RaisePropertyChanged("ShowBanner");
            }
        }
        public string BannerUrl
        {
            get
            {
                return bannerUrl;
            }
            set
            {
                bannerUrl = value;
                RaisePropertyChanged("BannerUrl");
            }
        }

        public string BannerHorizontalAlignment
        {
            get
            {
                return bannerHorizontalAlignment;
            }
            set
            {
                bannerHorizontalAlignment = value;
                RaisePropertyChanged("BannerHorizontalAlignment");
            }
        }

        public bool ShowFavorites
        {
            get
            {
                return showFavorites;
            }
            set
            {
                showFavorites = value;
                RaisePropertyChanged("ShowFavorites");
            }
        }

        /// <summary>
        /// Listeners match properties by the name passed here, so each string must equal its
        /// property's name exactly. With no subscribers the event is null, and the check skips the
        /// call that would otherwise throw.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
