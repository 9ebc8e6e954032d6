// Stand-in for Unity's UNET NetworkDiscovery, not the real engine. It finds servers on this
// machine over loopback UDP: a listening client binds its own LAN_IP at broadcastPort, and a
// server sends its broadcastData once a second from its LAN_IP to that port on every address of
// its /24 (127.0.0.1 to 127.0.0.254 by default), since loopback has no broadcast.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Networking
{
    public struct NetworkBroadcastResult
    {
        public string serverAddress;
        public byte[] broadcastData;
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        const string Marker = "lan-discovery";
        /// <summary>
        /// The resend interval is fixed at one second here, whereas Unity takes it from the
        /// component's broadcastInterval field.
        /// </summary>
        const int IntervalMs = 1000;

        public int broadcastPort = 47777;
        public string broadcastData = "HELLO";

        bool initialized;
        Socket socket;
        Thread worker;
        volatile bool stopping;
        object session;

        public bool isServer { get; private set; }
        public bool isClient { get; private set; }
        public bool running { get; private set; }

        /// <summary>Servers heard so far, keyed by the address they were heard from ("::ffff:127.0.0.2").</summary>
        public Dictionary<string, NetworkBroadcastResult> broadcastsReceived { get; private set; }

        /// <summary>
        /// Unlike Unity's Initialize, which rejects broadcastData that is too long, this stub
        /// accepts broadcastData of any length.
        /// </summary>
        public bool Initialize()
        {
            if (running)
            {
                Debug.LogError("NetworkDiscovery Initialize: already running");
                return false;
            }
            if (broadcastsReceived == null)
                broadcastsReceived = new Dictionary<string, NetworkBroadcastResult>();
            initialized = true;
            return true;
        }

        public bool StartAsServer()
        {
            if (!CanStart("StartAsServer"))
                return false;
            Socket udp;
            try
            {
                udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udp.Bind(new IPEndPoint(LanAddress.LocalAddress, 0));
            }
            catch (Exception e) when (e is SocketException || e is FormatException)
            {
                Debug.LogError("NetworkDiscovery StartAsServer: " + e.Message);
                return false;
            }
            byte[] payload = Encoding.UTF8.GetBytes(new JObject { [Marker] = 1, ["data"] = broadcastData }.ToString(Formatting.None));
            byte[] prefix = LanAddress.LocalAddress.GetAddressBytes();
            int port = broadcastPort;
            Begin(udp, server: true);
            worker = new Thread(() => SendLoop(udp, payload, prefix, port)) { IsBackground = true, Name = "LAN discovery server" };
            worker.Start();
            return true;
        }

        public bool StartAsClient()
        {
            if (!CanStart("StartAsClient"))
                return false;
            Socket udp;
            try
            {
                udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Bind(new IPEndPoint(LanAddress.LocalAddress, broadcastPort));
                udp.ReceiveTimeout = 500;
            }
            catch (Exception e) when (e is SocketException || e is FormatException)
            {
                Debug.LogError("NetworkDiscovery StartAsClient: cannot listen on " + LanAddress.Local + ":" + broadcastPort + ": " + e.Message);
                return false;
            }
            broadcastsReceived.Clear();
            Begin(udp, server: false);
            object current = session;
            LanLoop.Hook();
            worker = new Thread(() => ReceiveLoop(udp, current)) { IsBackground = true, Name = "LAN discovery client" };
            worker.Start();
            return true;
        }

        public void StopBroadcast()
        {
            if (!running)
                return;
            Close();
        }

        void OnDestroy()
        {
            Close();
        }

        bool CanStart(string what)
        {
            if (!initialized)
            {
                Debug.LogError("NetworkDiscovery " + what + ": call Initialize first");
                return false;
            }
            if (running)
            {
                Debug.LogError("NetworkDiscovery " + what + ": already running");
                return false;
            }
            return true;
        }

        void Begin(Socket udp, bool server)
        {
            socket = udp;
            stopping = false;
            session = new object();
            running = true;
            isServer = server;
            isClient = !server;
        }

        void Close()
        {
            stopping = true;
            session = null;
            running = false;
            isServer = false;
            isClient = false;
            socket?.Close();
            socket = null;
            worker = null;
        }

        void SendLoop(Socket udp, byte[] payload, byte[] prefix, int port)
        {
            while (!stopping)
            {
                for (int last = 1; last < 255 && !stopping; last++)
                {
                    var to = new IPEndPoint(new IPAddress(new[] { prefix[0], prefix[1], prefix[2], (byte)last }), port);
                    try
                    {
                        udp.SendTo(payload, to);
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (SocketException)
                    {
                        // Nobody listening there; loopback may report it. Keep going.
                    }
                }
                Thread.Sleep(IntervalMs);
            }
        }

        void ReceiveLoop(Socket udp, object current)
        {
            var buffer = new byte[2048];
            while (!stopping)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = udp.ReceiveFrom(buffer, ref from);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (stopping)
                        return;
                    continue;
                }
                string data;
                try
                {
                    JObject message = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, length));
                    if (message[Marker] == null)
                        continue;
                    data = (string)message["data"] ?? string.Empty;
                }
                catch (JsonException)
                {
                    continue;
                }
                string address = "::ffff:" + LanAddress.Of(from);
                LanLoop.Post(() =>
                {
                    if (session != current)
                        return;
                    // A heard broadcast is only stored in broadcastsReceived, so callers must poll
                    // it; Unity also calls the virtual OnReceivedBroadcast for each one, and this
                    // stub has no such callback.
                    broadcastsReceived[address] = new NetworkBroadcastResult
                    {
                        serverAddress = address,
                        broadcastData = Encoding.UTF8.GetBytes(data),
                    };
                });
            }
        }
    }
}
