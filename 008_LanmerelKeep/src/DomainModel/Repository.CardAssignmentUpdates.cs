/*
 * Edits one card assignment stored inside a person document, and counts a card's uses, by writing
 * to the matching array element in place in the Mongo collection. Update gets the scope from the
 * folder and loads the person and the card by key. It checks the new data against the stored card
 * and carries some stored values over. It then checks for PIN and card-number clashes within the
 * scope before writing. Both methods filter on the person id plus an element match, so the
 * positional "$" operator targets that card.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

using Serilog;

namespace Lanmerel.Keep.DomainModel
{
	public partial class Repository : IRepository
	{
		public async Task Update( string folderId, string cardAssignmentKey, string id, CardAssignment data )
		{
			// The folder is read only for its InstanceScopeId, which scopes the record counter and
			// both uniqueness queries below.
			var folder = await QueryFor <Folder>().SingleOrDefaultAsync( x => x.Id == folderId.AsObjectId() );

			var scope = folder.InstanceScopeId;

			var existingPerson = await SingleByIdAsync <Person>( id , "Update" );

			// Card Assignemnts:

			var existingCard = existingPerson.CardAssignments.SingleOrDefault( x => x.Id == cardAssignmentKey.AsObjectId() );

			if( existingCard == null )
			{
				throw new KeepException( KeepExceptionMessages.ObjectNotFound );
			}

			if( existingCard.EncodedCardNumber != data.EncodedCardNumber )
			{
				throw new KeepException( KeepExceptionMessages.CannotChangeEncodedCardNumber , "Cannot change encoded cardnumber when updating an existing card" );
			}

			// Once set, RecordId is fixed: the incoming value may be empty or equal and is then
			// overwritten with the stored one. For example, stored 7 and incoming null gives 7,
			// while incoming 8 throws.
			if( existingCard.RecordId.HasValue )
			{
				if( data.RecordId.HasValue && existingCard.RecordId != data.RecordId )
				{
					throw new KeepException( KeepExceptionMessages.CannotChangeRecordId , "Cannot change card's recordId once it has been set" );
				}

				data.RecordId = existingCard.RecordId;
			}
			else
			{
				// A card without a RecordId gets the scope's next counter value on this update.
				data.RecordId = await GetNextInstanceCounterAsync( scope );
			}

			// The whole element is replaced at the end, so LastUsed is copied over here or the
			// incoming value would overwrite it.
			if( existingCard.LastUsed != null )
			{
				data.LastUsed = existingCard.LastUsed;
			}

			// A stored hex value cannot change. An empty one may be filled once if the new value
			// passes the checks below.
			if( !string.IsNullOrEmpty( existingCard.HexValue ) && ( existingCard.HexValue != data.HexValue ) )
			{
				throw new KeepException( KeepExceptionMessages.CannotChangeCardHexValue , "Cannot change card Hex Value when updating an existing card" );
			}
			else if( string.IsNullOrEmpty( existingCard.HexValue ) && !string.IsNullOrEmpty( data.HexValue ) )
			{
				// An odd length such as "ABC" (3 % 2 = 1) is rejected. The pattern accepts any
				// letters and digits, not only hex characters.
				if( ( data.HexValue.Length % 2 ) > 0 )
				{
					throw new KeepException( KeepExceptionMessages.CardHexValueNotPadded , "The Hex value for the card must be padded to an event number of characters" );
				}

				var pattern = @"^[a-zA-Z0-9]+$";

				if( !System.Text.RegularExpressions.Regex.IsMatch( data.HexValue , pattern ) )
				{
					throw new KeepException( KeepExceptionMessages.CardHexValueNotValid , $"The hex string for the card does not match regex expression {pattern}" );
				}
			}

			// PIN codes must be unique:
			if( !string.IsNullOrEmpty( data.PinCode ) && ( data.ExpiresOn > DateTime.UtcNow ) )
			{
				// Only other people in the same scope are searched for an unexpired card with this
				// PIN; this person's own cards are excluded.
				var result = await QueryFor <Person>().AnyAsync( x => ( x.Id != id.AsObjectId() ) && ( x.InstanceScopeId == scope ) && x.CardAssignments.Any( a => ( a.PinCode == data.PinCode ) && ( a.ExpiresOn > DateTime.UtcNow ) ) );

				if( result )
				{
					throw new KeepException( KeepExceptionMessages.DuplicatePinCode , "PIN Code already in use" );
				}
			}

			// prevent issuing two card assignments with the same encoded number in the same scope, that way we won't have to make redundant updates when the card is updated
			if( ( existingCard.ExpiresOn != data.ExpiresOn ) && ( existingCard.ExpiresOn <= DateTime.UtcNow ) )
			{
				// This runs only when the expiry changes on a card that has already expired. The
				// query covers every person in the scope, this one included, looking for a live
				// card with the same encoded number.
				var result = await QueryFor <Person>().AnyAsync( x => ( x.InstanceScopeId == scope ) && x.CardAssignments.Any( a => ( a.EncodedCardNumber == data.EncodedCardNumber ) && ( a.ExpiresOn > DateTime.UtcNow ) ) );

				if( result )
				{
					throw new KeepException( KeepExceptionMessages.DuplicateCardNumberInBatch , "Encoded card number already in use" );
				}
			}

			var filter	= Builders <Person>.Filter.Eq( p => p.Id , existingPerson.Id ) & Builders <Person>.Filter.ElemMatch( p => p.CardAssignments , a => ( a.Id == cardAssignmentKey.AsObjectId() ) );

			// Setting "CardAssignments.$" replaces the matched element with data as a whole.
			var records = await Database.GetCollection <Person>( KeepObjectsCollectionName ).UpdateOneAsync( filter , Builders <Person>.Update.Set( "CardAssignments.$" , data ) );

			if( records.MatchedCount == 1 )
			{
				return;
			}

			if( records.MatchedCount == 0 )
			{
				throw new KeepException( KeepExceptionMessages.ObjectNotFound );
			}
		}

		public async Task IncrementCardUse( string id , string cardAssignmentKey )
		{
			var existingPerson	= await SingleByIdAsync <Person>( id , "Update" );

			var filter			= Builders <Person>.Filter.Eq( p => p.Id , existingPerson.Id ) & Builders <Person>.Filter.ElemMatch( p => p.CardAssignments , a => ( a.Id == cardAssignmentKey.AsObjectId() ) );

			// The server increments CurrentUseCount on the matched element in one step, with no
			// read-modify-write.
			var records			= await Database.GetCollection <Person>( KeepObjectsCollectionName ).UpdateOneAsync( filter , Builders <Person>.Update.Inc( "CardAssignments.$.CurrentUseCount" , 1 ) );

			if( records.MatchedCount == 1 )
			{
				return;
			}

			if( records.MatchedCount == 0 )
			{
				throw new KeepException( KeepExceptionMessages.ObjectNotFound );
			}
		}
	}
}
