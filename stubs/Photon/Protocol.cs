// Stand-in for Photon's wire protocol (PUN / Photon Chat <-> Photon's servers), not the real SDK or
// protocol: one JSON object per line over TCP between the game's PhotonNetwork / ChatClient
// stand-ins and PhotonServer. No UnityEngine dependency: PhotonServer compiles this file too.
//
// Line:   {"op":"<operation or event>", ...plain JSON fields (names, actor ids, flags)...}
// Values that the game hands over (properties, RPC arguments, chat messages) keep their type:
//   string and bool as JSON, null as null, anything else as a one-key object naming its type:
//   {"i":5} int, {"l":5} long, {"s":5} short, {"b":5} byte, {"f":1.5} float, {"d":1.5} double,
//   {"s[]":["a",null]} string[], {"i[]":[1,2]} int[], {"o[]":[tagged,...]} object[],
//   {"h":[[key,value],...]} Hashtable (key and value tagged).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExitGames.Client.Photon
{
    internal static class Wire
    {
        public static JObject Msg(string op)
        {
            return new JObject { ["op"] = op };
        }

        public static string Write(JObject msg)
        {
            return msg.ToString(Formatting.None);
        }

        public static JObject Read(string line)
        {
            using (var reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                return JObject.Load(reader);
        }

        /// <summary>Encodes a value with its type (see the file header).</summary>
        public static JToken Encode(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case string s: return new JValue(s);
                case bool b: return new JValue(b);
                case int i: return Tag("i", new JValue(i));
                case long l: return Tag("l", new JValue(l));
                case short sh: return Tag("s", new JValue(sh));
                case byte by: return Tag("b", new JValue(by));
                case float f: return Tag("f", new JValue((double)f));
                case double d: return Tag("d", new JValue(d));
                case string[] sa: return Tag("s[]", new JArray(sa.Select(x => x == null ? JValue.CreateNull() : new JValue(x))));
                case int[] ia: return Tag("i[]", new JArray(ia.Select(x => new JValue(x))));
                case object[] oa: return Tag("o[]", new JArray(oa.Select(Encode)));
                case Hashtable h: return Tag("h", new JArray(h.Select(kv => new JArray(Encode(kv.Key), Encode(kv.Value)))));
                default:
                    throw new ArgumentException("Photon stand-in cannot serialize a value of type " + value.GetType().FullName);
            }
        }

        static JObject Tag(string tag, JToken value)
        {
            return new JObject { [tag] = value };
        }

        /// <summary>Decodes what Encode wrote, with the same types.</summary>
        public static object Decode(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                case JTokenType.String: return (string)token;
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Object:
                    var prop = ((JObject)token).Properties().Single();
                    var v = prop.Value;
                    switch (prop.Name)
                    {
                        case "i": return (int)v;
                        case "l": return (long)v;
                        case "s": return (short)v;
                        case "b": return (byte)v;
                        case "f": return (float)(double)v;
                        case "d": return (double)v;
                        case "s[]": return v.Select(x => x.Type == JTokenType.Null ? null : (string)x).ToArray();
                        case "i[]": return v.Select(x => (int)x).ToArray();
                        case "o[]": return v.Select(Decode).ToArray();
                        case "h":
                            var h = new Hashtable();
                            foreach (var pair in v)
                                h[Decode(pair[0])] = Decode(pair[1]);
                            return h;
                    }
                    break;
            }
            throw new FormatException("Photon stand-in cannot read the value " + token.ToString(Formatting.None));
        }

        public static Hashtable DecodeTable(JToken token)
        {
            return Decode(token) as Hashtable ?? new Hashtable();
        }

        /// <summary>Custom properties: string keys are merged, a null value removes the key.</summary>
        public static void Merge(Hashtable into, Hashtable changes)
        {
            if (into == null || changes == null) return;
            foreach (var kv in changes.ToList())
            {
                if (!(kv.Key is string)) continue;
                if (kv.Value == null) into.Remove(kv.Key);
                else into[kv.Key] = kv.Value;
            }
        }

        /// <summary>The string-keyed part of a table (what Photon keeps as custom properties).</summary>
        public static Hashtable StringKeys(Hashtable table)
        {
            var result = new Hashtable();
            if (table != null)
                foreach (var kv in table.ToList())
                    if (kv.Key is string) result[kv.Key] = kv.Value;
            return result;
        }
    }

    /// <summary>One TCP connection carrying lines of JSON: a reader thread hands each message to a
    /// callback, a writer thread sends queued lines so Send never blocks the caller.</summary>
    internal sealed class WireChannel
    {
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly BlockingCollection<string> outgoing = new BlockingCollection<string>();
        readonly object gate = new object();
        bool readerDone, writerDone, closeReported;
        Action<string> onClosed;

        public WireChannel(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
        }

        public string RemoteEndPoint
        {
            get { try { return tcp.Client.RemoteEndPoint?.ToString(); } catch (Exception) { return "?"; } }
        }

        /// <summary>Starts both threads; onMessage runs on the reader thread, onClosed once when the line ends.</summary>
        public void Start(Action<JObject> onMessage, Action<string> onClosed)
        {
            this.onClosed = onClosed;
            new Thread(() => ReadLoop(onMessage)) { IsBackground = true, Name = "photon-read" }.Start();
            new Thread(WriteLoop) { IsBackground = true, Name = "photon-write" }.Start();
        }

        public void Send(JObject msg)
        {
            string line = Wire.Write(msg);
            try
            {
                if (!outgoing.IsAddingCompleted) outgoing.Add(line);
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>Ends a connection whose threads were never started.</summary>
        public void Abort()
        {
            Close();
            tcp.Close();
        }

        /// <summary>Sends what is queued, then ends the connection.</summary>
        public void Close()
        {
            try { outgoing.CompleteAdding(); } catch (ObjectDisposedException) { }
        }

        void ReadLoop(Action<JObject> onMessage)
        {
            string reason = "closed by the other side";
            try
            {
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0) continue;
                    JObject msg;
                    try { msg = Wire.Read(line); }
                    catch (JsonException e) { reason = "unreadable line: " + e.Message; break; }
                    onMessage(msg);
                }
            }
            catch (IOException e) { reason = e.Message; }
            catch (ObjectDisposedException) { reason = "closed"; }
            catch (SocketException e) { reason = e.Message; }
            Close();
            lock (gate)
            {
                readerDone = true;
                if (writerDone) tcp.Close();
            }
            ReportClosed(reason);
        }

        void WriteLoop()
        {
            try
            {
                foreach (var line in outgoing.GetConsumingEnumerable())
                {
                    var bytes = Encoding.UTF8.GetBytes(line + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
                stream.Flush();
                tcp.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception) { }
            lock (gate)
            {
                writerDone = true;
                if (readerDone) tcp.Close();
            }
        }

        void ReportClosed(string reason)
        {
            Action<string> report;
            lock (gate)
            {
                if (closeReported) return;
                closeReported = true;
                report = onClosed;
            }
            report?.Invoke(reason);
        }
    }
}
