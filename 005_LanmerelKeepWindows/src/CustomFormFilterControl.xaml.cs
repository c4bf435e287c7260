/*
 * Lets the user pick a custom form by key from CustomForms and then pick one of that form's fields
 * to filter on. When CustomFormKey changes, or when the layout group loads with a key already set,
 * the code finds the matching form and parses its XmlLayout. It then lists the form's Element
 * nodes as CustomFormProperties, preselects the first one and sets IsCustomFormSelected.
 * CustomForms and CustomFormProperties are cast to ObservableCollection of the item and property
 * models, so they must hold those exact collection types. The date range and time-span settings
 * are auto-properties with no change callbacks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Lanmerel.Keep.Windows
{
    public partial class CustomFormFilterControl
    {
        public static readonly DependencyProperty CustomFormsProperty =
            DependencyProperty.Register("CustomForms", typeof(System.Collections.IList), typeof(CustomFormFilterControl), new PropertyMetadata(null));

        public static readonly DependencyProperty CustomFormKeyProperty =
            DependencyProperty.Register("CustomFormKey", typeof(string), typeof(CustomFormFilterControl), new PropertyMetadata(OnCustomFormKeyChanged));

        public static readonly DependencyProperty CustomFormProperty =
            DependencyProperty.Register("CustomForm", typeof(CustomFormItemViewModel), typeof(CustomFormFilterControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedCustomFormPropertyProperty =
           DependencyProperty.Register("SelectedCustomFormProperty", typeof(CustomFormPropertyModel), typeof(CustomFormFilterControl), new PropertyMetadata(null));

        public static readonly DependencyProperty CustomFormPropertiesProperty =
           DependencyProperty.Register("CustomFormProperties", typeof(System.Collections.IList), typeof(CustomFormFilterControl), new PropertyMetadata(null));


        public static readonly DependencyProperty CustomFormDateTimeFilterTypeProperty =
          DependencyProperty.Register("CustomFormDateTimeFilterType", typeof(DateTimeFilterType), typeof(CustomFormFilterControl), new PropertyMetadata(null));


        public static readonly DependencyProperty IsCustomFormSelectedProperty =
         DependencyProperty.Register("IsCustomFormSelected", typeof(bool), typeof(CustomFormFilterControl), new PropertyMetadata(null));

        public System.Collections.IList CustomForms
        {
            get { return (System.Collections.IList)GetValue(CustomFormsProperty); }
            set { SetValue(CustomFormsProperty, value); }
        }

        public string CustomFormKey
        {
            get { return (string)GetValue(CustomFormKeyProperty); }
            set { SetValue(CustomFormKeyProperty, value); }
        }

        /// <summary>
        /// SingleOrDefault returns null when no form has the key and throws when two forms share
        /// it. Elements whose ID starts with "HeaderItem" are skipped. Those whose ID starts with
        /// "DateTime" are marked IsDateTime. An element with no ID is kept, as a non-date field.
        /// For example, IDs "HeaderItem1", "Text1" (label "Name") and "DateTime1" (label "Due")
        /// give two fields: Name, and Due marked as a date. A null key gives an empty list.
        /// </summary>
        public static void OnCustomFormKeyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = target as CustomFormFilterControl;

            // Set the selected Custom Form
            control.CustomForm = ((ObservableCollection<CustomFormItemViewModel>)control.CustomForms).SingleOrDefault(x => x.Key == control.CustomFormKey);

            // Parse the Custom Form XML and show the list of availabe item properties that can be filtered on
            control.CustomFormProperties = control.CustomFormKey != null ?
                new ObservableCollection<CustomFormPropertyModel>(XDocument.Parse(GlobalContext.RemoveByteOrderMark(control.CustomForm.XmlLayout))
                .Descendants("Element").Where(x => x.Attribute("ID")?.Value.StartsWith("HeaderItem") != true).Select(x => new CustomFormPropertyModel { Property = x.Attribute("Label")?.Value, IsDateTime = x.Attribute("ID")?.Value.StartsWith("DateTime") ?? false })) :
                new ObservableCollection<CustomFormPropertyModel>();
            // Picks the first field, or null when the form has no filterable elements.
            control.SelectedCustomFormProperty = ((ObservableCollection<CustomFormPropertyModel>)control.CustomFormProperties).FirstOrDefault();
            // True only when a key is set and at least one field remains after header items are
            // skipped.
            control.IsCustomFormSelected = control.CustomFormKey != null && ((ObservableCollection<CustomFormPropertyModel>)control.CustomFormProperties).Any();
        }

        public CustomFormItemViewModel CustomForm
        {
            get { return (CustomFormItemViewModel)GetValue(CustomFormProperty); }
            set { SetValue(CustomFormProperty, value); }
        }

        public CustomFormPropertyModel SelectedCustomFormProperty
        {
            get { return (CustomFormPropertyModel)GetValue(SelectedCustomFormPropertyProperty); }
            set { SetValue(SelectedCustomFormPropertyProperty, value); }
        }

        public System.Collections.IList CustomFormProperties
        {
            get { return (System.Collections.IList)GetValue(CustomFormPropertiesProperty); }
            set { SetValue(CustomFormPropertiesProperty, value); }
        }


        public DateTimeFilterType CustomFormDateTimeFilterType
        {
            get { return (DateTimeFilterType)GetValue(CustomFormDateTimeFilterTypeProperty); }
            set { SetValue(CustomFormDateTimeFilterTypeProperty, value); }
        }

        public bool IsCustomFormSelected
        {
            get { return (bool)GetValue(IsCustomFormSelectedProperty); }
            set { SetValue(IsCustomFormSelectedProperty, value); }
        }

        /// <summary>
        /// The start and end bounds are nullable, so an unset bound stays null rather than holding
        /// a default date.
        /// </summary>
        public virtual DateTime? CustomFormPropertyStartDate { get; set; }

        public virtual DateTime? CustomFormPropertyEndDate { get; set; }

        public virtual string TimeSpan { get; set; } = "1h";

        public virtual string TimeSpanCustomForms { get; set; } = "1h";

        public CustomFormFilterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Repeats the selection and parsing steps of OnCustomFormKeyChanged when the group loads
        /// with a key already set, so any change to one copy must be made in the other as well.
        /// With no key, the current values are left as they are.
        /// </summary>
        private void LayoutGroup_Loaded(object sender, RoutedEventArgs e)
        {
            if (CustomFormKey != null)
            {
                CustomForm = ((ObservableCollection<CustomFormItemViewModel>)CustomForms).SingleOrDefault(x => x.Key == CustomFormKey);
                CustomFormProperties = CustomFormKey != null ?
                    new ObservableCollection<CustomFormPropertyModel>(XDocument.Parse(GlobalContext.RemoveByteOrderMark(CustomForm.XmlLayout))
                    .Descendants("Element").Where(x => x.Attribute("ID")?.Value.StartsWith("HeaderItem") != true).Select(x => new CustomFormPropertyModel { Property = x.Attribute("Label")?.Value, IsDateTime = x.Attribute("ID")?.Value.StartsWith("DateTime") ?? false })) :
                    new ObservableCollection<CustomFormPropertyModel>();
                SelectedCustomFormProperty = ((ObservableCollection<CustomFormPropertyModel>)CustomFormProperties).FirstOrDefault();
                IsCustomFormSelected = CustomFormKey != null && ((ObservableCollection<CustomFormPropertyModel>)CustomFormProperties).Any();
            }
        }
    }
}
