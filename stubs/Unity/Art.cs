// Stand-in for the Unity engine: art and scene components as blank placeholders holding values; textures keep
// real pixels and write and read real PNG files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode;
        public int anisoLevel;
        public float mipMapBias;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// format and mipmap are ignored: every texture keeps one Color per pixel and no mip
        /// levels, unlike Unity, which allocates the given format and mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        int index(int x, int y)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return y * width + x;
        }
        public Color GetPixel(int x, int y) => pixels[index(x, y)];
        public void SetPixel(int x, int y, Color c) => pixels[index(x, y)] = c;
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] c) => pixels = (Color[])c.Clone();
        /// <summary>
        /// Apply does nothing here, since the pixels only ever live in memory; Unity's Apply
        /// uploads the changes to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>Reads a blank (black) screen.</summary>
        public void ReadPixels(Rect r, int dx, int dy)
        {
            for (int y = 0; y < (int)r.height; y++) for (int x = 0; x < (int)r.width; x++)
                    if (x + dx < width && y + dy < height) SetPixel(x + dx, y + dy, Color.black);
        }

        /// <summary>A PNG of the pixels, RGBA 8 bits, rows top first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            be(ihdr, 0, width); be(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            chunk(png, "IHDR", ihdr);
            chunk(png, "IDAT", z.ToArray());
            chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void be(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; be(len, 0, data.Length);
            s.Write(len);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            var crc = new byte[4]; be(crc, 0, (int)crc32(body));
            s.Write(crc);
        }

        static uint crc32(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }

        /// <summary>The texture for bytes as the engine reads them: a PNG keeps its size, anything else gives 8 x 8.</summary>
        public static Texture2D FromBytes(byte[] bytes)
        {
            if (bytes != null && bytes.Length >= 24 && bytes[0] == 137 && bytes[1] == 80 && bytes[2] == 78 && bytes[3] == 71)
            {
                int w = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
                int h = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
                if (w > 0 && h > 0 && (long)w * h < 1 << 24) return new Texture2D(w, h);
            }
            return new Texture2D(8, 8);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored and the sprite wraps the whole texture; Unity's sprite
        /// uses that region and pivot.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => new Sprite { texture = t, name = t?.name ?? "" };
    }

    public class Shader : Object
    {
        static Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }
    }

    public class Material : Object
    {
        public Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Dictionary<string, float> floats = new Dictionary<string, float>();
        public Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public void SetTexture(string n, Texture t) => textures[n] = t;
        public void SetFloat(int id, float f) => floats["#" + id] = f;
        public float GetFloat(int id) => floats.TryGetValue("#" + id, out var f) ? f : 0;
        public void SetTextureOffset(string n, Vector2 o) => offsets[n] = o;
        public Vector2 GetTextureOffset(string n) => offsets.TryGetValue(n, out var o) ? o : Vector2.zero;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[] { new Material() };
        /// <summary>
        /// material returns the shared first material itself, and materials copies only the array;
        /// Unity's getters instantiate copies of the materials for this renderer.
        /// </summary>
        public Material material { get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null; set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; } }
        public Material[] materials { get => (Material[])sharedMaterials.Clone(); set => sharedMaterials = (Material[])value.Clone(); }
    }
    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled = true;
    }
    public class BoxCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7;
        /// <summary>ForceMode.Acceleration: the torque, in the body's frame, changes the angular velocity by itself times the frame's time.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // Force is treated like Acceleration and Impulse like VelocityChange, with no mass or
            // inertia tensor, and the change takes effect at once; Unity scales Force and Impulse
            // by inertia and applies torque in its physics step.
            Vector3 w = angularVelocity + transform.rotation * torque * (mode == ForceMode.Acceleration || mode == ForceMode.Force ? Time.deltaTime : 1);
            angularVelocity = w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>How many particles are alive: set by the host.</summary>
        public int particleCount;
        public struct Particle { }
        /// <summary>
        /// No particles are written into the buffer and only the count comes back, unlike Unity,
        /// which fills the buffer.
        /// </summary>
        public int GetParticles(Particle[] buffer) => Math.Min(particleCount, buffer.Length);
    }

    public class AudioClip : Object
    {
        public float length;
    }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No sound plays, and isPlaying stays true once set; Unity's turns false when the clip
        /// finishes.
        /// </summary>
        public void Play() { isPlaying = true; Console.WriteLine("[AudioSource] play " + (clip == null ? "nothing" : clip.name)); }
    }

    public class AnimationClip : Object
    {
        public float length;
    }
    public class AnimationState
    {
        public string name;
        public float length;
        public float time;
        public float speed = 1;
        public bool enabled;
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
    }
    public class Animation : Behaviour
    {
        internal List<AnimationState> states = new List<AnimationState>();
        public AnimationState this[string n] => states.FirstOrDefault(s => s.name == n);
        /// <summary>Host side: a named state of that clip's length.</summary>
        public void AddClip(AnimationClip c, string n) => states.Add(new AnimationState { name = n, length = c.length });
        public int GetClipCount() => states.Count;
        public bool isPlaying => states.Any(s => s.enabled);
        public bool Play(string n)
        {
            var s = this[n];
            if (s == null) return false;
            foreach (var o in states) o.enabled = false;
            s.enabled = true;
            Engine.animate(this);
            return true;
        }
        public void Stop() { foreach (var s in states) s.enabled = false; }
        public void Sample() { }
        /// <summary>Moves every playing state by speed x deltaTime; a state past its length stops.</summary>
        internal void tick()
        {
            foreach (var s in states.Where(s => s.enabled))
            {
                s.time += s.speed * Time.deltaTime;
                if (s.time > s.length || s.time < 0) { s.time = Mathf.Clamp(s.time, 0, s.length); s.enabled = false; }
            }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault()?.GetComponent<Camera>();
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1;
    }
    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public static class StaticBatchingUtility { public static void Combine(GameObject go) { } }
    public static class Caching { public static bool ClearCache() => true; }

    /// <summary>The device's full-screen movie player: prints what it was asked to play.</summary>
    public static class Handheld
    {
        public static List<string> played = new List<string>();
        public static void PlayFullScreenMovie(string path, Color bg, FullScreenMovieControlMode mode)
        {
            Console.WriteLine("[Handheld] play full screen " + path);
            played.Add(path);
        }
    }
}
