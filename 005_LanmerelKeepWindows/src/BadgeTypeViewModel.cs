/*
 * View model for editing one badge type in a document tab. It covers the card's expiry rule, the
 * size and orientation of its front and back faces, border and background styling, the designer's
 * field list and its assigned access levels. Create builds the instance through DevExpress
 * ViewModelSource, so setting a virtual property raises change notification and calls its matching
 * On...Changed method. Initialize then loads data in three dependent stages and infers the card
 * size preset. A Messenger registration made in the constructor reloads access levels, custom
 * forms or the current person when other views report changes for the same folder.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public partial class BadgeTypeViewModel : DocumentViewModel<BadgeTypeInfo>, INotifyDataErrorInfo
    {
        private IEnumerable<BadgeTypeInfo> BadgeTypes;

        private bool isSubmitting = false;

        #region [Expiry]

        public DateTime? AbsoluteExpiryDate
        {
            get => GetItemProperty(() => AbsoluteExpiryDate);
            set => SetItemProperty(() => AbsoluteExpiryDate, value);
        }

        public TimeSpan? SlidingExpirySpan
        {
            get => GetItemProperty(() => SlidingExpirySpan);
            set => SetItemProperty(() => SlidingExpirySpan, value);
        }

        public virtual ExpiryDateType ExpiryDateType { get; set; }

        /// <summary>
        /// Called when ExpiryDateType changes, so the two expiry modes never hold values at once.
        /// Sliding expiry clears the absolute date and restarts from one year plus the current
        /// Days. Exact expiry clears the span and proposes a date one year from today.
        /// </summary>
        public void OnExpiryDateTypeChanged()
        {
            if (ExpiryDateType == ExpiryDateType.SlidingExpiry)
            {
                Years = 1;
                // Called explicitly because setting Years to a value it already holds raises no
                // change, and the span must still be rebuilt.
                OnYearsChanged();
                AbsoluteExpiryDate = null;
            }
            else
            {
                SlidingExpirySpan = null;
                AbsoluteExpiryDate = DateTime.Today.AddYears(1);
            }

            // IsSlidingExpiry is computed, so it gets no notification of its own unless raised
            // here.
            RaisePropertyChanged(() => IsSlidingExpiry);
        }

        public virtual bool IsSlidingExpiry => ExpiryDateType == ExpiryDateType.SlidingExpiry;

        public virtual int Years { get; set; }

        /// <summary>
        /// Rebuilds the span from Years and Days using 365-day years, ignoring leap days. For
        /// example, Years 2 and Days 10 give a span of 740 days. Before initialization this does
        /// nothing, so values copied in by Create are not overwritten.
        /// </summary>
        public void OnYearsChanged()
        {
            if (IsInitialized)
            {
                // Math and logic to convert years & day to total days
                SlidingExpirySpan = new TimeSpan((365 * Years) + Days, 0, 0, 0);
            }
        }

        public virtual int Days { get; set; }

        /// <summary>
        /// Uses the same 365-per-year formula as OnYearsChanged, so either input recalculates the
        /// full span.
        /// </summary>
        public void OnDaysChanged()
        {
            if (IsInitialized)
            {
                SlidingExpirySpan = new TimeSpan((365 * Years) + Days, 0, 0, 0);
            }
        }

        #endregion [Expiry]

        #region [Designer]

        /// <summary>
        /// A new collection is built on every read. The badge itself comes first, followed by the
        /// filtered fields that are also ViewModels, ordered by CommonName. Entries that are not
        /// IDragResize fall back to the badge's DisplayName.
        /// </summary>
        public virtual ObservableCollection<ViewModel> AvailableItems => new ObservableCollection<ViewModel>(
            new BadgeTypeViewModel[] { this }.Concat(FilteredBadgeTypeFields.OfType<ViewModel>()
                .OrderBy(x => (x as IDragResize)?.CommonName ?? this.DisplayName)));

        #region [CustomForm]

        public virtual ObservableCollection<MessageTemplateInfo> Templates { get; set; }

        public MessageTemplateInfo LanmerelOneTemplate
        {
            get => GetProperty(() => LanmerelOneTemplate);
            set => SetProperty(() => LanmerelOneTemplate, value);
        }

        /// <summary>
        /// Runs only when the FilteredBadgeTypeFields property is replaced, not when items are
        /// added to or removed from the existing collection. That is why AvailableItems is
        /// re-raised here.
        /// </summary>
        protected void OnFilteredBadgeTypeFieldsChanged()
        {
            RaisePropertyChanged(() => AvailableItems);
        }

        public virtual ViewModel SelectedItem { get; set; }

        protected void OnSelectedItemChanged()
        {
            SelectionChanged();
        }

        #endregion [CustomForm]

        #region [BadgeSize]

        public BadgeTypeOrientations FrontOrientation
        {
            get => GetItemProperty(() => FrontOrientation);
            set => SetItemProperty(() => FrontOrientation, value);
        }

        public BadgeTypeOrientations BackOrientation
        {
            get => GetItemProperty(() => BackOrientation);
            set => SetItemProperty(() => BackOrientation, value);
        }

        /// <summary>
        /// Reads the orientation of the face currently shown, as chosen by IsBack. The setter
        /// writes Item's orientation directly rather than through FrontOrientation or
        /// BackOrientation, so only IsPortrait is raised.
        /// </summary>
        public bool IsPortrait
        {
            get => GlobalContext.GetBadgeOrientation(IsBack, Item);
            set
            {
                if (IsBack)
                {
                    Item.BackOrientation = value ? BadgeTypeOrientations.Portrait : BadgeTypeOrientations.Landscape;
                }
                else
                {
                    Item.FrontOrientation = value ? BadgeTypeOrientations.Portrait : BadgeTypeOrientations.Landscape;
                }

                RaisePropertyChanged(() => IsPortrait);
            }
        }

        public virtual bool IsBack { get; set; }

        public virtual ImageInfo ImageInfo { get; set; } = new ImageInfo();

        /// <summary>
        /// False when no folder is assigned yet, so GlobalContext is not consulted with a null
        /// folder.
        /// </summary>
        public bool IsEnterpriseInstance => this.Folder != null && GlobalContext.IsEnterpriseInstance(this.Folder);

        private PersonInfo CurrentPerson { get; set; }

        #endregion [BadgeSize]

        #region [Template]

        /// <summary>
        /// BadgeTypeFields holds every field on the badge. FilteredBadgeTypeFields is the subset
        /// shown in the designer and the source of AvailableItems.
        /// </summary>
        public virtual ObservableCollection<IDragResize> BadgeTypeFields { get; set; } = new ObservableCollection<IDragResize>();

        public virtual ObservableCollection<IDragResize> FilteredBadgeTypeFields { get; set; } = new ObservableCollection<IDragResize>();

        /// <summary>
        /// IdPhoto and Signature are filled by LoadPhotoId and LoadSignature. They stay null when
        /// the current person has no key, lacks permission, or the image returns NotFound.
        /// </summary>
        public virtual byte[] IdPhoto { get; set; }

        public virtual byte[] Signature { get; set; }

        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; } = new List<CustomFormItemViewModel>();

        public virtual ObservableCollection<ExpressionModel> Expressions { get; set; } = new ObservableCollection<ExpressionModel>();

        #endregion

        #region [Permissions]

        /// <summary>
        /// AccessLevels lists every access level found in the folder. AssignedAccessLevels lists
        /// the ones connected to this badge type. Each is replaced as a whole collection on reload.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedAccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual DelegateCommand RefreshAssociationsCommand { get; set; }

        #endregion [Permissions]

        public bool HasBadgePrinting => GlobalContext.HasBadgePrinting(this.Folder);

        #endregion [Designer]

        #region [Drag]

        [Browsable(false)]
        public string DisplayName => Properties.Resources.Badge;

        public virtual bool IsSelected { get; set; }

        [Category("Presentation")]
        [Display(Name = nameof(Properties.Resources.Border_Thickness), ResourceType = typeof(Properties.Resources))]
        public double BorderThickness
        {
            // Each styling property reads and writes the front or back value according to IsBack.
            // The designer edits whichever face is displayed.
            get => IsBack ? Item.BackBorderThickness : Item.FrontBorderThickness;
            set
            {
                if (IsBack)
                {
                    Item.BackBorderThickness = value;
                }
                else
                {
                    Item.FrontBorderThickness = value;
                }

                RaisePropertyChanged(() => BorderThickness);
            }
        }

        [Category("Presentation")]
        [Display(Name = nameof(Properties.Resources.Border_Brush), ResourceType = typeof(Properties.Resources))]
        public Color BorderBrush
        {
            get => GlobalContext.GetBadgeBorderBrush(IsBack, Item);
            set
            {
                if (IsBack)
                {
                    // Colors are stored on Item as the string form of the WPF Color, a hex ARGB
                    // value, and turned back into a Color by GlobalContext when read.
                    Item.BackBorderBrush = value.ToString();
                }
                else
                {
                    Item.FrontBorderBrush = value.ToString();
                }

                RaisePropertyChanged(() => BorderBrush);
            }
        }

        [Category("Presentation")]
        [Display(Name = nameof(Properties.Resources.Background_Color), ResourceType = typeof(Properties.Resources))]
        public Color BackgroundColor
        {
            get => GlobalContext.GetBadgeBackgroundColor(IsBack, Item);
            set
            {
                if (IsBack)
                {
                    Item.BackBackgroundColor = value.ToString();
                }
                else
                {
                    // The front background is stored in Item.BackgroundColor, which has no Front
                    // prefix, unlike the border properties.
                    Item.BackgroundColor = value.ToString();
                }

                RaisePropertyChanged(() => BackgroundColor);
            }
        }

        #region [Widgets]

        [Category("Size")]
        [Display(Name = nameof(Properties.Resources.Card_Type), ResourceType = typeof(Properties.Resources))]
        public virtual CardSizeType CardSize { get; set; }

        /// <summary>
        /// Applies the chosen preset to Width and Height, swapping the two in portrait. Custom
        /// resets the card to 323 by 202, or 202 by 323 in portrait. Nothing happens before
        /// initialization, so Initialize can set CardSize from the loaded dimensions.
        /// </summary>
        public void OnCardSizeChanged()
        {
            if (IsInitialized)
            {
                if (CardSize == CardSizeType.CR80_Standard)
                {
                    Width = IsPortrait ? 204.1322834645669d : 324.77480314960627d;
                    Height = IsPortrait ? 324.77480314960627d : 204.1322834645669d;
                }

                if (CardSize == CardSizeType.CR79_Edge_to_Edge)
                {
                    Width = IsPortrait ? 197.74488188976375d : 317.74488188976375d;
                    Height = IsPortrait ? 317.74488188976375d : 197.74488188976375d;
                }

                if (CardSize == CardSizeType.CR80_Over_the_Edge)
                {
                    Width = IsPortrait ? 211.5023622047244d : 331.20000000000005d;
                    Height = IsPortrait ? 331.20000000000005d : 211.5023622047244d;
                }

                if (CardSize == CardSizeType.Custom)
                {
                    Width = IsPortrait ? 202d : 323d;
                    Height = IsPortrait ? 323d : 202d;
                }

                RaisePropertyChanged(() => IsReadOnly);
            }
        }

        /// <summary>
        /// Item stores dimensions in landscape terms, so in portrait Width reads Item.Height and
        /// Height reads Item.Width. For example, Item 323 by 202 shown in portrait gives Width 202
        /// and Height 323. A stored zero falls back to 323 or 202.
        /// </summary>
        [Category("Size")]
        [Display(Name = nameof(Properties.Resources.Width), ResourceType = typeof(Properties.Resources))]
        public double Width
        {
            get
            {
                if (!IsBack && FrontOrientation == BadgeTypeOrientations.Landscape)
                {
                    return Item.Width == 0 ? 323d : Item.Width;
                }

                if (IsBack && BackOrientation == BadgeTypeOrientations.Landscape)
                {
                    return Item.Width == 0 ? 323d : Item.Width;
                }

                return Item.Height == 0 ? 202d : Item.Height;
            }
            set
            {
                // A face that is neither landscape nor portrait leaves Item unchanged but still
                // raises the change.
                if ((IsBack && BackOrientation == BadgeTypeOrientations.Landscape) || (!IsBack && FrontOrientation == BadgeTypeOrientations.Landscape))
                {
                    Item.Width = value;
                }

                if ((IsBack && BackOrientation == BadgeTypeOrientations.Portrait) || (!IsBack && FrontOrientation == BadgeTypeOrientations.Portrait))
                {
                    Item.Height = value;
                }

                RaisePropertyChanged(() => Width);
            }
        }

        [Category("Size")]
        [Display(Name = nameof(Properties.Resources.Height), ResourceType = typeof(Properties.Resources))]
        public double Height
        {
            get
            {
                if (!IsBack && FrontOrientation == BadgeTypeOrientations.Landscape)
                {
                    return Item.Height == 0 ? 202d : Item.Height;
                }

                if (IsBack && BackOrientation == BadgeTypeOrientations.Landscape)
                {
                    return Item.Height == 0 ? 202d : Item.Height;
                }

                return Item.Width == 0 ? 323d : Item.Width;
            }
            set
            {
                if ((IsBack && BackOrientation == BadgeTypeOrientations.Landscape) || (!IsBack && FrontOrientation == BadgeTypeOrientations.Landscape))
                {
                    Item.Height = value;
                }

                if ((IsBack && BackOrientation == BadgeTypeOrientations.Portrait) || (!IsBack && FrontOrientation == BadgeTypeOrientations.Portrait))
                {
                    Item.Width = value;
                }

                RaisePropertyChanged(() => Height);
            }
        }

        public bool IsReadOnly => false;

        #endregion [Widgets]
        #endregion [Drag]

        #region [Lifecycle]

        /// <summary>
        /// Registers for RefreshRequired with this instance as recipient, so the handler lives as
        /// long as the registration does. It only compares Folder.Key, so Folder must be assigned
        /// before any message arrives.
        /// </summary>
        protected BadgeTypeViewModel(BadgeTypeInfo item = null) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(AccessLevelInfo))
                    {
                        await LoadAccessLevels();
                    }

                    // Reloaded custom forms are reapplied to the current person so that
                    // Expressions reflect the new form items.
                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm")
                    {
                        await LoadCustomForms();

                        if (CurrentPerson != null)
                        {
                            GlobalContext.SetCustomFormData(CurrentPerson, CustomFormItems);
                            Expressions = GlobalContext.SetExpressionsForPerson(CurrentPerson, CurrentPerson.Addresses, CurrentPerson.CardAssignments, CustomFormItems);
                        }
                    }
                }

                if (x.Action == "LoadLicenses")
                {
                    RaisePropertyChanged(() => HasBadgePrinting);
                }

                // Renames matching assigned access levels in place, so the list shows the new name
                // without a reload.
                if ((x.ItemKey != null) && (x.CommonName != null))
                {
                    foreach (var association in AssignedAccessLevels.Where(y => y.Key == x.ItemKey))
                    {
                        association.CommonName = x.CommonName;
                    }
                }

                // Another view changed the signed-in person, so the person, their form data and
                // Expressions are rebuilt.
                if ((CurrentPerson != null) && (x.ItemKey == CurrentPerson.Key))
                {
                    await LoadCurrentPerson();

                    GlobalContext.SetCustomFormData(CurrentPerson, CustomFormItems);
                    Expressions = GlobalContext.SetExpressionsForPerson(CurrentPerson, CurrentPerson.Addresses, CurrentPerson.CardAssignments, CustomFormItems);
                }
            });
        }

        /// <summary>
        /// Returns a completed task; all setup here is synchronous. Data loading happens later in
        /// Initialize.
        /// </summary>
        public static Task<BadgeTypeViewModel> Create(FolderInfo folder, BadgeTypeInfo badgeType)
        {
            var viewModel = ViewModelSource.Create(() => new BadgeTypeViewModel(badgeType));
            viewModel.Caption = viewModel.CommonName ?? Properties.Resources.New_Badge_Type;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Mail/EditContact_16x16.png");
            viewModel.Folder = folder;

            // A new badge type starts with a one-year sliding expiry. The span is set directly
            // because OnYearsChanged does nothing before initialization.
            if (badgeType == null)
            {
                viewModel.Years = 1;
                viewModel.SlidingExpirySpan = new TimeSpan(365, 0, 0, 0);
            }
            else
            {
                if (viewModel.SlidingExpirySpan != null)
                {
                    // Splits the stored span back into Years and Days. For example, 740 days gives
                    // Years 2 and Days 10. Fractional days are truncated before the division.
                    viewModel.Years = (int)viewModel.SlidingExpirySpan.Value.TotalDays / 365;
                    viewModel.Days = (int)viewModel.SlidingExpirySpan.Value.TotalDays % 365;
                }
                else
                {
                    // A badge type without a sliding span is treated as having an exact expiry
                    // date.
                    viewModel.ExpiryDateType = ExpiryDateType.ExactExpiry;
                }

                viewModel.SetOrientation(viewModel.FrontOrientation == BadgeTypeOrientations.Portrait);
            }

            // Cleared last so that the property assignments made above do not leave a new editor
            // marked as modified.
            viewModel.IsDirty = false;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// The stages run in order because of their dependencies. LoadPhotoId and LoadSignature
        /// read CurrentPerson.Key, and LoadAssignedAccessLevels reads Item.Key. Before
        /// initialization the loaders rethrow, so any failure reaches the catch below, which
        /// reports it and closes the document.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(LoadItem(), LoadCurrentPerson(), LoadCustomForms(), LoadMessageTemplates());

                await Task.WhenAll(LoadPhotoId(), LoadSignature());

                await Task.WhenAll(LoadAssignedAccessLevels(), LoadAccessLevels(), LoadBadgeTypeFields());

                // CurrentPerson is never null here because LoadCurrentPerson substitutes an empty
                // person.
                GlobalContext.SetCustomFormData(CurrentPerson, CustomFormItems);
                Expressions = GlobalContext.SetExpressionsForPerson(CurrentPerson, CurrentPerson.Addresses, CurrentPerson.CardAssignments, CustomFormItems);

                // A badge type that has not been saved yet starts with the landscape CR80 standard
                // dimensions.
                if (Key == null)
                {
                    Width = 324.77480314960627d;
                    Height = 204.1322834645669d;
                }

                // Exact double comparisons work because the presets assign these same literals.
                // Both orientations map to the same preset, and any other size counts as Custom.
                CardSize = Width == 324.77480314960627d && Height == 204.1322834645669d ? CardSizeType.CR80_Standard :
                    Height == 324.77480314960627d && Width == 204.1322834645669d ? CardSizeType.CR80_Standard :
                    Width == 317.74488188976375d && Height == 197.74488188976375d ? CardSizeType.CR79_Edge_to_Edge :
                    Height == 317.74488188976375d && Width == 197.74488188976375d ? CardSizeType.CR79_Edge_to_Edge :
                    Width == 331.20000000000005d && Height == 211.5023622047244d ? CardSizeType.CR80_Over_the_Edge :
                    Height == 331.20000000000005d && Width == 211.5023622047244d ? CardSizeType.CR80_Over_the_Edge :
                    CardSizeType.Custom;

                // Collection handlers are attached only after loading, so filling the collections
                // during setup is not tracked.
                AddCollectionChangedEventHandler(AssignedAccessLevels);
                AddCollectionChangedEventHandler(BadgeTypeFields);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(Initialize)),
                    Properties.Resources.Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK);

                Close();
            }
        }

        /// <summary>
        /// The excluded properties are selection, view state or collections that reload from the
        /// server. Only the remaining properties go through the base handling.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Suppress dirty state on select
            if (e.PropertyName != nameof(IsSelected) && e.PropertyName != nameof(SelectedItem) && e.PropertyName != nameof(AccessLevels) && e.PropertyName != nameof(IsBack) && e.PropertyName != nameof(FilteredBadgeTypeFields) && e.PropertyName != nameof(CustomFormItems) &&
                e.PropertyName != nameof(AssignedAccessLevels) && e.PropertyName != nameof(Expressions) && e.PropertyName != nameof(IsPortrait) && e.PropertyName != nameof(HasBadgePrinting) && e.PropertyName != nameof(AvailableItems))
            {
                base.OnPropertyChanged(sender, e);
            }

            if (e.PropertyName == nameof(CommonName))
            {
                // A blank or whitespace name shows the default new-badge caption instead of an
                // empty tab title.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Badge_Type;
            }
        }

        #endregion [Lifecycle]

        #region [Load]

        /// <summary>
        /// Errors are only logged and never rethrown, even during initialization. A missing person
        /// or missing permission yields an empty person with empty address and card-assignment
        /// arrays, so later steps can dereference it.
        /// </summary>
        private async Task LoadCurrentPerson()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Person"))
                {
                    CurrentPerson = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(LoadCurrentPerson));
            }

            if (CurrentPerson == null)
            {
                CurrentPerson = new PersonInfo
                {
                    CardAssignments = new CardAssignmentInfo[0],
                    Addresses = new AddressInfo[0]
                };
            }
        }

        /// <summary>
        /// Only forms edited on the person are kept. Without read permission, or on an error, the
        /// previous list stays in place, which starts out empty.
        /// </summary>
        private async Task LoadCustomForms()
        {
            try
            {
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var generics = await GlobalContext.Client.GetGenericsAsync(this.Folder, "CustomForm");
                    this.CustomFormItems = generics.Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Person).ToList();
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(LoadCustomForms));
            }
        }

        /// <summary>
        /// A NotFound reply means the person has no ID photo and is silently ignored. Other errors
        /// rethrow during initialization and are only reported afterwards.
        /// </summary>
        private async Task LoadPhotoId()
        {
            try
            {
                if (CurrentPerson.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
                {
                    var imagePointer = await GlobalContext.Client.GetImageByCategoryAsync(CurrentPerson, "ID Photo");

                    IdPhoto = imagePointer.Image;
                }
            }
            catch (Exception ex)
            {
                if (ex is FailedOutcomeException outcomeException)
                {
                    var status = outcomeException.HttpStatus;

                    if (status == HttpStatusCode.NotFound)
                    {
                        return;
                    }
                }

                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(LoadPhotoId));
            }
        }

        /// <summary>
        /// Follows the same rules as LoadPhotoId, but for the image in the Signature category.
        /// </summary>
        private async Task LoadSignature()
        {
            try
            {
                if (CurrentPerson.Key != null && GlobalContext.HasReadPermission("ImagePointer"))
                {
                    var imagePointer = await GlobalContext.Client.GetImageByCategoryAsync(CurrentPerson, "Signature");

                    Signature = imagePointer.Image;
                }
            }
            catch (Exception ex)
            {
                if (ex is FailedOutcomeException outcomeException)
                {
                    var status = outcomeException.HttpStatus;

                    if (status == HttpStatusCode.NotFound)
                    {
                        return;
                    }
                }

                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(LoadSignature));
            }
        }

        /// <summary>
        /// An unsaved badge type has no key and no connections, so the collection keeps its initial
        /// empty value.
        /// </summary>
        public async Task LoadAssignedAccessLevels()
        {
            try
            {
                if (Item.Key != null)
                {
                    var associatedAccessLevels = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "AccessLevel")).OfType<AccessLevelInfo>();

                    AssignedAccessLevels = new ObservableCollection<AssociationViewModel>(
                        associatedAccessLevels
                            .OrderBy(x => x.CommonName)
                            .Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(LoadAssignedAccessLevels));
            }
        }

        /// <summary>
        /// Also called from the messenger handler when access levels change in the folder. After
        /// initialization its errors are reported instead of being thrown.
        /// </summary>
        public async Task LoadAccessLevels()
        {
            try
            {
                if (Folder != null)
                {
                    var availableAccessLevels = (await GlobalContext.Client.SearchAsync(Folder, "type:AccessLevel", 0, 1000, friendly: true)).OfType<AccessLevelInfo>();

                    AccessLevels = new ObservableCollection<AssociationViewModel>(
                        availableAccessLevels.OrderBy(x => x.CommonName)
                            .Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, nameof(BadgeTypeViewModel), nameof(LoadAccessLevels));
            }
        }

        #endregion [Load]
    }
}
