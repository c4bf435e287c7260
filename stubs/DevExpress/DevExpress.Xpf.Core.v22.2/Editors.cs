// Stand-in for DevExpress.Xpf.Editors (DevExpress.Xpf.Core v22.2): data editors with EditValue, change/validation events and
// their text/check/selection state kept in step. Templates, masks and popups are not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Editors {
    public class EditValueChangedEventArgs : RoutedEventArgs {
        public EditValueChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class EditValueChangingEventArgs : RoutedEventArgs {
        public EditValueChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; }
        public bool IsCancel { get; set; }
    }

    public class ValidationEventArgs : RoutedEventArgs {
        public ValidationEventArgs(object value) { Value = value; IsValid = true; }
        public object Value { get; }
        public bool IsValid { get; set; }
        public object ErrorContent { get; set; }
        public ErrorType ErrorType { get; set; }
    }

    public class OpenPopupEventArgs : RoutedEventArgs {
        public bool Cancel { get; set; }
    }

    public class EditorActivatedEventArgs : RoutedEventArgs { }

    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, TimeSpan }
    public enum GlyphKind { None, User, Custom, Apply, Cancel, Down, DropDown, Edit, Left, Minus, NextPage, Plus, PrevPage, Redo, Refresh, Right, Search, Undo, Up }

    public class BaseEdit : Control {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue),
                (d, value) => ((BaseEdit)d).CoerceEditValue(value)));
        public static readonly DependencyProperty IsReadOnlyProperty = Dp.Reg<BaseEdit, bool>(nameof(IsReadOnly));
        public static readonly DependencyProperty ShowBorderProperty = Dp.Reg<BaseEdit, bool>(nameof(ShowBorder), true);
        public static readonly DependencyProperty NullTextProperty = Dp.Reg<BaseEdit, string>(nameof(NullText));
        public static readonly DependencyProperty HasValidationErrorProperty = Dp.Reg<BaseEdit, bool>(nameof(HasValidationError));

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }
        public string NullText { get => (string)GetValue(NullTextProperty); set => SetValue(NullTextProperty, value); }
        public bool HasValidationError { get => (bool)GetValue(HasValidationErrorProperty); private set => SetValue(HasValidationErrorProperty, value); }
        public virtual string DisplayText => EditValue?.ToString() ?? string.Empty;

        public event EventHandler<EditValueChangedEventArgs> EditValueChanged;
        public event EventHandler<EditValueChangingEventArgs> EditValueChanging;
        public event EventHandler<ValidationEventArgs> Validate;
        public event EventHandler<EditorActivatedEventArgs> EditorActivated;

        // EditValueChanging may cancel a change: the old value is kept.
        object CoerceEditValue(object value) {
            var old = EditValue;
            if (EditValueChanging == null || Equals(old, value)) return value;
            var args = new EditValueChangingEventArgs(old, value);
            EditValueChanging(this, args);
            return args.IsCancel ? old : value;
        }

        protected virtual void OnEditValueChanged(object oldValue, object newValue) {
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }

        public bool DoValidate() {
            CommitText();
            var args = new ValidationEventArgs(EditValue);
            Validate?.Invoke(this, args);
            HasValidationError = !args.IsValid;
            return args.IsValid;
        }

        // Validation first takes what is typed (a token editor makes it a token).
        internal virtual void CommitText() { }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            base.OnGotKeyboardFocus(e);
            EditorActivated?.Invoke(this, new EditorActivatedEventArgs());
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            base.OnLostKeyboardFocus(e);
            if (!IsKeyboardFocusWithin) DoValidate();
        }
    }

    // Text and EditValue are kept in step.
    public class TextEditBase : BaseEdit {
        static TextEditBase() { EditorTemplates.Use<TextEditBase>(EditorTemplates.Text()); }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextEditBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextEditBase)d).OnTextChanged((string)e.NewValue)));
        public static readonly DependencyProperty TextWrappingProperty = Dp.Reg<TextEditBase, TextWrapping>(nameof(TextWrapping), TextWrapping.NoWrap);
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = Dp.Reg<TextEditBase, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility), ScrollBarVisibility.Hidden);
        public static readonly DependencyProperty AcceptsReturnProperty = Dp.Reg<TextEditBase, bool>(nameof(AcceptsReturn));
        public static readonly DependencyProperty MaskProperty = Dp.Reg<TextEditBase, string>(nameof(Mask));
        public static readonly DependencyProperty MaskTypeProperty = Dp.Reg<TextEditBase, MaskType>(nameof(MaskType));

        bool syncing;
        internal bool IsSyncingText => syncing;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public bool AcceptsReturn { get => (bool)GetValue(AcceptsReturnProperty); set => SetValue(AcceptsReturnProperty, value); }
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public MaskType MaskType { get => (MaskType)GetValue(MaskTypeProperty); set => SetValue(MaskTypeProperty, value); }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public override string DisplayText => Text ?? string.Empty;

        public void SelectAll() { SelectionStart = 0; SelectionLength = Text?.Length ?? 0; }

        protected override void OnEditValueChanged(object oldValue, object newValue) {
            if (!syncing) {
                syncing = true;
                try { Text = FormatEditValue(newValue); } finally { syncing = false; }
            }
            base.OnEditValueChanged(oldValue, newValue);
        }

        protected virtual string FormatEditValue(object value) => value?.ToString() ?? string.Empty;

        protected virtual void OnTextChanged(string text) {
            if (syncing) return;
            syncing = true;
            try { EditValue = text; } finally { syncing = false; }
        }
    }

    public class TextEdit : TextEditBase {
        public static readonly DependencyProperty AllowPrintEditorProperty = Dp.Reg<TextEdit, bool>(nameof(AllowPrintEditor));
        public static readonly DependencyProperty AllowReadOnlyRoutingProperty = Dp.Reg<TextEdit, bool>(nameof(AllowReadOnlyRouting));
        public static readonly DependencyProperty OpenPopupCommandProperty = Dp.Reg<TextEdit, ICommand>(nameof(OpenPopupCommand));
        public bool AllowPrintEditor { get => (bool)GetValue(AllowPrintEditorProperty); set => SetValue(AllowPrintEditorProperty, value); }
        public bool AllowReadOnlyRouting { get => (bool)GetValue(AllowReadOnlyRoutingProperty); set => SetValue(AllowReadOnlyRoutingProperty, value); }
        public ICommand OpenPopupCommand { get => (ICommand)GetValue(OpenPopupCommandProperty); set => SetValue(OpenPopupCommandProperty, value); }
    }

    public class MemoEdit : TextEdit {
        public static readonly DependencyProperty ShowIconProperty = Dp.Reg<MemoEdit, bool>(nameof(ShowIcon), true);
        public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }
    }

    public class PasswordBoxEdit : TextEditBase {
        static PasswordBoxEdit() { EditorTemplates.Use<PasswordBoxEdit>(EditorTemplates.Password()); }
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(nameof(Password), typeof(string), typeof(PasswordBoxEdit),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PasswordBoxEdit)d).Text = (string)e.NewValue));
        public static readonly DependencyProperty EditTemplateProperty = Dp.Reg<PasswordBoxEdit, ControlTemplate>(nameof(EditTemplate));
        public string Password { get => (string)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value); }
        public ControlTemplate EditTemplate { get => (ControlTemplate)GetValue(EditTemplateProperty); set => SetValue(EditTemplateProperty, value); }
        protected override void OnTextChanged(string text) { base.OnTextChanged(text); Password = text; }
    }

    public class ButtonInfo : ContentControl {
        public static readonly DependencyProperty CommandProperty = Dp.Reg<ButtonInfo, ICommand>(nameof(Command));
        public static readonly DependencyProperty GlyphKindProperty = Dp.Reg<ButtonInfo, GlyphKind>(nameof(GlyphKind));
        public static readonly DependencyProperty IsDefaultButtonProperty = Dp.Reg<ButtonInfo, bool>(nameof(IsDefaultButton));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public GlyphKind GlyphKind { get => (GlyphKind)GetValue(GlyphKindProperty); set => SetValue(GlyphKindProperty, value); }
        public bool IsDefaultButton { get => (bool)GetValue(IsDefaultButtonProperty); set => SetValue(IsDefaultButtonProperty, value); }
    }

    public class ButtonInfoCollection : ObservableCollection<ButtonInfo> { }

    public class ButtonEdit : TextEdit {
        static ButtonEdit() { EditorTemplates.Use<ButtonEdit>(EditorTemplates.Button()); }
        public static readonly DependencyProperty AllowDefaultButtonProperty = Dp.Reg<ButtonEdit, bool>(nameof(AllowDefaultButton), true);
        public static readonly DependencyProperty IsTextEditableProperty = Dp.Reg<ButtonEdit, bool>(nameof(IsTextEditable), true);
        readonly ButtonInfo defaultButton = new ButtonInfo { IsDefaultButton = true };

        public bool AllowDefaultButton { get => (bool)GetValue(AllowDefaultButtonProperty); set => SetValue(AllowDefaultButtonProperty, value); }
        public bool IsTextEditable { get => (bool)GetValue(IsTextEditableProperty); set => SetValue(IsTextEditableProperty, value); }
        public ButtonInfoCollection Buttons { get; } = new ButtonInfoCollection();
        public ReadOnlyObservableCollection<ButtonInfo> ActualButtons =>
            new ReadOnlyObservableCollection<ButtonInfo>(new ObservableCollection<ButtonInfo>(AllowDefaultButton ? new[] { defaultButton }.Concat(Buttons) : Buttons));

        public event RoutedEventHandler DefaultButtonClick;

        internal void RaiseDefaultButtonClick() => DefaultButtonClick?.Invoke(this, new RoutedEventArgs());
    }

    public class PopupBaseEdit : ButtonEdit {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupBaseEdit),
            new FrameworkPropertyMetadata(false, (d, e) => ((PopupBaseEdit)d).OnIsPopupOpenChanged((bool)e.NewValue), (d, v) => ((PopupBaseEdit)d).CoercePopupOpen((bool)v)));

        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }

        public event EventHandler<OpenPopupEventArgs> PopupOpening;

        public void ShowPopup() => IsPopupOpen = true;
        public void ClosePopup() => IsPopupOpen = false;

        protected virtual bool CanShowPopupCore() => !IsReadOnly;

        object CoercePopupOpen(bool open) {
            if (!open) return false;
            if (!CanShowPopupCore()) return false;
            var args = new OpenPopupEventArgs();
            PopupOpening?.Invoke(this, args);
            return !args.Cancel;
        }

        void OnIsPopupOpenChanged(bool open) {
            if (open) OnPopupOpened(); else OnPopupClosed();
        }

        protected virtual void OnPopupOpened() { }
        protected virtual void OnPopupClosed() { }
    }

    public class DateEditPickerStyleSettings { }

    public class DateEdit : PopupBaseEdit {
        static DateEdit() { EditorTemplates.Use<DateEdit>(EditorTemplates.Date()); }
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(nameof(DateTime), typeof(DateTime), typeof(DateEdit),
            new FrameworkPropertyMetadata(System.DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateEdit)d).EditValue = e.NewValue));
        public DateTime DateTime { get => (DateTime)GetValue(DateTimeProperty); set => SetValue(DateTimeProperty, value); }

        protected override void OnEditValueChanged(object oldValue, object newValue) {
            if (newValue is DateTime date) DateTime = date;
            base.OnEditValueChanged(oldValue, newValue);
        }
    }

    public class SpinEdit : ButtonEdit {
        public static readonly DependencyProperty EditValueTypeProperty = Dp.Reg<SpinEdit, Type>(nameof(EditValueType), typeof(decimal));
        public Type EditValueType { get => (Type)GetValue(EditValueTypeProperty); set => SetValue(EditValueTypeProperty, value); }

        // Typed text is converted to EditValueType.
        protected override void OnTextChanged(string text) {
            if (IsSyncingText) return;
            if (EditValueType != null && decimal.TryParse(text, out var number)) EditValue = Convert.ChangeType(number, EditValueType);
            else base.OnTextChanged(text);
        }
    }

    public class CheckEdit : BaseEdit {
        static CheckEdit() { EditorTemplates.Use<CheckEdit>(EditorTemplates.Check()); }
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(CheckEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CheckEdit)d).OnIsCheckedChanged((bool?)e.NewValue)));
        public static readonly DependencyProperty ContentProperty = Dp.Reg<CheckEdit, object>(nameof(Content));
        public static readonly DependencyProperty IsThreeStateProperty = Dp.Reg<CheckEdit, bool>(nameof(IsThreeState));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        void OnIsCheckedChanged(bool? value) {
            EditValue = value;
            var handler = value == true ? Checked : value == false ? Unchecked : Indeterminate;
            handler?.Invoke(this, new RoutedEventArgs());
        }

        protected override void OnEditValueChanged(object oldValue, object newValue) {
            IsChecked = newValue as bool?;
            base.OnEditValueChanged(oldValue, newValue);
        }

    }

    public class ImageEdit : BaseEdit {
        static ImageEdit() { EditorTemplates.Use<ImageEdit>(EditorTemplates.Image()); }
        public static readonly DependencyProperty SourceProperty = Dp.Reg<ImageEdit, ImageSource>(nameof(Source));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class InplaceBaseEdit : FrameworkElement { }

    // Items, the selected item and EditValue (through ValueMember) are kept in step.
    public class LookUpEditBase : PopupBaseEdit {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, (d, e) => ((LookUpEditBase)d).SyncSelection()));
        public static readonly DependencyProperty DisplayMemberProperty = Dp.Reg<LookUpEditBase, string>(nameof(DisplayMember));
        public static readonly DependencyProperty ValueMemberProperty = Dp.Reg<LookUpEditBase, string>(nameof(ValueMember));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((LookUpEditBase)d).OnSelectedItemChanged(e.NewValue)));
        public static readonly DependencyProperty ImmediatePopupProperty = Dp.Reg<LookUpEditBase, bool>(nameof(ImmediatePopup));
        public static readonly DependencyProperty IncrementalFilteringProperty = Dp.Reg<LookUpEditBase, bool?>(nameof(IncrementalFiltering));
        public static readonly DependencyProperty AutoCompleteProperty = Dp.Reg<LookUpEditBase, bool>(nameof(AutoComplete));

        bool selecting;

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool ImmediatePopup { get => (bool)GetValue(ImmediatePopupProperty); set => SetValue(ImmediatePopupProperty, value); }
        public bool? IncrementalFiltering { get => (bool?)GetValue(IncrementalFilteringProperty); set => SetValue(IncrementalFilteringProperty, value); }
        public bool AutoComplete { get => (bool)GetValue(AutoCompleteProperty); set => SetValue(AutoCompleteProperty, value); }
        public bool ValidateOnTextInput { get; set; } = true;
        public bool AssignNullValueOnClearingEditText { get; set; }
        public bool ClearSelectionOnBackspace { get; set; }
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        protected IEnumerable ActualItems => ItemsSource as IEnumerable ?? Items;
        public int SelectedIndex => IndexOf(SelectedItem);

        int IndexOf(object item) {
            var index = 0;
            foreach (var candidate in ActualItems) { if (Equals(candidate, item)) return index; index++; }
            return -1;
        }

        protected object GetMember(object item, string member) =>
            item == null || string.IsNullOrEmpty(member) ? item : item.GetType().GetProperty(member)?.GetValue(item);

        // A multiple-selection editor keeps the values of all its selected items in EditValue (ListBoxEdit).
        protected virtual bool IsMultiSelect => false;

        void OnSelectedItemChanged(object item) {
            if (selecting || IsMultiSelect) return;
            selecting = true;
            try { EditValue = GetMember(item, ValueMember); } finally { selecting = false; }
        }

        void SyncSelection() {
            if (selecting || IsMultiSelect) return;
            selecting = true;
            try { SelectedItem = ActualItems.Cast<object>().FirstOrDefault(item => Equals(GetMember(item, ValueMember), EditValue)); } finally { selecting = false; }
        }

        protected override void OnEditValueChanged(object oldValue, object newValue) {
            SyncSelection();
            base.OnEditValueChanged(oldValue, newValue);
        }

        protected override string FormatEditValue(object value) => GetMember(SelectedItem, DisplayMember)?.ToString() ?? base.FormatEditValue(value);
    }

    // The operation modes of a ComboBoxEdit (StyleSettings).
    public class BaseEditStyleSettings { }

    // Checked: EditValue is a List<object> of the checked items' values (ValueMember).
    public class CheckedComboBoxStyleSettings : BaseEditStyleSettings { }

    // Token and checked token: as checked, and a typed entry becomes a token, added to EditValue (the value of the item it names, else the text).
    public class TokenComboBoxStyleSettings : BaseEditStyleSettings { }
    public class CheckedTokenComboBoxStyleSettings : CheckedComboBoxStyleSettings { }

    public class ComboBoxEdit : LookUpEditBase {
        static ComboBoxEdit() { EditorTemplates.Use<ComboBoxEdit>(EditorTemplates.Combo()); }
        public static readonly DependencyProperty StyleSettingsProperty = DependencyProperty.Register(nameof(StyleSettings), typeof(BaseEditStyleSettings), typeof(ComboBoxEdit),
            new FrameworkPropertyMetadata(null, (d, e) => ((ComboBoxEdit)d).OnStyleSettingsChanged()));
        EditStrategyBase editStrategy;
        ItemsControl checkList;

        public ComboBoxEdit() {
            Loaded += (sender, e) => OnLoadedInternal();
        }

        public BaseEditStyleSettings StyleSettings { get => (BaseEditStyleSettings)GetValue(StyleSettingsProperty); set => SetValue(StyleSettingsProperty, value); }
        protected override bool IsMultiSelect => StyleSettings is CheckedComboBoxStyleSettings || StyleSettings is TokenComboBoxStyleSettings;
        bool IsTokenEditor => StyleSettings is TokenComboBoxStyleSettings || StyleSettings is CheckedTokenComboBoxStyleSettings;

        // The checked modes are drawn as a check box per item, the token modes with a text box above them for a new token.
        void OnStyleSettingsChanged() {
            if (IsMultiSelect) Template = new ControlTemplate(typeof(ComboBoxEdit)) { VisualTree = EditorTemplates.Checked(IsTokenEditor) };
            Text = FormatEditValue(EditValue);
        }

        // Each item's check box (and one for each entry of EditValue that is no item's value, a token) is checked when its value is
        // in EditValue; a click sets EditValue to the checked values.
        internal void ShowChecked(ItemsControl list = null) {
            checkList = list ?? checkList;
            if (checkList == null || !IsMultiSelect) return;
            var values = (EditValue as IList)?.Cast<object>().ToList() ?? new List<object>();
            var boxes = ActualItems.Cast<object>().Select(item => new CheckBox { Content = GetMember(item, DisplayMember), Tag = GetMember(item, ValueMember) }).ToList();
            boxes.AddRange(values.Where(value => !boxes.Any(box => Equals(box.Tag, value))).Select(value => new CheckBox { Content = value, Tag = value }));
            foreach (var box in boxes) {
                box.IsChecked = values.Contains(box.Tag);
                box.Click += (sender, e) => EditValue = boxes.Where(x => x.IsChecked == true).Select(x => x.Tag).ToList();
            }
            checkList.ItemsSource = boxes;
        }

        protected override void OnEditValueChanged(object oldValue, object newValue) {
            base.OnEditValueChanged(oldValue, newValue);
            ShowChecked();
        }

        protected override string FormatEditValue(object value) => IsMultiSelect ? string.Empty : base.FormatEditValue(value);

        internal override void CommitText() {
            var text = Text?.Trim();
            if (!IsTokenEditor || string.IsNullOrEmpty(text)) return;
            var item = ActualItems.Cast<object>().FirstOrDefault(x => string.Equals(GetMember(x, DisplayMember)?.ToString(), text, StringComparison.CurrentCultureIgnoreCase));
            EditValue = ((EditValue as IList)?.Cast<object>() ?? Enumerable.Empty<object>()).Concat(new[] { item == null ? text : GetMember(item, ValueMember) }).ToList();
        }

        // Items that come or go (a list filled later) are shown.
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if (e.Property != ItemsSourceProperty) return;
            if (e.OldValue is INotifyCollectionChanged old) CollectionChangedEventManager.RemoveHandler(old, OnItemsChanged);
            if (e.NewValue is INotifyCollectionChanged items) CollectionChangedEventManager.AddHandler(items, OnItemsChanged);
            ShowChecked();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowChecked();

        internal EditStrategyBase EditStrategy => editStrategy ?? (editStrategy = CreateEditStrategy());

        protected virtual void OnLoadedInternal() { }
        protected virtual EditStrategyBase CreateEditStrategy() => new ComboBoxEditStrategy(this);

        protected override void OnTextChanged(string text) {
            if (IsSyncingText || IsMultiSelect) return;
            if (EditStrategy is ComboBoxEditStrategy strategy) strategy.ChangeText(text, ImmediatePopup);
            else base.OnTextChanged(text);
        }

        internal void ApplyText(string text) => base.OnTextChanged(text);
    }

    public class ListBoxEdit : LookUpEditBase {
        static ListBoxEdit() { EditorTemplates.Use<ListBoxEdit>(EditorTemplates.List()); }

        // Multiple or Extended: EditValue is a List<object> of the selected items' values (ValueMember).
        public static readonly DependencyProperty SelectionModeProperty = Dp.Reg<ListBoxEdit, SelectionMode>(nameof(SelectionMode));
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        protected override bool IsMultiSelect => SelectionMode != SelectionMode.Single;

        internal void SelectItems(IList items) => EditValue = items.Cast<object>().Select(item => GetMember(item, ValueMember)).ToList();
    }

    // The editors are drawn by the stock WPF controls, bound to the editor's properties.
    static class EditorTemplates {
        public static void Use<T>(FrameworkElementFactory root) =>
            Control.TemplateProperty.OverrideMetadata(typeof(T), new FrameworkPropertyMetadata(new ControlTemplate(typeof(T)) { VisualTree = root }));

        static void Bind(FrameworkElementFactory factory, DependencyProperty property, string path, bool twoWay = false) =>
            factory.SetBinding(property, new System.Windows.Data.Binding(path) {
                RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent,
                Mode = twoWay ? System.Windows.Data.BindingMode.TwoWay : System.Windows.Data.BindingMode.OneWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            });

        public static FrameworkElementFactory Text() {
            var box = new FrameworkElementFactory(typeof(TextBox));
            Bind(box, TextBox.TextProperty, nameof(TextEditBase.Text), true);
            Bind(box, TextBox.IsReadOnlyProperty, nameof(BaseEdit.IsReadOnly));
            Bind(box, TextBox.TextWrappingProperty, nameof(TextEditBase.TextWrapping));
            Bind(box, TextBox.AcceptsReturnProperty, nameof(TextEditBase.AcceptsReturn));
            Bind(box, ScrollViewer.VerticalScrollBarVisibilityProperty, nameof(TextEditBase.VerticalScrollBarVisibility));
            Bind(box, Control.VerticalContentAlignmentProperty, nameof(Control.VerticalContentAlignment));
            Bind(box, Control.HorizontalContentAlignmentProperty, nameof(Control.HorizontalContentAlignment));
            return box;
        }

        public static FrameworkElementFactory Button() {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var button = new FrameworkElementFactory(typeof(System.Windows.Controls.Button));
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            button.SetValue(ContentControl.ContentProperty, "...");
            button.SetBinding(UIElement.VisibilityProperty, new System.Windows.Data.Binding(nameof(ButtonEdit.AllowDefaultButton)) {
                RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter(),
            });
            button.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
                ((((FrameworkElement)sender).TemplatedParent) as ButtonEdit)?.RaiseDefaultButtonClick()));
            panel.AppendChild(button);
            var text = Text();
            Bind(text, TextBox.IsEnabledProperty, nameof(ButtonEdit.IsTextEditable));
            panel.AppendChild(text);
            return panel;
        }

        public static FrameworkElementFactory Password() {
            var box = new FrameworkElementFactory(typeof(PasswordBox));
            box.AddHandler(PasswordBox.PasswordChangedEvent, new RoutedEventHandler((sender, e) => {
                var box2 = (PasswordBox)sender;
                if (box2.TemplatedParent is PasswordBoxEdit editor) editor.Password = box2.Password;
            }));
            Bind(box, Control.VerticalContentAlignmentProperty, nameof(Control.VerticalContentAlignment));
            return box;
        }

        public static FrameworkElementFactory Date() {
            var picker = new FrameworkElementFactory(typeof(DatePicker));
            Bind(picker, DatePicker.SelectedDateProperty, nameof(BaseEdit.EditValue), true);
            return picker;
        }

        public static FrameworkElementFactory Check() {
            var box = new FrameworkElementFactory(typeof(CheckBox));
            Bind(box, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, nameof(CheckEdit.IsChecked), true);
            Bind(box, System.Windows.Controls.Primitives.ToggleButton.IsThreeStateProperty, nameof(CheckEdit.IsThreeState));
            Bind(box, ContentControl.ContentProperty, nameof(CheckEdit.Content));
            return box;
        }

        public static FrameworkElementFactory Image() {
            var image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            Bind(image, System.Windows.Controls.Image.SourceProperty, nameof(ImageEdit.Source));
            return image;
        }

        public static FrameworkElementFactory Combo() {
            var combo = new FrameworkElementFactory(typeof(ComboBox));
            Bind(combo, ItemsControl.ItemsSourceProperty, nameof(LookUpEditBase.ItemsSource));
            Bind(combo, ItemsControl.DisplayMemberPathProperty, nameof(LookUpEditBase.DisplayMember));
            Bind(combo, System.Windows.Controls.Primitives.Selector.SelectedItemProperty, nameof(LookUpEditBase.SelectedItem), true);
            Bind(combo, ComboBox.IsEditableProperty, nameof(ButtonEdit.IsTextEditable));
            Bind(combo, ComboBox.IsReadOnlyProperty, nameof(BaseEdit.IsReadOnly));
            Bind(combo, ComboBox.IsDropDownOpenProperty, nameof(PopupBaseEdit.IsPopupOpen), true);
            return combo;
        }

        // Checked modes: the check boxes ComboBoxEdit.ShowChecked makes, side by side; token modes: under the text box for a new token.
        public static FrameworkElementFactory Checked(bool tokens) {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            if (tokens) {
                var text = Text();
                text.SetValue(DockPanel.DockProperty, Dock.Top);
                panel.AppendChild(text);
            }
            var list = new FrameworkElementFactory(typeof(ItemsControl));
            list.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))));
            list.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler((sender, e) =>
                (((FrameworkElement)sender).TemplatedParent as ComboBoxEdit)?.ShowChecked((ItemsControl)sender)));
            panel.AppendChild(list);
            return panel;
        }

        public static FrameworkElementFactory List() {
            var list = new FrameworkElementFactory(typeof(ListBox));
            Bind(list, ItemsControl.ItemsSourceProperty, nameof(LookUpEditBase.ItemsSource));
            Bind(list, ItemsControl.DisplayMemberPathProperty, nameof(LookUpEditBase.DisplayMember));
            Bind(list, System.Windows.Controls.Primitives.Selector.SelectedItemProperty, nameof(LookUpEditBase.SelectedItem), true);
            Bind(list, ListBox.SelectionModeProperty, nameof(ListBoxEdit.SelectionMode));
            list.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler((sender, e) => {
                var box = (ListBox)sender;
                if (box.TemplatedParent is ListBoxEdit editor && editor.SelectionMode != SelectionMode.Single) editor.SelectItems(box.SelectedItems);
            }));
            return list;
        }
    }

    // {dxe:EnumItemsSource EnumType=...}: the values of an enum as EnumMemberInfo items.
    public class EnumItemsSourceExtension : MarkupExtension {
        public EnumItemsSourceExtension() { }
        public EnumItemsSourceExtension(Type enumType) { EnumType = enumType; }
        public Type EnumType { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider) =>
            Enum.GetValues(EnumType).Cast<object>().Select(value => new EnumMemberInfo(value, value.ToString())).ToArray();
    }
}

