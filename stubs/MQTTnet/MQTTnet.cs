// Stands in for MQTTnet 2.8 (only 5.x is served, without the managed client): a managed MQTT 3.1.1
// client over WebSocket (subprotocol "mqtt") that connects to the broker named in its options with
// the given credentials, keeps its subscriptions across reconnects (after the auto-reconnect delay),
// answers QoS 1 publishes and raises Connected, Disconnected and ApplicationMessageReceived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;

namespace MQTTnet
{
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }

        public byte[] Payload { get; set; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(string clientId, MqttApplicationMessage applicationMessage)
        {
            ClientId = clientId;
            ApplicationMessage = applicationMessage;
        }

        public string ClientId { get; }

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public class TopicFilter
    {
        public string Topic { get; set; }

        public int QualityOfServiceLevel { get; set; }
    }

    public class TopicFilterBuilder
    {
        private string topic;

        public TopicFilterBuilder WithTopic(string value)
        {
            topic = value;
            return this;
        }

        public TopicFilter Build()
        {
            if (string.IsNullOrEmpty(topic)) throw new ArgumentException("Topic is not set.");
            return new TopicFilter { Topic = topic, QualityOfServiceLevel = 0 };
        }
    }

    public class MqttFactory
    {
        public IManagedMqttClient CreateManagedMqttClient() => new ManagedMqttClient();
    }
}

namespace MQTTnet.Formatter
{
    public enum MqttProtocolVersion
    {
        V311 = 4
    }
}

namespace MQTTnet.Client
{
    public class MqttClientConnectedEventArgs : EventArgs
    {
        public MqttClientConnectedEventArgs(bool isSessionPresent) { IsSessionPresent = isSessionPresent; }

        public bool IsSessionPresent { get; }
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientDisconnectedEventArgs(bool clientWasConnected, Exception exception)
        {
            ClientWasConnected = clientWasConnected;
            Exception = exception;
        }

        public bool ClientWasConnected { get; }

        public Exception Exception { get; }
    }

    public interface IMqttClientOptions
    {
        string ClientId { get; }
        string Username { get; }
        string Password { get; }
        string WebSocketUri { get; }
        TimeSpan CommunicationTimeout { get; }
        TimeSpan KeepAlivePeriod { get; }
    }

    public class MqttClientOptions : IMqttClientOptions
    {
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
        public string Username { get; set; }
        public string Password { get; set; }
        public string WebSocketUri { get; set; }
        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithCommunicationTimeout(TimeSpan value) { options.CommunicationTimeout = value; return this; }

        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan value) { options.KeepAlivePeriod = value; return this; }

        public MqttClientOptionsBuilder WithCredentials(string username, string password = null) { options.Username = username; options.Password = password; return this; }

        public MqttClientOptionsBuilder WithWebSocketServer(string uri) { options.WebSocketUri = uri; return this; }

        public IMqttClientOptions Build()
        {
            if (string.IsNullOrEmpty(options.WebSocketUri)) throw new InvalidOperationException("A server must be set.");
            return options;
        }
    }
}

namespace MQTTnet.Extensions.ManagedClient
{
    public interface IManagedMqttClientOptions
    {
        TimeSpan AutoReconnectDelay { get; }
        IMqttClientOptions ClientOptions { get; }
    }

    public class ManagedMqttClientOptions : IManagedMqttClientOptions
    {
        public TimeSpan AutoReconnectDelay { get; set; } = TimeSpan.FromSeconds(5);
        public IMqttClientOptions ClientOptions { get; set; }
    }

    public class ManagedMqttClientOptionsBuilder
    {
        private readonly ManagedMqttClientOptions options = new ManagedMqttClientOptions();

        public ManagedMqttClientOptionsBuilder WithAutoReconnectDelay(TimeSpan value) { options.AutoReconnectDelay = value; return this; }

        public ManagedMqttClientOptionsBuilder WithClientOptions(IMqttClientOptions value) { options.ClientOptions = value; return this; }

        public ManagedMqttClientOptions Build()
        {
            if (options.ClientOptions == null) throw new InvalidOperationException("The client options are not set.");
            return options;
        }
    }

