// Stand-in for Unity's legacy web and ping classes (UnityEngine.WWW, UnityEngine.Ping), not the
// real engine. WWW fetches for real: http(s) URLs with System.Net.Http.HttpClient and file: URLs
// from disk, on a background task started by the constructor; the game polls isDone or yields the
// WWW in a coroutine. The setting UNITY_WWW_BASE (e.g. http://127.0.0.1:8000) replaces the scheme,
// host and port of every http(s) URL, so a fetch of an outside site reaches a server on this
// machine instead. Ping sends a real ICMP echo with System.Net.NetworkInformation.Ping.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly string m_Url;
        private volatile bool m_Done;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;
        private Texture2D m_Texture;

        /// <summary>Starts fetching url at once.</summary>
        public WWW(string url)
        {
            m_Url = url;
            Task.Run(Fetch);
        }

        /// <summary>Keeps a coroutine waiting until the fetch is done.</summary>
        public override bool keepWaiting
        {
            get { return !m_Done; }
        }

        public bool isDone
        {
            get { return m_Done; }
        }

        /// <summary>Null when the fetch worked; else what went wrong (for HTTP, e.g. "404 Not Found").</summary>
        public string error
        {
            get { return m_Done ? m_Error : null; }
        }

        /// <summary>The body fetched (empty until done or when nothing came).</summary>
        public byte[] bytes
        {
            get { return m_Done ? m_Bytes : new byte[0]; }
        }

        /// <summary>The body as UTF-8 text.</summary>
        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        /// <summary>The body as a (blank) image, sized from its PNG or JPEG header.</summary>
        public Texture2D texture
        {
            get
            {
                if (!m_Done) return null;
                if (m_Texture == null) m_Texture = Texture2D.FromImageBytes(m_Bytes);
                return m_Texture;
            }
        }

        /// <summary>Lets go of what was fetched: the body and its image.</summary>
        public void Dispose()
        {
            m_Bytes = new byte[0];
            m_Texture = null;
        }

        /// <summary>Escapes text for a URL: UTF-8 percent-escapes, spaces as '+'.</summary>
        public static string EscapeURL(string s)
        {
            if (s == null) return null;
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        private async Task Fetch()
        {
            try
            {
                string url = m_Url ?? "";
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    string path = FilePath(url);
                    if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
                    else m_Error = "Couldn't open file " + path;
                }
                else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    using (HttpResponseMessage response = await client.GetAsync(Rebase(url)).ConfigureAwait(false))
                    {
                        m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) ?? new byte[0];
                        if (!response.IsSuccessStatusCode)
                            m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                else
                {
                    m_Error = "Unsupported URL: " + url;
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                m_Error = inner.Message;
                if (m_Bytes == null) m_Bytes = new byte[0];
            }
            m_Done = true;
        }

        /// <summary>Applies UNITY_WWW_BASE: same path and query, the setting's scheme, host and port.</summary>
        private static string Rebase(string url)
        {
            string setting = Environment.GetEnvironmentVariable("UNITY_WWW_BASE");
            if (string.IsNullOrEmpty(setting)) return url;
            Uri target = new Uri(setting);
            UriBuilder b = new UriBuilder(new Uri(url));
            b.Scheme = target.Scheme;
            b.Host = target.Host;
            b.Port = target.Port;
            return b.Uri.AbsoluteUri;
        }

        /// <summary>"file:/a/b", "file:///a/b" and "file://localhost/a/b" all name /a/b.</summary>
        private static string FilePath(string url)
        {
            string rest = url.Substring("file:".Length);
            if (rest.StartsWith("//"))
            {
                rest = rest.Substring(2);
                if (rest.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) rest = rest.Substring("localhost".Length);
                else if (!rest.StartsWith("/") && !(rest.Length > 1 && rest[1] == ':')) rest = "/" + rest;
            }
            if (!File.Exists(rest) && rest.Contains("%")) rest = Uri.UnescapeDataString(rest);
            return rest;
        }
    }

    public class Ping
    {
        private volatile bool m_Done;
        private int m_Time = -1;

        /// <summary>Sends one ICMP echo to address at once.</summary>
        public Ping(string address)
        {
            Task.Run(() => Send(address));
        }

        public bool isDone
        {
            get { return m_Done; }
        }

        /// <summary>Round trip in milliseconds; -1 until done and when no reply came.</summary>
        public int time
        {
            get { return m_Done ? m_Time : -1; }
        }

        private async Task Send(string address)
        {
            try
            {
                using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                {
                    System.Net.NetworkInformation.PingReply reply = await ping.SendPingAsync(address, 4000).ConfigureAwait(false);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        m_Time = (int)reply.RoundtripTime;
                }
            }
            catch (Exception)
            {
                m_Time = -1;
            }
            m_Done = true;
        }
    }
}
