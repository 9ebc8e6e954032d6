// Stand-in for Unity's networking, not the real engine: the loopback plumbing shared by the
// legacy Network API, NetworkDiscovery and the UNET server/client. Messages are lines of JSON on
// TCP; reader threads only queue what arrives, and the engine's frame applies it on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Networking
{
    /// <summary>Runs work queued by network threads on the main thread, once per engine frame.</summary>
    internal static class LanLoop
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static int hooked;

        public static void Post(Action action)
        {
            Hook();
            queue.Enqueue(action);
        }

        public static void Hook()
        {
            if (Interlocked.Exchange(ref hooked, 1) == 0)
                Engine.Frame += Drain;
        }

        static void Drain()
        {
            // Only what is queued now; work posted while draining waits for the next frame.
            int count = queue.Count;
            for (int i = 0; i < count && queue.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>This process's loopback address (setting LAN_IP).</summary>
    internal static class LanAddress
    {
        public static string Local
        {
            get
            {
                string ip = Environment.GetEnvironmentVariable("LAN_IP");
                return string.IsNullOrWhiteSpace(ip) ? "127.0.0.1" : ip.Trim();
            }
        }

        public static IPAddress LocalAddress => IPAddress.Parse(Local);

        /// <summary>Resolves a dotted address or a host name to an IPv4 address.</summary>
        public static IPAddress Resolve(string host)
        {
            if (IPAddress.TryParse(host, out IPAddress address))
                return address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
            foreach (IPAddress candidate in Dns.GetHostAddresses(host))
                if (candidate.AddressFamily == AddressFamily.InterNetwork)
                    return candidate;
            throw new SocketException((int)SocketError.HostNotFound);
        }

        public static string Of(EndPoint endPoint)
        {
            IPAddress address = ((IPEndPoint)endPoint).Address;
            return (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
        }
    }

    /// <summary>
    /// One TCP connection carrying JSON lines. Callbacks run on the main thread; after Close (or
    /// after the closed callback) nothing more is delivered.
    /// </summary>
    internal sealed class LanLink
    {
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object writeLock = new object();
        Action<JObject> onMessage;
        Action onClosed;
        volatile bool closed;

        public LanLink(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            RemoteAddress = LanAddress.Of(client.Client.RemoteEndPoint);
        }

        public string RemoteAddress { get; }
        public bool IsOpen => !closed;

        /// <summary>Starts reading; both callbacks are called on the main thread.</summary>
        public void Start(Action<JObject> onMessage, Action onClosed)
        {
            this.onMessage = onMessage;
            this.onClosed = onClosed;
            LanLoop.Hook();
            var reader = new Thread(ReadLoop) { IsBackground = true, Name = "LAN reader" };
            reader.Start();
        }

        void ReadLoop()
        {
            try
            {
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        continue;
                    JObject message;
                    try
                    {
                        message = JObject.Parse(line);
                    }
                    catch (JsonException)
                    {
                        continue;
                    }
                    LanLoop.Post(() =>
                    {
                        if (!closed)
                            onMessage(message);
                    });
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            LanLoop.Post(() =>
            {
                if (closed)
                    return;
                Close();
                onClosed();
            });
        }

        public bool Send(JObject message)
        {
            if (closed)
                return false;
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None) + "\n");
            try
            {
                lock (writeLock)
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                return false;
            }
        }

        public void Close()
        {
            if (closed)
                return;
            closed = true;
            try { client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            client.Close();
        }

        /// <summary>
        /// Connects from this process's LAN_IP to host:port off the main thread, then calls done on
        /// the main thread with the link, or with null and the reason on failure.
        /// </summary>
        public static void ConnectAsync(string host, int port, Action<LanLink, Exception> done)
        {
            LanLoop.Hook();
            Task.Run(async () =>
            {
                TcpClient tcp = null;
                try
                {
                    IPAddress address = LanAddress.Resolve(host);
                    tcp = new TcpClient(new IPEndPoint(LanAddress.LocalAddress, 0));
                    Task connect = tcp.ConnectAsync(address, port);
                    if (await Task.WhenAny(connect, Task.Delay(5000)) != connect)
                        throw new TimeoutException("connection to " + host + ":" + port + " timed out");
                    await connect;
                    var link = new LanLink(tcp);
                    LanLoop.Post(() => done(link, null));
                }
                catch (Exception e)
                {
                    tcp?.Close();
                    LanLoop.Post(() => done(null, e));
                }
            });
        }
    }

    /// <summary>A TCP listener on LAN_IP whose accepted links are handed to the main thread.</summary>
    internal sealed class LanListener
    {
        readonly TcpListener listener;
        volatile bool stopped;

        LanListener(TcpListener listener)
        {
            this.listener = listener;
        }

        public int Port { get; private set; }

        /// <summary>Listens on LAN_IP:port; returns null (with the reason) when the port is taken.</summary>
        public static LanListener Start(int port, Action<LanLink> accepted, out Exception error)
        {
            error = null;
            try
            {
                var tcp = new TcpListener(LanAddress.LocalAddress, port);
                tcp.Start();
                var result = new LanListener(tcp) { Port = ((IPEndPoint)tcp.LocalEndpoint).Port };
                LanLoop.Hook();
                var thread = new Thread(() => result.AcceptLoop(accepted)) { IsBackground = true, Name = "LAN accept" };
                thread.Start();
                return result;
            }
            catch (Exception e) when (e is SocketException || e is FormatException)
            {
                error = e;
                return null;
            }
        }

        void AcceptLoop(Action<LanLink> accepted)
        {
            while (!stopped)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                LanLink link;
                try
                {
                    link = new LanLink(tcp);
                }
                catch (Exception)
                {
                    tcp.Close();
                    continue;
                }
                LanLoop.Post(() =>
                {
                    if (stopped)
                        link.Close();
                    else
                        accepted(link);
                });
            }
        }

        public void Stop()
        {
            stopped = true;
            try { listener.Stop(); } catch (Exception) { }
        }
    }

    /// <summary>
    /// The tagged-value encoding of RPC arguments, so each keeps its type across the wire:
    /// {"i":1}, {"f":1.5}, {"s":"text"}, {"b":true}, {"p":{"id":1,"ip":"127.0.0.2"}}.
    /// </summary>
    internal static class LanWire
    {
        public static JArray Encode(object[] values)
        {
            var array = new JArray();
            foreach (object value in values ?? Array.Empty<object>())
                array.Add(Encode(value));
            return array;
        }

        static JObject Encode(object value)
        {
            switch (value)
            {
                case null: return new JObject { ["s"] = null };
                case int i: return new JObject { ["i"] = i };
                case float f: return new JObject { ["f"] = f };
                case string s: return new JObject { ["s"] = s };
                case bool b: return new JObject { ["b"] = b };
                case NetworkPlayer p: return new JObject { ["p"] = new JObject { ["id"] = p.id, ["ip"] = p.ipAddress } };
                default:
                    // Arguments of any type other than null, int, float, string, bool or
                    // NetworkPlayer throw here, while Unity's legacy RPC also carries Vector3,
                    // Quaternion and NetworkViewID arguments.
                    throw new ArgumentException("RPC argument of type " + value.GetType().Name + " cannot be sent over the network");
            }
        }

        public static object[] Decode(JArray array)
        {
            if (array == null)
                return Array.Empty<object>();
            var values = new List<object>();
            foreach (JToken token in array)
                values.Add(Decode((JObject)token));
            return values.ToArray();
        }

        static object Decode(JObject tagged)
        {
            foreach (KeyValuePair<string, JToken> pair in tagged)
            {
                switch (pair.Key)
                {
                    case "i": return pair.Value.Value<int>();
                    case "f": return pair.Value.Value<float>();
                    case "s": return pair.Value.Type == JTokenType.Null ? null : pair.Value.Value<string>();
                    case "b": return pair.Value.Value<bool>();
                    case "p": return new NetworkPlayer(pair.Value.Value<int>("id"), pair.Value.Value<string>("ip"));
                }
            }
            throw new FormatException("unknown RPC argument " + tagged.ToString(Formatting.None));
        }
    }
}
