// Stand-in for Unity's asset, audio, rendering and device types (namespace UnityEngine), not the
// real engine. Art and sound are blank placeholders: a Sprite or AudioClip carries no data, a
// Texture2D only a size (and the bytes it was made from), Resources.Load hands back a new blank
// asset of the asked type, and AudioSource records play state without making sound. Camera,
// Canvas, CanvasGroup and SpriteRenderer hold their settings; nothing is drawn. Handheld and the
// Android Java bridge (there is no device or Android OS here) only log what they were asked to do.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>A rectangle in pixels (x, y, width, height).</summary>
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>A blank picture, named after the texture it was cut from.</summary>
    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            if (texture != null) s.name = texture.name;
            return s;
        }
    }

    /// <summary>
    /// A blank image of a given size. Made from downloaded bytes (WWW.texture) it takes its size
    /// from the PNG or JPEG header and keeps the bytes.
    /// </summary>
    public class Texture2D : Object
    {
        private int m_Width;
        private int m_Height;
        private byte[] m_Png; // set when made from PNG bytes

        /// <summary>An 8x8 blank texture (the size Resources.Load gives).</summary>
        public Texture2D() : this(8, 8) { }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }

        /// <summary>The PNG bytes the texture came from, else a blank (transparent) PNG of its size.</summary>
        public byte[] EncodeToPNG()
        {
            return m_Png != null ? (byte[])m_Png.Clone() : Png.Blank(Math.Max(1, m_Width), Math.Max(1, m_Height));
        }

        /// <summary>Used by WWW.texture: size from the header; 8x8 when the bytes are no PNG or JPEG.</summary>
        internal static Texture2D FromImageBytes(byte[] data)
        {
            int w, h;
            if (Png.TryReadSize(data, out w, out h))
            {
                Texture2D png = new Texture2D(w, h);
                png.m_Png = (byte[])data.Clone();
                return png;
            }
            if (Jpeg.TryReadSize(data, out w, out h)) return new Texture2D(w, h);
            return new Texture2D(8, 8);
        }

        private static class Png
        {
            private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            private static uint[] crcTable;

            public static bool TryReadSize(byte[] d, out int w, out int h)
            {
                w = h = 0;
                if (d == null || d.Length < 24) return false;
                for (int i = 0; i < 8; i++) if (d[i] != Signature[i]) return false;
                w = (int)ReadBE(d, 16);
                h = (int)ReadBE(d, 20);
                return w > 0 && h > 0;
            }

            public static byte[] Blank(int w, int h)
            {
                MemoryStream png = new MemoryStream();
                png.Write(Signature, 0, 8);
                byte[] ihdr = new byte[13];
                WriteBE(ihdr, 0, (uint)w);
                WriteBE(ihdr, 4, (uint)h);
                ihdr[8] = 8;  // bit depth
                ihdr[9] = 6;  // RGBA
                Chunk(png, "IHDR", ihdr);
                MemoryStream packed = new MemoryStream();
                using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                {
                    byte[] row = new byte[1 + w * 4]; // filter byte 0, then transparent pixels
                    for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
                }
                Chunk(png, "IDAT", packed.ToArray());
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }

            private static void Chunk(Stream s, string type, byte[] data)
            {
                byte[] head = new byte[8];
                WriteBE(head, 0, (uint)data.Length);
                Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
                s.Write(head, 0, 8);
                s.Write(data, 0, data.Length);
                uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
                byte[] tail = new byte[4];
                WriteBE(tail, 0, crc);
                s.Write(tail, 0, 4);
            }

            private static uint Crc(uint c, byte[] b, int off, int len)
            {
                if (crcTable == null)
                {
                    uint[] t = new uint[256];
                    for (uint n = 0; n < 256; n++)
                    {
                        uint v = n;
                        for (int k = 0; k < 8; k++) v = (v & 1) != 0 ? 0xEDB88320u ^ (v >> 1) : v >> 1;
                        t[n] = v;
                    }
                    crcTable = t;
                }
                for (int i = off; i < off + len; i++) c = crcTable[(c ^ b[i]) & 0xFF] ^ (c >> 8);
                return c;
            }

            private static uint ReadBE(byte[] d, int o)
            {
                return (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);
            }

            private static void WriteBE(byte[] d, int o, uint v)
            {
                d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v;
            }
        }

        private static class Jpeg
        {
            public static bool TryReadSize(byte[] d, out int w, out int h)
            {
                w = h = 0;
                if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) return false;
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0x01) { i += 2; continue; }
                    int len = d[i + 2] << 8 | d[i + 3];
                    bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (startOfFrame)
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    if (marker == 0xD9 || marker == 0xDA || len < 2) return false;
                    i += 2 + len;
                }
                return false;
            }
        }
    }

    /// <summary>A silent sound.</summary>
    public class AudioClip : Object
    {
    }

    public static class Resources
    {
        /// <summary>A new blank asset of type T named after the path's last part.</summary>
        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>
        /// A new blank asset of the asked type named after the path's last part. There are no
        /// prefabs here, so GameObject and component types give null, as a missing asset does.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == null || !typeof(Object).IsAssignableFrom(systemTypeInstance)
                || systemTypeInstance.IsAbstract
                || typeof(GameObject).IsAssignableFrom(systemTypeInstance)
                || typeof(Component).IsAssignableFrom(systemTypeInstance))
                return null;
            Object asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
            string p = path ?? "";
            int slash = p.LastIndexOf('/');
            asset.name = slash >= 0 ? p.Substring(slash + 1) : p;
            return asset;
        }

        /// <summary>Nothing is held in memory here, so there is nothing to free.</summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    /// <summary>Plays nothing; records the clip, volume and whether it is playing.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        private bool m_Playing;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        /// <summary>0..1, clamped.</summary>
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        /// <summary>True from Play (with a clip) until Pause or Stop; a silent clip never ends.</summary>
        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            m_Playing = m_Clip != null;
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        /// <summary>A silent one-shot ends at once, so it does not change isPlaying.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
        }
    }

    public class SpriteRenderer : Behaviour
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    /// <summary>An orthographic camera; Camera.main is the active one, made on first use if the scene has none.</summary>
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Aspect = 16f / 9f;

        public static Camera main
        {
            get
            {
                Camera cam = Object.FindObjectOfType<Camera>();
                if (cam == null)
                {
                    GameObject go = new GameObject("Main Camera");
                    go.tag = "MainCamera";
                    cam = go.AddComponent<Camera>();
                }
                return cam;
            }
        }

        /// <summary>Half the visible height in world units.</summary>
        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        /// <summary>Width divided by height of the view.</summary>
        public float aspect
        {
            get { return m_Aspect; }
            set { m_Aspect = value; }
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;

        /// <summary>0..1, clamped.</summary>
        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// A curve through keys, straight between them (no tangents) and flat beyond the ends; with no
    /// keys it is 0.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k == null || k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            for (int i = 1; i < k.Length; i++)
            {
                if (time <= k[i].time)
                {
                    float span = k[i].time - k[i - 1].time;
                    if (span <= 0f) return k[i].value;
                    float t = (time - k[i - 1].time) / span;
                    return k[i - 1].value + (k[i].value - k[i - 1].value) * t;
                }
            }
            return k[k.Length - 1].value;
        }
    }

    /// <summary>The phone: there is none, so vibrating logs.</summary>
    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }

    /// <summary>A Java object on Android. There is no Android here: calls are logged and give default values.</summary>
    public class AndroidJavaObject
    {
        protected readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Debug.Log("AndroidJavaObject: new " + className + Args(args));
        }

        protected AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaObject: " + className + "." + methodName + Args(args));
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaObject: " + className + "." + methodName + Args(args));
            return Result<ReturnType>(methodName);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaObject: static " + className + "." + methodName + Args(args));
            return Result<ReturnType>(methodName);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Debug.Log("AndroidJavaObject: static " + className + "." + fieldName);
            return Result<FieldType>(fieldName);
        }

        /// <summary>A Java object asked for is a new stand-in named after the member, so calls on it are logged too.</summary>
        static T Result<T>(string member)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default(T);
        }

        protected static string Args(object[] args)
        {
            if (args == null || args.Length == 0) return "()";
            string[] parts = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                object a = args[i];
                parts[i] = a == null ? "null" : a is string ? "\"" + a + "\"" : a is AndroidJavaObject j ? j.className : a.ToString();
            }
            return "(" + string.Join(", ", parts) + ")";
        }
    }

    /// <summary>A Java class on Android (for its static members). Logged, nothing more.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
            Debug.Log("AndroidJavaClass: " + className);
        }
    }
}
