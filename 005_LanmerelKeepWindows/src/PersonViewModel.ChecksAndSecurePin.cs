/*
 * Validation and secure-PIN handling for the person document. The duplicate-passcode and
 * duplicate-card checks show an error box and return true when they find a problem. The
 * restricted-access note check works the other way: on failure it returns false and sets
 * HasNoteError. BadgeSide switches which badge fields are shown. The PIN methods keep
 * CanAddSecurePin, CanDeleteSecurePin, PinButtonCaption, SecurePinValue and Item.SecurePin in step
 * as a PIN is added, validated or deleted.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Scheduler;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Native;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        bool HasDuplicatePasscodes()
        {
            // Users held by trackers that are unchanged or updated form the pending set that the
            // stored IntrusionUsers list is checked against.
            var assignedIntrusionUsers = ChangeTrackers.Where(x => x.ChangeType == ChangeType.None || x.ChangeType == ChangeType.Update).Select(x => x.KeepObject).OfType<UserItemViewModel>();
            // Stored users whose panel key and passcode both appear in the pending set are kept,
            // minus any whose key belongs to an updated tracker, so an edited user is compared
            // only in its new form. The rest are merged with the pending set and grouped by
            // passcode and panel. Example: stored user key 1 on panel P with 1234, plus a pending
            // new user on P with 1234, gives a group of two.
            var duplicates = IntrusionUsers.Where(x => assignedIntrusionUsers.Select(y => y.PanelKey).Contains(x.PanelKey) && assignedIntrusionUsers.Select(y => y.PassCode).Contains(x.PassCode))
            .Select(x => x.Key).Except(ChangeTrackers.Where(x => x.ChangeType == ChangeType.Update).Select(x => x.KeepObject).OfType<UserItemViewModel>().Select(x => x.Key)).Select(x => IntrusionUsers.Single(y=> y.Key == x)).Concat(assignedIntrusionUsers).GroupBy(x=> new {x.PassCode, x.PanelKey}).Where(x=> x.Count() > 1);
            if (duplicates.Any())
            {
                // Ordering on Key == null puts keyless users first, so the message names the panel
                // of an unsaved user when there is one.
                var user = duplicates.SelectMany(x => x).OrderByDescending(x=> x.Key == null).First();
                var panel = Panels.SingleOrDefault(x => x.Key == user.PanelKey);
                // Falls back to the generic panel label when no panel matches the user's panel
                // key.
                DXMessageBox.Show($"{Properties.Resources.Users_must_not_contain_duplicate_passcodes_on_the_same_panel_Please_select_a_different_passcode_for} {panel?.CommonName ?? Properties.Resources.Panel}",
                   $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        bool HasNoteForRestrictedAccess()
        {
            if (VisitorClassification == VisitorClassificationType.RestrictedAccess)
            {
                if (!Notes.Any())
                {
                    // The flag is only set here, never cleared when the check passes.
                    HasNoteError = true;
                    return false;
                }
            }
            return true;
        }
        bool HasDuplicateCardNumber()
        {
            // GroupBy accepts null keys, so two cards with no encoded number also count as a
            // duplicate.
            var duplicates = CurrentlyAssignedCards.GroupBy(x => x.EncodedCardNumber).Where(x => x.Count() > 1);
            if (duplicates.Any())
            {
                DXMessageBox.Show($"{Properties.Resources.Person_cannot_have_duplicate_card_numbers}", $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        public void BadgeSide(bool toggleValue)
        {
            IsBack = toggleValue;
            // The back side maps to BadgeSide value 1 and the front to 0; a new collection
            // replaces the old one rather than being edited in place.
            FilteredBadgeTypeFields = new ObservableCollection<IDragResize>(BadgeTypeFields.Where(x => (int)x.BadgeSide == (IsBack ? 1 : 0)));
            // These notifications make bound views re-read size, border and background after the
            // side switch.
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => Height);
            RaisePropertyChanged(() => BorderThickness);
            RaisePropertyChanged(() => BorderBrush);
            RaisePropertyChanged(() => BackgroundColor);
        }

        public virtual void AddSecurePin()
        {
            // Only the flags change; no PIN value is touched here.
            CanAddSecurePin = true;
            CanDeleteSecurePin = true;
        }

        public virtual void DeleteSecurePin()
        {
            if (SecurePin != null)
            {
                // Only an existing PIN asks for confirmation before it is cleared.
                var result = DXMessageBox.Show(Properties.Resources.SecurePin_Delete_Mssg, Properties.Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.OK)
                {
                    SecurePin = null;
                    SecurePinValue = null;
                    CanAddSecurePin = false;
                    CanDeleteSecurePin = false;
                    PinButtonCaption = Properties.Resources.Add_Secure_Pin;

                    RaisePropertyChanged(() => SecurePinValue);
                    RaisePropertyChanged(() => PinButtonCaption);
                    RaisePropertyChanged(() => CanDeleteSecurePin);
                }
                else
                {
                    // Cancelling turns adding off but leaves CanDeleteSecurePin as it was.
                    CanAddSecurePin = false;
                }
            }
            else
            {
                // With no PIN stored, both flags are reset without prompting.
                CanAddSecurePin = false;
                CanDeleteSecurePin = false;
            }
        }

        public bool SecurePinHasError()
        {
            // Null or empty text counts as no error and changes nothing.
            if (!string.IsNullOrEmpty(SecurePinValue))
            {
                try
                {
                    // Zero and values below -1 are rejected, so "-1" and any positive number pass,
                    // while "0" and "-2" show the warning.
                    if (int.Parse(SecurePinValue) == 0 || int.Parse(SecurePinValue) < -1)
                    {
                        DXMessageBox.Show(Properties.Resources.SecurePin_Error_Mssg, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return true;
                    }
                    else
                    {
                        // Only a changed value is written, and the raw text is stored, so "007"
                        // stays "007" rather than "7".
                        if (SecurePinValue != CurrentSecurePin)
                        {
                            Item.SecurePin = SecurePinValue;
                            CurrentSecurePin = SecurePinValue;
                            CanDeleteSecurePin = true;
                            PinButtonCaption = Properties.Resources.Modify_Pin;

                            RaisePropertyChanged(() => SecurePinValue);
                            RaisePropertyChanged(() => PinButtonCaption);
                            RaisePropertyChanged(() => CanDeleteSecurePin);
                        }
                        return false;
                    }
                }
                catch (Exception)
                {
                    // Non-numeric text, or a number outside the int range, makes int.Parse throw.
                    // It is reported here like an out-of-range PIN.
                    DXMessageBox.Show(Properties.Resources.SecurePin_Error_Mssg, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return true;
                }
            }
            return false;

        }
    }
}
