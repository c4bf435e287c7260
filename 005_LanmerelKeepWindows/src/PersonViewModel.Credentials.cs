/*
 * Manages a person's credentials: card assignments, the mobile-access invitation, notes, reader
 * links and pre-save checks for a user account. Card assignments move between
 * CurrentlyAssignedCards and PreviouslyAssignedCards. Their validity dates come from the assigned
 * badge type, using the same precedence in AddCardAssignment and ReassignCardAssignment.
 * Server-side actions go through GlobalContext.Client first and are then copied into Item's
 * Metadata, Monikers or ObjectLinks arrays, so the local copy matches the server without
 * reloading. After invitation changes, LoadLanmerelOneInvitations runs and, on most paths, a
 * RefreshRequired message is sent so other views of the folder can update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using System.Net;

using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;

using DevExpress.Mvvm.DataAnnotations;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows {

    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo {

        /// <summary>
        /// A null argument becomes a blank assignment, so this also serves for adding a card by
        /// hand. ActiveOn is always today. ExpiresOn uses the first option the badge type provides:
        /// a sliding span from today, then its absolute expiry date, then one year from now. The
        /// same one-year rule applies when there is no badge type. For example, a 30-day span
        /// applied on 1 March gives an expiry of 31 March at midnight. The one-year fallback is
        /// based on DateTime.Now, so it keeps the current time of day.
        /// </summary>
        public void AddCardAssignment( CardAssignmentInfo cardAssignment) {
            cardAssignment = cardAssignment ?? new CardAssignmentInfo();
            if ( AssignedBadgeType != null ) {
                if ( AssignedBadgeType.Item.SlidingExpirySpan.HasValue ) {
                    cardAssignment.ActiveOn = DateTime.Today;
                    try {
                        // A span large enough to pass the largest DateTime throws
                        // ArgumentOutOfRangeException, so the expiry is capped at
                        // DateTime.MaxValue instead.
                        cardAssignment.ExpiresOn = DateTime.Today.Add( AssignedBadgeType.Item.SlidingExpirySpan.Value );
                    } catch ( ArgumentOutOfRangeException ) {
                        cardAssignment.ExpiresOn = DateTime.MaxValue;
                    }
                } else if ( AssignedBadgeType.Item.AbsoluteExpiryDate.HasValue ) {
                    cardAssignment.ActiveOn = DateTime.Today;
                    cardAssignment.ExpiresOn = AssignedBadgeType.Item.AbsoluteExpiryDate.Value;
                } else {
                    cardAssignment.ActiveOn = DateTime.Today;
                    cardAssignment.ExpiresOn = DateTime.Now.AddYears(1);
                }
            } else {
                cardAssignment.ActiveOn = DateTime.Today;
                cardAssignment.ExpiresOn = DateTime.Now.AddYears(1);
            }

            // The assignment is only wrapped and added to the current list here; nothing is sent
            // to the server.
            CurrentlyAssignedCards.Add( CardAssignmentViewModel.Create( cardAssignment ) );
        }

        public void ScanCard() {
            var viewModel = ScanCardViewModel.ShowDialog();

            if ( viewModel.AcceptInput && viewModel.Input != null ) {
                // The scanner input is read as semicolon-separated fields: field 0 is the hex
                // value and field 3 is the printed card number. For example, "A1B2;x;y;12345"
                // gives HexValue "A1B2" and DisplayCardNumber "12345". Input with no semicolon
                // still yields one field, so field 0 always exists, while field 3 is null when
                // there are fewer than four fields.
                var data = viewModel.Input.Split( ';' );
                var hex = data.ElementAt( 0 );
                var val = data.ElementAtOrDefault( 3 );

                var cardAssignment = new CardAssignmentInfo {
                    DisplayCardNumber = val,
                    HexValue = hex
                };

                // EncodedCardNumber is set only when the display number parses as an int. A
                // missing or non-numeric field 3 leaves it at its default.
                if ( int.TryParse( val, out var num ) ) {
                    cardAssignment.EncodedCardNumber = num;
                }

                AddCardAssignment( cardAssignment );
            }
        }

        public void IssueCredential() {
            // The badge type is passed as null when none is assigned.
            IssueCredentialViewModel.ShowDialog(Folder, Item, AssignedBadgeType?.Item);
        }

        /// <summary>
        /// An assignment without a Key is discarded outright. One that has a Key is kept in
        /// PreviouslyAssignedCards, from which ReassignCardAssignment can bring it back.
        /// </summary>
        public void DeleteCardAssignment( CardAssignmentViewModel cardAssignment ) {
            CurrentlyAssignedCards.Remove( cardAssignment );

            if ( cardAssignment.Key != null ) {
                PreviouslyAssignedCards.Add( cardAssignment );
            }
        }

        public void ModifyPin( CardAssignmentViewModel cardAssignment ) {
            var viewModel = CardPinViewModel.ShowDialog( Folder, cardAssignment );
        }

        /// <summary>
        /// Only the flag changes; the card stays in CurrentlyAssignedCards.
        /// </summary>
        public void DeactivateCard( CardAssignmentViewModel cardAssignment ) {
            cardAssignment.IsDisabled = true;
        }

        public void ActivateCard( CardAssignmentViewModel cardAssignment ) {
            cardAssignment.IsDisabled = false;
        }

        /// <summary>
        /// Moves a previously removed card back into the current list and gives it a new expiry
        /// date, using the same precedence as AddCardAssignment. ActiveOn is left as it was.
        /// </summary>
        public void ReassignCardAssignment( CardAssignmentViewModel cardAssignment ) {
            PreviouslyAssignedCards.Remove( cardAssignment );
            CurrentlyAssignedCards.Add( cardAssignment );
            
            // Tracker entries are matched by reference to this exact instance. ToList takes a
            // snapshot so entries can be removed from ChangeTrackers while looping.
            foreach ( var kvp in ChangeTrackers.Where( x => ReferenceEquals( x.KeepObject, cardAssignment ) ).ToList() ) {
                ChangeTrackers.Remove( kvp );
            }

            
            // The null-conditional access together with "== true" sends a missing badge type to
            // the one-year fallback.
            if ( AssignedBadgeType?.Item.SlidingExpirySpan.HasValue == true ) {
                try {
                    cardAssignment.ExpiresOn = DateTime.Today.Add( AssignedBadgeType.Item.SlidingExpirySpan.Value );
                } catch ( ArgumentOutOfRangeException ) {
                    cardAssignment.ExpiresOn = DateTime.MaxValue;
                }
            } else if ( AssignedBadgeType?.Item.AbsoluteExpiryDate.HasValue == true ) {
                cardAssignment.ExpiresOn = AssignedBadgeType.Item.AbsoluteExpiryDate.Value;
            } else {
                cardAssignment.ExpiresOn = DateTime.Now.AddYears( 1 );
            }
        }

        /// <summary>
        /// Notes is rebuilt from the dialog's copy of the object, or set to null when that copy has
        /// no notes. Any failure is shown using the text that HandleException returns.
        /// </summary>
        public void AddNotes() {
            try {
                var viewModel = NotesViewModel.ShowDialog( Item );
                Notes = viewModel.KeepObject.Notes?.Any() == true
                      ? new ObservableCollection<NoteViewModel>( viewModel.KeepObject.Notes.Select( x => new NoteViewModel( x ) ) )
                      : null;
            } catch ( Exception ex ) {
                DXMessageBox.Show( GlobalContext.HandleException( ex, nameof( PersonViewModel ), nameof( AddNotes ) ),
                                   Resources.Error,
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error,
                                   MessageBoxResult.OK );
            }
        }

        /// <summary>
        /// Removes the two cardholder metadata entries and every moniker in the cardholder
        /// namespace, one server call each.
        /// </summary>
        public async Task RevokeLanmerelOneAccess() {
            try {
                var subscriptions = Item.Metadata.Where( x => x.Application == "Cardholders.Certificate" || x.Application == "Cardholders.Firebase" );

                foreach ( var subscription in subscriptions ) {
                    await GlobalContext.Client.RemoveMetadataAsync( Item, subscription.Application );
                }

                // The subscriptions query is lazy and reads Item.Metadata, so the local array is
                // replaced only after the loop has enumerated it.
                Item.Metadata = Item.Metadata.Where( x => x.Application != "Cardholders.Certificate" && x.Application != "Cardholders.Firebase" ).ToArray();

                var monikers = Item.Monikers.Where( x => x.Namespace == "com.lanmerel.Keep-Cardholders" );

                // The monikers query is lazy in the same way: Any and the loop both read the old
                // array before it is replaced. The success message appears only when at least one
                // moniker was removed.
                if ( monikers.Any() ) {
                    foreach ( var moniker in monikers ) {
                        await GlobalContext.Client.DeleteMonikerAsync( Item, moniker.Namespace, moniker.Nickname );
                    }

                    Item.Monikers = Item.Monikers.Where( x => x.Namespace != "com.lanmerel.Keep-Cardholders" ).ToArray();

                    DXMessageBox.Show( Resources.Lanmerel_One_access_successfully_revoked_for_  + " " + CommonName,
                                       Resources.Lanmerel_One_Access_Revoked,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Information,
                                       MessageBoxResult.OK );
                }

                await LoadLanmerelOneInvitations();

                Messenger.Default.Send( new RefreshRequired {
                    FolderKey = Folder.Key,
                    ForType = typeof( PersonInfo ),
                    Action = "LanmerelOneInvite"
                } );
            } catch ( Exception ex ) {
                // Before initialization the exception goes to the caller. Afterwards it is passed
                // to HandleException, and no message box is shown.
                if ( !IsInitialized ) {
                    throw ex;
                } else {
                    GlobalContext.HandleException( ex, nameof( PersonViewModel ), nameof( RevokeLanmerelOneAccess ) );
                }
            }
        }

        /// <summary>
        /// An invite needs an assigned badge type that has a "LanmerelOneMessageTemplate" link with
        /// a key. Each missing piece produces its own error message.
        /// </summary>
        public async Task SendLanmerelOneInvitation() {
            try {
                if ( AssignedBadgeType != null ) {
                    // SingleOrDefault throws when more than one link has this relation. The
                    // general catch below handles that case and shows the generic failure message.
                    var link = AssignedBadgeType.Item.ObjectLinks.SingleOrDefault( x => x.Relation == "LanmerelOneMessageTemplate" );

                    if ( link?.LinkedObjectKey != null ) {
                        // The client returns false when delivery fails. The refresh message is
                        // sent only on success.
                        if ( await GlobalContext.Client.SendMobileInviteAsync( Item, link.LinkedObjectKey ) ) {
                            DXMessageBox.Show( Resources.Invitation_Sent_Successfully_to + " " + CommonName,
                                               Resources.Invitation_Sent,
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Information,
                                               MessageBoxResult.OK );

                            Messenger.Default.Send( new RefreshRequired {
                                FolderKey = Folder.Key,
                                ForType = typeof( PersonInfo ),
                                Action = "LanmerelOneInvite"
                            } );
                        } else {
                            DXMessageBox.Show( Resources.Invitation_could_not_be_delivered_to + " " + CommonName,
                                               Resources.Error,
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Error,
                                               MessageBoxResult.OK );
                        }
                    } else {
                        DXMessageBox.Show( Resources.No_Lanmerel_One_message_template_found_on_the_badge_type ?? "",
                                           Resources.Error,
                                           MessageBoxButton.OK,
                                           MessageBoxImage.Error,
                                           MessageBoxResult.OK );
                    }
                } else {
                    DXMessageBox.Show( Resources.Cannot_send_a_mobile_invite_to_a_person_without_an_assigned_badge_type ?? "",
                                       Resources.Error,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Error,
                                       MessageBoxResult.OK );
                }

                // Invitations are reloaded after success, delivery failure and both validation
                // messages, but not after an exception.
                await LoadLanmerelOneInvitations();
            } catch ( FailedOutcomeException ex ) {
                // Only a Conflict status shows a message. Other failed outcomes end the method
                // quietly, without reloading invitations.
                if ( ex.HttpStatus == HttpStatusCode.Conflict ) {
                    DXMessageBox.Show( Resources.Unable_to_send_Lanmerel_One_invite ?? "",
                                       Resources.Error,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Error,
                                       MessageBoxResult.OK );
                }
            } catch ( Exception ex ) {
                GlobalContext.HandleException( ex, nameof( PersonViewModel ), nameof( SendLanmerelOneInvitation ) );

                DXMessageBox.Show( Resources.Unable_to_send_Lanmerel_One_invite ?? "",
                                   Resources.Error,
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error,
                                   MessageBoxResult.OK );
            }
        }

        public async Task CancelLanmerelOneInvitation() {
            try {
                // Fetches the objects that refer to this person through "Person" and deletes every
                // one of the cert-request type. The message says whether any were found.
                var generics = await GlobalContext.Client.GetReferencingObjectsAsync<GenericInfo>( Item, "Person" );

                if ( generics.Any( x => x.TypeName == "com.lanmerel.cardholders.certrequest" ) ) {
                    foreach ( var generic in generics ) {
                        if ( generic.TypeName == "com.lanmerel.cardholders.certrequest" ) {
                            await GlobalContext.Client.DeleteGenericAsync( generic );
                        }
                    }

                    DXMessageBox.Show( Resources.Invitation_to + " " + CommonName + " " + Resources.has_been_canceled,
                                       Resources.Invitation_Canceled,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Information,
                                       MessageBoxResult.OK );
                } else {
                    DXMessageBox.Show( CommonName + " " + Resources.does_not_have_any_outstanding_mobile_invitations,
                                       Resources.Invitation_Canceled,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Information,
                                       MessageBoxResult.OK );
                }

                // The reload and refresh happen whether or not anything was deleted.
                await LoadLanmerelOneInvitations();

                Messenger.Default.Send( new RefreshRequired {
                    FolderKey = Folder.Key,
                    ForType = typeof( PersonInfo ),
                    Action = "LanmerelOneInvite"
                } );
            } catch ( Exception ex ) {
                DXMessageBox.Show( GlobalContext.HandleException( ex, null, null ),
                                   Resources.Error,
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error,
                                   MessageBoxResult.OK );
            }
        }

        public async Task EditReaderLinks() {
            try {
                // Searches the current global folder, not this view model's Folder, for objects of
                // either reader type.
                var objects = await GlobalContext.Client.SearchAsync( GlobalContext.CurrentFolder, "{ $or: [ { _t: \'DorveviaReader\' },  { _t: \'EngageReader\' } ] }", 0, 1000 );

                var readers = new ObservableCollection<AssociationViewModel>( objects.Select( x => new AssociationViewModel( x, true ) )
                                                                                     .OrderBy( z => z.CommonName ) );

                // Readers of both types count as selected only through the "DorveviaReader"
                // relation, which is the relation used for every link created below.
                var selectedReaders = new ObservableCollection<AssociationViewModel>( readers.Where( x => Item.ObjectLinks.Any( y => y.Relation == "DorveviaReader" && y.LinkedObjectKey == x.Item.Key ) ) );

                // selectedReaders records the state before the dialog, so edits made in it can be
                // compared with what was already linked.
                var viewModel = BatchAssignmentViewModel.ShowDialog( readers, selectedReaders, Resources.Edit_Reader_Links );

                if ( viewModel.ButtonResult == PromptButtons.Ok) {
                    // Each item is compared with its state before the dialog. Newly ticked items
                    // are linked, unticked items that were linked are unlinked, and unchanged
                    // items are skipped. Keys that are not among the search results are ignored.
                    foreach ( var batchAssignmentItem in viewModel.BatchAssignmentItems ) {
                        // Determine if the reader is assigned
                        var assignment = selectedReaders.SingleOrDefault( y => y.Key == batchAssignmentItem.Key );
                        var reader = readers.SingleOrDefault( x => x.Key == batchAssignmentItem.Key );

                        if ( batchAssignmentItem.IsSelected && assignment == null && reader != null ) {
                            // Create assignment
                            await GlobalContext.Client.AssignConnectedObjectAsync( Item, reader.Item, "DorveviaReader" );

                            // ObjectLinks is updated after each server call. If a later call
                            // throws, Item still reflects the links already changed.
                            Item.ObjectLinks = Item.ObjectLinks.Concat( new ObjectLinkItem[] { reader.Item.AsObjectLink( "DorveviaReader" ) } ).ToArray();
                        } else if ( !batchAssignmentItem.IsSelected && assignment != null && reader != null ) {
                            // Delete assignment
                            await GlobalContext.Client.RemoveConnectedObjectAsync( Item, reader.Item, "DorveviaReader" );

                            // A link is removed only when both its key and its relation match, so
                            // other relations to the same reader are kept.
                            Item.ObjectLinks = Item.ObjectLinks.Where( x => x.LinkedObjectKey != reader.Item.Key || x.Relation != "DorveviaReader" ).ToArray();
                        }
                    }
                }
            } catch ( Exception ex ) {
                if ( !IsInitialized ) {
                    throw ex;
                } else {
                    GlobalContext.HandleException( ex, nameof( PersonViewModel ), nameof( EditReaderLinks ) );
                }
            }
        }

        /// <summary>
        /// Returns false only when the user account has a username but no non-blank email address.
        /// In that case it adds an empty address row if the list is empty and sets IsSubmitting, so
        /// the address form shows its errors. Without a username, it returns true.
        /// </summary>
        public bool HasEmailForUser() {
            if ( !string.IsNullOrEmpty( UserViewModel.Username ) ) {
                if ( !AddressViewModel.EmailAddresses.Any( x => !string.IsNullOrWhiteSpace( x.MailTo ) ) ) {

                    if ( !AddressViewModel.EmailAddresses.Any() ) {
                        AddressViewModel.AddEmailAddress();
                    }

                    IsSubmitting = true;

                    AddressViewModel.EmailAddresses.Any( x => x.HasErrors );

                    return false;
                }
            }

            return true; // Only validate if user
        }

        /// <summary>
        /// Asks for confirmation only when a new account is about to be created (no Href, edits
        /// pending) with no groups. Any answer other than Cancel counts as approval.
        /// </summary>
        private bool HasGroupForUser() {
            if ( string.IsNullOrEmpty( UserViewModel.Href )
                    && UserViewModel.IsDirty
                    && !UserViewModel.AssignedGroups.Any() )  {

                return DXMessageBox.Show( Resources.Are_you_sure_you_would_like_to_create_an_account_without_an_assigned_group,
                                          Resources.Create_Account,
                                          MessageBoxButton.OKCancel,
                                          MessageBoxImage.Warning,
                                          MessageBoxResult.OK ) != MessageBoxResult.Cancel;
            }

            return true;
        }
    }
}
