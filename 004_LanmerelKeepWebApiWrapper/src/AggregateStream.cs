/*
 * Posts an aggregation pipeline to a server folder's aggregate route and reads the resulting
 * documents back one at a time from the response body. Create sends the request and wraps the
 * response stream in a text reader and a JSON token reader that share that stream. ReadAsync then
 * advances those readers, exposing each parsed document through Document. Dispose releases the
 * readers and the stream, and ToListAsync drains a stream into a list and disposes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using Flurl.Http.Content;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public class AggregateStream : IDisposable
    {
        /// <summary>
        /// The stream and both readers are created together in Create and layered over one another,
        /// so they are disposed together.
        /// </summary>
        private Stream _stream;
        private StreamReader _streamReader;
        private JsonTextReader _jsonTextReader;
        private readonly JsonSerializer _jsonSerializer = new JsonSerializer {TypeNameHandling = TypeNameHandling.Auto};

        /// <summary>
        /// Private so that instances come only from the asynchronous Create, which fills in the
        /// readers.
        /// </summary>
        private AggregateStream()
        {
        }

        /// <summary>
        /// The HTTP timeout is one second longer than the server query timeout: with the default
        /// 60, the client waits 61 seconds.
        /// </summary>
        public static async Task<AggregateStream> Create(Client client, FolderInfo folder, string collectionName, BsonDocument[] operations, int queryTimeout = 60, bool includeGlobal = false)
        {
            var aggStream = new AggregateStream();

            // Each pipeline stage is first turned into a JSON string, so the body is an array of
            // strings, not nested objects.
            var content = new CapturedJsonContent(client.FlurlClient.Settings.JsonSerializer.Serialize(operations.Select(x => x.ToJson()).ToArray()));

            aggStream._stream =  
                await client.BaseAddress
                    .AppendPathSegment(folder.Href)
                    .AppendPathSegment("aggregate")
                    .AppendPathSegment(collectionName)
                    .SetQueryParam("queryTimeout", queryTimeout)
                    .SetQueryParam("includeGlobal", includeGlobal)
                    .WithTimeout(TimeSpan.FromSeconds(queryTimeout+1))
                    .WithClient(client.FlurlClient)
                    .PostAsync(content, default(System.Threading.CancellationToken), System.Net.Http.HttpCompletionOption.ResponseContentRead)
                    .ReceiveStream()
                    .ConfigureAwait(false);

            aggStream._streamReader = new StreamReader(aggStream._stream);
            aggStream._jsonTextReader = new JsonTextReader(aggStream._streamReader)
            {
                SupportMultipleContent = true
            };
            return aggStream;
        }


        public BsonDocument Document { get; private set; }


        public async Task<bool> ReadAsync()
        {
            // The server's aggregate route ({folder}/aggregate/{collection}) answers one JSON array
            // of strings, each a document in shell JSON: the brackets are skipped and each string
            // is parsed as a BsonDocument.
            while (await _jsonTextReader.ReadAsync())
            {
                if (_jsonTextReader.TokenType == JsonToken.StartArray) continue;
                if (_jsonTextReader.TokenType == JsonToken.EndArray) break;
                Document = BsonDocument.Parse((string)_jsonTextReader.Value);
                return true;
            }

            // Cleared at the end so callers never see the last document again once false is
            // returned.
            Document = null;
            return false;
        }

        public void Dispose()
        {
            ((IDisposable)_jsonTextReader)?.Dispose();
            _streamReader?.Dispose();
            _stream?.Dispose();
        }
    }

    public static class AggregateStreamExtensions
    {
        public static async Task<List<BsonDocument>> ToListAsync(this Task<AggregateStream> stream)
        {
            // The using block disposes the stream even when parsing throws partway through.
            using (var es = await stream)
            {
                var result = new List<BsonDocument>();
                while (await es.ReadAsync())
                {
                    result.Add(es.Document);
                }

                return result;
            }
        }
    }
}
