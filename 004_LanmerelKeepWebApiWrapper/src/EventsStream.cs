/*
 * Opens a long-lived HTTP GET on a folder's eventsstream endpoint and reads the event messages it
 * returns, one JSON value at a time. Create turns the filter arguments into query parameters,
 * takes the response as a stream once the headers arrive, and wraps it in a StreamReader and a
 * JsonTextReader that accepts several top-level values. Each ReadAsync call then deserializes the
 * next value into EventMessageData, which holds only the latest message. The ToListAsync extension
 * reads until the stream ends and then disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NullValueHandling = Flurl.NullValueHandling;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public class EventsStream : IDisposable
    {
        #region private members
        System.IO.Stream _stream;
        System.IO.StreamReader _streamReader;
        JsonTextReader _jsonTextReader;
        #endregion private members

        #region Disposer
        /// <summary>
        /// The readers are disposed before the stream they wrap, and the null-conditional calls let
        /// Dispose run even when the fields were never assigned.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_jsonTextReader)?.Dispose();
            _streamReader?.Dispose();
            _stream?.Dispose();
        }
        #endregion Disposer

        #region isolate instance creation and primer methods from ctor
        /// <summary>
        /// With TypeNameHandling.Objects, a "$type" name in the JSON chooses the concrete class
        /// built for each object, so the binder below limits which classes those names can select.
        /// </summary>
        private JsonSerializer _jsonSerializer = new JsonSerializer
        {
            TypeNameHandling = TypeNameHandling.Objects,
            SerializationBinder = new ModelTypesBinder()
        };

        private sealed class ModelTypesBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// Resolves the name as usual, then throws JsonSerializationException if no type is
            /// found or the type is outside the assembly that holds EventMessageData, so the read
            /// fails instead of creating that object.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (type == null || type.Assembly != typeof(EventMessageData).Assembly)
                    throw new JsonSerializationException("Type not permitted: " + typeName);
                return type;
            }
        }

        /// <summary>
        /// Private so that every instance comes from Create, which assigns the stream and both
        /// readers.
        /// </summary>
        private EventsStream() { }

        public static async Task<EventsStream> Create(
            Client client
            , FolderInfo folder
            , bool includeSubFolders = false
            , bool includeSharedInstances = false
            , bool spanScope = false
            , bool requiresAck = false
            , DateTime? startingOn = null
            , DateTime? endingOn = null
            , TimeSpan? timeWindowStarting = null
            , TimeSpan? timeWindowEnding = null
            , int priorityThreshold = 0
            , string[] forKeys = null
            , string[] forAllKeys = null
            , string sinceKey = null
            , string query = null
            , string[] forPeopleInAccessLevels = null
        )
        {
            var eventsStream = new EventsStream();
            // The dates become UTC in the sortable "s" pattern with a "z" suffix
            // (yyyy-MM-ddTHH:mm:ssz); a missing date yields null, which NullValueHandling.Remove
            // drops from the query. The booleans and priorityThreshold are never null, so they are
            // always sent. ResponseHeadersRead lets the call return once the headers arrive, so
            // messages can be read while the server is still writing the body.
            eventsStream._stream = await client.BaseAddress
                .AppendPathSegment(folder.Href, false)
                .AppendPathSegment("eventsstream", false)
                .SetQueryParam("includeSubFolders", includeSubFolders, NullValueHandling.Remove)
                .SetQueryParam("includeSharedInstances", includeSharedInstances, NullValueHandling.Remove)
                .SetQueryParam("spanScope", spanScope, NullValueHandling.Remove)
                .SetQueryParam("requiresAck", requiresAck, NullValueHandling.Remove)
                .SetQueryParam(
                    "startingOn",
                    startingOn.HasValue ? startingOn.Value.ToUniversalTime().ToString("s") + "z" : null,
                    false,
                    NullValueHandling.Remove
                )
                .SetQueryParam(
                    "endingOn",
                    endingOn.HasValue ? endingOn.Value.ToUniversalTime().ToString("s") + "z" : null,
                    false,
                    NullValueHandling.Remove
                )
                .SetQueryParam("timeWindowStarting", timeWindowStarting, NullValueHandling.Remove)
                .SetQueryParam("timeWindowEnding", timeWindowEnding, NullValueHandling.Remove)
                .SetQueryParam("priorityThreshold", priorityThreshold, NullValueHandling.Remove)
                .SetQueryParam("forKeys", forKeys, NullValueHandling.Remove)
                .SetQueryParam("forAllKeys", forAllKeys, NullValueHandling.Remove)
                .SetQueryParam("sinceKey", sinceKey, false, NullValueHandling.Remove)
                .SetQueryParam("query", query, false, NullValueHandling.Remove)
                .SetQueryParam("forPeopleInAccessLevels", forPeopleInAccessLevels, NullValueHandling.Remove)
                .WithClient(client.FlurlClient)
                .GetStreamAsync(default(CancellationToken), HttpCompletionOption.ResponseHeadersRead)
                .ConfigureAwait(false);
            eventsStream._streamReader = new System.IO.StreamReader(eventsStream._stream);
            eventsStream._jsonTextReader =
                new JsonTextReader(eventsStream._streamReader) { SupportMultipleContent = true };
            return eventsStream;
        }
        #endregion isolate instance creation and primer methods from ctor

        /// <summary>
        /// Holds the message from the last ReadAsync call that returned true, and null once the
        /// stream has ended.
        /// </summary>
        public EventMessageData EventMessageData { get; private set; }

        public async Task<bool> ReadAsync()
        {
            // This moves the reader onto the first token of the next value, and Deserialize then
            // reads that whole value. A false result means the stream is exhausted.
            if (!await _jsonTextReader.ReadAsync())
            {
                this.EventMessageData = null;
                return false;
            }

            this.EventMessageData = this._jsonSerializer.Deserialize<EventMessageData>(this._jsonTextReader);
            return true;
        }
    }
    /// <summary>
    /// The extensions provide an enumerated like API to the EventsStream.
    /// </summary>
    public static class EventsStreamExtensions
    {
        /// <summary>
        /// Awaits the Create task, collects messages until ReadAsync returns false, and disposes
        /// the stream through using. The task completes only when the server ends the response.
        /// </summary>
        public static async Task<List<EventMessageData>> ToListAsync(this Task<EventsStream> eventStream)
        {
            var list = new List<EventMessageData>();
            using (var es = await eventStream)
            {
                while (await es.ReadAsync())
                {
                    list.Add(es.EventMessageData);
                }

                return list;
            }
        }
    }
}
