// Stand-in for Unity's value types, assets and services: vectors, colours, textures, sprites, input state
// that the host sets, PlayerPrefs in memory, JsonUtility over System.Text.Json, OpenURL recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        /// <summary>
        /// This stub compares exactly, whereas Unity's Vector2 == treats vectors closer than a tiny
        /// tolerance as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
        public override bool Equals(object obj) => obj is Vector2 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new(1f, 1f, 1f, 1f);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { RGBA32 }
    public enum KeyCode { None, Minus, Equals, KeypadMinus, KeypadPlus, LeftShift, LeftControl }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public FilterMode filterMode { get; set; }

        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        internal void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        /// <summary>
        /// In this stub, out-of-range coordinates throw or land on another row. Unity clamps or
        /// repeats them by the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        /// <summary>
        /// This is empty in this stub; Unity uploads the pixels set since the last Apply to the
        /// GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// This stub keeps only the texture and ignores rect, pivot and pixelsPerUnit, which Unity
        /// stores on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new() { texture = texture };
    }

    public class Shader : Object
    {
        // No renderer: every shader the game ships is found.
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }

        /// <summary>
        /// This stub drops the shader, so the material has none, unlike Unity's.
        /// </summary>
        public Material(Shader shader) { }
    }

    public class Font : Object { }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class ImageConversion
    {
        // Takes the texture's size from the PNG header (IHDR width and height, big-endian).
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // This stub takes only the size, so the pixels stay default. It also rejects JPG data,
            // which Unity loads as well.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int Read(int at) => (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
            tex.Resize(Read(16), Read(20));
            return true;
        }
    }

    /// <summary>Input is state that the host sets: keys held, keys released this frame, axes, the mouse.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new();
        private static readonly HashSet<KeyCode> releasedThisFrame = new();
        private static readonly Dictionary<string, float> axes = new();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => releasedThisFrame.Contains(key);
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);

        public static void PressKey(KeyCode key) => held.Add(key);

        public static void ReleaseKey(KeyCode key)
        {
            if (held.Remove(key)) releasedThisFrame.Add(key);
        }

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame() => releasedThisFrame.Clear();

        public static void Reset()
        {
            held.Clear();
            releasedThisFrame.Clear();
            axes.Clear();
        }
    }

    /// <summary>PlayerPrefs in memory.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    /// <summary>JsonUtility over System.Text.Json: public fields, as Unity serialises them.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new() { IncludeFields = true };

        /// <summary>
        /// System.Text.Json also writes public properties, which Unity's JsonUtility skips. It
        /// ignores [SerializeField] on private fields, which Unity writes.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>Every address the game asked the system to open, in order.</summary>
        public static readonly List<string> OpenedURLs = new();

        public static void OpenURL(string url) => OpenedURLs.Add(url);
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new() { name = path };
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindAll<T>(true).ToArray();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
