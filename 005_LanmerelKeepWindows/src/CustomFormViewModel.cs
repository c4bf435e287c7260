/*
 * Edits a custom form stored as an XML layout string, holding it in memory as a tree of control
 * view models whose root list is AssignedControls. Initialize loads the item, offers a setup
 * dialog for a form with no key, rebuilds the tree from XmlLayout through
 * GenerateCustomFormControl, and then clears the change state. The Add methods, SelectControl and
 * DeleteControl change the tree, and DeleteControl also collapses single-child containers and
 * recomputes SharedGroupSize. Saving checks labels, writes the tree back to XmlLayout with
 * GenerateXml, turns on validation through IsSubmitting and then adds or updates the item through
 * the client.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using Lanmerel.Keep.Windows.Properties;
using System.Windows.Controls;
using System.Windows;
using System.Dynamic;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Implements the CustomFormViewModel class which represents a generic document view model with custom form item information.
    /// </summary>
    public class CustomFormViewModel : GenericDocumentViewModel<GenericInfo, CustomFormModel>, ICustomForm, INotifyDataErrorInfo
    {
        /// <summary>
        /// Creates a new instance of CustomFormViewModel.
        /// </summary>
        /// <param name="folder">The folder in which to create the item.</param>
        /// <param name="customForm">The custom form item.</param>
        /// <returns>The new CustomFormViewModel.</returns>
        public static Task<CustomFormViewModel> Create(FolderInfo folder, GenericInfo customForm = null)
        {
            // ViewModelSource.Create builds a DevExpress POCO proxy, so the virtual
            // auto-properties below raise change notifications without hand-written setters.
            var vm = ViewModelSource.Create<CustomFormViewModel>(() => new CustomFormViewModel(customForm));

            // Caption falls back to the New_Custom_Form resource whenever CommonName is null.
            vm.Caption = vm.CommonName ?? Resources.New_Custom_Form;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Data/RenameDataSource_16x16.png");

            vm.Folder = folder;
            // Clears the dirty flag after the setup assignments above, so the document opens as
            // unmodified.
            vm.IsDirty = false;

            // Nothing here awaits anything, so the finished view model is wrapped in a completed
            // task.
            return Task.FromResult(vm);
        }

        /// <summary>
        /// Implements CustomFormViewModel.
        /// </summary>
        /// <param name="item">The custom form item.</param>
        protected CustomFormViewModel(GenericInfo item) : base(item)
        {
        }

        public Editor Editor
        {
            // Editor, ApplicationName, NamingConvention and XmlLayout are stored through the base
            // class's generic-property accessors, keyed by the property expression.
            // ShouldPublishUpdateEvents below uses the item-property accessors instead.
            get { return GetGenericProperty(() => Editor); }
            set { SetGenericProperty(() => Editor, value); }
        }

        public string ApplicationName
        {
            get { return GetGenericProperty(() => ApplicationName); }
            set
            {
                SetGenericProperty(() => ApplicationName, value);
                // Copies the name into CommonName as well. When that change arrives as
                // "CommonName", OnPropertyChanged turns it into the Caption.
                CommonName = value;
            }
        }

        public NamingConvention NamingConvention
        {
            get { return GetGenericProperty(() => NamingConvention); }
            set { SetGenericProperty(() => NamingConvention, value); }
        }

        public string XmlLayout
        {
            get { return GetGenericProperty(() => XmlLayout); }
            set { SetGenericProperty(() => XmlLayout, value); }
        }

        public bool ShouldPublishUpdateEvents
        {
            get { return GetItemProperty(() => ShouldPublishUpdateEvents); }
            set { SetItemProperty(() => ShouldPublishUpdateEvents, value); }
        }

        /// <summary>
        /// Only a selected group box receives controls from the Add methods. SelectControl never
        /// stores a container here.
        /// </summary>
        public virtual CustomFormControlViewModel SelectedControl { get; set; }
        /// <summary>
        /// Root level of the control tree. Each control carries its own AssignedControls list of
        /// children.
        /// </summary>
        public virtual ObservableCollection<CustomFormControlViewModel> AssignedControls { get; set; } = new ObservableCollection<CustomFormControlViewModel>();
        /// <summary>
        /// SelectControl does nothing while this is false.
        /// </summary>
        public virtual bool IsCustomization { get; set; } = true;
        public virtual ExpandoObject CustomData { get; set; } = new ExpandoObject();

        /// <summary>
        /// Validation switch: every rule in GetErrors requires it, so no errors are reported before
        /// the first save attempt.
        /// </summary>
        private bool isSubmitting;

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;

                // Also notifies for the two validated properties, because their error state in
                // GetErrors depends on this flag.
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => ApplicationName);
                RaisePropertyChanged(() => Editor);
            }
        }

        /// <summary>
        /// Returns only the first failing rule, or null when none fails. A null propertyName checks
        /// everything, but it returns as soon as an ApplicationName rule fails, without checking
        /// Editor.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(ApplicationName))
            {
                // The null-or-empty test has to come first: Regex.IsMatch throws on null and
                // Last() throws on an empty string.
                if (IsSubmitting && string.IsNullOrEmpty(ApplicationName))
                {
                    return new[] { Resources.Please_enter_an_application_name };
                }
                else if (IsSubmitting && !Regex.IsMatch(ApplicationName, "^[a-zA-Z0-9 ]*$"))
                {
                    return new[] { Resources.Application_name_cannot_contain_special_characters };
                }
                else if (IsSubmitting && ApplicationName.Last() == ' ')
                {
                    return new[] { Resources.Application_name_cannot_have_tailing_spaces };
				}
            }

            if (propertyName == null || propertyName == nameof(Editor))
            {
                // Editor.None counts as no editor chosen.
                if (IsSubmitting && this.Editor == Lanmerel.Keep.WebApi.Model.Editor.None)
                {
                    return new[] { Resources.Please_select_an_editor };
                }
            }

            // Null means no errors; HasErrors relies on this.
            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors
        {
            // Asks about all properties at once. Every rule needs IsSubmitting, so this stays
            // false until Saving sets it.
            get { return GetErrors(null) != null; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }     

        protected override async Task Initialize()
        {
            // The item must be loaded first, because its Key decides whether this is a new form.
            await LoadItem();

            // A null Key marks an unsaved form, so the setup dialog is shown. Any result other
            // than Ok closes the document.
            if (Item.Key == null && CustomFormDialogViewModel.ShowDialog(this).ButtonResult != PromptButtons.Ok)
            {
                Close();
            }

            LoadXmlLayout();
            // Hooks only the root list. Nested group box and container lists are hooked while
            // GenerateCustomFormControl builds them.
            AddCollectionChangedEventHandler(this.AssignedControls);

            // Reset last, so that building the tree from the stored layout does not count as an
            // edit.
            IsDirty = false;
            ChangeTrackers.Clear();

            RaisePropertyChanged(() => Caption);
        }

        public void LoadXmlLayout()
        {
            if (this.XmlLayout != null)
            {
                // GenerateXml puts a byte order mark at the start of the string, and it is removed
                // before parsing. Each direct child of the root element becomes a root-level
                // control.
                var xElements = XDocument.Parse(this.XmlLayout.RemoveByteOrderMark()).Root.Elements();
                foreach (var element in xElements)
                {
                    this.GenerateCustomFormControl(element, null);
                }
            }
        }

        /// <summary>
        /// Maps one XML element to a control by its ID prefix or element name, applies size and
        /// alignment, and appends the control to the given container, or to the root when the
        /// container is null. An element that matches no prefix leaves customFormControl null and
        /// adds nothing. Example: &lt;LayoutGroupEx ID="GroupBox…" Header="Details"&gt; becomes a
        /// group box headed "Details", and its child elements are added to that box.
        /// </summary>
        public void GenerateCustomFormControl(XElement xElement, CustomFormControlViewModel customFormContainer)
        {
            var customFormContainerControls = customFormContainer != null ? customFormContainer.AssignedControls : this.AssignedControls;
            CustomFormControlViewModel customFormControl = null;

            // A group box is also a LayoutGroupEx, so the else-if keeps it from being built again
            // as a plain container.
            if (xElement.Attribute("ID")?.Value.StartsWith("GroupBox") ?? false)
            {
                CustomFormGroupBoxViewModel box = CustomFormGroupBoxViewModel.Create();
                box.Header = xElement.Attribute("Header")?.Value;
                this.AddCollectionChangedEventHandler(box.AssignedControls);
                customFormControl = box;
            }
            else if (xElement.Name.LocalName == "LayoutGroupEx")
            {
                CustomFormContainerViewModel container = CustomFormContainerViewModel.Create();
                // Orientation defaults to Horizontal when the attribute is missing. Enum.Parse
                // throws on text that is not an Orientation name.
                container.Orientation = (Orientation)Enum.Parse(typeof(Orientation), xElement.Attribute("Orientation")?.Value ?? "Horizontal");
                this.AddCollectionChangedEventHandler(container.AssignedControls);
                customFormControl = container;
            }

            if (xElement.Attribute("ID")?.Value.StartsWith("TextBox") ?? false)
            {
                var textBox = CustomFormTextBoxViewModel.Create();
                // Label is read without a null check, so text box, combo box, date and check box
                // elements need it.
                textBox.Label = xElement.Attribute("Label").Value;
                customFormControl = textBox;
            }

            if (xElement.Attribute("ID")?.Value.StartsWith("ComboBox") ?? false)
            {
                var comboBox = CustomFormComboBoxViewModel.Create();
                comboBox.Label = xElement.Attribute("Label").Value;
                // Items are the text of every descendant Item element, in document order.
                comboBox.Items = xElement.Descendants("Item").Select(x => x.Value).ToArray();
                // Order is optional. When it is absent, the combo box keeps the value it was
                // created with.
                if (xElement.Attribute("Order") != null)
                {
                    comboBox.Order = (SortingMethods)Enum.Parse(typeof(SortingMethods), xElement.Attribute("Order").Value);
                };
                customFormControl = comboBox;
            }

            if (xElement.Attribute("ID")?.Value.StartsWith("DateTime") ?? false)
            {
                var dateTime = CustomFormDateTimeViewModel.Create();
                dateTime.Label = xElement.Attribute("Label").Value;
                customFormControl = dateTime;
            }

            if (xElement.Attribute("ID")?.Value.StartsWith("CheckBox") ?? false)
            {
                var checkBox = CustomFormCheckBoxViewModel.Create();
                checkBox.Label = xElement.Attribute("Label").Value;
                customFormControl = checkBox;
            }

            if (xElement.Attribute("ID")?.Value.StartsWith("HeaderItem") ?? false)
            {
                var header = CustomFormHeaderViewModel.Create();
                header.Header = xElement.Attribute("Label")?.Value;
                customFormControl = header;
            }

            // Width and Height are skipped when they are absent or equal NaN's string form.
            // Otherwise they are parsed as Int32, so a value like "120.5" throws FormatException.
            if ((xElement.Attribute("Width") != null) && (xElement.Attribute("Width").Value != Double.NaN.ToString()))
            {
                customFormControl.Width = Int32.Parse(xElement.Attribute("Width").Value);
            }
            if ((xElement.Attribute("Height") != null) && (xElement.Attribute("Height").Value != Double.NaN.ToString()))
            {
                customFormControl.Height = Int32.Parse(xElement.Attribute("Height").Value);
            }
            if (xElement.Attribute("HorizontalAlignment") != null)
            {
                customFormControl.HorizontalAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), xElement.Attribute("HorizontalAlignment").Value);
            }
            if (xElement.Attribute("VerticalAlignment") != null)
            {
                customFormControl.VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), xElement.Attribute("VerticalAlignment").Value);
            }

            if(customFormControl != null)
            {
                customFormContainerControls.Add(customFormControl);
            }

            // Recurses with the new group box or container as the parent, so its children land in
            // that control's AssignedControls.
            if (xElement.Name.LocalName == "LayoutGroupEx")
            {
                var xElements = xElement.Elements();
                foreach (var element in xElements)
                {
                    this.GenerateCustomFormControl(element, customFormControl);
                }
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to XmlLayout and SelectedControl are kept from the base handler, so
            // regenerating the layout during save or clicking a control does not go through the
            // base's change handling.
            if (e.PropertyName != "XmlLayout" && e.PropertyName != "SelectedControl")
            {
                base.OnPropertyChanged(sender, e);
            }

            if (e.PropertyName == "CommonName")
            {
                // A blank or whitespace name falls back to the New_Custom_Form caption.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Custom_Form;
            }
        }

        protected override void CollectionChanged(object sender, EventArgs e)
        {
            // Add and remove events on control lists are passed to the base. Property changes are
            // passed too, except IsSelected and ItemsForBinding, so selecting a control or
            // rebuilding a combo box's bound items is not treated like an edit.
            if(e is System.Collections.Specialized.NotifyCollectionChangedEventArgs ||
                (e is PropertyChangedEventArgs && ((PropertyChangedEventArgs)e).PropertyName != nameof(CustomFormControlViewModel.IsSelected) && ((PropertyChangedEventArgs)e).PropertyName != nameof(CustomFormComboBoxViewModel.ItemsForBinding)))
            {
                base.CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// New controls go inside the selected control only when it is a group box. With nothing
        /// selected, or another control type selected, they go to the root list. The other Add
        /// methods follow the same rule.
        /// </summary>
        public void AddTextBox()
        {
            var textBox = CustomFormTextBoxViewModel.Create();
            if (this.SelectedControl is CustomFormGroupBoxViewModel)
            {
                this.SelectedControl.AssignedControls.Add(textBox);
            }
            else
            {
                this.AssignedControls.Add(textBox);
            }
        }

        public void AddGroupBox()
        {
            var groupBox = CustomFormGroupBoxViewModel.Create();
            if (this.SelectedControl is CustomFormGroupBoxViewModel)
            {
                this.SelectedControl.AssignedControls.Add(groupBox);
            }
            else
            {
                this.AssignedControls.Add(groupBox);
            }
        }

        public void AddCheckBox()
        {
            var checkBox = CustomFormCheckBoxViewModel.Create();
            if (this.SelectedControl is CustomFormGroupBoxViewModel)
            {
                this.SelectedControl.AssignedControls.Add(checkBox);
            }
            else
            {
                this.AssignedControls.Add(checkBox);
            }
        }

        public void AddDateTime()
        {
            var dateTime = CustomFormDateTimeViewModel.Create();
            if (this.SelectedControl is CustomFormGroupBoxViewModel)
            {
                this.SelectedControl.AssignedControls.Add(dateTime);
            }
            else
            {
                this.AssignedControls.Add(dateTime);
            }
        }

        public void AddHeader()
        {
            var header = CustomFormHeaderViewModel.Create();
            // A new header starts with the New_Header resource text instead of being empty.
            header.Header = Resources.New_Header;
            if (this.SelectedControl is CustomFormGroupBoxViewModel)
            {
                this.SelectedControl.AssignedControls.Add(header);
            }
            else
            {
                this.AssignedControls.Add(header);
            }
        }

        public void AddComboBox()
        {
            var comboBox = CustomFormComboBoxViewModel.Create();
            if (this.SelectedControl is CustomFormGroupBoxViewModel)
            {
                this.SelectedControl.AssignedControls.Add(comboBox);
            }
            else
            {
                this.AssignedControls.Add(comboBox);
            }
        }

        /// <summary>
        /// Clears IsSelected across the whole tree first, so at most one control is flagged.
        /// Picking a container clears the selection. Passing null also clears it.
        /// </summary>
        public void SelectControl(CustomFormControlViewModel selectedControl)
        {
            if (this.IsCustomization)
            {
                this.UnselectControls(this.AssignedControls);
                if(selectedControl is CustomFormContainerViewModel)
                {
                    this.SelectedControl = null;
                }
                else
                {
                    this.SelectedControl = selectedControl;
                    if (this.SelectedControl != null)
                    {
                        this.SelectedControl.IsSelected = true;
                    }
                }
            }
        }

        public void GenerateXml()
        {
            var xDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            // The root element name and ID are fixed. GenerateCustomFormControl reads only the
            // root's children, not the root itself.
            var xElement = new XElement("DataLayoutControlEx", new XAttribute("ID", "DataLayoutControl"));
            xDoc.Add(xElement);

            foreach (var item in this.AssignedControls)
            {
                // Each root-level control is serialized recursively, together with its children.
                this.GenerateChildXml(xElement, item);
            }

            // XDocument.ToString omits the declaration, so it is prepended by hand. The layout is
            // stored as BOM, then declaration, then the unindented document. LoadXmlLayout and the
            // label checks strip the BOM again before parsing.
            this.XmlLayout = '\uFEFF' + xDoc.Declaration.ToString() + xDoc.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Builds one element per control, named LayoutGroupEx for group boxes and containers and
        /// Element for the rest. Every call creates a fresh ID: the type prefix plus a GUID in "N"
        /// format (32 hex digits, no hyphens), so IDs change on each save. Only the prefix is read
        /// back when loading.
        /// </summary>
        public void GenerateChildXml(XContainer xContainer, CustomFormControlViewModel customFormControl)
        {
            XElement xElement = null;

            if (customFormControl is CustomFormGroupBoxViewModel)
            {
                var customFormBox = (CustomFormGroupBoxViewModel)customFormControl;
                this.AddCollectionChangedEventHandler(customFormBox.AssignedControls);

                // Group boxes are always written as vertical with View="GroupBox". The Header
                // attribute is left out when Header is null, because XElement ignores null
                // content.
                xElement = new XElement("LayoutGroupEx",
                    new XAttribute("ID", "GroupBox" + Guid.NewGuid().ToString("N")),
                    new XAttribute("Orientation", "Vertical"),
                    new XAttribute("View", "GroupBox"),
                    customFormBox.Header != null ? new XAttribute("Header", customFormBox.Header ?? "") : null
                    );
            }
            if (customFormControl is CustomFormContainerViewModel)
            {
                var customFormContainer = (CustomFormContainerViewModel)customFormControl;
                this.AddCollectionChangedEventHandler(customFormContainer.AssignedControls);

                xElement = new XElement("LayoutGroupEx",
                    new XAttribute("ID", "Container" + Guid.NewGuid().ToString("N")),
                    new XAttribute("Orientation", customFormContainer.Orientation)
                    );
            }
            if (customFormControl is CustomFormTextBoxViewModel)
            {
                var customFormTextBox = (CustomFormTextBoxViewModel)customFormControl;

                xElement = new XElement("Element",
                    new XAttribute("ID", "TextBox" + Guid.NewGuid().ToString("N")),
                    new XAttribute("Label", customFormTextBox.Label ?? "")
                    );
            }
            if (customFormControl is CustomFormComboBoxViewModel)
            {
                var customFormComboBox = (CustomFormComboBoxViewModel)customFormControl;

                xElement = new XElement("Element",
                    new XAttribute("ID", "ComboBox" + Guid.NewGuid().ToString("N")),
                    new XAttribute("Label", ((CustomFormComboBoxViewModel)customFormControl).Label ?? ""),
                    (customFormComboBox.Items?.Any() ?? false) ? customFormComboBox.Items.Select(x => new XElement("Item", x)) : null
                    );
                xElement.Add(new XAttribute("Order", customFormComboBox.Order));
            }
            if (customFormControl is CustomFormDateTimeViewModel)
            {
                var customFormDateTime = (CustomFormDateTimeViewModel)customFormControl;

                xElement = new XElement("Element",
                    new XAttribute("ID", "DateTime" + Guid.NewGuid().ToString("N")),
                    new XAttribute("Label", customFormDateTime.Label ?? "")
                    );
            }
            if (customFormControl is CustomFormCheckBoxViewModel)
            {
                var customFormCheckBox = (CustomFormCheckBoxViewModel)customFormControl;

                xElement = new XElement("Element",
                    new XAttribute("ID", "CheckBox" + Guid.NewGuid().ToString("N")),
                    new XAttribute("Label", customFormCheckBox.Label ?? "")
                    );
            }
            if (customFormControl is CustomFormHeaderViewModel)
            {
                var customFormHeader = (CustomFormHeaderViewModel)customFormControl;

                xElement = new XElement("Element",
                    new XAttribute("ID", "HeaderItem" + Guid.NewGuid().ToString("N")),
                    customFormHeader.Header != null ? new XAttribute("Label", customFormHeader.Header ?? "") : null
                    );
            }

            // Width and Height are written only when set. Alignment is written only when it
            // differs from Stretch or Top, so a control still at those values reads back with
            // whatever alignment its new view model starts with.
            if (customFormControl.Width != null)
            {
                xElement.Add(new XAttribute("Width", customFormControl.Width));
            }
            if (customFormControl.Height != null)
            {
                xElement.Add(new XAttribute("Height", customFormControl.Height));
            }
            if (customFormControl.HorizontalAlignment != System.Windows.HorizontalAlignment.Stretch)
            {
                xElement.Add(new XAttribute("HorizontalAlignment", customFormControl.HorizontalAlignment));
            }
            if (customFormControl.VerticalAlignment != System.Windows.VerticalAlignment.Top)
            {
                xElement.Add(new XAttribute("VerticalAlignment", customFormControl.VerticalAlignment));
            }

            // The element is attached before recursing, so children nest under it in the same
            // order as AssignedControls.
            xContainer.Add(xElement);
            foreach (var assignedControl in customFormControl.AssignedControls)
            {
                this.GenerateChildXml(xElement, assignedControl);
            }
        }

        /// <summary>
        /// Depth-first over every level of the tree.
        /// </summary>
        private void UnselectControls(ObservableCollection<CustomFormControlViewModel> assignedControls)
        {
            foreach(var control in assignedControls)
            {
                control.IsSelected = false;
                this.UnselectControls(control.AssignedControls);
            }
        }

        /// <summary>
        /// Searches depth-first for the list that holds SelectedControl, starting at the given
        /// container or at the root when it is null. Example: if the selection sits inside group
        /// box G at the root, the root list misses, the call recurses into G, and the control is
        /// removed there.
        /// </summary>
        public void DeleteControl(CustomFormControlViewModel container)
        {
            ObservableCollection<CustomFormControlViewModel> customFormControls = container != null ? container.AssignedControls : this.AssignedControls;

            if (customFormControls.Contains(this.SelectedControl))
            {
                customFormControls.Remove(this.SelectedControl);
                // After the removal, the parent container may have one child left. It is
                // collapsed, shared sizes are recomputed for the whole form, and the selection is
                // cleared.
                this.RemoveUnusedContainers(container);
                this.SetSharedGroupSize(this);
                this.SelectedControl = null;
            }
            else
            {
                // ToList takes a snapshot because the recursive call can remove or insert items in
                // this list.
                foreach (var control in customFormControls.ToList())
                {
                    DeleteControl(control);
                }
            }
        }

        /// <summary>
        /// Depth-first search for the control whose AssignedControls directly holds the target. It
        /// compares references and returns null when the target is not in the tree.
        /// </summary>
        public ICustomForm GetCustomFormContainer(ICustomForm customFormContainer, ICustomForm selectedCustomForm)
        {
            foreach (var control in customFormContainer.AssignedControls)
            {
                if (control == selectedCustomForm)
                {
                    return customFormContainer;
                }
                else
                {
                    var container = this.GetCustomFormContainer(control, selectedCustomForm);
                    if (container != null)
                    {
                        return container;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Acts only on a container with exactly one child left, and puts that child in the
        /// container's place at the same index. Example: root [A, C[X, Y]], delete Y, and the root
        /// becomes [A, X].
        /// </summary>
        public void RemoveUnusedContainers(ICustomForm customFormContainer)
        {
            if (customFormContainer is CustomFormContainerViewModel && customFormContainer.AssignedControls.Count == 1)
            {
                var parentFormContainer = this.GetCustomFormContainer(this, customFormContainer);
                if (parentFormContainer != null)
                {
                    var index = parentFormContainer.AssignedControls.IndexOf((CustomFormContainerViewModel)customFormContainer);
                    parentFormContainer.AssignedControls.Remove((CustomFormContainerViewModel)customFormContainer);
                    parentFormContainer.AssignedControls.Insert(index, customFormContainer.AssignedControls[0]);

                    // If the parent is the form or a group box and the surviving child is itself a
                    // vertical container, that child is flattened as well. Its children are
                    // appended to the end of the parent's list, not at the old index.
                    if (parentFormContainer is CustomFormViewModel || parentFormContainer is CustomFormGroupBoxViewModel)
                    {
                        if ((customFormContainer.AssignedControls[0] as CustomFormContainerViewModel)?.Orientation == Orientation.Vertical)
                        {
                            parentFormContainer.AssignedControls.Remove(customFormContainer.AssignedControls[0]);
                            foreach (var control in customFormContainer.AssignedControls[0].AssignedControls)
                            {
                                parentFormContainer.AssignedControls.Add(control);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each child a size-group name built from its share of totalPercent. Shares are
        /// spread only inside a container with Horizontal orientation; elsewhere groupPercent is 0
        /// and every child gets "_0".
        /// </summary>
        public void SetSharedGroupSize(ICustomForm customFormContainer, double totalPercent = 100)
        {
            var parentVertical = (customFormContainer as CustomFormContainerViewModel)?.Orientation == Orientation.Horizontal;
            var groupPercent = !parentVertical ? 0 : totalPercent / (customFormContainer.AssignedControls.Count);
            
            foreach (var item in customFormContainer.AssignedControls)
            {
                // The name is "_" + round(index × groupPercent, 2) with '.' replaced by '_'.
                // Example: a horizontal container with 3 children and total 100 gives "_0",
                // "_33_33" and "_66_67".
                item.SharedGroupSize = "_" + Math.Round((customFormContainer.AssignedControls.IndexOf(item) * groupPercent), 2).ToString().Replace(".", "_");

                if (item.AssignedControls.Any())
                {
                    // Get container orientation
                    var vertical = parentVertical && item is CustomFormContainerViewModel && ((CustomFormContainerViewModel)item).Orientation == Orientation.Vertical;
                    // A vertical container inside a horizontal parent passes on the total divided
                    // by the parent's child count. Any other child with children passes on the
                    // same total.
                    this.SetSharedGroupSize(item, vertical ? totalPercent / (customFormContainer.AssignedControls.Count) : totalPercent);
                }
            }
        }

        public bool HasIllegalCharacters()
        {
            // Flags +, -, *, % or / anywhere in a label, e.g. "Cost-Total". Only ILabel controls
            // in the root list are checked; controls nested in group boxes or containers are not.
            var regex = new Regex(@"[+\-*%\/]");
            if (this.AssignedControls.OfType<ILabel>().Any(x => regex.IsMatch(x.Label)))
            {
                return true;
            }

            return false;
        }

        public bool HasLabel()
        {
            // Reads XmlLayout, so GenerateXml must run first. Any Element that is not a direct
            // child of an AvailableItems element fails when its Label is missing or blank. This
            // includes headers, whose Label is left out when Header is null. Group boxes are
            // LayoutGroupEx elements and are not checked.
            if (XDocument.Parse(this.XmlLayout.RemoveByteOrderMark()).Root.Descendants("Element").Any(x => x.Parent.Name != "AvailableItems" && string.IsNullOrWhiteSpace(x.Attribute("Label")?.Value)))
            {
                DXMessageBox.Show(Resources.Custom_form_objects_must_have_a_label, Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }

            return true;
        }

        public bool HasNoDuplicateLabels()
        {
            // Header items, group boxes and AvailableItems children are excluded. An element with
            // no ID is excluded too, because null == false is false. Labels are compared after
            // ConvertToNamingConvention, so two labels that convert to the same text count as
            // duplicates. Label.Value is read without a null check, which holds because Saving
            // runs HasLabel first and stops when it fails.
            if (XDocument.Parse(this.XmlLayout.RemoveByteOrderMark()).Root.Descendants("Element")
                .Where(x => x.Attribute("ID")?.Value.StartsWith("HeaderItem") == false 
                    && x.Attribute("ID")?.Value.StartsWith("GroupBox") == false 
                    && x.Parent.Name != "AvailableItems")
                .GroupBy(x => x.Attribute("Label").Value.ConvertToNamingConvention(this.NamingConvention))
                .Where(x => x.Count() > 1)
                .Any())
            {
                DXMessageBox.Show(Resources.Custom_form_input_objects_cannot_have_duplicate_labels, Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return false;
            }

            return true;
        }

        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            try
            {
                // Runs before the XML is generated and before IsSubmitting is set, so a rejected
                // label returns without regenerating the layout or turning on validation.
                if(HasIllegalCharacters())
                {
                    DXMessageBox.Show(Resources.Custom_form_labels_cannot_contain_special_characters, Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    return;
                }

                // Alphabetical combo boxes in the root list are sorted before GenerateXml, so the
                // stored Item order is the sorted one.
                foreach(var comboBox in this.AssignedControls.OfType<CustomFormComboBoxViewModel>().Where(x => x.Order == SortingMethods.Alphabetical))
                {
                    comboBox.Items = comboBox.Items.OrderBy(x => x).ToArray();
                }
                
                this.GenerateXml();

                // From here on, GetErrors reports its rules. The flag stays set after this save
                // attempt.
                IsSubmitting = true;
                // The && order matters: HasNoDuplicateLabels relies on HasLabel having confirmed
                // that every Label exists.
                if (!HasErrors && HasLabel() && HasNoDuplicateLabels())
                {
                    // An empty Href marks an item that has never been stored. The add call returns
                    // the stored item, which replaces Item so its new Key is used below.
                    if (string.IsNullOrEmpty(Href)) // New
                    {
                        Item.TypeName = "CustomForm";
                        Item = await GlobalContext.Client.AddGenericAsync(Folder, Item);
                    }
                    else // Update
                    {
                        await GlobalContext.Client.UpdateGenericAsync(Item);
                    }

                    // Cleared only after the client call succeeds. An exception skips this and
                    // leaves the document dirty.
                    ChangeTrackers.Clear();
                    IsDirty = false;

                    // Sends a refresh message with the key and name so other views can reload this
                    // folder's custom form.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "CustomForm", ItemKey = Item.Key, CommonName = Item.CommonName });
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown as a message built by HandleException instead of being
                // passed to the caller.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CustomFormViewModel), nameof(Saving)), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // The action handed to base.Delete is this lambda, which deletes the item through the
            // client, sends a refresh message and closes the document. A failure shows a message
            // and leaves the document open.
            action = async () => 
            {
                try
                {
                    await GlobalContext.Client.DeleteGenericAsync(Item);
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(GenericInfo), GenericTypeName = "CustomForm", ItemKey = Item.Key });
                    this.Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CustomFormViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            
            base.Delete(action);
        }
    }
}
