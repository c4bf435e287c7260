/*
 * Carries one command entry: a short command code, the typed IConfigCommand payload, the command's
 * string form, a CommandEventModel and an array of ObjectLinkItem values. Every member is a
 * settable property with no default, so the reference members stay null and Command stays zero
 * until a caller assigns them.
 */
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.Dorvevia.Commands;
using Lanmerel.Keep.Dorvevia.Events;
using Lanmerel.Keep.Dorvevia.Models;
using Lanmerel.Keep.Dorvevia.Monitor;
using Lanmerel.Keep.WebApi.Model;
using Microsoft.IO;
using Dorvevia.ScpdNet.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading.Channels;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Lanmerel.Keep.Dorvevia.Messages;


namespace Lanmerel.Keep.Dorvevia.Commands
{
    public class CommandQueueEntry
    {
        public short Command { get; set; }
        public IConfigCommand CommandData { get; set; }
        public string CommandString { get; set; }
        public CommandEventModel EventModel { get; set; }
        public ObjectLinkItem[] LinkedItems { get; set; }
    }
}
