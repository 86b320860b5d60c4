// Stand-in for the Unity engine: WWW requests (http through HttpClient, off the frame; file:// from disk),
// forms and asset bundles whose assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
        readonly Task task;
        byte[] _bytes;
        string _error;
        public string url { get; }

        public WWW(string url) : this(url, (WWWForm)null) { }
        static int inFlight;
        /// <summary>Host side: whether a request is still under way.</summary>
        public static bool Busy => inFlight > 0;

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            System.Threading.Interlocked.Increment(ref inFlight);
            task = Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file://"))
                    {
                        string path = url.Substring(7);
                        if (File.Exists(path)) _bytes = File.ReadAllBytes(path);
                        else _error = "Couldn't open file " + path;
                        return;
                    }
                    HttpResponseMessage r = form == null ? await client.GetAsync(url)
                        : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                    _bytes = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) _error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { _error = e.Message; _bytes = new byte[0]; }
                finally { System.Threading.Interlocked.Decrement(ref inFlight); }
            });
        }

        public bool isDone => task.IsCompleted;
        /// <summary>
        /// This stub only ever gives 0 or 1; Unity reports the fraction downloaded in between.
        /// </summary>
        public float progress => isDone ? 1 : 0;
        public string error => isDone ? _error : null;
        public byte[] bytes => isDone ? _bytes ?? new byte[0] : new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public Texture2D texture => Texture2D.FromBytes(_error == null ? bytes : null);
        public AssetBundle assetBundle => isDone && _error == null ? new AssetBundle { name = Path.GetFileName(url) } : null;

        /// <summary>
        /// The version is ignored and nothing is cached, so every call starts a fresh request,
        /// unlike Unity, which reuses a cached bundle of that version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
    }

    public class AssetBundle : Object
    {
        /// <summary>Host hook: called with each placeholder model a bundle gives, so the host can add parts and clips.</summary>
        public static Action<GameObject> onLoadAsset;
        readonly List<GameObject> given = new List<GameObject>();

        /// <summary>A blank placeholder GameObject named after the asset.</summary>
        public Object LoadAsset(string assetName)
        {
            string n = Path.GetFileNameWithoutExtension(assetName);
            GameObject go = Engine.Asset(n);
            onLoadAsset?.Invoke(go);
            given.Add(go);
            return go;
        }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var go in given) Engine.destroyNow(go);
            given.Clear();
        }
    }
}
