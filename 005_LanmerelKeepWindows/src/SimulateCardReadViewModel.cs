/*
 * A dialog that simulates a card swipe or PIN entry at one reader by publishing a command event
 * for the reader's controller. ShowDialog builds the view model, picks the starting tab from the
 * reader's access method, and shows the window. Initialize then loads the card formats assigned to
 * that controller and preselects the first one. SendInput validates through GetErrors and calls
 * Send on the card tab or SendPin on the PIN tab. Validation stays silent until IsSubmitting is
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Utils;
using Lanmerel.Keep.WebApi.Model;
using WebApiWrapper = Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class SimulateCardReadViewModel : PanelViewModel, INotifyDataErrorInfo
    {
        #region Private Fields

        /// <summary>
        /// Backing field for IsSubmitting. It starts false, so GetErrors reports nothing until the
        /// user first submits.
        /// </summary>
        private bool isSubmitting;

        #endregion

        #region Public Properties

        public DorveviaReaderInfo Reader { get; set; }

        #endregion

        #region Private Properties

        private SimulateCardReadView SimulateCardReadView { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Filled by LoadCardFormats with the formats assigned to the reader's controller. It stays
        /// null if Folder or the controller is missing.
        /// </summary>
        public virtual ObservableCollection<CardFormatInfo> CardFormats { get; set; }

        /// <summary>
        /// Changing this, including the default pick in LoadCardFormats, runs OnCardFormatChanged
        /// through the POCO change hook.
        /// </summary>
        public virtual CardFormatInfo CardFormat { get; set; }

        public virtual string PinCode { get; set; }

        /// <summary>
        /// True for a non-null reader with any access method except Card and
        /// WiegandPinPadCardOrPin.
        /// </summary>
        public virtual bool IsPinReader => Reader != null && Reader.DorveviaReaderAccessMethod != DorveviaReaderAccessMethods.Card && Reader.DorveviaReaderAccessMethod != DorveviaReaderAccessMethods.WiegandPinPadCardOrPin;

        /// <summary>
        /// True for a non-null reader with any access method except PinOnly.
        /// </summary>
        public virtual bool IsCardReader => Reader != null && Reader.DorveviaReaderAccessMethod != DorveviaReaderAccessMethods.PinOnly;

        /// <summary>
        /// True only for the two CardAndPin access methods.
        /// </summary>
        public virtual bool IsCardAndPin => Reader.DorveviaReaderAccessMethod == DorveviaReaderAccessMethods.DorveviaPinPadCardAndPin || Reader.DorveviaReaderAccessMethod == DorveviaReaderAccessMethods.WiegandPinPadCardAndPin;

        /// <summary>
        /// 0 is the card tab and 1 is the PIN tab. SendInput and GetErrors both branch on this
        /// value, and any nonzero value takes the PIN path.
        /// </summary>
        public virtual int TabIndex { get; set; }

        public virtual long? CardNumber { get; set; }

        /// <summary>
        /// The POCO view model source calls this after CardFormat changes. It copies the format's
        /// facility code, or 0 when the format is cleared; a format with code 12 sets FacilityCode
        /// to 12.
        /// </summary>
        public void OnCardFormatChanged()
        {
            FacilityCode = CardFormat?.FacilityCode ?? 0;
        }

        public virtual int FacilityCode { get; set; }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Creates the view model through ViewModelSource so that its virtual properties raise
        /// change notifications. It reads Reader.DorveviaReaderAccessMethod, so reader must not be
        /// null.
        /// </summary>
        public static SimulateCardReadViewModel ShowDialog(FolderInfo folder, DorveviaReaderInfo reader)
        {
            var viewModel = ViewModelSource.Create<SimulateCardReadViewModel>();

            viewModel.Folder = folder;
            viewModel.Reader = reader;

            viewModel.SimulateCardReadView = new SimulateCardReadView()
            {
                Owner = GlobalContext.MainView
            };

            // A PIN-only reader has no card to simulate, so the dialog opens on the PIN tab.
            if (viewModel.Reader.DorveviaReaderAccessMethod == DorveviaReaderAccessMethods.PinOnly)
            {
                viewModel.TabIndex = 1;
            }

            viewModel.SimulateCardReadView.DataContext = viewModel;
            // Show is non-modal and returns at once, so the caller gets the view model while the
            // window is still open.
            viewModel.SimulateCardReadView.Show();

            return viewModel;
        }

        #endregion

        #region Protected Methods

        protected async override Task Initialize()
        {
            await LoadCardFormats();
        }

        #endregion

        #region Private Methods

        async Task LoadCardFormats()
        {
            try
            {
                if (Folder != null)
                {
                    // Looks up the controller by the reader's ControllerKey. SingleOrDefault
                    // yields null when no ControllerInfo comes back and throws if more than one
                    // does.
                    var controller = (await GlobalContext.Client.GetByIdsAsync(new string[] { Reader.ControllerKey })).OfType<ControllerInfo>().SingleOrDefault();

                    if (controller != null)
                    {
                        var assignedCardFormats = await GlobalContext.Client.GetCardFormatsForControllerAsync(controller);
                        CardFormats = new ObservableCollection<CardFormatInfo>(assignedCardFormats.Select(x => x.CardFormatInfo));
                        // Preselects the first format, or null when the controller has none. A
                        // null format makes GetErrors block a card submit.
                        CardFormat = CardFormats.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                // Before initialization completes the exception goes to the caller. After that it
                // is only reported to the global handler.
                if (!IsInitialized)
                    throw ex;
                GlobalContext.HandleException(ex, nameof(SimulateCardReadViewModel), nameof(LoadCardFormats));
            }
        }

        async Task Send()
        {
            try
            {
                // Finds the controller through the reader's "Controller" connection rather than
                // through ControllerKey.
                var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(Reader, "Controller")).OfType<ControllerInfo>().SingleOrDefault();

                // With no connected controller nothing is published and no message is shown.
                if (controller != null)
                    await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem()
                    {
                        Namespace = "DorveviaServiceCommands",
                        Nickname = "dorvevia:command-simulateCardRead"
                    }, DateTime.UtcNow, new
                    {
                        ReaderCommonName = Reader.CommonName,
                        ReaderKey = Reader.Key,
                        ControllerCommonName = Reader.ControllerCommonName,
                        ControllerKey = Reader.ControllerKey,
                        CardFormatKey = CardFormat.Key,
                        FacilityCode = FacilityCode,
                        CardNumber = CardNumber
                    }, new ObjectLinkItem[] { controller.AsObjectLink("Controller"), Reader.AsObjectLink("Reader"), CardFormat.AsObjectLink("CardFormat") });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SimulateCardReadViewModel), nameof(Send)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        async Task SendPin()
        {
            try
            {
                IsSubmitting = true;

                var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(Reader, "Controller")).OfType<ControllerInfo>().SingleOrDefault();

                await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands", new MonikerItem()
                {
                    Namespace = "DorveviaServiceCommands",
                    Nickname = "dorvevia:command-simulateKeyPress"
                }, DateTime.UtcNow, new
                {
                    PinCode = PinCode,
                }, new ObjectLinkItem[] { controller.AsObjectLink("Controller"), Reader.AsObjectLink("Reader") });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SimulateCardReadViewModel), nameof(SendPin)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        public async Task SendInput()
        {
            // Setting this raises change notifications for the validated fields, so bound controls
            // query GetErrors and show their messages before the check below.
            IsSubmitting = true;

            if (!HasErrors)
            {
                if (TabIndex == 0)
                {
                    await Send();
                }
                else
                {
                    await SendPin();
                }
            }
        }

        public void Cancel()
        {
            SimulateCardReadView.Close();
        }

        #endregion

        #region INotifyDataErrorInfo Implementation

        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CardFormat);
                RaisePropertyChanged(() => CardNumber);
                RaisePropertyChanged(() => PinCode);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns only the first failing rule. A null propertyName checks every rule, which is
            // how HasErrors uses it. The card tab needs a format and a card number of at least 0;
            // the PIN tab needs a non-empty PIN.
            if ((propertyName == null || propertyName == nameof(CardFormat)) && IsSubmitting && CardFormat == null && TabIndex == 0)
                return new string[] { Resources.Please_assign_a_card_format_to_the_controller };

            if ((propertyName == null || propertyName == nameof(CardNumber)) && IsSubmitting && CardNumber == null && TabIndex == 0)
                return new string[] { Resources.Please_enter_a_card_number };

            // A null CardNumber makes this lifted comparison false, but the previous rule already
            // catches null. With TabIndex 0 and CardNumber -5, this returns the greater-than-0
            // message.
            if ((propertyName == null || propertyName == nameof(CardNumber)) && IsSubmitting && CardNumber < 0 && TabIndex == 0)
                return new string[] { Resources.Please_enter_a_value_greater_than_0 };

            if ((propertyName == null || propertyName == nameof(PinCode)) && IsSubmitting && string.IsNullOrEmpty(PinCode) && TabIndex == 1)
                return new string[] { Resources.Please_enter_a_PIN };

            return null;
        }

        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// The empty delegate lets ErrorsChanged be invoked without a null check.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged = delegate { };

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion
    }
}