namespace DevExpress.Xpf.Editors.EditStrategy {
    public class ChangeTextItem {
        public ChangeTextItem(string text) { Text = text; }
        public string Text { get; }
    }

    public abstract class EditStrategyBase {
        protected EditStrategyBase(BaseEdit editor) { Editor = editor; }
        protected BaseEdit Editor { get; }
    }

    public class ComboBoxEditStrategy : EditStrategyBase {
        public ComboBoxEditStrategy(ComboBoxEdit editor) : base(editor) { }
        protected new ComboBoxEdit Editor => (ComboBoxEdit)base.Editor;

        internal void ChangeText(string text, bool showPopup) => ProcessChangeText(new ChangeTextItem(text), showPopup);

        // Typed text selects the first item whose display text starts with it.
        protected virtual void ProcessChangeText(ChangeTextItem item, bool showPopup = true) {
            var editor = Editor;
            var match = string.IsNullOrEmpty(item.Text) ? null : FindItem(editor, item.Text);
            if (match != null) editor.SelectedItem = match;
            else if (string.IsNullOrEmpty(item.Text) && editor.AssignNullValueOnClearingEditText) editor.EditValue = null;
            else if (editor.SelectedItem == null && editor.ItemsSource == null) editor.ApplyText(item.Text);
            if (showPopup && !string.IsNullOrEmpty(item.Text) && editor.IsKeyboardFocusWithin) editor.IsPopupOpen = true;
        }

