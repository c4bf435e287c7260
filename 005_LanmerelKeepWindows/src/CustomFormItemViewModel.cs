/*
 * Holds the state of one custom form item: editor, application name, naming convention and XML
 * layout, kept through the base class's generic property accessors, plus free-form custom data and
 * an observable list of property models. Instances come from Create, and Close detaches the linked
 * form view model from the default messenger.
 */
using System.Collections.ObjectModel;
using System.Dynamic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormItemViewModel : GenericBaseViewModel<GenericInfo, CustomFormModel>
    {
        public Editor Editor { get => GetGenericProperty(() => Editor); set => SetGenericProperty(() => Editor, value); }

        public string ApplicationName { get => GetGenericProperty(() => ApplicationName); set => SetGenericProperty(() => ApplicationName, value); }

        public NamingConvention NamingConvention { get => GetGenericProperty(() => NamingConvention); set => SetGenericProperty(() => NamingConvention, value); }

        public string XmlLayout { get => GetGenericProperty(() => XmlLayout); set => SetGenericProperty(() => XmlLayout, value); }

        public CustomFormViewModel CustomFormViewModel { get; set; }

        /// <summary>
        /// Starts empty; as an ExpandoObject it lets members be added at run time.
        /// </summary>
        public ExpandoObject CustomData { get; set; } = new ExpandoObject();

        public ObservableCollection<CustomFormPropertyModel> Properties { get; set; } = new ObservableCollection<CustomFormPropertyModel>();

        /// <summary>
        /// Protected so instances come from Create, where DevExpress's ViewModelSource builds a
        /// runtime subclass that must call this constructor.
        /// </summary>
        protected CustomFormItemViewModel(GenericInfo item) : base(item) {}

        public void Close()
        {
            // Drops the linked view model's EventMessageReceived registrations first, then every
            // remaining registration it holds on the default messenger.
            Messenger.Default.Unregister<EventMessageReceived>(CustomFormViewModel);
            Messenger.Default.Unregister(CustomFormViewModel);
        }

        public static CustomFormItemViewModel Create(GenericInfo customForm)
        {
            return ViewModelSource.Create(() => new CustomFormItemViewModel(customForm));
        }
    }
}
