using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Microsoft.AspNet.SignalR.Client;

namespace Lanmerel.Keep.WebApi.EventSubscriberWrapper
{
    public class Subscriber
    {
        #region CONSTRUCTOR
        public Subscriber(Client keepWebApiClient)
        {
            KeepWebApiClient = keepWebApiClient;
        }

        /// <summary>
        /// For callers that hold no Client: the hub is reached at baseAddress, each event is handed
        /// to onEventData, and name goes to the server as the clientAppId of the connection.
        /// </summary>
        public Subscriber(string baseAddress, Action<EventDataEventArgs> onEventData, string name)
        {
            _baseAddress = baseAddress;
            _clientAppId = name;
            ReceiveEventData += (sender, e) =>
            {
                onEventData(e);
                return Task.CompletedTask;
            };
        }
        #endregion

        string _baseAddress;
        string _clientAppId;
        #region Proerties
        public HubConnection HubConnection { get; set; }
        public IHubProxy HubProxy { get; set; }
        public Client KeepWebApiClient { get; set; }
        #endregion

        #region Events

        public event Func<object, EventDataEventArgs, Task> ReceiveEventData;
        #endregion

        #region PUBLIC
        public async Task<bool> ConnectForSignalAsync(string hubName, string instanceFilter, string appFilter, TextWriter traceOutput = null)
        {
            // TokenResponse must already be set on the client.
            return await ConnectForSignalAsync(hubName, instanceFilter, appFilter, KeepWebApiClient.TokenResponse.access_token, traceOutput);
        }

        public async Task<bool> ConnectForSignalAsync(string hubName, string instanceFilter, string appFilter, string bearerToken, TextWriter traceOutput)
        {
            // The token and filters travel as query-string values on every request; null filters
            // and ClientAppId become empty strings.
            HubConnection = new HubConnection(KeepWebApiClient?.BaseAddress ?? _baseAddress, new Dictionary<string, string> {
                    {"bearerToken", bearerToken },
                    {"instanceFilter", instanceFilter ?? String.Empty },
                    {"appFilter", appFilter ?? String.Empty },
                    {"clientAppId", (KeepWebApiClient != null ? KeepWebApiClient.ClientAppId : _clientAppId) ?? String.Empty }
            });

            if (traceOutput != null)
            {
                HubConnection.TraceLevel = TraceLevels.All;
                HubConnection.TraceWriter = traceOutput;
            }

            HubProxy = HubConnection.CreateHubProxy(hubName);
            // The handler must be registered before Start, or messages arriving right after
            // connecting are dropped.
            HubProxy.On<EventMessageData>("OnEventMessage", async data => await OnEventMessage(data));

            try
            {
                // Only HttpRequestException becomes false; any other failure propagates to the
                // caller.
                await HubConnection.Start();
                return true;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                //No network / Server error
                return false;
            }
        }

        public void DisconnectFromSignal(TimeSpan? timeout = null)
        {
            // Calling this before ConnectForSignalAsync is an error, not a no-op.
            if (HubConnection == null) throw new NullReferenceException("HubConnection is null.  Did you forget to call ConnectForSignalAsync");
            if(!timeout.HasValue)
                HubConnection.Stop();
            else
                HubConnection.Stop(timeout.Value);
        }



        public async Task<string> WhoAmI()
        {
            // Use this method as a self test to know your client connected successfully
            return await HubProxy.Invoke<string>("WhoAmI");
        }

        public async Task<string> WhoAreYou()
        {
            // Use this method as a sanity check to make sure your client confirmed itself correctly.
            return await HubProxy.Invoke<string>("WhoAreYou");
        }
        #endregion

        #region PRIVATE
        private async Task OnEventMessage(EventMessageData data)
        {
            // Copying the event to a local first means handlers added or removed during dispatch
            // don't change the list used for this message.
            var handler = ReceiveEventData;
            Delegate[] invocationList;
            Task[] handlerTasks = null;
            
            if (handler == null) return;

            // Each handler is invoked on its own so that every returned Task can be awaited;
            // invoking the multicast delegate directly would keep only the last handler's Task.
            invocationList = handler.GetInvocationList();
            handlerTasks = new Task[invocationList.Length];

            for (var i = 0; i < invocationList.Length; i++)
            {
                // Each handler gets its own EventDataEventArgs instance, all wrapping the same
                // data object.
                handlerTasks[i] = ((Func<object, EventDataEventArgs, Task>)invocationList[i])(this, new EventDataEventArgs { Data = data });
            }
            // Handlers run concurrently, and this completes only after all of them finish; a
            // faulting handler faults the returned Task.
            await Task.WhenAll(handlerTasks);
        }
        #endregion


    }


    public class EventDataEventArgs : EventArgs
    {
        public EventMessageData Data { get; set; }
    }
}
