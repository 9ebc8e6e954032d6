// Stand-in for Unity's UNET high-level API (NetworkServer, NetworkClient, NetworkManager, messages),
// not the real engine. It carries short typed messages (the LAN chat) as JSON lines over loopback
// TCP; the server listens on this process's LAN_IP. Handlers run on the main thread in the frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class MsgType
    {
        /// <summary>Handlers for this run when a connection opens (server: a client came; client: connected).</summary>
        public const short Connect = 32;
        /// <summary>Handlers for this run when a connection closes.</summary>
        public const short Disconnect = 33;
    }

    /// <summary>A message: its public fields travel as JSON.</summary>
    public abstract class MessageBase
    {
    }

    public class NetworkConnection
    {
        public int connectionId;
        internal LanLink link;
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        internal string body;

        /// <summary>
        /// Fields are filled from the JSON body with Json.NET, not by calling the message's
        /// Deserialize over a NetworkReader as Unity does. A message that came with no body keeps
        /// the default values set by its constructor.
        /// </summary>
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var message = new TMsg();
            if (!string.IsNullOrEmpty(body))
                JsonConvert.PopulateObject(body, message);
            return message;
        }
    }

    internal static class UnetWire
    {
        public static JObject Pack(short msgType, MessageBase message)
        {
            return new JObject { ["t"] = msgType, ["m"] = message == null ? null : JsonConvert.SerializeObject(message) };
        }

        public static void Dispatch(Dictionary<short, NetworkMessageDelegate> handlers, NetworkConnection conn, short msgType, string body, bool quietIfMissing)
        {
            if (handlers.TryGetValue(msgType, out NetworkMessageDelegate handler))
                handler(new NetworkMessage { msgType = msgType, conn = conn, body = body });
            else if (!quietIfMissing)
                Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
        }

        public static void Receive(Dictionary<short, NetworkMessageDelegate> handlers, NetworkConnection conn, JObject line)
        {
            JToken type = line["t"];
            if (type == null || type.Type != JTokenType.Integer)
                return;
            Dispatch(handlers, conn, (short)type, (string)line["m"], quietIfMissing: false);
        }
    }

    public static class NetworkServer
    {
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly List<NetworkConnection> clients = new List<NetworkConnection>();
        static LanListener listener;
        static int nextId = 1;

        public static bool active => listener != null;

        /// <summary>Listens on LAN_IP:port; listening again on the same port keeps the running server.</summary>
        public static bool Listen(int serverPort)
        {
            if (listener != null)
            {
                if (listener.Port == serverPort)
                    return true;
                Stop();
            }
            // A new server numbers its connections from 1 again.
            nextId = 1;
            listener = LanListener.Start(serverPort, Accept, out Exception error);
            if (listener == null)
            {
                Debug.LogError("NetworkServer.Listen: cannot listen on " + LanAddress.Local + ":" + serverPort + ": " + error.Message);
                return false;
            }
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            JObject line = UnetWire.Pack(msgType, msg);
            bool all = true;
            foreach (NetworkConnection client in clients.ToArray())
                all &= client.link.Send(line);
            return all;
        }

        static void Stop()
        {
            foreach (NetworkConnection client in clients)
                client.link.Close();
            clients.Clear();
            listener.Stop();
            listener = null;
        }

        static void Accept(LanLink link)
        {
            var conn = new NetworkConnection { connectionId = nextId++, link = link };
            clients.Add(conn);
            link.Start(line => UnetWire.Receive(handlers, conn, line), () =>
            {
                clients.Remove(conn);
                UnetWire.Dispatch(handlers, conn, MsgType.Disconnect, null, quietIfMissing: true);
            });
            UnetWire.Dispatch(handlers, conn, MsgType.Connect, null, quietIfMissing: true);
        }
    }

    public class NetworkClient
    {
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection connection;
        object attempt;

        public bool isConnected => connection != null && connection.link.IsOpen;

        /// <summary>Starts connecting; the MsgType.Connect handler runs once connected.</summary>
        public void Connect(string serverIp, int serverPort)
        {
            connection?.link.Close();
            connection = null;
            object current = new object();
            attempt = current;
            LanLink.ConnectAsync(serverIp, serverPort, (link, error) =>
            {
                if (attempt != current)
                {
                    link?.Close();
                    return;
                }
                attempt = null;
                var conn = new NetworkConnection { connectionId = 0, link = link };
                if (link == null)
                {
                    Debug.LogError("NetworkClient.Connect to " + serverIp + ":" + serverPort + " failed: " + error.Message);
                    UnetWire.Dispatch(handlers, conn, MsgType.Disconnect, null, quietIfMissing: true);
                    return;
                }
                connection = conn;
                link.Start(line => UnetWire.Receive(handlers, conn, line), () =>
                {
                    if (connection == conn)
                        connection = null;
                    UnetWire.Dispatch(handlers, conn, MsgType.Disconnect, null, quietIfMissing: true);
                });
                UnetWire.Dispatch(handlers, conn, MsgType.Connect, null, quietIfMissing: true);
            });
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return false;
            }
            return connection.link.Send(UnetWire.Pack(msgType, msg));
        }
    }

    /// <summary>The scene's network manager: the first one awake becomes singleton. Its HUD buttons
    /// start a host (the server on networkPort and this process's own client) or a client.</summary>
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public NetworkClient client;

        /// <summary>
        /// Returns nothing, unlike Unity's StartHost, which returns the NetworkClient it creates;
        /// here that client is reached only through the client field. The host's own client also
        /// connects over TCP to this process's address rather than through an in-process local
        /// client.
        /// </summary>
        public void StartHost()
        {
            if (!NetworkServer.Listen(networkPort))
                return;
            client = new NetworkClient();
            client.Connect(LanAddress.Local, networkPort);
        }

        /// <summary>
        /// Returns nothing, unlike Unity's StartClient, which returns the new NetworkClient; read
        /// the client field instead.
        /// </summary>
        public void StartClient()
        {
            client = new NetworkClient();
            client.Connect(networkAddress, networkPort);
        }

        void Awake()
        {
            if (singleton == null)
                singleton = this;
        }

        void OnDestroy()
        {
            if (singleton == this)
                singleton = null;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;
    }
}
