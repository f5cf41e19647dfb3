// Stand-in for the engine's renderers, assets and effects: Renderer, SpriteRenderer, MeshRenderer, TrailRenderer,
// Material, Texture2D, Sprite, TextAsset, ParticleSystem, Animator, SortingLayer, Gizmos. Nothing is drawn; state is
// kept so the scripts read back what they set, particle systems and animators keep time, and Texture2D gives real PNGs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] int m_SortingLayerID;
        [SerializeField] int m_SortingOrder;
        Material ownMaterial;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public Material sharedMaterial
        {
            get => m_Material;
            set
            {
                m_Material = value;
                ownMaterial = null;
            }
        }

        // The renderer's own copy, made from the shared material on first access.
        public Material material
        {
            get
            {
                if (ownMaterial == null)
                {
                    ownMaterial = m_Material != null ? new Material(m_Material) : new Material();
                    m_Material = ownMaterial;
                }
                return ownMaterial;
            }
            set
            {
                m_Material = value;
                ownMaterial = value;
            }
        }

        public int sortingLayerID
        {
            get => m_SortingLayerID;
            set => m_SortingLayerID = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;
        [SerializeField] Gradient m_ColorGradient = new Gradient();

        public float time
        {
            get => m_Time;
            set => m_Time = value;
        }

        // Read and written as copies, as in the engine.
        public Gradient colorGradient
        {
            get => Copy(m_ColorGradient);
            set => m_ColorGradient = Copy(value);
        }

        static Gradient Copy(Gradient g)
        {
            var c = new Gradient();
            c.SetKeys(g.colorKeys, g.alphaKeys);
            return c;
        }

        /// <summary>
        /// Does nothing in this stub, since no trail points are kept; the engine removes the
        /// trail's points here.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var kv in source.colors)
            {
                colors[kv.Key] = kv.Value;
            }
            foreach (var kv in source.offsets)
            {
                offsets[kv.Key] = kv.Value;
            }
        }

        public Texture mainTexture { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        // A colour never set reads as white.
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var o) ? o : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        readonly Color32[] pixels;

        /// <summary>
        /// mipChain is ignored in this stub, so only one level of pixels is kept; the engine
        /// allocates mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color32[width * height];
        }

        readonly TextureFormat format;

        // Nothing is rendered, so the screen is the main camera's background colour everywhere.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // The engine copies this region from the active render target, so the pixels follow
            // what was drawn; here they never do.
            Camera cam = Camera.main;
            Color32 bg = cam != null ? (Color32)cam.backgroundColor : new Color32(0, 0, 0, 255);
            if (format == TextureFormat.RGB24)
            {
                bg.a = 255;
            }
            for (int y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, height); y++)
            {
                for (int x = Math.Max(destX, 0); x < Math.Min(destX + (int)source.width, width); x++)
                {
                    pixels[y * width + x] = bg;
                }
            }
        }

        /// <summary>
        /// Empty in this stub, because EncodeToPNG reads the pixel array directly; the engine
        /// uploads the changed pixels to the GPU here.
        /// </summary>
        public void Apply()
        {
        }

        // An 8-bit RGBA PNG, top row first (row 0 of the texture is its bottom).
        public byte[] EncodeToPNG()
        {
            var raw = new byte[height * (width * 4 + 1)];
            int i = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 p = pixels[y * width + x];
                    raw[i++] = p.r;
                    raw[i++] = p.g;
                    raw[i++] = p.b;
                    raw[i++] = p.a;
                }
            }
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
            {
                z.Write(raw, 0, raw.Length);
            }
            var header = new byte[13];
            WriteBE(header, 0, (uint)width);
            WriteBE(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", zipped.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (int k = 0; k < 4; k++)
            {
                body[k] = (byte)type[k];
            }
            Array.Copy(data, 0, body, 4, data.Length);
            var n = new byte[4];
            WriteBE(n, 0, (uint)data.Length);
            s.Write(n);
            s.Write(body);
            WriteBE(n, 0, Crc32(body));
            s.Write(n);
        }

        static uint[] crcTable;

        static uint Crc32(byte[] data)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    // No particles are simulated. The system keeps its play state and time, worked out from the clock when read:
    // a non-looping one stops once its duration has passed.
    public class ParticleSystem : Component
    {
        [SerializeField] bool m_Loop = true;
        [SerializeField] float m_Duration = 5f;

        enum State { Stopped, Playing, Paused }
        State state;
        float baseTime;
        float startClock;

        public struct MainModule
        {
            readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool loop
            {
                get => ps.m_Loop;
                set
                {
                    ps.Refresh();
                    ps.m_Loop = value;
                }
            }

            public float duration
            {
                get => ps.m_Duration;
                set => ps.m_Duration = value;
            }
        }

        public MainModule main => new MainModule(this);

        // Brings state and time up to the clock: a looping system wraps, a non-looping one ends at its duration.
        void Refresh()
        {
            if (state != State.Playing)
            {
                return;
            }
            if (Time.time > startClock)
            {
                baseTime += Time.time - startClock;
                startClock = Time.time;
                Settle();
            }
        }

        void Settle()
        {
            if (baseTime < m_Duration || m_Duration <= 0f)
            {
                return;
            }
            if (m_Loop)
            {
                baseTime %= m_Duration;
            }
            else
            {
                baseTime = m_Duration;
                state = State.Stopped;
            }
        }

        public float time
        {
            get
            {
                Refresh();
                return baseTime;
            }
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return state == State.Playing;
            }
        }

        public int particleCount
        {
            get
            {
                Refresh();
                // In this stub the count is fixed at 10 while playing or paused and 0 when
                // stopped; the engine counts the live particles.
                return state == State.Stopped ? 0 : 10;
            }
        }

        public void Play(bool withChildren = true)
        {
            Refresh();
            if (state == State.Stopped)
            {
                baseTime = 0f;
            }
            if (state != State.Playing)
            {
                state = State.Playing;
                startClock = Time.time;
            }
            ForChildren(withChildren, p => p.Play(false));
        }

        public void Stop(bool withChildren = true)
        {
            state = State.Stopped;
            baseTime = 0f;
            ForChildren(withChildren, p => p.Stop(false));
        }

        // Advances a playing or paused system by t seconds and leaves it paused; a stopped one moves only on restart.
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            // fixedTimeStep is ignored in this stub and t is added in one step; the engine can
            // advance the system in fixed intervals instead.
            Refresh();
            if (restart)
            {
                baseTime = 0f;
                state = State.Paused;
            }
            if (state != State.Stopped)
            {
                state = State.Paused;
                baseTime += t;
                Settle();
            }
            ForChildren(withChildren, p => p.Simulate(t, false, restart, fixedTimeStep));
        }

        void ForChildren(bool withChildren, Action<ParticleSystem> act)
        {
            if (!withChildren)
            {
                return;
            }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this)
                {
                    act(p);
                }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }

        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
    }

    // Plays named states with no controller: every state's clip is taken as one second long.
    public class Animator : Behaviour
    {
        // What a state's clip does here: the particle systems it starts.
        [Serializable]
        public class Clip
        {
            public string state;
            public ParticleSystem[] particles;
        }

        public List<Clip> clips = new List<Clip>();
        string stateName;
        float stateTime;
        float startClock;

        // As in the engine, a deactivated animator starts again from no state.
        void OnDisable()
        {
            stateName = null;
        }

        float CurrentTime() => stateName == null ? 0f : stateTime + Time.time - startClock;

        /// <summary>
        /// layer is ignored in this stub, so the animator holds a single current state; the engine
        /// plays states on each layer separately.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateName == this.stateName)
                {
                    return;
                }
                normalizedTime = 0f;
            }
            this.stateName = stateName;
            stateTime = normalizedTime;
            startClock = Time.time;
            foreach (Clip clip in clips)
            {
                if (clip.state == stateName)
                {
                    foreach (ParticleSystem ps in clip.particles)
                    {
                        ps.Play();
                    }
                }
            }
        }

        /// <summary>
        /// layerIndex is ignored in this stub, so every layer reports the one current state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            shortNameHash = stateName == null ? 0 : StringToHash(stateName),
            normalizedTime = CurrentTime()
        };

        // FNV-1a of the name.
        public static int StringToHash(string name)
        {
            uint h = 2166136261u;
            foreach (char c in name)
            {
                h = (h ^ c) * 16777619u;
            }
            return (int)h;
        }
    }

    public static class SortingLayer
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int> { { "Default", 0 } };

        public static int NameToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count;
                ids[name] = id;
            }
            return id;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// DrawLine and DrawIcon draw nothing in this stub; the engine draws them in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true)
        {
        }
    }
}