    public interface IManagedMqttClient : IDisposable
    {
        bool IsConnected { get; }
        event EventHandler<MqttClientConnectedEventArgs> Connected;
        event EventHandler<MqttClientDisconnectedEventArgs> Disconnected;
        event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;
        Task StartAsync(IManagedMqttClientOptions options);
        Task StopAsync();
        Task SubscribeAsync(params TopicFilter[] topicFilters);
    }

    public class ManagedMqttClient : IManagedMqttClient
    {
        private readonly object sync = new object();
        private readonly List<TopicFilter> subscriptions = new List<TopicFilter>();
        private IManagedMqttClientOptions options;
        private CancellationTokenSource stop;
        private Task loop;
        private ClientWebSocket socket;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private ushort packetId;

        public bool IsConnected { get; private set; }

        public event EventHandler<MqttClientConnectedEventArgs> Connected;
        public event EventHandler<MqttClientDisconnectedEventArgs> Disconnected;
        public event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;

        public Task StartAsync(IManagedMqttClientOptions managedOptions)
        {
            if (managedOptions?.ClientOptions == null) throw new ArgumentNullException(nameof(managedOptions));
            if (loop != null) throw new InvalidOperationException("The managed client is already started.");
            options = managedOptions;
            stop = new CancellationTokenSource();
            loop = Task.Run(() => RunAsync(stop.Token));
            return Task.CompletedTask;
        }

        public async Task StopAsync()
        {
            stop?.Cancel();
            var running = loop;
            loop = null;
            if (running != null)
            {
                try { await running.ConfigureAwait(false); } catch (OperationCanceledException) { }
            }
        }

        public async Task SubscribeAsync(params TopicFilter[] topicFilters)
        {
            if (topicFilters == null) throw new ArgumentNullException(nameof(topicFilters));
            lock (sync) subscriptions.AddRange(topicFilters);
            if (IsConnected)
                await SendSubscribeAsync(topicFilters, CancellationToken.None).ConfigureAwait(false);
        }

        public void Dispose()
        {
            stop?.Cancel();
            socket?.Dispose();
        }

