using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NullValueHandling = Flurl.NullValueHandling;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    /// <summary>
    /// The SearchStream class provides an asynchronous enumeration of search results, just like an EventsStream.
    /// Each result is returned as the derived type of BaseInfo that is matched in the server's data store.
    /// </summary>
    public class SearchStream : IDisposable
    {
        #region private members
        Stream _stream;
        StreamReader _streamReader;
        JsonTextReader _jsonTextReader;
        #endregion private members

        #region Disposer
        public void Dispose()
        {
            ((IDisposable)_jsonTextReader)?.Dispose();
            _streamReader?.Dispose();
            _stream?.Dispose();
        }
        #endregion Disposer

        #region isolate instance creation and primer methods from ctor
        private JsonSerializer _jsonSerializer = new JsonSerializer
        {
            TypeNameHandling = TypeNameHandling.Objects,
            // Model types, and the arrays and dictionaries their members are declared with
            // (LdapQueryInfo.PersonFieldsMapping), as the client's own responses allow.
            SerializationBinder = new Client.ModelTypeBinder(new DefaultSerializationBinder())
        };

        /// <summary>
        /// Instances come only from Create, which opens the response stream first.
        /// </summary>
        private SearchStream() { }

        public static async Task<SearchStream> Create(
            Client client
            , FolderInfo folder
            , string query
            , bool includeChildFolders = false
            , bool spanScope = false
            , string[] forTags = null
        )
        {
            var searchStream = new SearchStream();
            // The server's search is GET {folder}?q=… (FoldersController.Search), answered as one JSON array.
            searchStream._stream = await client.BaseAddress
                .AppendPathSegment(folder.Href, false)
                .SetQueryParam("q", query)
                .SetQueryParam("includeChildFolders", includeChildFolders, NullValueHandling.Remove)
                .SetQueryParam("spanScope", spanScope, NullValueHandling.Remove)
                .SetQueryParam("forTags", forTags, NullValueHandling.Remove)
                .WithClient(client.FlurlClient)
                .GetStreamAsync()
            ;
            searchStream._streamReader = new System.IO.StreamReader(searchStream._stream);
            searchStream._jsonTextReader =
                new JsonTextReader(searchStream._streamReader) { SupportMultipleContent = true };
            return searchStream;
        }
        #endregion isolate instance creation and primer methods from ctor

        /// <summary>
        /// This is null after ReadAsync has returned false.
        /// </summary>
        public BaseInfo BaseInfo { get; private set; }

        public async Task<bool> ReadAsync()
        {
            // The array's brackets are skipped; each element is one result.
            while (await _jsonTextReader.ReadAsync())
            {
                // The deserializer consumes a whole element, so the next call lands on the
                // following element or on EndArray. An empty array "[]" returns false on the first
                // call.
                if (_jsonTextReader.TokenType == JsonToken.StartArray) continue;
                if (_jsonTextReader.TokenType == JsonToken.EndArray) break;
                this.BaseInfo = this._jsonSerializer.Deserialize<BaseInfo>(this._jsonTextReader);
                return true;
            }

            this.BaseInfo = null;
            return false;
        }
    }
    /// <summary>
    /// The extensions provide an enumerated like API to the SearchStream.
    /// </summary>
    public static class SearchStreamExtensions
    {
        /// <summary>
        /// Reads every result until ReadAsync returns false, then disposes the stream.
        /// </summary>
        public static async Task<List<BaseInfo>> ToListAsync(this Task<SearchStream> searchStream)
        {
           var list = new List<BaseInfo>();
           using (var stream = await searchStream)
           {
               while (await stream.ReadAsync())
               {
                   list.Add(stream.BaseInfo);
               }

               return list;
           }
        }
    }
}
