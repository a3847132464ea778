// Plain stand-in for the Unity engine API: Resources (registered assets and text files), TextAsset, PlayerPrefs
// kept in a file, Application, Debug (to stderr) and WWW over HttpClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public static partial class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, TextAsset> files = new Dictionary<string, TextAsset>();

        /// Stand-in: the folder whose files load as TextAssets (default Assets/Resources under the current directory).
        public static string Root = Path.Combine("Assets", "Resources");

        static string Key(string path) => path.Replace('\\', '/').Trim('/');

        /// Stand-in: registers an asset (a prefab GameObject, taken out of the scene, or a ScriptableObject) under a path.
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject g) Scene.MakeAsset(g);
            registered[Key(path)] = asset;
        }

        internal static void Clear() { registered.Clear(); files.Clear(); }

        public static Object Load(string path)
        {
            string key = Key(path);
            if (registered.TryGetValue(key, out Object o)) return o;
            string dir = Path.Combine(Root, Path.GetDirectoryName(key) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(key) && !f.EndsWith(".meta"));
            // Any file found this way loads as a TextAsset whatever its extension, and when names
            // differ only by extension the first in ordinal order wins; Unity gives each asset its
            // own type, such as a texture for an image.
            return file == null ? null : FileAsset(file);
        }

        static TextAsset FileAsset(string file)
        {
            string full = Path.GetFullPath(file);
            if (!files.TryGetValue(full, out TextAsset t))
                files[full] = t = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            return t;
        }

        /// Everything registered or stored under the folder (and its subfolders), ordered by path.
        public static Object[] LoadAll(string path)
        {
            string key = Key(path);
            string prefix = key.Length == 0 ? "" : key + "/";
            var found = new SortedDictionary<string, Object>(StringComparer.Ordinal);
            string dir = Path.Combine(Root, key);
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")))
                {
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    found[rel.Substring(0, rel.Length - Path.GetExtension(rel).Length)] = FileAsset(f);
                }
            foreach (var pair in registered.Where(p => p.Key.StartsWith(prefix) || prefix.Length == 0)) found[pair.Key] = pair.Value;
            return found.Values.ToArray();
        }

        /// <summary>
        /// Unloads nothing here; Unity frees the assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static partial class PlayerPrefs
    {
        static Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        // Re-read when persistentDataPath changed since the last use. One line per key: type, key, value.
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (loadedFrom == FilePath) return prefs;
                loadedFrom = FilePath;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Unescape(p[1]);
                        if (p[0] == "i") prefs[key] = int.Parse(p[2], CultureInfo.InvariantCulture);
                        else prefs[key] = Unescape(p[2]);
                    }
                return prefs;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Prefs[key] = value; Save(); }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void DeleteAll() { Prefs.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Prefs.Select(p =>
                (p.Value is int ? "i" : "s") + "\t" + Escape(p.Key) + "\t" +
                (p.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : Escape((string)p.Value))));
        }
    }

    public static partial class Application
    {
        /// <summary>
        /// Always true here, while in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// Settable in the stand-in; the default is a folder under the user's local application data.
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ParkingGame");
    }

    public static partial class SystemInfo
    {
        /// The device's memory in megabytes: this machine's.
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
    }

    public static partial class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    /// Fetches the URL in the background with HttpClient (default handler, so the process's proxy settings apply).
    public partial class WWW : CustomYieldInstruction
    {
        internal static readonly List<Task> Pending = new List<Task>();
        readonly Task task;
        byte[] data;
        public string error { get; private set; }
        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public byte[] bytes => isDone ? data ?? new byte[0] : new byte[0];

        public WWW(string url)
        {
            task = Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient())
                    using (HttpResponseMessage r = await client.GetAsync(url))
                    {
                        data = await r.Content.ReadAsByteArrayAsync();
                        if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                catch (Exception e) { error = e.Message; }
            });
            lock (Pending) Pending.Add(task);
        }

        // A frame lasts up to its length in real time while a download is in flight.
        internal static void WaitForPending(float seconds)
        {
            Task[] tasks;
            lock (Pending) { Pending.RemoveAll(t => t.IsCompleted); tasks = Pending.ToArray(); }
            if (tasks.Length > 0) Task.WaitAny(tasks, TimeSpan.FromSeconds(seconds));
        }
    }

    /// Input with a settable stand-in state (the host or a test sets what the player does).
    public static partial class Input
    {
        static readonly bool[] buttons = new bool[3];
        public static Vector3 mousePosition;
        public static bool GetMouseButton(int button) => buttons[button];
        internal static void Reset() { Array.Clear(buttons, 0, buttons.Length); mousePosition = Vector3.zero; }
        /// Stand-in only: holds or releases a mouse button.
        public static void SetMouseButton(int button, bool held) => buttons[button] = held;
    }
}
