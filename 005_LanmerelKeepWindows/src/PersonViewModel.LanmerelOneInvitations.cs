/*
 * Loads the person's unexpired invitation records and publishes them for binding. An aggregation
 * finds generic stored objects of the certificate-request type whose links include this person's
 * key. Each match's Values document is read as an expiry date and kept only if still current, then
 * notifications let dependent properties refresh.
 */
namespace Lanmerel.Keep.Windows
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Lanmerel.Keep.WebApi.Model;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization;

    public partial class PersonViewModel : DocumentViewModel<PersonInfo>, INotifyDataErrorInfo
    {
        public async Task LoadLanmerelOneInvitations()
        {
            try
            {
                // With no key there is nothing to match on, so the existing invite collection is
                // left unchanged.
                if (Item.Key != null)
                {
                    BsonDocument[] pipeline =
                    {
                        new BsonDocument
                        {
                            {
                                "$match", new BsonDocument
                                {
                                    { "_t", "Generic" },
                                    { "TypeName", "com.lanmerel.cardholders.certrequest" },
                                    {
                                        "ObjectLinks", new BsonDocument
                                        {
                                            {
                                                "$elemMatch", new BsonDocument("LinkedObjectId", new BsonObjectId(new ObjectId(Item.Key)))
                                            },
                                        }
                                    }
                                }
                            }
                        }
                    };

                    var cursor = await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", pipeline, 60, false);
                    // The comparison uses UTC and is inclusive, so an invite expiring exactly now
                    // still counts as active.
                    var result = cursor.Where(
                        x => BsonSerializer.Deserialize<ExpiryDate>(x["Values"].AsBsonDocument).ExpiresOn >= DateTime.UtcNow);

                    // The list is replaced rather than edited, so bindings see a new collection,
                    // and Values is deserialized again for each kept match.
                    LanmerelOneActiveInvites = new ObservableCollection<ExpiryDate>(
                        result.Select(x => (BsonSerializer.Deserialize<ExpiryDate>(x["Values"].AsBsonDocument))));
                    OnSendLanmerelOneInviteChanged();
                    RaisePropertyChanged(nameof(HasLanmerelOneAccess));
                }
            }
            catch (Exception ex)
            {
                // While initializing, the error goes back to the caller; afterwards it is reported
                // and swallowed, keeping the previous invites.
                if (IsInitialized)
                {
                    GlobalContext.HandleException(ex, "PersonViewModel", "LoadLanmerelOneInvitations");
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
