using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test's world: a fresh engine stand-in, the scripts' static state reset, a temporary data
/// folder and, when asked, the local server on a copy of the sample content and the example's scene.
/// </summary>
public sealed class World : IDisposable
{
    public readonly string data = Path.Combine(Path.GetTempPath(), "world-" + Guid.NewGuid().ToString("N"));
    public string content => Path.Combine(data, "server");
    public string url;
    ContentServer server;

    public World(bool serve = true)
    {
        Directory.CreateDirectory(data);
        Engine.Reset();
        Host.Reset();
        Debug.quiet = true;
        Debug.errors.Clear();
        Application.persistentDataPath = Path.Combine(data, "app");
        Directory.CreateDirectory(Application.persistentDataPath);
        PlayerPrefs.reload();
        resetStatics();
        IOData.setPath();
        copy(Path.Combine(AppContext.BaseDirectory, "content"), content);
        int port = freePort();
        url = "http://127.0.0.1:" + port;
        if (serve) StartServer();
    }

    public void StartServer() => server = new ContentServer(int.Parse(url.Split(':')[2]), content, Path.Combine(data, "users.json"));
    public void StopServer() { server?.Dispose(); server = null; }

    /// <summary>Builds the example's scene and runs its first frame (Main.Start).</summary>
    public World Start(bool imguiLogin = false, Action<Main> inspector = null)
    {
        Scene.Build(url, Application.persistentDataPath, imguiLogin);
        inspector?.Invoke(Main.Instance);
        Frame();
        return this;
    }

    /// <summary>A second start of the app on the same data folder: a new engine, the same settings.</summary>
    public World Restart(bool imguiLogin = false, Action<Main> inspector = null)
    {
        Engine.Reset();
        Host.Reset();
        PlayerPrefs.reload();
        resetStatics();
        return Start(imguiLogin, inspector);
    }

    public void Frame()
    {
        Host.Frame();
        if (WWW.Busy) System.Threading.Thread.Sleep(10);
    }

    public void Run(float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end) Frame();
    }

    /// <summary>Runs frames until the condition holds; fails after that many simulated seconds.</summary>
    public void Until(Func<bool> condition, float seconds = 60)
    {
        float end = Time.time + seconds;
        while (!condition())
        {
            Assert.True(Time.time < end, "timed out; errors: " + string.Join("\n", Debug.errors));
            Frame();
        }
    }

    public void Do(params string[] commands)
    {
        foreach (string c in commands)
        {
            Host.Apply(c);
            Frame();
        }
    }

    /// <summary>Signs in as the sample's active user and runs the start-up sync to the family list.</summary>
    public World SignedInToFamily()
    {
        Start();
        Do("type login/input_email active@example.com", "type login/input_password secret", "click login/btn_login");
        Until(() => Vars.state == "Family" && GameObject.Find("Family/img_parent_line1/famiily_1") != null);
        return this;
    }

    /// <summary>Starts with security off, so Intro runs the start-up sync straight away, to the family list.</summary>
    public World AtFamily(Action<Main> inspector = null)
    {
        Start(inspector: m => { m.security = false; inspector?.Invoke(m); });
        Until(() => Vars.state == "Family" && GameObject.Find("Family/img_parent_line1/famiily_1") != null);
        return this;
    }

    /// <summary>Downloads every file with the sync button, then opens that product from its family's
    /// list; build, when given, adds parts and clips to the placeholder model.</summary>
    public World Viewer(int product = 1, Action<GameObject> build = null)
    {
        AtFamily();
        Do("click DlAllRessources/btn_family");
        Until(() => Find("DlAllRessources") == null && Find("famiily_1") != null);
        AssetBundle.onLoadAsset = build;
        Do("click famiily_" + Product.GetProduct(product).getFamilyId() + "/btn_family", "click product_" + product);
        Until(() => Vars.selectedProduct?.getId() == product && Loaded());
        return this;
    }

    /// <summary>A model is shown with its media list.</summary>
    public static bool Loaded() => QUABETROView.Instance.getModel() != null && Find("media_parent").transform.childCount > 0;

    public static GameObject Find(string path) => GameObject.Find(path);
    public static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();

    public void Dispose()
    {
        StopServer();
        try { Directory.Delete(data, true); } catch (IOException) { }
    }

    static readonly List<(FieldInfo field, object value)> firstValues = new List<(FieldInfo, object)>();

    /// <summary>Static fields of the scripts back to their first values, as at a new start of the app:
    /// collections and other objects are made anew, and Vars.lang is read again from the settings.</summary>
    static void resetStatics()
    {
        if (firstValues.Count == 0)
            foreach (Type t in typeof(Main).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly) firstValues.Add((f, f.GetValue(null)));
        foreach (var (f, v) in firstValues)
            f.SetValue(null, v == null || v is string || v.GetType().IsValueType ? v : Activator.CreateInstance(v.GetType()));
        Vars.lang = PlayerPrefs.GetString("lang");
    }

    static void copy(string from, string to)
    {
        foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(d.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, f.Replace(from, to));
    }

    static int freePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}
