/*
 * Carries one event's details: the instance folder, app key, moniker, time it occurred, data of
 * any type, and linked objects.
 */
using MongoDB.Bson;
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class EventParams
    {
        public FolderInfo Instance { get; set; }

        public string AppKey { get; set; }

        public MonikerItem Moniker { get; set; }

        public DateTime OccuredOn { get; set; }

        public object Data { get; set; }

        public ObjectLinkItem[] LinkedObjects { get; set; }
    }
}
