/*
 * Shows a modal dialog that assigns a card that has just been read to a person chosen from a list,
 * and saves that assignment through the shared client. ShowDialog fills the view model, makes it
 * the window's DataContext and blocks until the window closes, so Saving and Cancel only run while
 * the dialog is open. Saving checks the input, looks up the person and adds the card. If the
 * server says the card is already assigned, Saving offers to move it from its current holder. A
 * RefreshRequired message is sent after each successful save so the person's card list can reload.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class AccessEnrollmentViewModel : ViewModel
    {
        /// <summary>
        /// The window that Saving and Cancel close; only ShowDialog sets it, so those methods need
        /// a view model created by ShowDialog.
        /// </summary>
        private AccessEnrollmentView AccessEnrollmentView { get; set; }
        public long EncodedCardNumber { get; set; }
        public string CardHexOnRead { get; set; }
        /// <summary>
        /// Holds the person's id as a string; Saving passes it to GetByIdsAsync, and a null or
        /// empty value is stopped by ErrorChecker.
        /// </summary>
        public string SelectedPerson { get => GetProperty(() => SelectedPerson); set => SetProperty(() => SelectedPerson, value); }

        /// <summary>
        /// Builds the view model through ViewModelSource so that its virtual properties raise
        /// change notifications, wires it to a new window owned by the main view, and returns only
        /// after that window has closed.
        /// </summary>
        public static AccessEnrollmentViewModel ShowDialog(long encodedCardNumber, string cardHexOnRead, Dictionary<string, string> peopleList)
        {
            var vm = ViewModelSource.Create(() => new AccessEnrollmentViewModel());
            // The title ends in " : ", so with card number 1234 it reads as the title resource
            // followed by " 1234 : ".
            vm.Title = $"{Properties.Resources.Auto_Enrollment_Title} {encodedCardNumber} : ";
            vm.EncodedCardNumber = encodedCardNumber;
            vm.CardHexOnRead = cardHexOnRead;
            vm.AccessEnrollmentView = new AccessEnrollmentView
            {
                Owner = (Window)GlobalContext.MainView
            };
            vm.AccessEnrollmentView.DataContext = vm;
            vm.PeopleList = peopleList;
            // Blocks here until Saving, Cancel or the user closes the window.
            vm.AccessEnrollmentView.ShowDialog();

            return vm;
        }

        public virtual string Title { get; set; } = "";
        /// <summary>
        /// By default the card expires one year from the moment the dialog opens, in local time;
        /// ErrorChecker rejects any date on or before today.
        /// </summary>
        public virtual DateTime ExpiryDate { get; set; } = DateTime.SpecifyKind(DateTime.Now.AddYears(1), DateTimeKind.Local);
        public virtual Dictionary<string, string> PeopleList { get; set; } = new Dictionary<string, string>();

        public async Task Saving()
        {
            PersonInfo person = null;
            // The card is built before the try block so that the reassignment path in the catch
            // block can add the same object. HexValue is kept only if it has at least 16
            // characters and starts with eight '0' characters: "0000000012AB34CD" is kept, while
            // "12AB34CD" becomes empty.
            var newCard = new CardAssignmentInfo()
            {
                EncodedCardNumber = EncodedCardNumber,
                DisplayCardNumber = EncodedCardNumber.ToString(),
                ActiveOn = DateTime.Today.ToLocalTime(),
                ExpiresOn = DateTime.SpecifyKind(ExpiryDate, DateTimeKind.Local),
                HexValue = !string.IsNullOrEmpty(CardHexOnRead) && CardHexOnRead.Length >= 16 && CardHexOnRead.StartsWith("00000000") ? CardHexOnRead : string.Empty,
            };

            try
            {
                // ErrorChecker returns true when the input is invalid and has already shown a
                // message; the dialog then stays open so the user can correct it.
                if (!ErrorChecker())
                {
                    var result = await GlobalContext.Client.GetByIdsAsync(new[] { SelectedPerson });
                    person = result.OfType<PersonInfo>().FirstOrDefault();
                    await GlobalContext.Client.AddCardAssignmentAsync(person, newCard);

                    // Other views listen for this message to reload the person's "Cards" data.
                    Messenger.Default.Send(new RefreshRequired { ForType = typeof(PersonInfo), ItemKey = person.Key, CommonName = person.CommonName, Action = "Cards", FolderKey = person.InFolderKey });
                    AccessEnrollmentView.Close();

                    DXMessageBox.Show($"{Properties.Resources.Enrollment_Complete}", $"{Properties.Resources.Notification}", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }
            }
            catch (FailedOutcomeException ex)
            {
                // The failed response body is read as a JSON object so its "Error" field can be
                // checked.
                var jsonPacket = JsonConvert.DeserializeObject<ExpandoObject>(ex.ResponseString);

                // Json.NET reads whole numbers into an ExpandoObject as long, which is why the
                // check is for long. The numeric code 33 is accepted only once the person has been
                // found, while the string "CardIsAlreadyAssigned" is accepted even if the person
                // has not.
                if ((person is not null && jsonPacket.Any(x => x.Key == "Error" && x.Value is long && (long)x.Value == 33)) || jsonPacket.Any(x => x.Key == "Error" && x.Value is string && (string)x.Value == "CardIsAlreadyAssigned"))
                {
                    var oldPerson = await GlobalContext.Client.GetPersonByActiveCardAsync(GlobalContext.CurrentFolder, EncodedCardNumber);
                    // If the card already belongs to the chosen person, an error is shown and the
                    // dialog stays open.
                    if (oldPerson.Key == person.Key)
                    {
                        DXMessageBox.Show($"{person.CommonName} {Properties.Resources.Card_Reassignment_Error}", $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        return;
                    }

                    // Commas are removed from both names before they are put into the question.
                    // Only Yes continues, while No or Cancel return and leave the dialog open.
                    var answer = DXMessageBox.Show(Properties.Resources.This_card_is_already_assigned_to + " " + oldPerson.CommonName.Replace(",", "") + ", " + Properties.Resources.Would_you_like_to_reassign_the_card_to + " " + person.CommonName.Replace(",", "") + Properties.Resources.Question_Mark, $"{Properties.Resources.Notification}", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                    if (answer != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // Of the old holder's assignments for this card, the last one that has not yet
                    // expired is the one removed.
                    var cardAssignment = oldPerson.CardAssignments.Where(x => x.EncodedCardNumber == EncodedCardNumber && x.ExpiresOn > DateTime.Now).LastOrDefault();

                    // The old assignment is deleted first, because the server refused the add
                    // while the card was still assigned.
                    await GlobalContext.Client.DeleteCardAssignmentAsync(cardAssignment);
                    try
                    {
                        await GlobalContext.Client.AddCardAssignmentAsync(person, newCard);

                        Messenger.Default.Send(new RefreshRequired { ForType = typeof(PersonInfo), ItemKey = person.Key, CommonName = person.CommonName, Action = "Cards", FolderKey = person.InFolderKey});
                        DXMessageBox.Show($"{Properties.Resources.Enrollment_Complete}", $"{Properties.Resources.Notification}", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                        AccessEnrollmentView.Close();
                    }
                    catch (FailedOutcomeException exIn)
                    {
                        DXMessageBox.Show(GlobalContext.HandleException(exIn, "AccessEnrollmentViewModel", "Saving"), $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        AccessEnrollmentView.Close();
                    }
                    catch (Exception exIn)
                    {
                        DXMessageBox.Show(GlobalContext.HandleException(exIn, "AccessEnrollmentViewModel", "Saving"), $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        AccessEnrollmentView.Close();
                    }

                    // Returning here keeps the general error message below from being shown a
                    // second time.
                    return;
                }

                // Any other failed outcome is reported and the dialog is closed.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AccessEnrollmentViewModel", "Saving"), $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                AccessEnrollmentView.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AccessEnrollmentViewModel", "Saving"), $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                AccessEnrollmentView.Close();
            }
        }

        /// <summary>
        /// Closes the dialog without saving anything.
        /// </summary>
        public void Cancel()
        {
            AccessEnrollmentView.Close();
        }

        /// <summary>
        /// Returns true and shows a message for the first problem it finds: first a missing person,
        /// then an expiry date that is not later than today.
        /// </summary>
        private bool ErrorChecker()
        {
            if (string.IsNullOrEmpty(SelectedPerson))
            {
                DXMessageBox.Show($"{Properties.Resources.Please_select_a_person}", $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return true;
            }

            if (ExpiryDate.Date <= DateTime.Today.Date)
            {
                DXMessageBox.Show($"{Properties.Resources.ExpiryDate_Error}", $"{Properties.Resources.Error}", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return true;
            }

            return false;
        }
    }
}