        // An item shown exactly as the text wins over one that only starts with it.
        static object FindItem(ComboBoxEdit editor, string text) {
            object prefixMatch = null;
            foreach (var candidate in (editor.ItemsSource as IEnumerable) ?? editor.Items) {
                var display = (string.IsNullOrEmpty(editor.DisplayMember) ? candidate : candidate?.GetType().GetProperty(editor.DisplayMember)?.GetValue(candidate))?.ToString();
                if (string.Equals(display, text, StringComparison.CurrentCultureIgnoreCase)) return candidate;
                if (prefixMatch == null && display?.StartsWith(text, StringComparison.CurrentCultureIgnoreCase) == true) prefixMatch = candidate;
            }
            return prefixMatch;
        }
    }
}

namespace DevExpress.Xpf.Editors.DateNavigator {
    public enum DateNavigatorCalendarView { Month, Year, Years, YearsGroup }

    // Over the WPF Calendar: CurrentDateText follows the shown month, and the visible range is the six weeks a month page shows.
    // A range of days is picked by dragging over them (or with Shift): SelectedDates holds the picked days in order, and dates
    // set to it are picked as the range from the first to the last.
    public class DateNavigator : Calendar {
        public static readonly DependencyProperty CalendarViewProperty = Dp.Reg<DateNavigator, DateNavigatorCalendarView>(nameof(CalendarView));
        public static readonly DependencyProperty CurrentDateTextProperty = Dp.Reg<DateNavigator, string>(nameof(CurrentDateText));
        public static readonly DependencyProperty SelectedDatesProperty = DependencyProperty.Register(nameof(SelectedDates), typeof(IList<DateTime>), typeof(DateNavigator),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateNavigator)d).PickDates()));

        bool picking;

        public DateNavigator() {
            DisplayDateChanged += (sender, e) => UpdateCurrentDateText();
            DisplayModeChanged += (sender, e) => CalendarView = DisplayMode == CalendarMode.Year ? DateNavigatorCalendarView.Year
                : DisplayMode == CalendarMode.Decade ? DateNavigatorCalendarView.Years : DateNavigatorCalendarView.Month;
            SelectionMode = CalendarSelectionMode.SingleRange;
            SelectedDatesChanged += (sender, e) => OnDatesPicked();
            UpdateCurrentDateText();
        }

        public DateNavigatorCalendarView CalendarView { get => (DateNavigatorCalendarView)GetValue(CalendarViewProperty); set => SetValue(CalendarViewProperty, value); }
        public string CurrentDateText { get => (string)GetValue(CurrentDateTextProperty); private set => SetValue(CurrentDateTextProperty, value); }
        public new IList<DateTime> SelectedDates { get => (IList<DateTime>)GetValue(SelectedDatesProperty); set => SetValue(SelectedDatesProperty, value); }

        void OnDatesPicked() {
            if (picking || base.SelectedDates.Count == 0) return;
            picking = true;
            try { SelectedDates = new ObservableCollection<DateTime>(base.SelectedDates.OrderBy(date => date)); } finally { picking = false; }
        }

        void PickDates() {
            if (picking) return;
            picking = true;
            try {
                base.SelectedDates.Clear();
                if (SelectedDates?.Count > 0) base.SelectedDates.AddRange(SelectedDates.Min(), SelectedDates.Max());
            } finally { picking = false; }
        }

        void UpdateCurrentDateText() => CurrentDateText = DisplayDate.ToString("Y", System.Globalization.CultureInfo.CurrentCulture);

        public void CalculateVisibleDateRange(bool includeNextPrevMonthDays, out DateTime start, out DateTime end) {
            var first = new DateTime(DisplayDate.Year, DisplayDate.Month, 1);
            if (!includeNextPrevMonthDays) {
                start = first;
                end = first.AddMonths(1).AddDays(-1);
                return;
            }
            var offset = ((int)first.DayOfWeek - (int)FirstDayOfWeek + 7) % 7;
            start = first.AddDays(-offset);
            end = start.AddDays(41);
        }
    }
}

namespace DevExpress.Xpf.Editors.Settings {
    public class BaseEditSettings : DependencyObject {
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
    }

    public class TextEditSettings : BaseEditSettings {
        public string Mask { get; set; }
        public MaskType MaskType { get; set; }
        public bool MaskUseAsDisplayFormat { get; set; }
    }

    public class CheckEditSettings : BaseEditSettings { }

    public class ComboBoxEditSettings : TextEditSettings {
        public object ItemsSource { get; set; }
        public bool IsTextEditable { get; set; } = true;
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
    }

    public class DateEditSettings : TextEditSettings {
        public DateEditPickerStyleSettings StyleSettings { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Filtering {
    public class FilterColumn {
        public string FieldName { get; set; }
        public object ColumnCaption { get; set; }
        public Type ColumnType { get; set; }
        public DevExpress.Xpf.Editors.Settings.BaseEditSettings EditSettings { get; set; }
    }
}
