// Stand-in for Photon Chat's client (ExitGames.Client.Photon.Chat), not the real SDK: a chat
// connection of its own to the loopback PhotonServer (same host and port as PhotonNetwork). A
// reader thread only queues what arrives; Service(), called by the game each frame, applies it and
// calls the IChatClientListener callbacks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ExitGames.Client.Photon.Chat
{
    /// <summary>
    /// Only five states exist here, where Photon Chat also has name-server, authentication and
    /// other steps; this stub goes from ConnectingToFrontEnd straight to ConnectedToFrontEnd or
    /// Disconnected.
    /// </summary>
    public enum ChatState
    {
        Uninitialized,
        ConnectingToFrontEnd,
        ConnectedToFrontEnd,
        DisconnectingFromNameServer,
        Disconnected
    }

    /// <summary>Online status values for SetOnlineStatus.</summary>
    public static class ChatUserStatus
    {
        /// <summary>
        /// Only Online is defined in this stub; Photon Chat's ChatUserStatus also has Offline,
        /// Invisible, Away and other values.
        /// </summary>
        public const int Online = 2;
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnDisconnected();

        void OnConnected();

        void OnChatStateChange(ChatState state);

        void OnGetMessages(string channelName, string[] senders, object[] messages);

        void OnPrivateMessage(string sender, object message, string channelName);

        void OnSubscribed(string[] channels, bool[] results);

        void OnUnsubscribed(string[] channels);

        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatClient
    {
        readonly IChatClientListener listener;
        readonly ConcurrentQueue<(WireChannel from, object attempt, JObject msg)> inbox = new ConcurrentQueue<(WireChannel, object, JObject)>();
        readonly HashSet<string> channels = new HashSet<string>();
        WireChannel channel;
        object connecting;
        string userId;

        /// <summary>
        /// The protocol argument is ignored and this stub always connects over TCP, whereas Photon
        /// Chat connects with the protocol given.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        public ChatState State { get; private set; } = ChatState.Uninitialized;

        /// <summary>True when connected to the chat server.</summary>
        public bool CanChat
        {
            get { return State == ChatState.ConnectedToFrontEnd; }
        }

        public bool CanChatInChannel(string channelName)
        {
            return CanChat && channelName != null && channels.Contains(channelName);
        }

        /// <summary>Starts connecting as the user id of the authentication values; OnConnected (or
        /// OnDisconnected) follows from a later Service().</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (channel != null || connecting != null)
            {
                listener.DebugReturn(DebugLevel.WARNING, "Chat Connect called while already connected or connecting.");
                return false;
            }
            userId = authValues?.UserId;
            PhotonNetwork.ServerEndPoint(out string host, out int port);
            var attempt = new object();
            connecting = attempt;
            State = ChatState.ConnectingToFrontEnd;
            inbox.Enqueue((null, attempt, Wire.Msg("#state")));
            Task.Run(() =>
            {
                var tcp = new TcpClient();
                try
                {
                    tcp.Connect(host, port);
                }
                catch (Exception e)
                {
                    tcp.Dispose();
                    inbox.Enqueue((null, attempt, new JObject { ["op"] = "#connectfailed", ["reason"] = "Chat connect to " + host + ":" + port + " failed: " + e.Message }));
                    return;
                }
                inbox.Enqueue((new WireChannel(tcp), attempt, Wire.Msg("#open")));
            });
            return true;
        }

        /// <summary>Applies what arrived and calls the listener.</summary>
        public void Service()
        {
            while (inbox.TryDequeue(out var item))
                Apply(item.from, item.attempt, item.msg);
        }

        public bool Subscribe(string[] channels, int messagesFromHistory)
        {
            // messagesFromHistory is ignored, so no past messages arrive on subscribing, unlike
            // Photon Chat, which fetches up to that many per channel.
            if (!Ready("Subscribe") || channels == null) return false;
            var msg = Wire.Msg("sub");
            msg["channels"] = Wire.Encode(channels);
            channel.Send(msg);
            return true;
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!Ready("Unsubscribe") || channels == null) return false;
            var msg = Wire.Msg("unsub");
            msg["channels"] = Wire.Encode(channels);
            channel.Send(msg);
            return true;
        }

        /// <summary>Sends a message to everyone subscribed to the channel, this client included.</summary>
        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook)
        {
            // forwardAsWebhook is ignored here; Photon Chat passes it on so the server can forward
            // the message to a webhook.
            if (!Ready("PublishMessage")) return false;
            if (!channels.Contains(channelName ?? string.Empty))
            {
                listener.DebugReturn(DebugLevel.ERROR, "PublishMessage: not subscribed to channel '" + channelName + "'.");
                return false;
            }
            var msg = Wire.Msg("pub");
            msg["channel"] = channelName;
            msg["msg"] = Wire.Encode(message);
            channel.Send(msg);
            return true;
        }

        /// <summary>Sends a message to the user with that id; the sender gets a copy too.</summary>
        public bool SendPrivateMessage(string target, object message, bool forwardAsWebhook)
        {
            if (!Ready("SendPrivateMessage")) return false;
            if (string.IsNullOrEmpty(target))
            {
                listener.DebugReturn(DebugLevel.ERROR, "SendPrivateMessage: no target user id.");
                return false;
            }
            var msg = Wire.Msg("priv");
            msg["to"] = target;
            msg["msg"] = Wire.Encode(message);
            channel.Send(msg);
            return true;
        }

        public bool SetOnlineStatus(int status)
        {
            if (!Ready("SetOnlineStatus")) return false;
            var msg = Wire.Msg("status");
            msg["status"] = status;
            channel.Send(msg);
            return true;
        }

        bool Ready(string operation)
        {
            if (CanChat) return true;
            listener.DebugReturn(DebugLevel.ERROR, operation + " called while not connected to the chat server. State: " + State);
            return false;
        }

        void SetState(ChatState state)
        {
            State = state;
            listener.OnChatStateChange(state);
        }

        void Apply(WireChannel from, object attempt, JObject msg)
        {
            string op = (string)msg["op"];
            switch (op)
            {
                case "#state":
                    if (attempt == connecting) listener.OnChatStateChange(State);
                    return;
                case "#connectfailed":
                    if (attempt == null || attempt != connecting) return;
                    connecting = null;
                    listener.DebugReturn(DebugLevel.WARNING, (string)msg["reason"]);
                    SetState(ChatState.Disconnected);
                    listener.OnDisconnected();
                    return;
                case "#open":
                    if (attempt == null || attempt != connecting)
                    {
                        from.Abort();
                        return;
                    }
                    connecting = null;
                    channel = from;
                    from.Start(m => inbox.Enqueue((from, null, m)), reason => inbox.Enqueue((from, null, new JObject { ["op"] = "#closed", ["reason"] = reason })));
                    var hello = Wire.Msg("chello");
                    hello["user"] = userId;
                    from.Send(hello);
                    return;
            }

            if (from == null || from != channel) return;
            switch (op)
            {
                case "#closed":
                    channel = null;
                    channels.Clear();
                    SetState(ChatState.Disconnected);
                    listener.OnDisconnected();
                    return;
                case "cwelcome":
                    userId = (string)msg["user"];
                    SetState(ChatState.ConnectedToFrontEnd);
                    listener.OnConnected();
                    return;
                case "subbed":
                {
                    var names = (string[])Wire.Decode(msg["channels"]);
                    foreach (var name in names)
                        if (name != null) channels.Add(name);
                    listener.OnSubscribed(names, names.Select(_ => true).ToArray());
                    return;
                }
                case "unsubbed":
                {
                    var names = (string[])Wire.Decode(msg["channels"]);
                    foreach (var name in names)
                        if (name != null) channels.Remove(name);
                    listener.OnUnsubscribed(names);
                    return;
                }
                case "msg":
                    listener.OnGetMessages((string)msg["channel"], new[] { (string)msg["sender"] }, new[] { Wire.Decode(msg["msg"]) });
                    return;
                case "pmsg":
                    listener.OnPrivateMessage((string)msg["sender"], Wire.Decode(msg["msg"]), (string)msg["channel"]);
                    return;
                case "cstatus":
                    listener.OnStatusUpdate((string)msg["user"], (int)msg["status"], (bool)msg["got"], Wire.Decode(msg["msg"]));
                    return;
            }
        }
    }
}
