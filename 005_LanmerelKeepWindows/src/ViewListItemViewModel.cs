/*
 * Exposes a generic info item of type View as a list row, adding two integer event defaults that
 * are read and written through the base generic property store.
 */
namespace Lanmerel.Keep.Windows
{
    using Lanmerel.Keep.WebApi.Model;

    public class ViewListItemViewModel : GenericInfoViewModel<GenericInfo, View>
    {
        /// <summary>
        /// The lambda names the property for GetGenericProperty and SetGenericProperty, so renaming
        /// it changes which stored value is used.
        /// </summary>
        public int PostEventDefault
        {
            get => GetGenericProperty(() => PostEventDefault);
            set => SetGenericProperty(() => PostEventDefault, value);
        }

        public int PreEventDefault
        {
            get => GetGenericProperty(() => PreEventDefault);
            set => SetGenericProperty(() => PreEventDefault, value);
        }

        public ViewListItemViewModel(GenericInfo item)
            : base(item)
        {
        }
    }
}
