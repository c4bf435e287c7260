/*
 * Drives a modal dialog that changes one visit attendee's status and card number, and previews and
 * prints that attendee's badge. ShowDialog builds the view model through the DevExpress POCO
 * factory, fills the status choices, binds it to a ModifyVisitorsView and blocks until that view
 * closes. Initialize loads the signature and ID photo before the badge fields, because the field
 * view models are built from those image bytes. Saving validates the card number, replaces the
 * attendee with a copy when the card number was edited, applies any status change and broadcasts a
 * RefreshRequired message. IsBack selects which badge side FilteredBadgeTypeFields and the size
 * and colour properties describe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Validation through INotifyDataErrorInfo covers only CardNumber, and GetErrors reports an
    /// error only while IsSubmitting is true.
    /// </summary>
    public class VisitViewViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// The fetched image records are kept here, while their bytes are exposed through
        /// IdPhotoImage and SignatureImage for binding and for copying on save.
        /// </summary>
        private ImageInfo IdPhoto { get; set; }
        private ImageInfo Signature { get; set; }

        public ModifyVisitorsView ModifyVisitorsView { get; set; }

        public AttendeeInfo Visitor { get; set; }
        public VisitInfo Visit { get; set; }
        /// <summary>
        /// Virtual properties get change notification from the POCO proxy that
        /// ViewModelSource.Create generates; the non-virtual ones do not notify by themselves.
        /// </summary>
        public virtual AttendeeStatus Status { get; set; }
        public bool IsChecked { get; set; }
        public virtual List<TwoWayBindableTuple<AttendeeStatus, string>> ValidStatus { get; set; }
        /// <summary>
        /// Holds the status the attendee had when the dialog opened; Saving writes a status update
        /// only when Status differs from it.
        /// </summary>
        public virtual AttendeeStatus StartingStatus { get; set; }
        public virtual string CardNumber { get; set; }
        public Thickness Margin { get; set; } = new Thickness(50, 0, 50, 0);

        public ObjectLinkItem BadgeType { get; set; }
        public BaseViewModel<BadgeTypeInfo> AssignedBadgeType { get; set; }
        public bool HasBadge => AssignedBadgeType != null;
        /// <summary>
        /// These badge geometry values are computed on each read from the badge type and side, so
        /// LoadBadgeTypeFields and BadgeSide raise change notifications for them by hand.
        /// </summary>
        public bool IsPortrait => GlobalContext.GetBadgeOrientation(IsBack, AssignedBadgeType?.Item);
        public virtual bool IsBack { get; set; }
        public double? Width => GlobalContext.GetBadgeWidth(IsBack, AssignedBadgeType?.Item);
        public double? Height => GlobalContext.GetBadgeHeight(IsBack, AssignedBadgeType?.Item);
        public double BorderThickness => GlobalContext.GetBadgeBorderThickness(IsBack, AssignedBadgeType?.Item);
        public Color BorderBrush => GlobalContext.GetBadgeBorderBrush(IsBack, AssignedBadgeType?.Item);
        public Color BackgroundColor => GlobalContext.GetBadgeBackgroundColor(IsBack, AssignedBadgeType?.Item);
        public bool HasBadgePrinting => GlobalContext.HasBadgePrinting(Folder);

        /// <summary>
        /// Setting the photo bytes also pushes an image into every ID photo field whose category is
        /// "Photo", falling back to the bundled placeholder when the value is null.
        /// </summary>
        public virtual byte[] IdPhotoImage
        {
            get => GetProperty<byte[]>(() => IdPhotoImage);
            set
            {
                SetProperty(() => IdPhotoImage, value);

                var photoFields = BadgeTypeFields.OfType<BadgeTypeIdPhotoFieldViewModel>().Where(x => x.PhotoCategory == "Photo");
                foreach(var @field in photoFields) { @field.Image = GetIdentificationImage(@field.PhotoCategory); }
            }
        }
        /// <summary>
        /// Works like IdPhotoImage, but for fields with the "Signature" category and the signature
        /// placeholder.
        /// </summary>
        public virtual byte[] SignatureImage
        {
            get => GetProperty<byte[]>(() => SignatureImage);
            set
            {
                SetProperty(() => SignatureImage, value);

                var signatureFields = BadgeTypeFields.OfType<BadgeTypeIdPhotoFieldViewModel>().Where(x => x.PhotoCategory == "Signature");
                foreach(var @field in signatureFields) { @field.Image = GetIdentificationImage(@field.PhotoCategory); }
            }
        }

        /// <summary>
        /// BadgeTypeFields holds the fields for both badge sides, and FilteredBadgeTypeFields holds
        /// only those on the side IsBack selects. Print uses the full list.
        /// </summary>
        public virtual ObservableCollection<IDragResize> BadgeTypeFields { get; set; } = new ObservableCollection<IDragResize>();
        public virtual ObservableCollection<IDragResize> FilteredBadgeTypeFields { get; set; } = new ObservableCollection<IDragResize>();
        public virtual ObservableCollection<ExpressionModel> Expressions { get; set; } = new ObservableCollection<ExpressionModel>();

        /// <summary>
        /// Builds the view model, opens the dialog modally and returns only after the view is
        /// closed by Saving or Cancel. The returned object then reflects whatever Saving changed.
        /// </summary>
        public static VisitViewViewModel ShowDialog(ObjectLinkItem badge, AttendeeInfo person)
        {
            var result = ViewModelSource.Create(() => new VisitViewViewModel());
            result.BadgeType = badge;
            result.Visitor = person;
            result.Status = person.Status;
            // The status choices depend on the starting status. A checked-in attendee may stay
            // checked in or be checked out, a checked-out attendee is offered only Checked Out,
            // and any other status lists every AttendeeStatus value, with friendly labels for the
            // two check states and the enum name for the rest.
            result.ValidStatus = person.Status switch
            {
                AttendeeStatus.CheckedIn => new List<TwoWayBindableTuple<AttendeeStatus, string>>()
                {
                    new TwoWayBindableTuple<AttendeeStatus, string>(){ Item = AttendeeStatus.CheckedOut, Label = "Checked Out" },
                    new TwoWayBindableTuple<AttendeeStatus, string>(){ Item = AttendeeStatus.CheckedIn, Label = "Checked In" },
                },
                AttendeeStatus.CheckedOut => new List<TwoWayBindableTuple<AttendeeStatus, string>>()
                {
                    new TwoWayBindableTuple<AttendeeStatus, string>(){ Item = AttendeeStatus.CheckedOut, Label = "Checked Out" },
                },
                _ => Enum.GetValues(typeof(AttendeeStatus)).OfType<AttendeeStatus>().Select(x => new TwoWayBindableTuple<AttendeeStatus, string>()
                {
                    Item = x,
                    Label = x switch
                    {
                        AttendeeStatus.CheckedOut => "Checked Out",
                        AttendeeStatus.CheckedIn => "Checked In",
                        _ => x.ToString()
                    }
                }).ToList()
            };
            result.StartingStatus = person.Status;
            // Folder must be set before loading, because HasBadgePrinting, SetExpressions and the
            // check-in notification all read it.
            result.Folder = GlobalContext.CurrentFolder;
            result.CardNumber = person.Card?.DisplayCardNumber;
            result.ModifyVisitorsView = new ModifyVisitorsView()
            {
                Owner = GlobalContext.MainView
            };

            result.ModifyVisitorsView.Title = Properties.Resources.Manage_Visitor + " " + person.CommonName;
            // The view binds directly to this instance, so the commands and the validation all run
            // against it.
            result.ModifyVisitorsView.DataContext = result;
            result.ModifyVisitorsView.ShowDialog();

            return result;
        }

        public bool IsDuplicateCardNumber { get; set; }
        /// <summary>
        /// The setter raises a change for CardNumber, not for IsSubmitting, so the bound card
        /// editor asks GetErrors again. This way an invalid number is shown only once a save has
        /// been tried.
        /// </summary>
        public bool IsSubmitting
        {
            get => _IsSubmitting;
            set { _IsSubmitting = value; RaisePropertyChanged(() => CardNumber); }
        }
        private bool _IsSubmitting;
        /// <summary>
        /// Delegates to GetErrors with a null name, which checks every validated property. Here
        /// that means only CardNumber.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// The order matters. Both images must be loaded before LoadBadgeTypeFields, which passes
        /// the current bytes to the field builder.
        /// </summary>
        protected override async Task Initialize()
        {
            await LoadSignature();
            await LoadPhotoId();
            await LoadBadgeTypeFields();
        }

        public async Task Saving()
        {
            // This is set before HasErrors so that the card number check is active. It is not
            // reset, so validation stays on after a failed attempt.
            IsSubmitting = true;

            if (HasErrors) { return; }

            // Stays empty unless something changes. A replacement sets it to the old attendee's
            // key, a status change overwrites it with the current attendee's key, and it travels
            // as Action in the RefreshRequired message.
            var tKey = "";

            // Instances are dropped, and the one VisitInfo among the remaining links becomes
            // Visit. These calls run before the try block, so a failure here leaves Saving without
            // the error dialogs below.
            var links = (await GlobalContext.Client.GetConnectedObjectsAsync(Visitor))
                    .Where(x => x is not InstanceInfo);
            Visit = links.SingleOrDefault(x => x is VisitInfo) as VisitInfo;

            try
            {
                //if card is manually edited(i.e. no card is assigned but a card number has been written, or editing an existing card number), create a new attendee with a new card (same as VisitorsCaptureView)
                if ((Visitor.Card == null && !string.IsNullOrEmpty(CardNumber)) || Visitor?.Card?.DisplayCardNumber?.Equals(CardNumber) == false)
                {
                    // For example, with no card and "12345" typed, or a card "100" changed to
                    // "200", a new attendee is created. A card "100" left as "100" skips this
                    // step, while clearing it to "" creates a copy with no card. EncodedCardNumber
                    // comes from long.Parse, which GetErrors has already checked, and the card
                    // dates follow the visit. Only the timestamp matching the new status is set to
                    // now; the other is carried over.
                    var visitorCopy = await GlobalContext.Client.AddAttendeeAsync(GlobalContext.CurrentFolder, new AttendeeInfo()
                    {
                        CommonName = Visitor.CommonName,
                        PersonKey = Visitor.PersonKey,
                        Status = Status,
                        Card = String.IsNullOrEmpty(CardNumber) ? null : new CardAssignmentInfo()
                        {
                            DisplayCardNumber = CardNumber,
                            EncodedCardNumber = long.Parse(CardNumber),
                            ActiveOn = Visit.StartingOn,
                            ExpiresOn = Visit.EndingOn
                        },
                        CheckedInOn = Status == AttendeeStatus.CheckedIn ? DateTime.UtcNow : Visitor.CheckedInOn,
                        CheckedOutOn = Status == AttendeeStatus.CheckedOut ? DateTime.UtcNow : Visitor.CheckedOutOn
                    });
                    // Every link of the old attendee is copied to the new one with the relation
                    // recorded in the old attendee's ObjectLinks. Access levels use the
                    // three-argument overload, and all other links also pass true.
                    foreach (var link in links)
                    {
                        if (link is AccessLevelInfo)
                        {
                            await GlobalContext.Client.AssignConnectedObjectAsync(visitorCopy, link, Visitor.ObjectLinks.SingleOrDefault(x => x.LinkedObjectKey == link.Key).Relation);
                        }
                        else
                        {
                            await GlobalContext.Client.AssignConnectedObjectAsync(visitorCopy, link, Visitor.ObjectLinks.SingleOrDefault(x => x.LinkedObjectKey == link.Key).Relation, true);
                        }
                    }

                    // This is still the old attendee's key, because Visitor is swapped only after
                    // the deletion below.
                    tKey = Visitor.Key;

                    //also copy photo/signature
                    await GlobalContext.Client.AddImageToObjectAsync(visitorCopy, new ImageInfo()
                    {
                        CommonName = Properties.Resources.ID_Photo_for + " " + visitorCopy.CommonName,
                        Image = IdPhotoImage,
                        Category = "ID Photo"
                    });
                    await GlobalContext.Client.AddImageToObjectAsync(visitorCopy, new ImageInfo()
                    {
                        CommonName = Properties.Resources.ID_Photo_for + " " + visitorCopy.CommonName,
                        Image = SignatureImage,
                        Category = "Signature"
                    });

                    //disconnect attendee to the visit and delete attendee
                    await GlobalContext.Client.RemoveConnectedObjectAsync(Visit, Visitor, "Visitor");

                    //reconnect new visitor
                    await GlobalContext.Client.AssignConnectedObjectAsync(Visit, visitorCopy, "Visitor");

                    // The old attendee is unlinked from the visit and the copy is linked before
                    // the old one is deleted, so the visit keeps a visitor throughout the swap.
                    await GlobalContext.Client.DeleteAttendeeAsync(Visitor);

                    //set back
                    Visit = (await GlobalContext.Client.GetByIdsAsync(new string[] { Visit?.Key ?? "" })).FirstOrDefault() as VisitInfo;
                    // The visit is read again after the link changes, and from here on the copy
                    // stands in for Visitor, both in the status step and in the refresh message.
                    Visitor = visitorCopy;
                }

                //switch status
                if (Status != StartingStatus)
                {
                    // This runs after a replacement too, so it updates the copy. Only a check-in
                    // or check-out stamps a time, and only a check-in notifies the host.
                    Visitor.Status = Status;
                    if (Status == AttendeeStatus.CheckedIn)
                    {
                        Visitor.CheckedInOn = DateTime.UtcNow;

                       // The host notification uses the first visitor management settings returned
                       // for the folder.
                       await GlobalContext.NotifyHostOfAttendeeCheckIn(Folder, Visitor, Visit, (await GlobalContext.Client.GetVisitorManagementSettingsInfoAsync(Folder)).FirstOrDefault());
                    }
                    if (Status == AttendeeStatus.CheckedOut) { Visitor.CheckedOutOn = DateTime.UtcNow; }

                    await GlobalContext.Client.UpdateAttendeeAsync(Visitor);

                    tKey = Visitor.Key;
                }
                // Lets other views reload the attendee under its visit. ItemKey is the current
                // attendee's key, which after a replacement is the new one.
                Messenger.Default.Send(new RefreshRequired()
                {
                    FolderKey = GlobalContext.CurrentFolder.Key,
                    ForType = typeof(AttendeeInfo),
                    ItemKey = Visitor.Key,
                    ParentKey = Visit?.Key,
                    Action = tKey
                });
                // The dialog closes only on success. Any caught failure leaves it open so the user
                // can correct the input.
                ModifyVisitorsView.Close();
            }
            catch (FailedOutcomeException fex)
            {
                var jsonResponse = fex.ResponseString;

                if (GlobalContext.IsValidJson(jsonResponse))
                {
                    var x = JsonConvert.DeserializeAnonymousType(jsonResponse, new { Message = "", Code = "" });
                    // A server response whose JSON message says the card is already in use gets a
                    // localized message. Any other failed outcome, including a non-JSON body, goes
                    // to DisplayError.
                    if (x?.Message == "Card is already assigned")
                    {
                        DXMessageBox.Show(Properties.Resources.Card_Already_Assigned, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                GlobalContext.DisplayError(nameof(VisitViewViewModel), nameof(Saving), fex);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(VisitViewViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void Cancel()
        {
            ModifyVisitorsView.Close();
        }

        /// <summary>
        /// Resolves the linked badge type by its key and stops quietly when there is none, leaving
        /// HasBadge false and the fields empty. Otherwise it reads the field definitions, or uses
        /// an empty set without read permission, builds the field view models with the current
        /// images, fills in expression values and filters the fields to the visible side.
        /// </summary>
        public async Task LoadBadgeTypeFields()
        {
            try
            {
                var badgeType = BadgeType == null ? null : (await GlobalContext.Client.GetByIdsAsync(new[] { BadgeType.LinkedObjectKey })).FirstOrDefault() as BadgeTypeInfo;
                if (badgeType == null) { return; }
                AssignedBadgeType = new BaseViewModel<BadgeTypeInfo>(badgeType);

                BadgeTypeFields.Clear();
                RaisePropertyChanged(() => HasBadge);

                if (AssignedBadgeType.Item.Key != null)
                {
                    RaisePropertyChanged(() => Width);
                    RaisePropertyChanged(() => Height);
                    RaisePropertyChanged(() => BorderThickness);
                    RaisePropertyChanged(() => BorderBrush);
                    RaisePropertyChanged(() => BackgroundColor);

                    var fields = GlobalContext.HasReadPermission(new[] { "BadgeTypeField" }) ?
                                await GlobalContext.Client.GetBadgeTypeFieldsAsync(AssignedBadgeType.Item) : new BadgeTypeFieldInfo[] { };
                    // The images passed here come from LoadPhotoId and LoadSignature, which
                    // Initialize runs first. The result replaces the collection instance instead
                    // of filling it.
                    BadgeTypeFields = await GlobalContext.GetBadgeTypeFields(fields, BadgeTypeFields, IdPhotoImage, SignatureImage);
                    await SetExpressions();

                    FilteredBadgeTypeFields =
                        new ObservableCollection<IDragResize>(BadgeTypeFields.Where(x => x.BadgeSide == (IsBack ? BadgeSides.Back : BadgeSides.Front)));
                }
            }
            catch (Exception e)
            {
                // During initialization the error is rethrown to the caller, and after that it is
                // only reported.
                if (!IsInitialized) { throw e; }
                GlobalContext.HandleException(e, "PersonViewModel", "LoadBadgeTypeFields");
            }
        }

        public async Task LoadPhotoId()
        {
            try
            {
                // Nothing is fetched for an attendee without a key or without image read
                // permission, so the badge keeps its placeholder.
                if (Visitor.Key != null && GlobalContext.HasReadPermission(new[] { "ImagePointer" }))
                {
                    IdPhoto = await GlobalContext.Client.GetImageByCategoryAsync(Visitor, "ID Photo");
                    // Assigning through the property runs its setter, which refreshes the photo
                    // fields already on the badge.
                    IdPhotoImage = IdPhoto.Image;
                }
            }
            catch (Exception e)
            {
                // A NotFound response means no image of this category is stored, so it is ignored
                // rather than reported.
                if (e is FailedOutcomeException && ((FailedOutcomeException)e).HttpStatus == System.Net.HttpStatusCode.NotFound) { return; }
                if (!IsInitialized) { throw e; }
                GlobalContext.HandleException(e, "PersonViewModel", "LoadPhotoId");
            }
        }

        public async Task LoadSignature()
        {
            try
            {
                if (Visitor.Key != null && GlobalContext.HasReadPermission(new[] { "ImagePointer" }))
                {
                    Signature = await GlobalContext.Client.GetImageByCategoryAsync(Visitor, "Signature");
                    // Assigning through the property refreshes the signature fields, as the ID
                    // photo does above.
                    SignatureImage = Signature.Image;
                }
            }
            catch (Exception e)
            {
                // As with the ID photo, a NotFound response is treated as having no stored
                // signature.
                if (e is FailedOutcomeException && ((FailedOutcomeException)e).HttpStatus == System.Net.HttpStatusCode.NotFound) { return; }
                if (!IsInitialized) { throw e; }
                GlobalContext.HandleException(e, "PersonViewModel", "LoadSignature");
            }
        }

        /// <summary>
        /// Returns the loaded bytes for "Photo" or "Signature", or a bundled placeholder image when
        /// none are loaded. Any other category gives null.
        /// </summary>
        private byte[] GetIdentificationImage(string photoCategory)
        {
            switch (photoCategory)
            {
                case "Photo":
                    return IdPhotoImage ?? GlobalContext.UriToByteArray(
                                new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/placeholder.png"));
                case "Signature":
                    return SignatureImage ?? GlobalContext.UriToByteArray(
                                new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/signature.png"));
            }
            return null;
        }

        /// <summary>
        /// Call this after IsBack changes. It rebuilds the visible field list and raises
        /// notifications for the size and colour properties, which depend on the side.
        /// </summary>
        public void BadgeSide()
        {
            FilteredBadgeTypeFields = new ObservableCollection<IDragResize>(BadgeTypeFields.Where(x => x.BadgeSide == (IsBack ? BadgeSides.Back : BadgeSides.Front)));

            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => Height);
            RaisePropertyChanged(() => BorderThickness);
            RaisePropertyChanged(() => BorderBrush);
            RaisePropertyChanged(() => BackgroundColor);
        }

        /// <summary>
        /// Does nothing when there are no badge fields. Otherwise it prints every field on both
        /// sides with the current expressions once the user confirms the print dialog. Any error is
        /// shown as an informational message.
        /// </summary>
        public void Print()
        {
            try
            {
                if (BadgeTypeFields.Any())
                {
                    var printDialog = new PrintDialog();
                    if (printDialog.ShowDialog() == true)
                    {
                        GlobalContext.Print(printDialog, AssignedBadgeType.Item, BadgeTypeFields, this, Expressions);
                    }
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message, Properties.Resources.Unable_to_Print, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Builds the expression values from the linked person, their addresses, the attendee's
        /// card and the person custom forms, then overrides the card expressions from Visitor.Card.
        /// The empty catch swallows every failure, such as a missing person making person.Addresses
        /// throw, and the badge then keeps its earlier values.
        /// </summary>
        public async Task SetExpressions()
        {
            try
            {
                var person = (await GlobalContext.Client.GetByIdsAsync(new[] { Visitor.PersonKey })).FirstOrDefault() as PersonInfo;
                var customForms = (await GlobalContext.Client.GetGenericsAsync(Folder, nameof(CustomForm)))
                    .Select(x => CustomFormItemViewModel.Create(x)).Where(x => x.Editor == Editor.Person).ToList();

                Expressions = GlobalContext.SetExpressionsForPerson(person, person.Addresses,
                            new List<CardAssignmentInfo>() { Visitor.Card ?? new CardAssignmentInfo() }, customForms);
                var cardNumberExpression = Expressions.SingleOrDefault(x => x.Expression == "{CardNumber}");
                var cardExpiresOn = Expressions.SingleOrDefault(x => x.Expression == "{CardExpiresOn}");
                var cardActiveOn = Expressions.SingleOrDefault(x => x.Expression == "{CardActiveOn}");

                // The card values are overridden only when both the number and the expiry
                // expressions exist. Active-on is optional.
                if (cardNumberExpression != null && cardExpiresOn != null)
                {
                    if (Visitor.Card != null)
                    {
                        cardNumberExpression.Value = Visitor.Card.DisplayCardNumber;
                        // Card dates are shown in local time as short date strings.
                        cardExpiresOn.Value = Visitor.Card.ExpiresOn.ToLocalTime().ToShortDateString();
                        if (cardActiveOn != null) { cardActiveOn.Value = Visitor.Card.ActiveOn.ToLocalTime().ToShortDateString(); }
                    }
                    else
                    {
                        cardNumberExpression.Value = "";
                        if (cardActiveOn != null) { cardActiveOn.Value = ""; }
                        cardExpiresOn.Value = "";
                    }
                }

                // Barcode images are rebuilt from each field's value against the new expressions.
                // Text and barcode fields then raise change notifications so their bound text is
                // evaluated again.
                foreach (var field in BadgeTypeFields.OfType<BadgeTypeBarcodeFieldViewModel>())
                {
                    field.Image = GlobalContext.GenerateBarcode(field.BarcodeSymbology, field.Value, Expressions);
                }

                foreach (var field in BadgeTypeFields.OfType<BadgeTypeTextFieldViewModel>())
                {
                    field.RaisePropertyChanged(x => x.Text);
                }

                foreach (var field in BadgeTypeFields.OfType<BadgeTypeBarcodeFieldViewModel>())
                {
                    field.RaisePropertyChanged(x => x.Value);
                }
            }
            catch { }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only a null name or CardNumber is checked, and only while submitting. For example "12A"
        /// returns the numeric error, "" passes, and "99999999999999999999" fails because it
        /// overflows long and TryParse returns false. A null result means no errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CardNumber))
            {
                long cardNum = 0;
                if (IsSubmitting)
                {
                    if (!string.IsNullOrEmpty(CardNumber?.ToString()) && !(long.TryParse(CardNumber.ToString(), out cardNum)))
                    {
                        return new[] { Properties.Resources.Card_number_must_be_numeric };
                    }
                }
            }
            return null;
        }
    }
}
