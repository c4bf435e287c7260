/*
 * Exposes a generic item as a camera view for binding. It presents pre- and post-event defaults, a
 * template type and the assigned camera keys, each read and written through the base class's
 * generic property accessors.
 */
using System.Collections.ObjectModel;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm.POCO;

namespace Lanmerel.Keep.Windows
{
    public class ViewItemViewModel : GenericBaseViewModel<GenericInfo, View>
    {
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

        public TemplateType Template
        {
            get => GetGenericProperty(() => Template);
            set => SetGenericProperty(() => Template, value);
        }

        public ObservableCollection<string> AssignedCameraKeys
        {
            get => GetGenericProperty(() => AssignedCameraKeys);
            set => SetGenericProperty(() => AssignedCameraKeys, value);
        }

        /// <summary>
        /// The item defaults to null, so an instance can be built without one.
        /// </summary>
        public ViewItemViewModel(GenericInfo item = null) : base(item)
        {
        }

        /// <summary>
        /// ViewModelSource builds the DevExpress POCO subclass around the given item.
        /// </summary>
        public static ViewItemViewModel Create(GenericInfo view)
        {
            return ViewModelSource.Create(() => new ViewItemViewModel(view));
        }
    }
}
