// Stand-in for Unity's cameras, renderers, textures, camera device, audio, particles and animation
// (UnityEngine). Nothing is drawn: a rendered image is blank, a texture is an array of pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>A perspective camera at its transform's position looking along +z.</summary>
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> s_Cameras = new List<Camera>();
        public float fieldOfView = 60;
        public RenderTexture targetTexture;

        public Camera() { s_Cameras.Add(this); }

        /// <summary>
        /// Returns the first active and enabled camera in creation order, where Unity returns the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in s_Cameras)
                    if (!c.m_Destroyed && c.isActiveAndEnabled) return c;
                return null;
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        private Vector2 _ViewSize(float z)
        {
            float height = 2 * z * (float)Math.Tan(fieldOfView * Math.PI / 360);
            return new Vector2(height * aspect, height);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 rel = position - transform.position;
            Vector2 view = _ViewSize(rel.z);
            return new Vector3((rel.x / view.x + 0.5f) * Screen.width, (rel.y / view.y + 0.5f) * Screen.height, rel.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 view = _ViewSize(position.z);
            return transform.position + new Vector3((position.x / Screen.width - 0.5f) * view.x, (position.y / Screen.height - 0.5f) * view.y, position.z);
        }

        public void Render()
        {
            if (targetTexture != null) targetTexture.m_Pixels = new Color32[targetTexture.width * targetTexture.height];
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min { get { return center - size / 2; } }
        public Vector3 max { get { return center + size / 2; } }
    }

    public class Renderer : Component
    {
        private Material m_Material;
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
        /// <summary>A flat box around the object's position, sized from its local scale.</summary>
        public Bounds bounds { get { return new Bounds(transform.position, new Vector3(transform.localScale.x, transform.localScale.y, 0)); } }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public enum TextureFormat { ARGB32, RGB24, RGBA32 }

    public class Texture : Object
    {
        private static readonly Dictionary<int, Texture> s_Handles = new Dictionary<int, Texture>();
        private int m_Handle;
        internal Color32[] m_Pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        /// <summary>A small handle number standing for the texture's native pointer.</summary>
        public IntPtr GetNativeTexturePtr()
        {
            if (m_Handle == 0)
            {
                m_Handle = s_Handles.Count + 1;
                s_Handles[m_Handle] = this;
            }
            return (IntPtr)m_Handle;
        }

        internal static Texture FromHandle(IntPtr handle)
        {
            Texture texture;
            return s_Handles.TryGetValue(handle.ToInt32(), out texture) ? texture : null;
        }

        internal virtual Color32[] Pixels { get { return m_Pixels; } }
    }

    public class Texture2D : Texture
    {
        private IntPtr m_External;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            Texture2D texture = new Texture2D(width, height, format, mipChain);
            texture.m_External = nativeTex;
            return texture;
        }

        /// <summary>From now on the texture shows the native texture behind the handle.</summary>
        public void UpdateExternalTexture(IntPtr nativeTex) { m_External = nativeTex; }

        internal override Color32[] Pixels
        {
            get
            {
                Texture external = FromHandle(m_External);
                return external != null && external != this ? external.Pixels : m_Pixels;
            }
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // If no render texture is active this throws, where Unity reads from the screen
            // instead.
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height && y + destY < height; y++)
                for (int x = 0; x < (int)source.width && x + destX < width; x++)
                    m_Pixels[(y + destY) * width + x + destX] = from.m_Pixels[(y + (int)source.y) * from.width + x + (int)source.x];
        }

        /// <summary>
        /// Empty because the pixels already live in the array, whereas Unity uploads the changes to
        /// the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>An 8-bit RGBA PNG of the pixels, rows from the top.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = Pixels[y * width + x];
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            _PutInt(header, 0, width);
            _PutInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            _Chunk(png, "IHDR", header);
            _Chunk(png, "IDAT", raw.ToArray());
            _Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void _PutInt(byte[] buffer, int at, int value)
        {
            buffer[at] = (byte)(value >> 24); buffer[at + 1] = (byte)(value >> 16);
            buffer[at + 2] = (byte)(value >> 8); buffer[at + 3] = (byte)value;
        }

        private static void _Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            byte[] number = new byte[4];
            _PutInt(number, 0, data.Length);
            png.Write(number, 0, 4);
            png.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            _PutInt(number, 0, (int)~crc);
            png.Write(number, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) : base(width, height) { }
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, Texture dst)
        {
            // Copies as many pixels as both textures hold even when their sizes differ, where
            // Unity reports an error for textures of different size.
            Array.Copy(src.Pixels, dst.m_Pixels, Math.Min(src.Pixels.Length, dst.m_Pixels.Length));
        }
    }

    public struct WebCamDevice
    {
        public string name;
        public bool isFrontFacing;
        public WebCamDevice(string name, bool isFrontFacing) { this.name = name; this.isFrontFacing = isFrontFacing; }
    }

    /// <summary>The camera device: frames of the requested size (or the host's width) while playing.</summary>
    public class WebCamTexture : Texture
    {
        public string deviceName;
        public bool isPlaying { get; private set; }

        public WebCamTexture(int requestedWidth, int requestedHeight)
            : base(Player.CameraFrameWidth > 0 ? Player.CameraFrameWidth : requestedWidth, requestedHeight) { }

        public static WebCamDevice[] devices { get { return Player.CameraDevices; } }
        /// <summary>
        /// True on every frame while playing, where Unity reports true only on frames when a new
        /// camera image has arrived.
        /// </summary>
        public bool didUpdateThisFrame { get { return isPlaying; } }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        /// <summary>
        /// A fixed one second unless set, where Unity's clip length is the audio's real duration.
        /// </summary>
        public float length = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        private double m_EndsAt = -1;
        public bool isPlaying { get { return Player.s_Time < m_EndsAt; } }
        public void Play() { m_EndsAt = Player.s_Time + (clip != null ? clip.length : 0); }
        /// <summary>
        /// Plays nothing here, whereas Unity creates a temporary audio source at the position to
        /// play the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    /// <summary>Counts what it emitted and keeps its play state, rate and speed.</summary>
    public class ParticleSystem : Component
    {
        public int EmittedCount;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        internal float m_Rate = 10, m_Speed = 5;

        public struct EmissionModule
        {
            internal ParticleSystem m_System;
            public float rateOverTime { get { return m_System.m_Rate; } set { m_System.m_Rate = value; } }
        }

        public struct MainModule
        {
            internal ParticleSystem m_System;
            public float startSpeed { get { return m_System.m_Speed; } set { m_System.m_Speed = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule { m_System = this }; } }
        public MainModule main { get { return new MainModule { m_System = this }; } }
        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { isPlaying = false; isPaused = true; }
        public void Emit(int count) { EmittedCount += count; }
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Both do nothing here, whereas in Unity they rewind and apply the animation state.
        /// </summary>
        public void Rewind() { }
        public void Sample() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }
}
