/*
 * Tracks each SignalR client connection in a shared connection cache so events can later be routed
 * by user, instance and app filters. On connect, the hub resolves the caller from claims, loads
 * that user's repository, reads optional filters from the query string and upserts a cache entry
 * keyed by connection id. Disconnect removes that entry, and reconnect repeats the connect path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Lanmerel.Keep.WebApi.Model;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using MongoDB.Bson;
using Signalr.MongoDb;
using Connection = Signalr.MongoDb.Connection;
using Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi
{
    public class EventsHub : Hub
    {
        /// <summary>
        /// One hub context is obtained for the whole class; WhoAmI uses it to push a message to a
        /// single connection by id.
        /// </summary>
        static IHubContext hubContext = GlobalHost.ConnectionManager.GetHubContext<EventsHub>();

        public override async Task OnConnected()
        {
            try
            {
                var caller = Context.User as System.Security.Claims.ClaimsPrincipal;
                // A missing principal or claim falls back to the empty ObjectId string, so the
                // repository lookup still runs instead of failing on null.
                var userId = caller?.FindFirst("sub")?.Value ?? MongoDB.Bson.ObjectId.Empty.ToString();
                var instanceId = caller?.FindFirst("instance")?.Value ?? MongoDB.Bson.ObjectId.Empty.ToString();

                try
                {
                    Repository keepRepository = await Repository.GetRepositoryForUserAsync(userId);
                    await keepRepository.SetCurrentInstanceByIdAsync(instanceId);


                    //get or set defaults
                    string instanceFilter = Context.Request.QueryString["instanceFilter"];
                    string appFilter = Context.Request.QueryString["appFilter"];
                    string clientAppId = Context.Request.QueryString["clientAppId"];


                    // Without an instanceFilter in the query string, the connection filters on the
                    // instance that was just made current from the claim.
                    if (string.IsNullOrEmpty(instanceFilter))
                        instanceFilter = keepRepository.CurrentInstance.Id.ToString();


                    var connectionId = Context.ConnectionId;
                    var userObjectId = keepRepository.CurrentUser.Id;
                    var instanceObjectId = instanceFilter.AsObjectId();
                    // A missing appFilter is stored as null, meaning no app filter, instead of
                    // being converted to an ObjectId.
                    var appObjectId =
                        string.IsNullOrEmpty(appFilter) 
                        ? (ObjectId?)null :
                        appFilter.AsObjectId();


                    // WhoAmI reads this entry back and OnDisconnected removes it, both by
                    // connection id.
                    await Signalr.MongoDb.ConnectionCache.UpsertConnectionAsync(connectionId,userObjectId, instanceObjectId, appObjectId, clientAppId);

                    await base.OnConnected();
                }
                catch (KeepException keepEx)
                {
                    // On a KeepException the connection is neither cached nor passed to
                    // base.OnConnected, and the error is only logged, not rethrown.
                    Serilog.Log.Error(keepEx,
                        "KeepException {error} {errorMessage} OnConnected. Unable to get Repository for user {userId} {@caller}. {@queryString}",
                        keepEx.Error, keepEx.Message, userId, caller, Context.Request.QueryString);

                }



            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Unexptected error in OnConnected {connectionId}",Context.ConnectionId);
            }
        }


        public override async Task OnDisconnected(bool stoppedCall)
        {
            try
            {
                // Any failure in removing the entry is logged and does not propagate out of the
                // disconnect.
                await Signalr.MongoDb.ConnectionCache.RemoveConnectionAsync(Context.ConnectionId);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Unexptected error in OnDisconnected {connectionId}", Context.ConnectionId);
            }
        }

        public override async Task OnReconnected()
        {
            // Runs the full connect path again, so the cache entry is rebuilt from the current
            // claims and query string.
            await OnConnected();
            await base.OnReconnected();
        }


        [Authorize]
        public async Task<string> WhoAmI()
        {
            string output = null;
            
            try
            {
                //get this connection from the cache
                Connection connection = await ConnectionCache.GetConnectionAsync(Context.ConnectionId);
                //send EventMessageData to this channel
                hubContext.Clients.Client(Context.ConnectionId).OnEventMessage(new EventMessageData() {Key = ObjectId.Empty.ToString(), OccurredOn = DateTime.UtcNow, PublishedOn = DateTime.UtcNow});

                output = $"For Connection {Context.ConnectionId}, User ID{connection.UserId} filtering for Instance {connection.InstanceFilterId}, App {connection.AppFilterId}";

            }
            catch (Exception e)
            {               
                // Any failure, including the cache lookup or building the text from its result, is
                // returned to the caller as the message instead of thrown.
                return e.Message;
            }

            return output;

        }
        [Authorize]
        public  string WhoAreYou()
        {            
            try
            {           
                return Startup.ServerId;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "Unexpected exception in WhoAreYou hub method");
                return e.Message;
            }               
        }
    }
}
