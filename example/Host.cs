// The engine's part at run time: applies a user's input commands to the scene and prints what a user would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    static readonly List<(float at, Action action)> later = new List<(float, Action)>();
    /// <summary>Simulated time until which the next command waits.</summary>
    public static float waitUntil;

    public static void Reset() { later.Clear(); waitUntil = 0; }

    /// <summary>Runs one frame, with the actions that fall due before it.</summary>
    public static void Frame()
    {
        foreach (var l in later.Where(l => l.at <= Time.time + 1e-4f).ToList())
        {
            later.Remove(l);
            l.action();
        }
        Engine.Frame();
    }

    /// <summary>Applies one command line; returns what it prints, if anything.</summary>
    public static string Apply(string line)
    {
        string[] w = line.Trim().Split(' ', 2);
        string rest = w.Length > 1 ? w[1] : "";
        var (path, arg) = split(rest);
        switch (w[0])
        {
            case "click": pointer(find(path), true, true); break;
            case "hold":
                {
                    var go = find(path);
                    pointer(go, true, false);
                    later.Add((Time.time + number(arg), () => pointer(go, false, true)));
                    break;
                }
            case "hover":
                {
                    var go = find(path);
                    var e = new PointerEventData(EventSystem.current);
                    if (arg == "on") foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(e);
                    else foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(e);
                    break;
                }
            case "type": find(path).GetComponent<InputField>().text = arg; break;
            case "toggle": find(path).GetComponent<Toggle>().isOn = arg == "on"; break;
            case "select": find(path).GetComponent<Dropdown>().value = (int)number(arg); break;
            case "slide":
                {
                    var go = find(path);
                    var e = new PointerEventData(EventSystem.current);
                    foreach (var h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(e);
                    go.GetComponent<Slider>().value = number(arg);
                    foreach (var h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(e);
                    break;
                }
            case "key":
                {
                    // A chord such as LeftShift+Tab: every key held for one frame.
                    var keys = rest.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToList();
                    keys.ForEach(Input.PressKey);
                    later.Add((Time.time + Engine.frameTime, () => keys.ForEach(Input.ReleaseKey)));
                    break;
                }
            case "touch":
                {
                    string[] a = rest.Split(' ');
                    var phase = a[2] == "down" ? TouchPhase.Began : a[2] == "up" ? TouchPhase.Ended : TouchPhase.Moved;
                    Input.Pointer(number(a[0]), number(a[1]), phase);
                    break;
                }
            case "tap":
                {
                    var go = find(path);
                    go.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
                    go.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
                    break;
                }
            case "gui-click": GUI.Click(rest); break;
            case "gui-type":
                {
                    // The label is the longest one drawn last frame that starts the line, so a label may
                    // hold spaces: "gui-type EMAIL a@b" or "gui-type FIRST NAME* Ann".
                    string label = GUI.labels.Where(l => rest.StartsWith(l + " ")).OrderByDescending(l => l.Length)
                        .FirstOrDefault() ?? rest.Split(' ')[0];
                    string text = rest.Substring(label.Length + 1);
                    GUI.Type(label, text);
                    break;
                }
            case "message":
                {
                    string[] a = arg.Split(' ', 2);
                    find(path).SendMessage(a[0], a.Length > 1 ? a[1] : null);
                    break;
                }
            case "wait": waitUntil = Time.time + number(rest); break;
            case "show": return Show();
            case "quit": Application.Quit(); break;
            case "": break;
            default: return "unknown command: " + w[0];
        }
        return null;
    }

    static float number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Splits "PATH ARG" for the commands that take a path: in double quotes when it holds a space.</summary>
    static (string path, string arg) split(string s)
    {
        bool quoted = s.StartsWith("\"");
        int end = quoted ? s.IndexOf('"', 1) : s.IndexOf(' ');
        if (quoted) return (s.Substring(1, end - 1), s.Substring(end + 1).TrimStart());
        return end < 0 ? (s, "") : (s.Substring(0, end), s.Substring(end + 1));
    }

    /// <summary>The active object at path; PATH#N is the Nth of the siblings that share that name.</summary>
    static GameObject find(string path)
    {
        int i = path.LastIndexOf('#'), n = 1;
        if (i > 0 && int.TryParse(path.Substring(i + 1), out int k)) { n = k; path = path.Substring(0, i); }
        var go = GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);
        if (n == 1 || go.transform.parent == null) return go;
        return go.transform.parent.Cast<Transform>().Where(t => t.name == go.name && t.gameObject.activeSelf)
            .Select(t => t.gameObject).ElementAtOrDefault(n - 1) ?? throw new ArgumentException("no active object " + path + "#" + n);
    }

    /// <summary>Presses (pointer down) and releases (pointer up, click, then pointer exit, as a touch ends)
    /// on an object's handlers.</summary>
    public static void pointer(GameObject go, bool down, bool up)
    {
        var e = new PointerEventData(EventSystem.current);
        EventSystem.current?.SetSelectedGameObject(go);
        if (down) foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
        if (!up) return;
        foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
        foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(e);
        foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(e);
    }

    /// <summary>The open screen and the texts, buttons, toggles and images under it that are active.</summary>
    public static string Show()
    {
        var sb = new StringBuilder("screen " + Vars.state + "\n");
        foreach (string label in GUI.labels) sb.AppendLine("  gui " + label);
        var canvas = GameObject.Find("Canvas");
        foreach (Transform screen in canvas.transform)
            if (screen.gameObject.activeSelf && screen.name != "Overlay" && screen.name != "Background") describe(screen, screen.name, sb);
        return sb.ToString().TrimEnd();
    }

    static void describe(Transform t, string path, StringBuilder sb)
    {
        if (!t.gameObject.activeSelf) return;
        var text = t.GetComponent<Text>();
        var input = t.GetComponent<InputField>();
        var button = t.GetComponent<Button>();
        var toggle = t.GetComponent<Toggle>();
        var image = t.GetComponent<Image>();
        if (text != null && text.text != "") sb.AppendLine("  text " + path + ": " + text.text.Replace("\n", " "));
        else if (input != null) sb.AppendLine("  field " + path + ": " + input.text);
        else if (toggle != null) sb.AppendLine("  toggle " + path + ": " + (toggle.isOn ? "on" : "off"));
        else if (button != null) sb.AppendLine("  button " + path + (button.interactable ? "" : " (disabled)"));
        else if (image != null && image.sprite != null) sb.AppendLine("  image " + path + ": " + image.sprite.texture.width + "x" + image.sprite.texture.height);
        foreach (Transform c in t) describe(c, path + "/" + c.name, sb);
    }
}
