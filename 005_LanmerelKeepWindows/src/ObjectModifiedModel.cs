using Lanmerel.Keep.WebApi.Model;

using System;
using System.Dynamic;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Builds a flattened view of a live change event, filtered to this application's events; every
    /// property stays null or default when the message is null, from another app, or has an unknown
    /// Action.
    /// </summary>
    public class ObjectModifiedModel {

        /// <summary>
        /// An array of the types related to the event
        /// </summary>
        public string[] MessageTypes { get; set; }

        /// <summary>
        /// The key of the event
        /// </summary>
        public string MessageKey { get; set; }

        /// <summary>
        /// The detected type of modification that caused the event
        /// </summary>
        public ChangeType ChangeType { get; set; }

        /// <summary>
        /// The message data
        /// </summary>
        public ExpandoObject Data { get; set; }

        /// <summary>
        /// The type of event
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// The modifed object key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Event's common name
        /// </summary>
        public string CommonName { get; set; }

        /// <summary>
        /// Event's object links
        /// </summary>
        public ObjectLinkItem[] ObjectLinks { get; set; }

        /// <summary>
        /// The generic type to send
        /// </summary>
        public string GenericTypeName { get; set; }

        /// <summary>
        /// Constructor that takes the message received, and builds a more usable "detected-changes" object
        /// </summary>
        /// <param name="message">EventMessageReceived instance</param>
        public ObjectModifiedModel(EventMessageReceived message) {
            // Messages whose Data.AppKey differs from the current API app key are ignored, so the
            // object stays empty rather than throwing.
            if (message != null && message.Data.AppKey == GlobalContext.KeepApiApp.Key) {
                // The payload arrives as base64-encoded BSON and is turned into an ExpandoObject
                // so fields can be probed by name.
                ExpandoObject data = ObjectPersistence.BsonBase64To<ExpandoObject>(message.Data.EventDataBsonBase64);

                // Get the types (doesn't matter if Inherited, need them all)
                MessageTypes = data.Any(x => x.Key == "Types" && x.Value is IEnumerable)
                ? ((IEnumerable)data.Single(x => x.Key == "Types").Value).OfType<string>().ToArray()
                : null;

                // Get the Key
                MessageKey = data.Any(x => x.Key == "Key" && x.Value is string)
                ? (string)data.Single(x => x.Key == "Key").Value
                : null;

                // Set the properties depending on the event
                if (data.Any(x => x.Key == "Action" && (string)x.Value == "POST")) {
                    // Create and update take the new state from AfterData; if AfterData is absent,
                    // ChangeType stays at its default and Data stays null.
                    if (data.Any(x => x.Key == "AfterData")) {
                        ChangeType = ChangeType.Create;
                        Data = (ExpandoObject)data.Single(x => x.Key == "AfterData").Value;
                    }
                } else if (data.Any(x => x.Key == "Action" && (string)x.Value == "PUT")) {
                    if (data.Any(x=>x.Key == "AfterData")) {
                        ChangeType = ChangeType.Update;
                        Data = (ExpandoObject)data.Single(x => x.Key == "AfterData").Value;
                    }
                } else if (data.Any(x => x.Key == "Action" && (string)x.Value == "DELETE")) {
                    // A delete has no after state, so the removed object is read from BeforeData
                    // instead.
                    if (data.Any(x => x.Key == "BeforeData")) {
                        ChangeType = ChangeType.Delete;
                        Data = (ExpandoObject)data.Single(x => x.Key == "BeforeData").Value;
                    }
                }

                // We need this so we can check for the more granular events
                if (Data != null) {
                    // "_t" is the BSON type discriminator; a single string names the type
                    // directly, while an array lists the hierarchy and its last entry is used.
                    // Type.GetType returns null when no matching type exists in the model
                    // assembly.
                    Type = Data.Any(x => x.Key == "_t" && x.Value is string)
                    ? Type.GetType("Lanmerel.Keep.WebApi.Model." + Data.Single(x => x.Key == "_t").Value + ", Lanmerel.Keep.WebApi.Model")
                    : Data.Any(x => x.Key == "_t" && x.Value is IEnumerable<object>)
                        ? Type.GetType( // We just need to load the object wherever it is in the message
                            string.Format("Lanmerel.Keep.WebApi.Model.{0}, Lanmerel.Keep.WebApi.Model",
                                ((IEnumerable<object>)Data.Single(x => x.Key == "_t").Value).Last()
                                ))
                        : null;

                    // Look for this field, if it can't be found, we don't know what we're dealing with, and it'll just be skipped
                    Key = Data.Any(x => x.Key == "Key" && x.Value is string)
                    ? (string)Data.Single(x => x.Key == "Key").Value
                    : null;

                    // If the event has a common name, we should have it; this was inconsistent before: the infos have the event, the entities don't
                    CommonName = Data.Any(x => x.Key == "CommonName" && x.Value is string)
                    ? (string)Data.Single(x => x.Key == "CommonName").Value
                    : null;

                    // This will help differentiate events, like DownloadIllegibleCard, where the type name needs changed after the event itself
                    GenericTypeName = Data.Any(x => x.Key == "TypeName" && x.Value is string)
                    ? (string)Data.Single(x => x.Key == "TypeName").Value
                    : null;

                    // Pass the identification information of this object (for Entities)
                    ObjectLinks = Data.Any(x => x.Key == "ObjectLinks" && x.Value is IEnumerable)
                    ? ((IEnumerable)Data.Single(x => x.Key == "ObjectLinks").Value)
                        .OfType<ExpandoObject>()
                        .Select(x => new ObjectLinkItem {
                            CommonName = x.Any(y => y.Key == "CommonName" && y.Value is string) ? (string)x.Single(y => y.Key == "CommonName").Value : null,
                            LinkedObjectKey = x.Any(y => y.Key == "LinkedObjectKey" && y.Value is string) ? (string)x.Single(y => y.Key == "LinkedObjectKey").Value : null,
                            Relation = x.Any(y => y.Key == "Relation" && y.Value is string) ? (string)x.Single(y => y.Key == "Relation").Value : null,
                        })
                        .ToArray()
                    : null;
                }
            }
        }
    }
}
