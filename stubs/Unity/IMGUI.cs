// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is drawn; GUI.Button answers the host's clicks
// and the text fields answer what the host typed for the field drawn after a label.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class RectOffset { public int left; }
    public class GUIStyleState { public Color textColor = Color.black; public Texture2D background; }
    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        /// <summary>A line of fontSize + 4 for every 60 characters that fit the width at half the font size each.</summary>
        public float CalcHeight(GUIContent c, float width)
        {
            int perLine = Mathf.Max(1, (int)(width / Mathf.Max(1, fontSize * .5f)));
            int lines = 1 + (c.text ?? "").Length / perLine;
            return lines * (fontSize + 4);
        }
    }

    public class GUISkin : Object { }

    public static class GUI
    {
        public static Color color = Color.white;
        public static bool enabled = true;
        public static GUISkin skin;
        static readonly HashSet<string> clicks = new HashSet<string>();
        static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        static string lastLabel = "", nextName = "", focused = "";
        static List<string> drawing = new List<string>();
        /// <summary>Host side: the non-empty labels the last frame drew.</summary>
        public static List<string> labels = new List<string>();

        // host side
        /// <summary>Presses the button with that text during the next frame.</summary>
        public static void Click(string text) => clicks.Add(text);
        /// <summary>Types into the field drawn after the label with that text.</summary>
        public static void Type(string label, string text) => typed[label] = text;
        internal static void reset() { clicks.Clear(); typed.Clear(); labels.Clear(); drawing.Clear(); lastLabel = nextName = focused = ""; enabled = true; }
        internal static void endFrame()
        {
            clicks.Clear(); lastLabel = ""; enabled = true;
            labels = drawing;
            drawing = new List<string>();
        }

        public static bool Button(Rect r, string text, GUIStyle style)
        {
            lastLabel = "";
            if (!enabled || !clicks.Contains(text)) return false;
            clicks.Remove(text);
            return true;
        }
        public static void Label(Rect r, string text, GUIStyle style)
        {
            lastLabel = text;
            if (!string.IsNullOrEmpty(text)) drawing.Add(text);
        }
        public static void DrawTexture(Rect r, Texture t) { }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m) { }
        static string field(string text)
        {
            string label = lastLabel;
            lastLabel = "";
            if (enabled && typed.TryGetValue(label, out string t)) { typed.Remove(label); return t; }
            return text;
        }
        public static string TextField(Rect r, string text, GUIStyle style) => field(text);
        public static string TextField(Rect r, string text, int maxLength, GUIStyle style) { string s = field(text); return s.Length > maxLength ? s.Substring(0, maxLength) : s; }
        public static string PasswordField(Rect r, string text, char mask, GUIStyle style) => field(text);
        public static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect view) => scroll;
        public static void EndScrollView() { }
        public static void SetNextControlName(string n) => nextName = n;
        public static string GetNameOfFocusedControl() => focused;
        public static void FocusControl(string n) => focused = n;
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivot) { }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    /// <summary>The device's on-screen keyboard: keeps the text it was opened with.</summary>
    public class TouchScreenKeyboard
    {
        public string text;
        public bool done, active = true;
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection = true, bool multiline = false, bool secure = false)
            => new TouchScreenKeyboard { text = text };
    }
}
