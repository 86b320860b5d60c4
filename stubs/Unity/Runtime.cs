// Stand-in for the Unity engine: time, screen, input, application, saved settings, log and resources,
// all set by the host (the example or a test) rather than by a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        /// <summary>
        /// Equals time here, which moves only when the host advances it; in Unity it is real time
        /// since startup and is independent of the game clock.
        /// </summary>
        public static float realtimeSinceStartup => time;
        internal static void reset() { deltaTime = 0; time = 0; }
        internal static void advance(float dt) { deltaTime = dt; time += dt; }
    }

    public enum SleepTimeout { NeverSleep = -1, SystemSetting = -2 }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
        public static float dpi = 96;
        public static int sleepTimeout;
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

    public static class Application
    {
        public static string persistentDataPath = Path.GetTempPath();
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Always false in this stub; in Unity it is true while running inside the Editor.
        /// </summary>
        public static bool isEditor => false;
        public static List<string> openedUrls = new List<string>();
        public static void Quit()
        {
            Console.WriteLine("[Application] Quit");
            Engine.quitRequested = true;
        }
        public static void OpenURL(string url)
        {
            Console.WriteLine("[Application] OpenURL " + url);
            openedUrls.Add(url);
        }
    }

    /// <summary>Saved settings, kept as lines in a file under persistentDataPath so that a second start sees them.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        static string file => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        /// <summary>Reads the settings file of the current persistentDataPath.</summary>
        public static void reload()
        {
            values.Clear();
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                int i = line.IndexOf('\t');
                if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
            }
        }
        /// <summary>
        /// Rewrites the whole text file on every set or delete. Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit, and stores them in the platform's own settings store rather
        /// than in a file like this.
        /// </summary>
        static void save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(file, values.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
        }
        public static bool HasKey(string k) => values.ContainsKey(k);
        public static string GetString(string k) => GetString(k, "");
        public static string GetString(string k, string def) => values.TryGetValue(k, out var v) ? v : def;
        public static void SetString(string k, string v) { values[k] = v; save(); }
        public static void SetInt(string k, int v) { values[k] = v.ToString(); save(); }
        public static void DeleteKey(string k) { values.Remove(k); save(); }
    }

    public static class Debug
    {
        public static List<string> errors = new List<string>();
        /// <summary>Host side: Log prints nothing while quiet.</summary>
        public static bool quiet;
        static string line(object o) => (o + "").Replace("\r", "").Replace("\n", " ");
        public static void Log(object o) { if (!quiet) Console.WriteLine(line(o)); }
        public static void LogError(object o) { errors.Add(o + ""); Console.WriteLine("Error: " + line(o)); }
        public static void LogException(Exception e) { errors.Add(e.ToString()); Console.WriteLine("Exception: " + line(e.GetType().Name + ": " + e.Message)); }
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.resources.TryGetValue(path, out var o) ? o : null;
        public static Object Load(string path, Type t) { var o = Load(path); return o != null && t.IsInstanceOfType(o) ? o : null; }
        /// <summary>
        /// Does nothing in this stub; in Unity it unloads assets that are no longer referenced and
        /// returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>
    /// The numeric values here are just the positions 0 to 15, unlike Unity's, where for example
    /// Backspace is 8, Tab is 9 and A is 97.
    /// </summary>
    public enum KeyCode { None, Backspace, Tab, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, A, D, S, W }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    /// <summary>Input fed by the host for the next frame; Down and Up last one frame.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static bool[] mouse = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        static List<Touch> _touches = new List<Touch>();
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;

        internal static void reset()
        {
            held.Clear(); down.Clear(); up.Clear(); _touches.Clear();
            mouse = new bool[3]; mouseDown = new bool[3]; mouseUp = new bool[3];
            mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero;
        }
        internal static void endFrame()
        {
            down.Clear(); up.Clear(); mouseDown = new bool[3]; mouseUp = new bool[3];
            mouseScrollDelta = Vector2.zero;
            _touches = _touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToList();
        }

        // host side
        public static void PressKey(KeyCode k) { held.Add(k); down.Add(k); }
        public static void ReleaseKey(KeyCode k) { held.Remove(k); up.Add(k); }
        /// <summary>A touch (finger 0) and the left button at a screen point (origin bottom left).</summary>
        public static void Pointer(float x, float y, TouchPhase phase)
        {
            Vector2 p = new Vector2(x, y);
            Vector2 last = _touches.Count > 0 ? _touches[0].position : p;
            _touches.Clear();
            _touches.Add(new Touch { position = p, deltaPosition = phase == TouchPhase.Began ? Vector2.zero : p - last, phase = phase });
            mousePosition = new Vector3(x, y, 0);
            if (phase == TouchPhase.Began) { mouse[0] = true; mouseDown[0] = true; }
            if (phase == TouchPhase.Ended) { mouse[0] = false; mouseUp[0] = true; }
        }

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButton(int b) => mouse[b];
        public static bool GetMouseButtonDown(int b) => mouseDown[b];
        public static bool GetMouseButtonUp(int b) => mouseUp[b];
        public static int touchCount => _touches.Count;
        public static Touch[] touches => _touches.ToArray();
        public static Touch GetTouch(int i) => _touches[i];
    }
}
