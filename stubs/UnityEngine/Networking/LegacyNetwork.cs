// Stand-in for Unity's legacy networking (Network, NetworkView, [RPC]), not the real engine.
// One server process and its clients on this machine's loopback; each process has its own
// address from the setting LAN_IP. Callbacks go out by name to every active MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>Marks a method that NetworkView.RPC may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPCAttribute : Attribute
    {
    }

    /// <summary>Who runs an RPC.</summary>
    public enum RPCMode
    {
        Server,
        Others,
        All,
        /// <summary>
        /// Unity's RPCMode also has OthersBuffered, which this stub does not define.
        /// </summary>
        AllBuffered,
    }

    /// <summary>
    /// Only these five members exist here, while Unity's NetworkConnectionError has more, such as
    /// InvalidPassword and the NAT errors.
    /// </summary>
    public enum NetworkConnectionError
    {
        NoError,
        ConnectionFailed,
        TooManyConnectedPlayers,
        AlreadyConnectedToAnotherServer,
        CreateSocketOrThreadFailure,
    }

    public enum NetworkDisconnection
    {
        LostConnection,
        Disconnected,
    }

    /// <summary>A peer of the session: the server is 0, clients are numbered from 1 by the server.</summary>
    public struct NetworkPlayer : IEquatable<NetworkPlayer>
    {
        internal readonly int id;
        readonly string ip;

        internal NetworkPlayer(int id, string ip)
        {
            this.id = id;
            this.ip = ip;
        }

        /// <summary>
        /// Only the IP address is exposed here, while Unity's NetworkPlayer also reports a port, an
        /// external address and a GUID.
        /// </summary>
        public string ipAddress => ip;

        public bool Equals(NetworkPlayer other) => id == other.id && ip == other.ip;
        public override bool Equals(object obj) => obj is NetworkPlayer other && Equals(other);
        public override int GetHashCode() => id;
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.Equals(b);
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => !a.Equals(b);
        public override string ToString() => id.ToString();
    }

    public static class Network
    {
        enum Role { None, Connecting, Client, Server }

        sealed class Peer
        {
            public NetworkPlayer player;
            public LanLink link;
        }

        static Role role;
        static int myId = -1;

        // Server side.
        static LanListener listener;
        static int maxConnections;
        static int nextId;
        static readonly List<Peer> peers = new List<Peer>();
        static readonly List<JObject> buffered = new List<JObject>();

        // Client side.
        static LanLink serverLink;
        static NetworkPlayer serverPlayer;
        static object connectAttempt;
        static bool serverSaidBye;

        public static bool isServer => role == Role.Server;
        public static bool isClient => role == Role.Client;

        /// <summary>This process: its LAN_IP, and its number in the session.</summary>
        public static NetworkPlayer player => new NetworkPlayer(role == Role.Server ? 0 : myId, LanAddress.Local);

        /// <summary>On the server every connected client; on a client just the server.</summary>
        public static NetworkPlayer[] connections
        {
            get
            {
                if (role == Role.Server)
                    return peers.Select(p => p.player).ToArray();
                if (role == Role.Client)
                    return new[] { serverPlayer };
                return new NetworkPlayer[0];
            }
        }

        /// <summary>
        /// useNat is ignored in this stub, and the server always listens directly on
        /// LAN_IP:listenPort, whereas Unity uses NAT punchthrough when it is true.
        /// </summary>
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (role != Role.None)
            {
                Debug.LogError("Network.InitializeServer: already connected or hosting");
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            LanListener started = LanListener.Start(listenPort, Accept, out Exception error);
            if (started == null)
            {
                Debug.LogError("Network.InitializeServer: cannot listen on " + LanAddress.Local + ":" + listenPort + ": " + error.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            listener = started;
            role = Role.Server;
            maxConnections = connections;
            nextId = 1;
            buffered.Clear();
            peers.Clear();
            LanListener current = listener;
            LanLoop.Post(() =>
            {
                if (listener == current)
                    Engine.Broadcast("OnServerInitialized");
            });
            return NetworkConnectionError.NoError;
        }

        /// <summary>Starts connecting; OnConnectedToServer or OnFailedToConnect follows on a later frame.</summary>
        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            if (role != Role.None)
            {
                Debug.LogError("Network.Connect: already connected or hosting");
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            role = Role.Connecting;
            serverSaidBye = false;
            object attempt = new object();
            connectAttempt = attempt;
            LanLink.ConnectAsync(IP, remotePort, (link, error) =>
            {
                if (connectAttempt != attempt)
                {
                    link?.Close();
                    return;
                }
                if (link == null)
                {
                    Debug.Log("Network.Connect to " + IP + ":" + remotePort + " failed: " + error.Message);
                    connectAttempt = null;
                    role = Role.None;
                    Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                    return;
                }
                serverLink = link;
                link.Start(FromServer, ServerClosed);
            });
            return NetworkConnectionError.NoError;
        }

        /// <summary>Closes every connection; whoever was connected or hosting gets OnDisconnectedFromServer.</summary>
        public static void Disconnect()
        {
            Role was = role;
            role = Role.None;
            myId = -1;
            connectAttempt = null;
            if (was == Role.Server)
            {
                foreach (Peer peer in peers)
                {
                    peer.link.Send(new JObject { ["t"] = "bye" });
                    peer.link.Close();
                }
                peers.Clear();
                buffered.Clear();
                listener.Stop();
                listener = null;
            }
            if (serverLink != null)
            {
                serverLink.Close();
                serverLink = null;
            }
            if (was == Role.Server || was == Role.Client)
                Engine.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        // ---- server ----

        static void Accept(LanLink link)
        {
            if (role != Role.Server)
            {
                link.Close();
                return;
            }
            if (peers.Count >= maxConnections)
            {
                link.Send(new JObject { ["t"] = "full" });
                link.Close();
                return;
            }
            var peer = new Peer { player = new NetworkPlayer(nextId++, link.RemoteAddress), link = link };
            peers.Add(peer);
            link.Send(new JObject { ["t"] = "welcome", ["id"] = peer.player.id, ["ip"] = LanAddress.Local });
            foreach (JObject rpc in buffered)
                link.Send(rpc);
            link.Start(message => FromClient(peer, message), () => ClientClosed(peer));
            Engine.Broadcast("OnPlayerConnected", peer.player);
        }

        static void ClientClosed(Peer peer)
        {
            if (!peers.Remove(peer))
                return;
            Engine.Broadcast("OnPlayerDisconnected", peer.player);
        }

        static void FromClient(Peer from, JObject message)
        {
            if ((string)message["t"] != "rpc" || role != Role.Server)
                return;
            // The server trusts the link, not the message, for who sent it.
            message["from"] = from.player.id;
            if (message["target"] != null)
            {
                int target = (int)message["target"];
                if (target == 0)
                    Execute(message);
                else
                    SendToPeer(target, message);
                return;
            }
            switch ((string)message["mode"])
            {
                case nameof(RPCMode.Server):
                    Execute(message);
                    break;
                case nameof(RPCMode.AllBuffered):
                    buffered.Add(message);
                    SendToPeers(message, from);
                    Execute(message);
                    break;
                default:
                    // Others, and All (the sender has already run it).
                    SendToPeers(message, from);
                    Execute(message);
                    break;
            }
        }

        static void SendToPeers(JObject message, Peer except)
        {
            foreach (Peer peer in peers.ToArray())
                if (peer != except)
                    peer.link.Send(message);
        }

        static void SendToPeer(int id, JObject message)
        {
            Peer peer = peers.FirstOrDefault(p => p.player.id == id);
            if (peer == null)
                Debug.LogError("RPC " + message["name"] + ": player " + id + " is not connected");
            else
                peer.link.Send(message);
        }

        // ---- client ----

        static void FromServer(JObject message)
        {
            switch ((string)message["t"])
            {
                case "welcome":
                    myId = (int)message["id"];
                    serverPlayer = new NetworkPlayer(0, (string)message["ip"]);
                    role = Role.Client;
                    connectAttempt = null;
                    Engine.Broadcast("OnConnectedToServer");
                    break;
                case "full":
                    role = Role.None;
                    connectAttempt = null;
                    serverLink.Close();
                    serverLink = null;
                    Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.TooManyConnectedPlayers);
                    break;
                case "bye":
                    serverSaidBye = true;
                    break;
                case "rpc":
                    if (role == Role.Client)
                        Execute(message);
                    break;
            }
        }

        static void ServerClosed()
        {
            Role was = role;
            serverLink = null;
            role = Role.None;
            myId = -1;
            if (was == Role.Client)
                Engine.Broadcast("OnDisconnectedFromServer", serverSaidBye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
            else if (was == Role.Connecting)
            {
                connectAttempt = null;
                Engine.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            }
        }

        // ---- RPC ----

        internal static void SendRpc(NetworkView view, string name, RPCMode? mode, NetworkPlayer? target, object[] args)
        {
            if (role != Role.Server && role != Role.Client)
            {
                Debug.LogError("Can't send RPC function '" + name + "' since no connection was started");
                return;
            }
            var message = new JObject
            {
                ["t"] = "rpc",
                ["view"] = view.Key,
                ["name"] = name,
                ["args"] = LanWire.Encode(args),
                ["from"] = player.id,
            };
            args = LanWire.Decode((JArray)message["args"]);

            if (target.HasValue)
            {
                if (target.Value.id == player.id)
                {
                    view.Invoke(name, args);
                    return;
                }
                message["target"] = target.Value.id;
                if (role == Role.Server)
                    SendToPeer(target.Value.id, message);
                else
                    serverLink.Send(message);
                return;
            }

            message["mode"] = mode.Value.ToString();
            bool runHere = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && role == Role.Server);
            if (role == Role.Server)
            {
                if (mode == RPCMode.AllBuffered)
                    buffered.Add(message);
                if (mode != RPCMode.Server)
                    SendToPeers(message, null);
            }
            else
            {
                serverLink.Send(message);
            }
            if (runHere)
                view.Invoke(name, args);
        }

        static void Execute(JObject message)
        {
            string key = (string)message["view"];
            string name = (string)message["name"];
            NetworkView view = NetworkView.Find(key);
            if (view == null)
            {
                Debug.LogWarning("RPC " + name + ": no NetworkView '" + key + "' in this scene; dropped");
                return;
            }
            view.Invoke(name, LanWire.Decode((JArray)message["args"]));
        }
    }

    /// <summary>
    /// Calls [RPC] methods by name on the components of its GameObject, here and in the other
    /// processes. A view is known across processes by its GameObject's path in the scene.
    /// </summary>
    public class NetworkView : MonoBehaviour
    {
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            Network.SendRpc(this, name, mode, null, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            Network.SendRpc(this, name, null, target, args);
        }

        /// <summary>"Parent/Child/Object#n": the object's path, n counting its NetworkViews.</summary>
        internal string Key
        {
            // Other processes match views by this path-and-index string, while Unity matches them
            // by NetworkViewID, so two GameObjects at the same scene path with the same view index
            // share one key here.
            get
            {
                var names = new List<string>();
                for (Transform t = transform; t != null; t = t.parent)
                    names.Insert(0, t.gameObject.name);
                NetworkView[] views = gameObject.GetComponents<NetworkView>();
                return string.Join("/", names) + "#" + Array.IndexOf(views, this);
            }
        }

        /// <summary>The view with that key among the scene's objects (active ones first).</summary>
        internal static NetworkView Find(string key)
        {
            NetworkView fallback = null;
            foreach (GameObject go in Engine.AllObjects)
            {
                if (!go)
                    continue;
                foreach (NetworkView view in go.GetComponents<NetworkView>())
                {
                    if (view.Key != key)
                        continue;
                    if (go.activeInHierarchy)
                        return view;
                    if (fallback == null)
                        fallback = view;
                }
            }
            return fallback;
        }

        /// <summary>Runs every [RPC] method of that name on this GameObject's scripts.</summary>
        internal void Invoke(string name, object[] args)
        {
            bool found = false;
            foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
            {
                if (script == null)
                    continue;
                MethodInfo method = FindRpc(script.GetType(), name, args, out bool nameExists);
                found |= nameExists;
                if (method == null)
                    continue;
                ParameterInfo[] parameters = method.GetParameters();
                var converted = new object[args.Length];
                for (int i = 0; i < args.Length; i++)
                    converted[i] = Convert(args[i], parameters[i].ParameterType);
                try
                {
                    method.Invoke(script, converted);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            if (!found)
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
        }

        static MethodInfo FindRpc(Type type, string name, object[] args, out bool nameExists)
        {
            nameExists = false;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != name || method.GetCustomAttribute<RPCAttribute>() == null)
                        continue;
                    nameExists = true;
                    ParameterInfo[] parameters = method.GetParameters();
                    // The parameter count must equal the argument count, so an [RPC] method with a
                    // trailing NetworkMessageInfo parameter, which Unity fills in, is never
                    // matched here.
                    if (parameters.Length != args.Length)
                        continue;
                    bool fits = true;
                    for (int i = 0; i < args.Length && fits; i++)
                        fits = Fits(args[i], parameters[i].ParameterType);
                    if (fits)
                        return method;
                }
            }
            if (nameExists)
                Debug.LogError("RPC " + name + " on " + type.Name + ": no overload takes " + args.Length + " such arguments");
            return null;
        }

        static bool Fits(object value, Type type)
        {
            if (value == null)
                return !type.IsValueType;
            if (type.IsInstanceOfType(value))
                return true;
            return type.IsPrimitive && value.GetType().IsPrimitive;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            return System.Convert.ChangeType(value, type);
        }
    }
}