        private async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                bool wasConnected = false;
                Exception failure = null;
                try
                {
                    await ConnectAsync(token).ConfigureAwait(false);
                    wasConnected = true;
                    TopicFilter[] current;
                    lock (sync) current = subscriptions.ToArray();
                    if (current.Length > 0) await SendSubscribeAsync(current, token).ConfigureAwait(false);
                    using (var keepAlive = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        var pings = PingLoopAsync(keepAlive.Token);
                        await ReceiveLoopAsync(token).ConfigureAwait(false);
                        keepAlive.Cancel();
                    }
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                }
                catch (Exception e)
                {
                    failure = e;
                }
                IsConnected = false;
                if (token.IsCancellationRequested)
                {
                    await CloseAsync().ConfigureAwait(false);
                    Disconnected?.Invoke(this, new MqttClientDisconnectedEventArgs(wasConnected, null));
                    return;
                }
                Disconnected?.Invoke(this, new MqttClientDisconnectedEventArgs(wasConnected, failure));
                try { await Task.Delay(options.AutoReconnectDelay, token).ConfigureAwait(false); } catch (OperationCanceledException) { return; }
            }
        }

        private async Task ConnectAsync(CancellationToken token)
        {
            var o = options.ClientOptions;
            socket?.Dispose();
            socket = new ClientWebSocket();
            socket.Options.AddSubProtocol("mqtt");
            var uri = o.WebSocketUri.Contains("://") ? o.WebSocketUri : "ws://" + o.WebSocketUri;
            uri = uri.Replace("https://", "wss://").Replace("http://", "ws://");
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(o.CommunicationTimeout);
                await socket.ConnectAsync(new Uri(uri), timeout.Token).ConfigureAwait(false);
                var body = new MemoryStream();
                WriteString(body, "MQTT");
                body.WriteByte(4);
                byte flags = 0x02;
                if (o.Username != null) flags |= 0x80;
                if (o.Password != null) flags |= 0x40;
                body.WriteByte(flags);
                var keepAlive = (ushort)o.KeepAlivePeriod.TotalSeconds;
                body.WriteByte((byte)(keepAlive >> 8)); body.WriteByte((byte)keepAlive);
                WriteString(body, o.ClientId);
                if (o.Username != null) WriteString(body, o.Username);
                if (o.Password != null) WriteString(body, o.Password);
                await SendPacketAsync(0x10, body.ToArray(), timeout.Token).ConfigureAwait(false);
                var (type, payload) = await ReadPacketAsync(timeout.Token).ConfigureAwait(false);
                if ((type >> 4) != 2 || payload.Length < 2) throw new IOException("The broker did not answer CONNECT with CONNACK.");
                if (payload[1] != 0) throw new IOException($"The broker refused the connection (code {payload[1]}).");
                IsConnected = true;
                Connected?.Invoke(this, new MqttClientConnectedEventArgs((payload[0] & 1) == 1));
            }
        }

        private async Task SendSubscribeAsync(IEnumerable<TopicFilter> filters, CancellationToken token)
        {
            var body = new MemoryStream();
            var id = NextPacketId();
            body.WriteByte((byte)(id >> 8)); body.WriteByte((byte)id);
            foreach (var f in filters)
            {
                WriteString(body, f.Topic);
                body.WriteByte((byte)f.QualityOfServiceLevel);
            }
            await SendPacketAsync(0x82, body.ToArray(), token).ConfigureAwait(false);
        }

        private async Task PingLoopAsync(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(options.ClientOptions.KeepAlivePeriod, token).ConfigureAwait(false);
                    await SendPacketAsync(0xC0, new byte[0], token).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task ReceiveLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var (type, payload) = await ReadPacketAsync(token).ConfigureAwait(false);
                if ((type >> 4) != 3) continue; // only PUBLISH carries messages; acks and PINGRESP need nothing
                int qos = (type >> 1) & 3;
                int topicLength = (payload[0] << 8) | payload[1];
                var topic = Encoding.UTF8.GetString(payload, 2, topicLength);
                int offset = 2 + topicLength;
                if (qos > 0)
                {
                    var id = new[] { payload[offset], payload[offset + 1] };
                    offset += 2;
                    await SendPacketAsync(qos == 1 ? (byte)0x40 : (byte)0x50, id, token).ConfigureAwait(false);
                }
                var message = new MqttApplicationMessage { Topic = topic, Payload = payload.Skip(offset).ToArray() };
                ApplicationMessageReceived?.Invoke(this, new MqttApplicationMessageReceivedEventArgs(options.ClientOptions.ClientId, message));
            }
        }

        private async Task SendPacketAsync(byte header, byte[] body, CancellationToken token)
        {
            var packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                if (length > 0) digit |= 0x80;
                packet.WriteByte(digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            await sendLock.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(packet.ToArray()), WebSocketMessageType.Binary, true, token).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }
        }

        private readonly Queue<byte> pending = new Queue<byte>();

        private async Task<byte> ReadByteAsync(CancellationToken token)
        {
            while (pending.Count == 0)
            {
                var buffer = new byte[8192];
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close) throw new IOException("The broker closed the connection.");
                for (int i = 0; i < result.Count; i++) pending.Enqueue(buffer[i]);
            }
            return pending.Dequeue();
        }

        private async Task<(byte, byte[])> ReadPacketAsync(CancellationToken token)
        {
            byte type = await ReadByteAsync(token).ConfigureAwait(false);
            int length = 0, multiplier = 1;
            byte digit;
            do
            {
                digit = await ReadByteAsync(token).ConfigureAwait(false);
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            var payload = new byte[length];
            for (int i = 0; i < length; i++) payload[i] = await ReadByteAsync(token).ConfigureAwait(false);
            return (type, payload);
        }

        private async Task CloseAsync()
        {
            try
            {
                if (socket?.State == WebSocketState.Open)
                {
                    await SendPacketAsync(0xE0, new byte[0], CancellationToken.None).ConfigureAwait(false);
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
            }
        }

        private ushort NextPacketId()
        {
            lock (sync) return packetId = (ushort)(packetId % 65535 + 1);
        }

        private static void WriteString(Stream stream, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            stream.WriteByte((byte)(bytes.Length >> 8)); stream.WriteByte((byte)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
