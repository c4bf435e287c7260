using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudWatch.Model;
using Lanmerel.Keep.Dorvevia.Commands;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Serilog;

namespace Lanmerel.Keep.Dorvevia
{
	public partial class StateMachine
	{
		/// <summary>
		/// Pushes the database command queue to the controller, rebuilding the queue first when it can't be loaded.
		/// There is no guarantee the database push make it to the controller intact 
		/// </summary>
		/// <returns></returns>
		public async Task<bool> SendQueue()
		{
			Queue<CommandQueueEntry> queue = null;

			// If the queue could not be loaded then we should try and build one
			try
			{
				// Any exception here counts as a missing queue and leads to the rebuild below.
				queue = await GetQueueFromDatabase();


			}
			catch (FailedOutcomeException)
			{
				// do nothing...this should get picked up below
				queue = null;

			}
			catch (Exception)
			{
				queue = null;
			}

			// if there was no queue, then we'll have to build it from scratch. Rebuild the database queue
			if (queue == null)
			{
				RebuildMode = RebuildModes.Preparing;
				// The second load after the rebuild is not wrapped in a try, so its exceptions
				// reach the caller.
				await PrepareDatabaseForPush();

				// now try to get the queue out of the database
				queue = await GetQueueFromDatabase();

				// if we still don't have a queue, then this is an error condition and we can't continue. We need to log this and move along
				if (queue == null)
				{
					Log.Error("{instance}/{macAddress} Request to push DatabaseUpdatesQueue without an existing queue", AssignedToClient?.CommonName, MacAddress);
					return false;
				}
			}

			Log.Information("{instance}/{macAddress} Now pushing DatabaseUpdatesQueue to controller. Queue Length {queueLength}", AssignedToClient?.CommonName, MacAddress, queue?.Count);
			var evt = new EventParams
			{
				Instance = InFolder,
				AppKey = "DorveviaService",
				Moniker = new MonikerItem() { Namespace = "DorveviaServiceEvents", Nickname = "dorvevia:command-pushcommandqueue" },
				OccuredOn = DateTime.UtcNow,
				Data = new
				{
					Message = "Start Push of Database to Controller",
					ControllerId = ControllerModel.CommonName,
					CurrentTimeInController = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, CurrentTimeZone),
					CurrentTimeInUtc = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified)
				},
				LinkedObjects = new ObjectLinkItem[] { ControllerModel.AsObjectLink("Controller") }
			};
			// The start event goes out before any command is sent.
			MessagePump.Publish(evt);

			
			RebuildMode = RebuildModes.Sending;

			var watch = new Stopwatch();
			if (queue != null)
			{
				// Delete the stored image before sending, so a later load cannot pull back this
				// same queue. A failed delete is only logged, and the push still goes ahead.
				try
				{
					// attempt to delete the database queue from the database just make sure we don't have it pulled back later.
					var databaseImage = await MessagePump.WebClient.GetImageByCategoryAsync(ControllerModel, "DorveviaDatabase");
					await MessagePump.WebClient.DeleteImageAsync(databaseImage);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "{instance}/{macAddress} Couldn't delete database queue from database", AssignedToClient?.CommonName, MacAddress);
				}

				// An empty queue is still treated as a push: cleanup runs and true is returned.
				if (queue.Count == 0)
				{
					Log.Warning("{instance}/{macAddress} Controller Database Queue length is ZERO", AssignedToClient?.CommonName, MacAddress);
				}

				var passedCount = 0;
				watch.Start();
				foreach (var entry in queue)
				{
					// Cancellation stops the send partway through, but cleanup still runs and true
					// is returned.
					if (Token.IsCancellationRequested)
					{
						// end this now.
						break;
					}

					// A failed command does not stop the loop; only successful commands are
					// counted.
					if (await EnqueueCommand(new CommandEntry { Command = entry.Command, CommandData = entry.CommandData }) == true)
					{
						passedCount++;
					}
				}

				// Record the last tag posted so later progress can be measured against this push.
				LastTagPostedForDbPush = TagLastPosted;
				watch.Stop();

				// Both progress timestamps start from the same local time.
				DatabasePushProgressReported = FirstDbPushReported = DateTime.Now;


				// remove the database queue from the parallel database objects
				ConcurrentQueue<CommandQueueEntry> throwaway;
				// Drop the in-memory copy so it is not pushed again.
				ControllerDatabaseUpdates.TryRemove(MacAddress, out throwaway);
				RebuildMode = RebuildModes.None;
				Log.Information("{instance}/{macAddress} Finished pushing DatabaseUpdatesQueue to dorvevia driver.  total time {timing}. Original Queue length {queueLength}, Successful Command {passedCount}", AssignedToClient?.CommonName, MacAddress, watch.Elapsed, queue?.Count, passedCount);
				await MessagePump.WebClient.SetLastUpdatedOnForControllerAsync(controllerModel, DateTime.UtcNow);
				return true;
			}
			else
			{
				return false;
			}
		}

		private async Task<bool> UpdateCardFormats(DateTime? lastUpdatedOn, bool includeAll = false, bool isForDb = false)
		{
			var cardFormats = await MessagePump.WebClient.GetCardFormatsForControllerAsync(controllerModel);
			// The full list is kept, and its count sets the first index that gets a delete
			// command.
			CardFormats = cardFormats.ToList();
			// Because we always send down all 16 card format commands, we need to keep track
			// of what index we're on so that when we send down the format commands we know
			// what number to tell the controller
			var cardFormatIndex = 0;

			// For each valid card format send it down
			foreach (var cardFormat in cardFormats)
			{
				// We don't need the full object so take the card format very light object
				var cardFormatInfo = cardFormat.CardFormatInfo;
				// send it down with the index we're on as the number, then move to the next index
				await CardFormatsCmd1102(cardFormatInfo, cardFormatIndex++, cardFormat.CardFormatInfo.FacilityCode, false, lastUpdatedOn:lastUpdatedOn, isForDb: isForDb);
			}

			// After we've sent all valid formats down we must format up to 16 formats
			if (!includeAll)
			{
				// Fill the remaining slots up to index 15 with delete commands. For example, 3
				// formats use indexes 0–2, so 13 deletes go out for indexes 3–15. With 16 or more
				// formats, this loop does not run.
				for (var index = cardFormatIndex; index < 16; index++)
				{
					await CardFormatsCmd1102(new CardFormatInfo(), index, null, toBeDeleted: true, lastUpdatedOn:lastUpdatedOn, isForDb: isForDb);
				}
			}

			return true;
		}
	}
}
