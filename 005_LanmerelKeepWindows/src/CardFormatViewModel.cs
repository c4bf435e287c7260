/*
 * Backs the editor for one card format record: it wraps the loaded CardFormatInfo, exposes its
 * bit-layout fields to the view, and sends create, update or delete calls through
 * GlobalContext.Client. Instances come from Create, which builds a DevExpress POCO proxy so the
 * virtual CardFormatType and CardFormatPreset properties raise notifications and call their
 * On...Changed handlers. After Initialize loads the item, changing the card type clears the
 * layout, and picking a preset fills it with fixed bit positions. Saving turns on IsSubmitting so
 * the display-name check becomes active, then creates or updates depending on Href; saving and
 * deleting both broadcast RefreshRequired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>Provides a ViewModel for editing a card format.</summary>
    public class CardFormatViewModel : DocumentViewModel<CardFormatInfo>, INotifyDataErrorInfo
    {
        #region Constructor, overrides

        /// <summary>Constructor.</summary>
        public CardFormatViewModel(FolderInfo folder, CardFormatInfo item)
            : base(item)
        {
            // initialize
            Caption = CommonName ?? Properties.Resources.New_Card_Format;
            CaptionImage = DXImageHelper.GetImageSource("/Images/Analysis/LineStyle_16x16.png");
            // Folder is kept for the life of the view model. Saving passes it to
            // AddCardFormatAsync, and both Saving and Delete read Folder.Key for the refresh
            // message, so it must be set before either runs.
            Folder = folder;
            return;
        }

        /// <summary>Provides a factory method for the card format view model.</summary>
        public static Task<CardFormatViewModel> Create(FolderInfo folder, CardFormatInfo item = null)
        {
            // ViewModelSource.Create returns a generated subclass. That subclass makes the virtual
            // properties notify and wires OnCardFormatTypeChanged and OnCardFormatPresetChanged by
            // name; constructing with new would skip both.
            CardFormatViewModel viewModel = ViewModelSource.Create(() => new CardFormatViewModel(folder, item));
            // Starting with IsDirty false means Saving makes no server call until an edit marks
            // the item dirty.
            viewModel.IsDirty = false;
            // Nothing here is awaited; the Task wrapper only matches callers that expect an
            // asynchronous factory.
            return Task.FromResult(viewModel);
        }

        /// <summary>Load <see cref="DocumentViewModel.Item"/>.</summary>
        protected override async Task Initialize()
        {
            // The item must be loaded before CardFormatType is derived, because MagneticFormat
            // reads from Item.
            await LoadItem();
            // Setting CardFormatType runs OnCardFormatTypeChanged, whose reset is guarded by
            // IsInitialized. The values just loaded are kept as long as that flag is not yet set
            // at this point.
            CardFormatType = MagneticFormat ? CardFormatTypes.MagneticStripe : CardFormatTypes.Proximity;
        }

        /// <summary>Called by <see cref="EntityViewModel.Item"/> when a property has changed.</summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "CommonName":  // keep the dock header in sync with the Display Name property
                    // Blank or whitespace-only names fall back to the New Card Format text, so a
                    // name cleared to "  " shows the default caption instead of an empty header.
                    Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Card_Format;
                    break;
            }
            return;
        }

        /// <summary>Save changes made to <see cref="DocumentViewModel.Item"/>.</summary>
        public override async Task Saving()
        {
            try
            {
                // Turning IsSubmitting on also raises a change for CommonName, which makes bound
                // controls re-query GetErrors. The empty-name error only exists from this point,
                // so HasErrors below can see it.
                IsSubmitting = true;

                // save changes
                if (!HasErrors && IsDirty)
                {
                    // An empty Href is treated as a record not yet created, so it is added to
                    // Folder; otherwise the existing record is updated.
                    if (String.IsNullOrEmpty(Href))     // create call
                    {
                        // The returned item replaces Item, so the key sent in the refresh message
                        // below is the one the client call returned.
                        Item = await GlobalContext.Client.AddCardFormatAsync(Folder, Item);
                    }
                    else    // update call
                    {
                        await GlobalContext.Client.UpdateCardFormatAsync(Item);
                    }
                    // IsDirty is cleared only after the client call returns. An exception skips
                    // this line, leaving the edits marked unsaved so another save can be tried.
                    IsDirty = false;

                    // publish refresh request so that datagrid can update its contents
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CardFormatInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                }
            }
            catch (Exception exception)
            {
                // GlobalContext.HandleException turns the exception into the text shown in the
                // error box, tagged with the class and method names. The exception does not reach
                // the caller of Saving.
                DXMessageBox.Show(GlobalContext.HandleException(exception, "CardFormatViewModel", "Saving"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
            return;
        }

        /// <summary>Delete <see cref="DocumentViewModel.Item"/>.</summary>
        /// <param name="action">A custom delegate to run after performing actual deletion.</param>
        public override void Delete(Action action)
        {
            // perform delete call
            action = async () => {
                // The lambda is async but stored as an Action, so whoever invokes it cannot await
                // it; every exception is therefore caught inside.
                try
                {
                    // The delete call runs before the refresh message and Close, so a failure
                    // leaves the document open with the error shown.
                    await GlobalContext.Client.DeleteCardFormatAsync(Item);

                    // publish refresh request so that datagrid can update its contents
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(CardFormatInfo), ItemKey = Item.Key });

                    // Close runs only after the delete succeeded and the refresh was published, so
                    // the list is told to drop the item before the editor goes away.
                    Close();
                }
                catch (Exception exception)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(exception, "CardFormatViewModel", "Delete"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
                return;
            };
            // The parameter was overwritten above, so base.Delete receives the deletion lambda
            // rather than the caller's delegate and decides when it runs.
            base.Delete(action);
            return;
        }

        #endregion

        #region Card Format Type & Preset
        /// <summary>Gets/sets the CardFormatType for the current Card Format.</summary>
        public virtual CardFormatTypes CardFormatType { get; set; }
        /// <summary>
        /// Called by the POCO proxy whenever CardFormatType changes. Switching between magnetic
        /// stripe and proximity restarts the layout from zero rather than carrying bit positions
        /// across types.
        /// </summary>
        public void OnCardFormatTypeChanged()
        {
            // Before initialization, a type change only records the type; nothing in Item is
            // touched.
            if (IsInitialized)
            {
                // Setting the preset can run OnCardFormatPresetChanged, which zeroes several of
                // these fields again and clears the two special flags. The explicit list here also
                // covers the issue code fields and MinCardNumberDigits, which that handler leaves
                // alone. Offset and FacilityCode are not reset by either.
                CardFormatPreset = CardFormatPresets.NoCardFormatPreset;
                NumberOfBits = 0;
                CardNumberLength = 0;
                CardNumberStartingAt = 0;
                EvenParityBitsStartingAt = 0;
                OddParityBitsStartingAt = 0;
                IssueCodeStartingAt = 0;
                EvenParityBitsLength = 0;
                OddParityBitsLength = 0;
                IssueCodeLength = 0;
                FacilityCodeLength = 0;
                FacilityCodeStartingAt = 0;
                MinCardNumberDigits = 0;
                // MagneticFormat is the stored flag, and CardFormatType is rebuilt from it in
                // Initialize, so the two are kept in step here.
                MagneticFormat = this.CardFormatType == CardFormatTypes.MagneticStripe;
            }
        }
        /// <summary>Gets/sets the CardFormatPreset for the current Card Format.</summary>
        public virtual CardFormatPresets CardFormatPreset { set; get; }

        /// <summary>
        /// Exposes Item.Offset as unsigned. In the default unchecked context a stored -1 reads back
        /// as 4294967295, and a value above int.MaxValue is stored as a negative int; the same
        /// holds for every uint wrapper below.
        /// </summary>
        public uint Offset
        {
            get { return (uint)Item.Offset; }
            // These wrappers write straight to Item and raise the notification themselves rather
            // than going through SetItemProperty like MagneticFormat and the flags below.
            set { Item.Offset = (int)value; RaisePropertyChanged(() => Offset); }
        }
        /// <summary>
        /// Total length of the bit stream that the StartingAt/Length pairs index into; presets set
        /// it together with them.
        /// </summary>
        public uint NumberOfBits
        {
            get { return (uint)Item.NumberOfBits; }
            set { Item.NumberOfBits = (int)value; RaisePropertyChanged(() => NumberOfBits); }
        }
        /// <summary>
        /// Stored flag behind CardFormatType; Initialize reads it and OnCardFormatTypeChanged
        /// writes it.
        /// </summary>
        public bool MagneticFormat { get { return GetItemProperty(() => MagneticFormat); } set { SetItemProperty(() => MagneticFormat, value); } }
        /// <summary>
        /// The card number is described by a start bit and a bit count; HID26BitFormat puts it at 9
        /// with length 16, covering bits 9 through 24.
        /// </summary>
        public uint CardNumberStartingAt
        {
            get { return (uint)Item.CardNumberStartingAt; }
            set { Item.CardNumberStartingAt = (int)value; RaisePropertyChanged(() => CardNumberStartingAt); }
        }
        public uint CardNumberLength
        {
            get { return (uint)Item.CardNumberLength; }
            set { Item.CardNumberLength = (int)value; RaisePropertyChanged(() => CardNumberLength); }
        }

        /// <summary>
        /// A fixed facility code value rather than a bit position. Only some presets assign it and
        /// the rest keep the old value, so choosing HID26BitFormat after
        /// WaveLynx37BitLanmerelFormat keeps 23.
        /// </summary>
        public uint FacilityCode
        {
            get { return (uint)Item.FacilityCode; }
            set { Item.FacilityCode = (int)value; RaisePropertyChanged(() => FacilityCode); }
        }
        public uint FacilityCodeStartingAt
        {
            get { return (uint)Item.FacilityCodeStartingAt; }
            set { Item.FacilityCodeStartingAt = (int)value; RaisePropertyChanged(() => FacilityCodeStartingAt); }
        }
        public uint FacilityCodeLength
        {
            get { return (uint)Item.FacilityCodeLength; }
            set { Item.FacilityCodeLength = (int)value; RaisePropertyChanged(() => FacilityCodeLength); }
        }
        /// <summary>
        /// A parity length of 0 is how presets describe a format with no explicit parity range.
        /// </summary>
        public uint EvenParityBitsStartingAt
        {
            get { return (uint)Item.EvenParityBitsStartingAt; }
            set { Item.EvenParityBitsStartingAt = (int)value; RaisePropertyChanged(() => EvenParityBitsStartingAt); }
        }
        public uint EvenParityBitsLength
        {
            get { return (uint)Item.EvenParityBitsLength; }
            set { Item.EvenParityBitsLength = (int)value; RaisePropertyChanged(() => EvenParityBitsLength); }
        }
        public uint OddParityBitsStartingAt
        {
            get { return (uint)Item.OddParityBitsStartingAt; }
            set { Item.OddParityBitsStartingAt = (int)value; RaisePropertyChanged(() => OddParityBitsStartingAt); }
        }
        public uint OddParityBitsLength
        {
            get { return (uint)Item.OddParityBitsLength; }
            set { Item.OddParityBitsLength = (int)value; RaisePropertyChanged(() => OddParityBitsLength); }
        }
        /// <summary>
        /// No preset sets the issue code fields; only OnCardFormatTypeChanged resets them to 0.
        /// </summary>
        public uint IssueCodeStartingAt
        { 
            get { return (uint)Item.IssueCodeStartingAt; }
            set { Item.IssueCodeStartingAt = (int)value; RaisePropertyChanged(() => IssueCodeStartingAt); }
        }
        public uint IssueCodeLength
        {
            get { return (uint)Item.IssueCodeLength; }
            set { Item.IssueCodeLength = (int)value; RaisePropertyChanged(() => IssueCodeLength); }
        }

        /// <summary>
        /// Stored as int through the item helpers, unlike the unsigned layout wrappers. It is reset
        /// to 0 on a type change but left as it is by presets.
        /// </summary>
        public int MinCardNumberDigits { get { return GetItemProperty(() => MinCardNumberDigits); } set { SetItemProperty(() => MinCardNumberDigits, value); } }
        /// <summary>
        /// The bit-order and encoding flags here and in the next two lines are changed by no preset
        /// and by no type change.
        /// </summary>
        public bool ReverseBytes { get { return GetItemProperty(() => ReverseBytes); } set { SetItemProperty(() => ReverseBytes, value); } }
        public bool ReverseBitStream { get { return GetItemProperty(() => ReverseBitStream); } set { SetItemProperty(() => ReverseBitStream, value); } }
        public bool CardFieldAsLargeEncodedNumber { get { return GetItemProperty(() => CardFieldAsLargeEncodedNumber); } set { SetItemProperty(() => CardFieldAsLargeEncodedNumber, value); } }
        /// <summary>
        /// Set to true only by the Infinity37Bit preset, which is the sole difference from
        /// Infinity37BitNoParity.
        /// </summary>
        public bool EnableSpecial37BitParityCheck { get { return GetItemProperty(() => EnableSpecial37BitParityCheck); } set { SetItemProperty(() => EnableSpecial37BitParityCheck, value); } }
        /// <summary>
        /// Every preset sets this to false, so it becomes true only through the property itself.
        /// </summary>
        public bool ShouldConvert200BitTo128 { get { return GetItemProperty(() => ShouldConvert200BitTo128); } set { SetItemProperty(() => ShouldConvert200BitTo128, value); } }

        /// <summary>
        /// Called by the POCO proxy when CardFormatPreset changes; each case writes a full set of
        /// layout values. Offset, MinCardNumberDigits, the issue code fields and the bit-order
        /// flags are not changed here.
        /// </summary>
        public void OnCardFormatPresetChanged()
        {
            switch (this.CardFormatPreset)
            {
                // Clears the layout back to zero, but unlike a type change it keeps the issue code
                // fields and MinCardNumberDigits.
                case CardFormatPresets.NoCardFormatPreset:
                    this.NumberOfBits = 0;
                    this.CardNumberLength = 0;
                    this.CardNumberStartingAt = 0;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 0;
                    this.FacilityCodeStartingAt = 0;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Facility code at bits 1–8, card number at 9–24, even parity over bits 0–12 and
                // odd parity over 13–25, so the two parity ranges split the 26 bits into halves of
                // 13.
                case CardFormatPresets.HID26BitFormat:
                    this.NumberOfBits = 26;
                    this.CardNumberLength = 16;
                    this.CardNumberStartingAt = 9;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 13;
                    this.EvenParityBitsLength = 13;
                    this.OddParityBitsLength = 13;
                    this.FacilityCodeLength = 8;
                    this.FacilityCodeStartingAt = 1;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Here the parity ranges overlap: even covers bits 0–18 and odd covers 18–36, each
                // 19 long. They surround a facility code at 1–16 and a card number at 17–35.
                case CardFormatPresets.HIDManaged37BitFormat:
                    this.NumberOfBits = 37;
                    this.CardNumberLength = 19;
                    this.CardNumberStartingAt = 17;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 18;
                    this.EvenParityBitsLength = 19;
                    this.OddParityBitsLength = 19;
                    this.FacilityCodeLength = 16;
                    this.FacilityCodeStartingAt = 1;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Facility code at bits 2–13 and card number at 14–33; both parity ranges are left
                // at zero length.
                case CardFormatPresets.HID35BitCorporate1000:
                    this.NumberOfBits = 35;
                    this.CardNumberLength = 20;
                    this.CardNumberStartingAt = 14;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 12;
                    this.FacilityCodeStartingAt = 2;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Facility code at bits 2–23 and card number at 24–46 in a 48-bit stream; parity
                // ranges are left at zero length as in the 35-bit case.
                case CardFormatPresets.HID48BitCorporate1000:
                    this.NumberOfBits = 48;
                    this.CardNumberLength = 23;
                    this.CardNumberStartingAt = 24;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 22;
                    this.FacilityCodeStartingAt = 2;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Facility code at bits 1–16 and card number at 17–32, with parity ranges left at
                // zero length.
                case CardFormatPresets.HID34BitFormat:
                    this.NumberOfBits = 34;
                    this.CardNumberLength = 16;
                    this.CardNumberStartingAt = 17;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 16;
                    this.FacilityCodeStartingAt = 1;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Even parity spans bits 0–19, while odd parity starts at 1 and runs 39 bits to
                // bit 39, so the two ranges overlap across bits 1–19.
                case CardFormatPresets.Allegion40BitXceedIDCardtrax:
                    this.NumberOfBits = 40;
                    this.CardNumberLength = 28;
                    this.CardNumberStartingAt = 11;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 1;
                    this.EvenParityBitsLength = 20;
                    this.OddParityBitsLength = 39;
                    this.FacilityCodeLength = 10;
                    this.FacilityCodeStartingAt = 1;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Has no facility code: the card number takes bits 1–35, leaving only the first
                // and last bits outside it.
                case CardFormatPresets.Allegion37HBitNoFacilityCode:
                    this.NumberOfBits = 37;
                    this.CardNumberLength = 35;
                    this.CardNumberStartingAt = 1;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 18;
                    this.EvenParityBitsLength = 19;
                    this.OddParityBitsLength = 19;
                    this.FacilityCodeLength = 0;
                    this.FacilityCodeStartingAt = 0;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Facility code at bits 5–16, directly before the card number at 17–35.
                case CardFormatPresets.Infinity37BitNoParity:
                    this.NumberOfBits = 37;
                    this.CardNumberLength = 19;
                    this.CardNumberStartingAt = 17;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 12;
                    this.FacilityCodeStartingAt = 5;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Same positions as Infinity37BitNoParity; only EnableSpecial37BitParityCheck
                // differs.
                case CardFormatPresets.Infinity37Bit:
                    this.NumberOfBits = 37;
                    this.CardNumberLength = 19;
                    this.CardNumberStartingAt = 17;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 12;
                    this.FacilityCodeStartingAt = 5;
                    this.EnableSpecial37BitParityCheck = true;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // The card number fills the whole 32-bit stream, and no other field is defined.
                case CardFormatPresets.WaveLynx32BitMobileFormat:
                    this.NumberOfBits = 32;
                    this.CardNumberLength = 32;
                    this.CardNumberStartingAt = 0;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 0;
                    this.FacilityCodeStartingAt = 0;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Fixes FacilityCode at 23, which fits the 5-bit field at bits 2–6 (at most 31);
                // the card number follows at 7–35.
                case CardFormatPresets.WaveLynx37BitLanmerelFormat:
                    this.NumberOfBits = 37;
                    this.FacilityCode = 23;
                    this.CardNumberLength = 29;
                    this.CardNumberStartingAt = 7;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 5;
                    this.FacilityCodeStartingAt = 2;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // FacilityCode 3 is the largest value the 2-bit field at bits 2–3 can hold. The
                // card number sits at 4–30, and the two parity ranges are each 30 bits long,
                // starting at 1 and 2.
                case CardFormatPresets.RS2_33BitFormat:
                    this.NumberOfBits = 33;
                    this.FacilityCode = 3;
                    this.CardNumberLength = 27;
                    this.CardNumberStartingAt = 4;
                    this.EvenParityBitsStartingAt = 1;
                    this.OddParityBitsStartingAt = 2;
                    this.EvenParityBitsLength = 30;
                    this.OddParityBitsLength = 30;
                    this.FacilityCodeLength = 2;
                    this.FacilityCodeStartingAt = 2;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // All three Vanderbilt presets set a 72-bit stream. In this one the card number is
                // at bits 24–39 and the facility code at 64–71.
                case CardFormatPresets.Vanderbilt_26BitFormat:
                    this.NumberOfBits = 72;
                    this.FacilityCode = 0;
                    this.CardNumberLength = 16;
                    this.CardNumberStartingAt = 24;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 8;
                    this.FacilityCodeStartingAt = 64;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Card number at bits 8–39, with no facility field.
                case CardFormatPresets.Vanderbilt_32BitFormat:
                    this.NumberOfBits = 72;
                    this.FacilityCode = 0;
                    this.CardNumberLength = 32;
                    this.CardNumberStartingAt = 8;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 0;
                    this.FacilityCodeStartingAt = 0;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // Card number at bits 20–39 and facility code at 60–71.
                case CardFormatPresets.Vanderbilt_34BitFormat:
                    this.NumberOfBits = 72;
                    this.FacilityCode = 0;
                    this.CardNumberLength = 20;
                    this.CardNumberStartingAt = 20;
                    this.EvenParityBitsStartingAt = 0;
                    this.OddParityBitsStartingAt = 0;
                    this.EvenParityBitsLength = 0;
                    this.OddParityBitsLength = 0;
                    this.FacilityCodeLength = 12;
                    this.FacilityCodeStartingAt = 60;
                    this.EnableSpecial37BitParityCheck = false;
                    this.ShouldConvert200BitTo128 = false;
                    break;
                // A preset value not listed above changes nothing.
                default: return;
            }
        }

        /// <summary>
        /// Backing field for IsSubmitting; it stays false until Saving sets it.
        /// </summary>
        private bool isSubmitting;
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // CommonName is announced as changed so that validation bound to it re-reads
                // GetErrors, now that IsSubmitting affects the result.
                RaisePropertyChanged(() => CommonName);
            }
        }
        #endregion
        #region INotifyDataErrorInfo
        /// <summary>Returns a collection of error messages to indicate the state of <see cref="DocumentViewModel.Item"/>.</summary>
        public IEnumerable GetErrors(string propertyName)
        {
            // A null name asks for object-level errors, which is how HasErrors calls this method;
            // CommonName is the only property checked.
            if ((propertyName == null) || (propertyName == nameof(CommonName)))
            {
                // The display name is required only once Saving has run, so a new, blank editor
                // shows no error until a save is attempted.
                if (this.IsSubmitting && String.IsNullOrEmpty(this.CommonName))
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }
            // Null, not an empty list, means no errors; HasErrors depends on that difference.
            return null;
        }

        /// <summary>Indicates whether the VM has any validation errors.</summary>
        public bool HasErrors => GetErrors(null) != null;
        
        /// <summary>Implements <see cref="INotifyDataErrorInfo"/>.</summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>Raises the <see cref="INotifyDataErrorInfo.ErrorsChanged"/> event.</summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            // The null-conditional call does nothing when no handler is attached.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            return;
        }

        #endregion
    }
}
