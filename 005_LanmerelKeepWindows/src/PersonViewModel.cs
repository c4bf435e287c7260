/*
 * Backs the editor for one person record (PersonInfo), with editable fields for names, moniker, ID
 * photo, signature, secure PIN and restriction, plus many collections of access, intrusion,
 * elevator and card assignments. Virtual properties follow the DevExpress POCO convention, where a
 * change to X calls the matching OnXChanged method, and most badge behaviour hangs off those
 * callbacks. Choosing a badge type key resolves it from BadgeTypes, copies it to the print key
 * and, once IsInitialized, reloads badge fields and default access levels. Opening the badge view
 * builds the card list and Expressions, then runs OnAssignedUseCardChanged, which writes card
 * values into Expressions and refreshes barcode and text fields. Badge geometry and feature flags
 * are read from GlobalContext for the current badge type or Folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DevExpress.Drawing;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Printing;
using Flurl;
using Image = System.Drawing.Image;
using ImageConverter = System.Drawing.ImageConverter;
using Size = System.Windows.Size;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        public bool IsARootUser = false;  // don't show folder assignment if a root user
        bool isSubmitting;

        public string GivenName
        {
            get => GetItemProperty(() => GivenName);
            set
            {
                SetItemProperty(() => GivenName, value);
                // CommonName is rebuilt on every change as "Surname, GivenName", e.g. Surname
                // "Lee" and GivenName "Jo" give "Lee, Jo", and with only Surname set, "Lee, ".
                // When both are empty, the localized New_Person text is used instead.
                CommonName = string.IsNullOrEmpty(Surname) && string.IsNullOrEmpty(GivenName) ? Properties.Resources.New_Person : $"{Surname}, {GivenName}";
            }
        }

        public string Surname
        {
            get => GetItemProperty(() => Surname);
            set
            {
                SetItemProperty(() => Surname, value);
                // Same rule as the GivenName setter, so CommonName stays in step whichever part is
                // edited.
                CommonName = string.IsNullOrEmpty(Surname) && string.IsNullOrEmpty(GivenName) ? Properties.Resources.New_Person : $"{Surname}, {GivenName}";
            }
        }

        /// <summary>
        /// Holds the stored moniker, against which the edited Moniker text is compared to set
        /// IsMonikerDirty.
        /// </summary>
        public MonikerItem PersonMoniker { get; set; }

        public string Moniker
        {
            get => GetProperty(() => Moniker);
            set
            {
                SetProperty(() => Moniker, value);
                // With no PersonMoniker the left side is null, so any non-null value marks it
                // dirty and a null value does not.
                IsMonikerDirty = PersonMoniker?.Nickname != value;
            }
        }

        public virtual bool IsMonikerDirty { get; set; }

        public string DomainName { get; set; } = string.Empty;

        /// <summary>
        /// Stored ID photo. IdPhotoImage holds the bytes being edited and IsPhotoDirty compares the
        /// two.
        /// </summary>
        private ImageInfo IdPhoto { get; set; }

        public virtual byte[] IdPhotoImage
        {
            get => GetProperty(() => IdPhotoImage);
            set
            {
                SetProperty(() => IdPhotoImage, value);
                // Each badge photo field with category "Photo" is given the new image so the badge
                // preview follows the edit.
                foreach (var @field in BadgeTypeFields.OfType<BadgeTypeIdPhotoFieldViewModel>().Where(x => x.PhotoCategory == "Photo")) @field.Image = GetIdentificationImage(@field.PhotoCategory);
                // byte[] inequality compares references, so an array with the same content that is
                // a different instance still counts as dirty.
                IsPhotoDirty = IdPhoto?.Image != value;
            }
        }

        public virtual bool IsPhotoDirty { get; set; }

        /// <summary>
        /// Stored signature, compared with SignatureImage in the same way as IdPhoto.
        /// </summary>
        private ImageInfo Signature { get; set; }

        public virtual byte[] SignatureImage
        {
            get => GetProperty(() => SignatureImage);
            set
            {
                SetProperty(() => SignatureImage, value);
                // Only badge photo fields with category "Signature" are refreshed here. ID photo
                // fields are refreshed by the IdPhotoImage setter.
                foreach (var @field in BadgeTypeFields.OfType<BadgeTypeIdPhotoFieldViewModel>().Where(x => x.PhotoCategory == "Signature")) @field.Image = GetIdentificationImage(@field.PhotoCategory);
                IsSignatureDirty = Signature?.Image != value;
            }
        }

        public virtual bool IsSignatureDirty { get; set; }

        [BindableProperty(true)]
        public override string Caption
        {
            // Built as common name, then " in " and the folder name when Folder is set, then "*"
            // while CanSave() is true, e.g. "Lee, Jo in Lobby*". The empty setter makes writes
            // from a binding have no effect.
            get => $"{CommonName}{(Folder != null ? $" {Properties.Resources.In.ToLower()} " : string.Empty)}{Folder?.CommonName}{(CanSave() ? "*" : string.Empty)}";
            set { }
        }

        /// <summary>
        /// HasLanmerelOneInvite is computed and not virtual, so its change has to be raised by hand
        /// for bindings to read it again.
        /// </summary>
        public void OnSendLanmerelOneInviteChanged()
        {
            RaisePropertyChanged(() => HasLanmerelOneInvite);
        }

        /// <summary>
        /// Throws if LanmerelOneActiveInvites has not been set yet.
        /// </summary>
        public bool HasLanmerelOneInvite => LanmerelOneActiveInvites.Count > 0;

        /// <summary>
        /// True when any moniker has the cardholder namespace. A null Monikers list gives false.
        /// </summary>
        public bool HasLanmerelOneAccess => Item.Monikers?.Any(x => x.Namespace == "com.lanmerel.Keep-Cardholders") ?? false;

        public virtual ObservableCollection<ExpiryDate> LanmerelOneActiveInvites { get; set; }

        // Person Items
        public virtual bool ViewPerson { get; set; }

        public virtual bool ViewUser { get; set; }

        public virtual bool ViewCardAssignments { get; set; }

        public virtual bool ViewBadge { get; set; }

        public virtual bool IsRestricted { get; set; }

        /// <summary>
        /// Kept on the view model, unlike SecurePin, which reads and writes the underlying Item.
        /// </summary>
        public virtual string SecurePinValue
        {
            get => GetProperty(() => SecurePinValue);
            set
            {
                SetProperty(() => SecurePinValue, value);
            }
        }

        public string SecurePin
        {
            get => GetItemProperty(() => SecurePin);
            set => SetItemProperty(() => SecurePin, value);
        }

        public string CurrentSecurePin { get; set; }

        /// <summary>
        /// Starts as the localized "Add" caption, and CanAddSecurePin and CanDeleteSecurePin both
        /// start as true.
        /// </summary>
        public virtual string PinButtonCaption { get; set; } = Properties.Resources.Add;

        public virtual bool CanAddSecurePin { get; set; } = true;

        public virtual bool CanDeleteSecurePin { get; set; } = true;

        public string Restricted => IsRestricted ? Properties.Resources.Restricted : Properties.Resources.Unrestricted;

        /// <summary>
        /// A new brush is created on every read: red when restricted, green otherwise.
        /// </summary>
        public SolidColorBrush RestrictedTextColor => IsRestricted ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Green);

        public string Reason { get; set; }

        public string Authority { get; set; }

        public string Contact { get; set; }

        public string RestrictedOn { get; set; }

        public string RestrictedBy { get; set; }


        /// <summary>
        /// Runs only when ViewBadge becomes true. Switching it off leaves UseCards and Expressions
        /// as they were.
        /// </summary>
        public void OnViewBadgeChanged()
        {
            if (ViewBadge)
            {
                // The list always starts with the localized No_Card entry, followed by the display
                // number of each currently assigned card.
                UseCards = new ObservableCollection<string>(new[] { Properties.Resources.No_Card }.Concat(CurrentlyAssignedCards.Select(x => x.DisplayCardNumber)));
                // A selection that is no longer in the list falls back to the first assigned card,
                // or to No_Card when none are assigned.
                if (!UseCards.Any(x => x == AssignedUseCard))
                {
                    AssignedUseCard = CurrentlyAssignedCards.Select(x => x.DisplayCardNumber).FirstOrDefault() ?? Properties.Resources.No_Card;
                }

                var cards = CurrentlyAssignedCards.Select(x => x.Item);
                // OfType keeps only the items that are AddressInfo, so entries of any other type
                // are left out of the expressions.
                var emailAddresses = AddressViewModel.EmailAddresses.Select(x => x.Item).OfType<AddressInfo>();
                var phones = AddressViewModel.PhoneNumbers.Select(x => x.Item).OfType<AddressInfo>();
                var mailingAddresses = AddressViewModel.MailingAddresses.Select(x => x.Item).OfType<AddressInfo>();
                var allAddresses = emailAddresses.Concat(phones).Concat(mailingAddresses);
                // Expressions must be filled before the explicit call below, because
                // OnAssignedUseCardChanged searches Expressions for the card placeholders.
                Expressions = GlobalContext.SetExpressionsForPerson(Item, allAddresses, cards, CustomFormItems);
                // Called directly so card values are written even when AssignedUseCard did not
                // change and so raised no callback.
                OnAssignedUseCardChanged();
            }
        }

        public string ChangeRestricted => IsRestricted ? Properties.Resources.Unresrict : Properties.Resources.Restrict_Visitor;

        public virtual AddressViewModel AddressViewModel { get; set; }

        public virtual UserViewModel UserViewModel { get; set; }

        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; }

        public virtual ObservableCollection<AssociationViewModel> AssignedAccessLevels { get; set; }

        public virtual ObservableCollection<AssociationViewModel> DefaultAccessLevels { get; set; }

        public virtual ObservableCollection<AssociationViewModel> ScheduledAccessLevels { get; set; }

        public virtual ObservableCollection<AssociationViewModel> AssignedScheduledAccessLevels { get; set; }

        public virtual ObservableCollection<BaseViewModel<BoschPanelInfo>> Panels { get; set; }

        public virtual ObservableCollection<UserItemViewModel> IntrusionUsers { get; set; }

        public virtual ObservableCollection<UserItemViewModel> AssignedIntrusionUsers { get; set; }

        public virtual ObservableCollection<ElevatorSettingViewModel> AssignedUserSettings { get; set; }

        public virtual ObservableCollection<ElevatorSettingViewModel> OtisUserSettings { get; set; }

        public virtual ObservableCollection<ElevatorSettingViewModel> MitsubishiUserSettings { get; set; }

        public virtual ObservableCollection<ElevatorSettingViewModel> ThyssenKruppUserSettings { get; set; }

        public virtual ObservableCollection<ElevatorSettingViewModel> KoneUserSettings { get; set; }

        public virtual ObservableCollection<KoneSettingViewModel> DirtySettings { get; set; }

        public virtual ObservableCollection<DorveviaControllerInfo> Controllers { get; set; }

        public virtual ObservableCollection<AssociationViewModel> AreaAssignments { get; set; }

        public virtual ObservableCollection<AssociationViewModel> AssignedAreaAssignments { get; set; }

        public virtual ObservableCollection<EngageAccessItemViewModel> AssignedAccesses { get; set; }

        public virtual ObservableCollection<AssociationViewModel> EngageReaders { get; set; }

        public virtual ObservableCollection<CardAssignmentViewModel> CurrentlyAssignedCards { get; set; }

        public virtual ObservableCollection<CardAssignmentViewModel> PreviouslyAssignedCards { get; set; }

        public virtual ObservableCollection<string> UseCards { get; set; }

        public virtual ObservableCollection<BaseViewModel<BadgeTypeInfo>> BadgeTypes { get; set; }

        public virtual ObservableCollection<IDragResize> BadgeTypeFields { get; set; }

        public virtual ObservableCollection<IDragResize> FilteredBadgeTypeFields { get; set; }

        public virtual ObservableCollection<ExpressionModel> Expressions { get; set; }

        public virtual DelegateCommand RefreshAccessLevelAssociationsCommand { get; set; }

        public virtual DelegateCommand RefreshAreaAssignmentAssociationsCommand { get; set; }

        public CardAssignmentInfo CardError { get; set; }

        public virtual string AssignedBadgeTypeKey { get; set; }

        /// <summary>
        /// async void, so callers cannot await it, and errors from the loads are not returned to
        /// whoever changed the key.
        /// </summary>
        public async void OnAssignedBadgeTypeKeyChanged()
        {
            // SingleOrDefault throws if more than one badge type has the key, and gives null when
            // none does.
            AssignedBadgeType = BadgeTypes.SingleOrDefault(x => x.Key == AssignedBadgeTypeKey);
            RaisePropertyChanged(() => IsBadgeTypeSelected);
            // The print key follows the assigned type. When the value differs,
            // OnAssignedPrintBadgeTypeKeyChanged also runs and loads fields for the print type.
            AssignedPrintBadgeTypeKey = AssignedBadgeType?.Key;
            RaisePropertyChanged(() => IsPrintBadgeTypeSelected);
            // Before initialization only the selection is recorded. The fields and default access
            // levels load in parallel only after that.
            if (IsInitialized)
            {
                await Task.WhenAll(
                    LoadBadgeTypeFields(AssignedBadgeType),
                    LoadDefaultAccessLevels()
                );
            }
        }

        public bool IsBadgeTypeSelected => AssignedBadgeTypeKey != null;

        public virtual string AssignedPrintBadgeTypeKey { get; set; }

        /// <summary>
        /// Resolves AssignedPrintBadgeType from the key and, once initialized, reloads badge fields
        /// for that type only, with no default access levels.
        /// </summary>
        public async void OnAssignedPrintBadgeTypeKeyChanged()
        {
            AssignedPrintBadgeType = BadgeTypes.SingleOrDefault(x => x.Key == AssignedPrintBadgeTypeKey);
            RaisePropertyChanged(() => IsPrintBadgeTypeSelected);
            if (IsInitialized)
            {
                await LoadBadgeTypeFields(AssignedPrintBadgeType);
            }
        }
        public bool IsPrintBadgeTypeSelected => AssignedPrintBadgeTypeKey != null;

        public virtual string AssignedUseCard { get; set; }

        public void OnAssignedUseCardChanged()
        {
            // Exact matches on placeholder text. A duplicate placeholder would make
            // SingleOrDefault throw.
            var cardNumberExpression = Expressions.SingleOrDefault(x => x.Expression == "{CardNumber}");
            var expiresExpression = Expressions.SingleOrDefault(x => x.Expression == "{CardExpiresOn}");
            var activeExpression = Expressions.SingleOrDefault(x => x.Expression == "{CardActiveOn}");

            // The card number and expiry placeholders must both exist for any card value to be
            // written. The active date is filled only if its placeholder is also present.
            if (cardNumberExpression != null && expiresExpression != null)
            {
                // The No_Card entry maps to a null card number, so the badge shows no number.
                cardNumberExpression.Value = AssignedUseCard != Properties.Resources.No_Card ? AssignedUseCard : null;
                // Shown as a local short date. When no current card matches the selection, e.g.
                // No_Card, the value becomes null.
                expiresExpression.Value = CurrentlyAssignedCards.SingleOrDefault(x => x.DisplayCardNumber == AssignedUseCard)?.ExpiresOn.ToLocalTime().ToShortDateString();

                if (activeExpression != null)
                {
                    activeExpression.Value = CurrentlyAssignedCards.SingleOrDefault(x => x.DisplayCardNumber == AssignedUseCard)?.ActiveOn.ToLocalTime().ToShortDateString();
                }
            }

            // We need to update the barcode images on the badge
            foreach (var field in BadgeTypeFields.OfType<BadgeTypeBarcodeFieldViewModel>())
            {
                // Barcodes are images, so they are regenerated from the new Expressions rather
                // than just rebinding.
                field.Image = GlobalContext.GenerateBarcode(field.BarcodeSymbology, field.Value, Expressions);
            }

            // Trigger an update of the text fields on the badge
            foreach (var textField in BadgeTypeFields.OfType<BadgeTypeTextFieldViewModel>())
            {
                textField.RaisePropertyChanged(x => x.Text);
            }


            // Trigger an update of the barcode fields on the badge
            foreach (var barcodeField in BadgeTypeFields.OfType<BadgeTypeBarcodeFieldViewModel>())
            {
                barcodeField.RaisePropertyChanged(x => x.Value);
            }
        }

        /// <summary>
        /// The print badge type wins when one is selected, otherwise the assigned type is used, and
        /// IsBack picks which side is measured. Width, Height and the border and background
        /// properties below use the same rule.
        /// </summary>
        public bool IsPortrait => GlobalContext.GetBadgeOrientation(IsBack, IsPrintBadgeTypeSelected ? AssignedPrintBadgeType?.Item : AssignedBadgeType?.Item);

        public virtual bool IsBack { get; set; }

        public double? Width => GlobalContext.GetBadgeWidth(IsBack, IsPrintBadgeTypeSelected ? AssignedPrintBadgeType?.Item : AssignedBadgeType?.Item);

        public double? Height => GlobalContext.GetBadgeHeight(IsBack, IsPrintBadgeTypeSelected ? AssignedPrintBadgeType?.Item : AssignedBadgeType?.Item);


        public double BorderThickness => GlobalContext.GetBadgeBorderThickness(IsBack, IsPrintBadgeTypeSelected ? AssignedPrintBadgeType?.Item : AssignedBadgeType?.Item);

        public Color BorderBrush => GlobalContext.GetBadgeBorderBrush(IsBack, IsPrintBadgeTypeSelected ? AssignedPrintBadgeType?.Item : AssignedBadgeType?.Item);

        public Color BackgroundColor => GlobalContext.GetBadgeBackgroundColor(IsBack, IsPrintBadgeTypeSelected ? AssignedPrintBadgeType?.Item : AssignedBadgeType?.Item);

        public BaseViewModel<BadgeTypeInfo> AssignedBadgeType { get; set; }

        public BaseViewModel<BadgeTypeInfo> AssignedPrintBadgeType { get; set; }

        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; }
        public virtual bool HasCustomForm { get; set; }

        public virtual bool IsCustomFormDirty { get; set; }

        public virtual bool HasAssignedIntrusionUsers { get; set; }

        public virtual bool HasEngageReaders { get; set; }

        public virtual bool HasAssignedAccesses { get; set; }

        public virtual bool HasDestinationDispatch => GlobalContext.HasDestinationDispatch(Folder);

        public virtual bool HasOtisDestinationDispatch => GlobalContext.HasOtis(Folder);

        public virtual bool HasThyssenKruppDestinationDispatch => GlobalContext.HasThyssenKrupp(Folder);

        public virtual bool HasKoneDestinationDispatch => GlobalContext.HasKone(Folder);

        public virtual bool HasMitsubishiDestinationDispatch => GlobalContext.HasMitsubishi(Folder);

        /// <summary>
        /// Turns text like "5-7, 3, 6" into a sorted list with no repeats: the matches give 5,6,7
        /// then 3 then 6, and the result is 3,5,6,7. Null or empty input gives an empty list.
        /// </summary>
        public List<int> GetUserRangeList(string userRange)
        {
            var result = new List<int>();

            if (!string.IsNullOrEmpty(userRange))
            {
                // The range branch comes first, so "5-7" is read as a range and not as the singles
                // 5 and 7. Any text that is not a digit just separates matches.
                var rangePattern = new Regex(@"((?<first>\d+)-(?<second>\d+))|(?<single>\d+)");
                var rangeMatches = rangePattern.Matches(userRange);
                foreach (Match match in rangeMatches)
                {
                    var first = match.Groups["first"].Value;
                    var second = match.Groups["second"].Value;
                    var single = match.Groups["single"].Value;

                    if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(second))
                    {
                        var firstInt = int.Parse(first);
                        var secondInt = int.Parse(second);

                        // Reversed ranges such as "9-4" add nothing. A number too big for int
                        // makes int.Parse throw an OverflowException.
                        if (firstInt <= secondInt)
                        {
                            // Both ends are included: 5-7 gives a count of 3.
                            var count = secondInt - firstInt + 1;
                            result.AddRange(Enumerable.Range(firstInt, count));
                        }
                    }
                    else if (!string.IsNullOrEmpty(single))
                    {
                        result.Add(int.Parse(single));
                    }
                }
            }

            // Duplicates from overlapping ranges are removed before sorting.
            return result.Distinct().OrderBy(x => x).ToList();
        }

        public virtual bool IsCreate { get; set; }
        public bool CabinDeleted { get; set; }

        public virtual bool UseCountIsEnabled { get; set; }

        public virtual VisitorClassificationType VisitorClassification { get; set; }

        /// <summary>
        /// Changing the classification hides any pending note error until the next validation.
        /// </summary>
        public void OnVisitorClassificationChanged()
        {
            HasNoteError = false;
        }

        public virtual bool HasNoteError { get; set; }

        /// <summary>
        /// This and the other Has-feature flags below are read from GlobalContext for the current
        /// Folder each time they are read.
        /// </summary>
        public bool HasBadgePrinting => GlobalContext.HasBadgePrinting(Folder);

        /// <summary>
        /// Needs both the folder feature and an Href on the item.
        /// </summary>
        public bool HasHIDMobileCredentials => GlobalContext.HasHIDMobileCredentials(Folder) && Item.Href != null;

        //when using custom actions, the expressions do not update automatically
        //this allows them to be forcefully updated when person data changes
        public void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        public bool HasVisitorManagement => GlobalContext.HasVisitorManagement(Folder);

        /// <summary>
        /// True only when the license allows at least one panel for the folder.
        /// </summary>
        public bool HasIntrusionPanels => GlobalContext.GetLicensePanelCount(Folder) > 0;

        public virtual bool HasAssignedElevatorUserSettings { get; set; }

        public virtual bool HasAssignedOtisSettings { get; set; }

        public virtual bool HasAssignedMitsubishiSettings { get; set; }

        public virtual bool HasAssignedThyssenKruppSettings { get; set; }

        public virtual bool HasAssignedKoneSettings { get; set; }

        public virtual ObservableCollection<NoteViewModel> Notes { get; set; }

        public void OnNotesChanged()
        {
            // Reset flag so that error message hides again once they've added a valid note.
            HasNoteError = false;
        }
    }
}
