// Stand-in for the Unity engine (UnityEngine.dll): application, time, input, resources, player prefs and the
// engine parts the scripts touch. Rendering, physics, audio and animation are no-ops or give empty results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Debug.Log writes to standard output here; Unity writes to the Unity console and the player
    /// log instead.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English, Unknown }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "UnityPersistentData");

        /// <summary>The app's data folder; the setter is stand-in API, for the host or a test.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = Path.GetFullPath(value); }
        }

        /// <summary>The phone's language, read from the machine's culture; the setter is stand-in API.</summary>
        public static SystemLanguage systemLanguage { get; set; } = FromCulture(CultureInfo.CurrentUICulture);

        static SystemLanguage FromCulture(CultureInfo c)
        {
            // Any language besides Chinese or English gives Unknown here, whereas Unity reports
            // its own value, such as French or German.
            if (c.TwoLetterISOLanguageName != "zh") return c.TwoLetterISOLanguageName == "en" ? SystemLanguage.English : SystemLanguage.Unknown;
            if (c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO")) return SystemLanguage.ChineseTraditional;
            return SystemLanguage.ChineseSimplified;
        }

        /// <summary>
        /// Only logs the address here; Unity opens it in the browser or in the app that handles it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class Time
    {
        internal static float time;
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float timeScale { get; set; } = 1;
    }

    public enum ScreenOrientation { AutoRotation }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720 here, whatever the device; Unity reports the real screen size in
        /// pixels.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static ScreenOrientation orientation { get; set; }
    }

    public enum TouchPhase { Began }

    public enum TouchScreenKeyboardType { Default, NumberPad }

    public struct Touch
    {
        public TouchPhase phase { get; internal set; }
        public Vector2 position { get; internal set; }
    }

    // No screen and no fingers here: nothing is ever pressed.
    public static class Input
    {
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector3 acceleration { get { return Vector3.zero; } }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    // Text files under the Resources folder beside the program; there is no other asset (no art), so anything else is null.
    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".csv", ".xml", ".json", ".bytes" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = textExtensions.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);
            return file == null ? null : new TextAsset(File.ReadAllText(file));
        }
    }

    // Kept as "key<TAB>value" lines in a file under persistentDataPath.
    public static class PlayerPrefs
    {
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath)) return new Dictionary<string, string>();
            return File.ReadAllLines(FilePath).Select(l => l.Split('\t'))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1]));
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> all = Read();
            all[key] = value;
            // Each SetString rewrites the file at once here; Unity keeps preferences in memory and
            // writes them to disk on quit or on PlayerPrefs.Save.
            File.WriteAllLines(FilePath, all.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public struct Ray
    {
        public Vector3 origin { get; internal set; }
        public Vector3 direction { get; internal set; }
    }

    public struct RaycastHit
    {
        public Component collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Always empty here; Unity returns every collider the ray hits.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) { return new RaycastHit[0]; }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { GameObject g = GameObject.FindGameObjectWithTag("MainCamera"); return g == null ? null : g.GetComponent<Camera>(); }
        }

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }
        public void Render() { }

        // No projection: screen and world points are the same.
        public Ray ScreenPointToRay(Vector3 pos) { return new Ray { origin = pos, direction = transform.forward }; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        /// <summary>
        /// Always false here; Unity tests the point against the collider's shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; }
    }

    public class PolygonCollider2D : Collider2D { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public Material[] materials { get; set; } = { new Material() };
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        // Nothing is rendered: a blank (black) RGB PNG of the texture's size.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int row = 0; row < height; row++) z.Write(new byte[1 + width * 3], 0, 1 + width * 3);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            for (int i = 0; i < 4; i++) b[at + i] = (byte)(v >> (24 - 8 * i));
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            byte[] tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            s.Write(tail, 0, 4);
        }

        // The size of a PNG file; nothing else of the picture is kept.
        internal static Texture2D FromPngFile(string file)
        {
            byte[] b = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            if (b.Length < 24) return new Texture2D(0, 0, TextureFormat.RGB24, false);
            return new Texture2D((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23], TextureFormat.RGB24, false);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored here; Unity's sprite shows that part of the
        /// texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
    }

    public class Font : Object { }

    public class WWW
    {
        readonly string url;
        public WWW(string url) { this.url = url; }
        /// <summary>
        /// Always done here, and only local paths are read, so a web address gives a 0 by 0
        /// texture; Unity's WWW downloads asynchronously.
        /// </summary>
        public bool isDone { get { return true; } }
        public Texture2D texture { get { return Texture2D.FromPngFile(url.StartsWith("file://") ? url.Substring(7) : url); } }
    }

    public class AudioClip : Object
    {
        public float length { get { return 0; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        /// <summary>
        /// Play does nothing and isPlaying is always false here; Unity plays the clip and reports
        /// true while it sounds.
        /// </summary>
        public void Play() { }
        public bool isPlaying { get { return false; } }
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName, int layer, float normalizedTime) { }
    }

    // Stand-in for the Android BLE plug-in (and the robot behind it). It never answers: it records each call and
    // logs it. Its answers reach the app as SendMessage on the BLE object (BTState, scanBack, connectBack, ...).
    public class AndroidJavaObject
    {
        /// <summary>Stand-in API: every call made to the plug-in, in order, for the host and tests to read.</summary>
        public static readonly List<(string method, object[] args)> calls = new List<(string method, object[] args)>();

        internal AndroidJavaObject() { }

        public void Call(string methodName, params object[] args)
        {
            calls.Add((methodName, args));
            Debug.Log("[plug-in] " + methodName + " " + string.Join(" ", args));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            // Any type other than AndroidJavaObject gives its default value here; Unity reads the
            // named Java static field.
            return typeof(FieldType) == typeof(AndroidJavaObject) ? (FieldType)(object)new AndroidJavaObject() : default(FieldType);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// The class name is ignored here; Unity binds to that Java class.
        /// </summary>
        public AndroidJavaClass(string className) { }
    }
}
