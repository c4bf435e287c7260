/*
 * Part of the Client class that turns folder, floor and floorplan objects into HTTP calls through
 * Flurl, sharing the class's BaseAddress and FlurlClient. Most URLs are built as BaseAddress, then
 * the object's Href, then the value of one named entry in its Links (such as "Floors" or
 * "RandomPin"). A few methods append fixed segments like "aggregate", "search" or "nopingsince"
 * instead. The private Get, Post, PostWithParams, PostBatch and GetWithParams helpers hold the
 * shared build, send and deserialize chain. Most methods catch FlurlHttpException and rethrow it
 * as FailedOutcomeException tagged with their own name, and the Bson variants call their
 * JSON-string counterparts and parse each string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Lanmerel.Keep.WebApi.Model;
using System.Net.Http;
using MongoDB.Bson;
using Newtonsoft.Json;
using MongoDB.Bson.IO;

namespace Lanmerel.Keep.WebApi.Wrapper
{
	public partial class Client
	{
		public async Task<FloorplanItemInfo> AddFloorplanItemAsync(FloorplanInfo floorplan, FloorplanItemInfo floorplanField)
		{
			// The target is the floorplan's Href followed by its "Items" link value. Single throws
			// InvalidOperationException when the floorplan has no such link or more than one,
			// before any request and outside Post's exception wrapping.
			return await Post(floorplanField, new[] { floorplan.Href, floorplan.Links.Single(l => l.Relation == "Items") });
		}

		public async Task UpdateFloorplanItemAsync(FloorplanItemInfo floorplanFieldInfo)
		{
			await Put(floorplanFieldInfo);
		}

		public async Task DeleteFloorplanItemAsync(FloorplanItemInfo floorplanFieldInfo)
		{
			await Delete(floorplanFieldInfo);
		}

		public async Task<IEnumerable<FloorInfo>> GetFloorsAsync(FolderInfo folder)
		{
			// Get drops null segments, so a null Href or link value is left out of the path rather
			// than sent as an empty segment.
			return await Get<IEnumerable<FloorInfo>>(new[] { folder.Href, folder.Links.Single(x => x.Relation == "Floors") });
		}

		public async Task<FloorInfo> AddFloorAsync(FolderInfo folder, FloorInfo floor)
		{
			return await Post(floor, new[] { folder.Href, folder.Links.Single(x => x.Relation == "Floors") });
		}

		public async Task UpdateFloorAsync(FloorInfo floor)
		{
			await Put(floor, new[] { floor.Href });
		}

		public async Task DeleteFloorAsync(FloorInfo floor)
		{
			await Delete(new[] { floor.Href });
		}

		public async Task<FolderInfo[]> GetChildFoldersAsync(BaseInfo parentFolder)
		{
			if (parentFolder == null)
				throw new ArgumentNullException(nameof(parentFolder));
			// SingleOrDefault also throws when the relation appears twice, so duplicate links
			// surface as InvalidOperationException rather than this ArgumentException.
			if (parentFolder.Links.SingleOrDefault(x => x.Relation == "Folders") == null)
				throw new ArgumentException("Missing Folders relation", nameof(parentFolder));

			return await Get<FolderInfo[]>(new[] { parentFolder.Href, parentFolder.Links.Single(x => x.Relation == "Folders") });
		}

		public async Task<FolderInfo> AddChildFolderAsync(FolderInfo parentFolder, string commonName)
		{
			try
			{
				// The body is commonName alone, serialized as a JSON string, and the reply is
				// deserialized as a FolderInfo.
				return await BaseAddress
					.AppendPathSegment(parentFolder.Href)
					.AppendPathSegment(parentFolder.Links.Single(x => x.Relation == "Folders"))
					.WithClient(FlurlClient)
					.PostJsonAsync(commonName)
					.ReceiveJson<FolderInfo>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(AddChildFolderAsync));
			}
		}

		public async Task<FolderInfo> GetFolderAsync(string href)
		{
			return await Get<FolderInfo>(href);
		}

		/// <summary>
		/// friendly is accepted for the callers that pass it; the server's search does not read it,
		/// so it is not sent.
		/// </summary>
		public async Task<IEnumerable<BaseInfo>> SearchAsync(FolderInfo folder,
															string query,
															int page = 0,
															int pageSize = 1000,
															bool includeChildFolders = false,
															bool spanScope = false,
															string[] forTags = null,
															int? limit = default(int?),
															bool friendly = false)
		{
			// Flurl writes the forTags array as one forTags parameter per element, so tags "a" and
			// "b" become forTags=a&forTags=b.
			try
			{
				// The server's search is GET {folder}?q=… (FoldersController.Search); limit is not read there.
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.SetQueryParam("q", query)
					.SetQueryParam("page", page)
					.SetQueryParam("pageSize", pageSize)
					.SetQueryParam("includeChildFolders", includeChildFolders)
					.SetQueryParam("spanScope", spanScope)
					.SetQueryParam("forTags", forTags)
					.SetQueryParam("limit", limit)
					.WithClient(FlurlClient)
					.GetJsonAsync<IEnumerable<BaseInfo>>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(SearchAsync));
			}
		}

		public async Task<IEnumerable<string>> AggregateAsJsonAsync(FolderInfo folder,
																	string collectionName,
																	BsonDocument[] operations,
																	int queryTimeout = 60,
																	bool jsonStrict = true,
																	bool includeGlobal = false)
		{
			try
			{
				// Each pipeline stage is sent as its own JSON text, so the body is an array of
				// strings, and the reply is read as an array of strings as well. The client
				// timeout is one second longer than the queryTimeout passed to the server: the
				// default 60 gives a 61 second HTTP wait.
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment("aggregate")
					.AppendPathSegment(collectionName)
					.SetQueryParam("queryTimeout", queryTimeout)
					.SetQueryParam("jsonStrict", jsonStrict)
					.SetQueryParam("includeGlobal", includeGlobal)
					.WithClient(FlurlClient)
					.WithTimeout(TimeSpan.FromSeconds(queryTimeout + 1))
					.PostJsonAsync(operations.Select(x => x.ToJson()).ToArray())
					.ReceiveJson<string[]>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(AggregateAsJsonAsync));
			}
		}

		/// <summary>
		/// useReadAssist is accepted for the callers that pass it; the server's aggregate route does
		/// not read it, so it is not sent.
		/// </summary>
		public async Task<IEnumerable<BsonDocument>> AggregateAsync(FolderInfo folder,
																	string collectionName,
																	BsonDocument[] operations,
																	int queryTimeout = 60,
																	bool includeGlobal = false,
																	bool useReadAssist = false)
		{
			try
			{
				// Asks for non-strict JSON (jsonStrict false) and parses each string with
				// BsonDocument.Parse. Select is lazy, so a malformed string only throws when the
				// caller enumerates the result, outside this try.
				return (await AggregateAsJsonAsync(folder,
												   collectionName,
												   operations,
												   queryTimeout,
												   false,
												   includeGlobal))
											  .Select(x => BsonDocument.Parse(x));
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(AggregateAsync));
			}
		}

		public async Task<T> SearchOneAsync<T>(FolderInfo folder, string query, bool includeChildFolders = false, bool spanScope = false)
		{
			try
			{
				// Unlike SearchAsync, this sends the query as a POST body to the folder's "search"
				// segment.
				var result = await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment("search")
					.SetQueryParam("includeChildFolders", includeChildFolders)
					.SetQueryParam("spanScope", spanScope)
					.WithClient(FlurlClient)
					.PostJsonAsync(query)
					.ReceiveJson<IEnumerable<BaseInfo>>();
				// The results are filtered by type before the single pick. Results [Person A,
				// Folder B] with T = Person give A. No match gives default(T), and two matches of
				// type T throw InvalidOperationException, which is not wrapped.
				return result.OfType<T>().SingleOrDefault();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(SearchOneAsync));
			}
		}

		public async Task<long> GetRandomPinAsync(FolderInfo folder, long lowValue, long highValue)
		{
			try
			{
				// nameof yields the literal parameter names, so the query string reads
				// lowValue=…&highValue=….
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment(folder.Links.Single(x => x.Relation == "RandomPin"))
					.SetQueryParam(nameof(lowValue), lowValue)
					.SetQueryParam(nameof(highValue), highValue)
					.WithClient(FlurlClient)
					.GetJsonAsync<long>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetRandomPinAsync));
			}
		}

		public async Task<long> GetRandomVisitCodeAsync(FolderInfo folder)
		{
			try
			{
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					// A six digit code: the folder's RandomPin, whose highValue is not drawn.
					.AppendPathSegment(folder.Links.Single(x => x.Relation == "RandomPin"))
					.SetQueryParams(new { lowValue = 100000, highValue = 1000000 })
					.WithClient(FlurlClient)
					.GetJsonAsync<long>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetRandomVisitCodeAsync));
			}
		}

		public async Task<long> GetNextAvailableCardNumberAsync(FolderInfo folder, long startingValue)
		{
			try
			{
				// The starting value is sent as the query parameter startingValue, and the reply
				// is read as a single long.
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment(folder.Links.Single(x => x.Relation == "NextCardNumber"))
					.SetQueryParam(nameof(startingValue), startingValue)
					.WithClient(FlurlClient)
					.GetJsonAsync<long>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetNextAvailableCardNumberAsync));
			}
		}

		public async Task<long> GetObjectCountsAsync(FolderInfo folder, string typeName, bool includeChildFolders = false)
		{
			try
			{
				// The reply is one long. typeName and includeChildFolders go out as query
				// parameters of the same names.
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment(folder.Links.Single(l => l.Relation == "Counts"))
					.SetQueryParam(nameof(typeName), typeName)
					.SetQueryParam(nameof(includeChildFolders), includeChildFolders)
					.WithClient(FlurlClient)
					.GetJsonAsync<long>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetObjectCountsAsync));
			}
		}

		/// <summary>
		/// Sets the ExpiresBefore and ExpiredAfter fields of the request, and trialRun defaults to
		/// true. With no catch here, Flurl failures reach the caller as FlurlHttpException.
		/// </summary>
		public async Task<ExtendCardExpiryResponse> ExtendCardExpiry(FolderInfo folder, DateTime expiresBefore, DateTime expiresAfter, DateTime newExpiresOn, bool trialRun = true)
		{
			var request = new ExtendCardExpiryRequest()
			{
				ExpiresBefore = expiresBefore,
				ExpiredAfter = expiresAfter,
				NewExpiryDate = newExpiresOn,
				TrialRun = trialRun
			};
			return await BaseAddress
				.AppendPathSegment(folder.Href)
				.AppendPathSegment(folder.Links.Single(l => l.Relation == "ExtendCards"))
				.WithClient(FlurlClient)
				.PostJsonAsync(request)
				.ReceiveJson<ExtendCardExpiryResponse>();
		}

		public async Task<ExtendCardExpiryResponse> ExtendExpiredCardsAsync(FolderInfo folder, DateTime expiredFrom, DateTime expiryEnd, DateTime newExpiresOn, bool trialRun)
		{
			// Same request type and "ExtendCards" link as ExtendCardExpiry, but it fills the
			// ExpiredFromDate and ExpiredEndDate pair instead, and the caller must choose
			// trialRun.
			var request = new ExtendCardExpiryRequest()
			{
				ExpiredFromDate = expiredFrom,
				ExpiredEndDate = expiryEnd,
				NewExpiryDate = newExpiresOn,
				TrialRun = trialRun
			};
			return await BaseAddress
				.AppendPathSegment(folder.Href)
				.AppendPathSegment(folder.Links.Single(l => l.Relation == "ExtendCards"))
				.WithClient(FlurlClient)
				.PostJsonAsync(request)
				.ReceiveJson<ExtendCardExpiryResponse>();
		}

		public async Task<ExtendCardExpiryResponse> DisableActiveCardsAsync(FolderInfo folder, string query, bool trialRun)
		{
			BsonDocument doc;
			// TryParse only serves as a check: the request carries the original query string, so
			// an unparsable query fails here with ArgumentException before any HTTP call.
			if (BsonDocument.TryParse(query, out doc))
			{
				var request = new ExtendCardExpiryRequest()
				{
					Disable = true,
					PersonSearchQuery = query,
					TrialRun = trialRun
				};
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment(folder.Links.Single(l => l.Relation == "ExtendCards"))
					.WithClient(FlurlClient)
					.PostJsonAsync(request)
					.ReceiveJson<ExtendCardExpiryResponse>();
			}
			else
				throw new ArgumentException("query string must be serialable to a BsonDocument", nameof(query));
		}

		public async Task<TagCountResponse> GetDistinctTagsAsync(FolderInfo folder)
		{
			// With no catch here, a failed request surfaces as FlurlHttpException.
			return await BaseAddress
				.AppendPathSegment(folder.Href)
				.AppendPathSegment(folder.Links.Single(l => l.Relation == "Tags"))
				.WithClient(FlurlClient)
				.GetJsonAsync<TagCountResponse>();
		}

		public async Task<IEnumerable<string>> GetHardwareByLastPingAsJsonAsync(
			FolderInfo folder,
			string[] types,
			int seconds,
			bool includeChildFolders,
			bool jsonStrict = true)
		{
			// An empty array is rejected the same way as null, with ArgumentNullException.
			if (types == null || !types.Any())
				throw new ArgumentNullException(nameof(types));
			if (folder == null || string.IsNullOrEmpty(folder.Href))
				throw new ArgumentNullException(nameof(folder));
			try
			{
				// The anonymous object's property names become the query parameter names, and the
				// types array is written as one types parameter per element.
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment("nopingsince")
					.SetQueryParams(new
					{
						types = types,
						seconds = seconds,
						includeChildFolders = includeChildFolders,
						jsonStrict = jsonStrict
					})
					.WithClient(FlurlClient)
					.GetJsonAsync<string[]>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetHardwareByLastPingAsJsonAsync));
			}
		}

		public async Task<IEnumerable<BsonDocument>> GetHardwareByLastPingAsync(
			FolderInfo folder,
			string[] types,
			int seconds,
			bool includeChildFolders)
		{
			try
			{
				// Requests non-strict JSON. The argument checks of the called method propagate
				// unchanged as ArgumentNullException.
				var result = await GetHardwareByLastPingAsJsonAsync(folder,
																  types,
																  seconds,
																  includeChildFolders,
																  false);

				// Parsing is deferred until the caller enumerates, so a malformed string throws
				// then, outside this try.
				return result.Select(x => BsonDocument.Parse(x));
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetHardwareByLastPingAsync));
			}
		}

		public async Task<int> GetNextCounterAsync(FolderInfo folder)
		{
			try
			{
				// Uses a fixed "nextcounter" segment rather than a link relation, and reads the
				// reply as an int.
				return await BaseAddress
					.AppendPathSegment(folder.Href)
					.AppendPathSegment("nextcounter")
					.WithClient(FlurlClient)
					.GetJsonAsync<int>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetNextCounterAsync));
			}
		}

		async Task<T> GetWithParams<T>(object parameters, params string[] uriSegments)
		{
			try
			{
				// A null or empty segment list falls back to the single segment "api". Unlike Get,
				// null entries are not filtered out here. Each property of parameters becomes a
				// query parameter.
				return await BaseAddress
					.AppendPathSegments((uriSegments?.Length ?? 0) == 0 ? new[] { "api" } : uriSegments)
					.SetQueryParams(parameters)
					.WithClient(FlurlClient)
					.GetJsonAsync<T>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(GetWithParams));
			}
		}

		async Task<T> Get<T>(params string[] uriSegments)
		{
			try
			{
				// Only a null or empty array falls back to "api". A call like Get(href) with a
				// null href builds the array {null}, which has length 1, so it skips the fallback,
				// is filtered to nothing and requests BaseAddress itself.
				return await BaseAddress
					.AppendPathSegments((uriSegments?.Length ?? 0) == 0 ? new[] { "api" } : uriSegments.Where(x => x != null).ToArray())
					.WithClient(FlurlClient)
					.GetJsonAsync<T>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(Get));
			}
		}

		public async Task<T> GetByHrefAsync<T>(string href)
		{
			// Goes through Get, so it behaves the same as GetFolderAsync, including the handling
			// of a null href, but for any result type.
			return await Get<T>(href);
		}

		async Task<T> Post<T>(T item, params string[] uriSegments)
		{
			try
			{
				// The same type T is used for the request body and the deserialized reply. There
				// is no "api" fallback here, so the segments must name the target.
				return await BaseAddress
					.AppendPathSegments(uriSegments)
					.WithClient(FlurlClient)
					.PostJsonAsync(item)
					.ReceiveJson<T>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(Post));
			}
		}

		async Task<T> PostWithParams<T>(T item, object parameters, params string[] uriSegments)
		{
			try
			{
				// Like Post, but each property of parameters is also added as a query parameter.
				return await BaseAddress
					.AppendPathSegments(uriSegments)
					.SetQueryParams(parameters)
					.WithClient(FlurlClient)
					.PostJsonAsync(item)
					.ReceiveJson<T>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(PostWithParams));
			}
		}

		async Task<int> PostBatch<T>(T items, params string[] uriSegments)
		{
			try
			{
				// The reply body is read as a single int, whatever the type of the posted items.
				return await BaseAddress
					.AppendPathSegments(uriSegments)
					.WithClient(FlurlClient)
					.PostJsonAsync(items)
					.ReceiveJson<int>();
			}
			catch (FlurlHttpException ex)
			{
				throw new FailedOutcomeException(ex, null, nameof(PostBatch));
			}
		}
	}
}
