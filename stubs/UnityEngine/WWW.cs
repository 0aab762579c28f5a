// Stands in for Unity's WWW, Caching, AssetBundle and Resources: files and http(s) downloads, a bundle cache, bundles that serve the host's registered assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly int readyFrame;
        byte[] data;
        AssetBundle bundle;

        public WWW(string url)
        {
            readyFrame = Time.frameCount + 1;
            // The download or file read blocks this constructor and then counts as done on the
            // next frame, unlike Unity, which fetches in the background and reports real progress.
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using (HttpResponseMessage r = http.GetAsync(url).Result)
                    {
                        if (r.IsSuccessStatusCode) data = r.Content.ReadAsByteArrayAsync().Result;
                        else error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                else
                {
                    string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
                    data = File.ReadAllBytes(path);
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }

        public string error { get; private set; }
        public bool isDone { get { return Time.frameCount >= readyFrame; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string text { get { return Encoding.UTF8.GetString(data ?? new byte[0]); } }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && data != null && error == null) bundle = new AssetBundle(text);
                return bundle;
            }
        }

        public void Dispose() { data = null; }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string key = url + "#" + version;
            WWW w;
            if (Caching.cache.TryGetValue(key, out w)) return new WWW(w);
            w = new WWW(url);
            if (w.error == null) Caching.cache[key] = w;
            return new WWW(w);
        }

        WWW(WWW cached)
        {
            readyFrame = Time.frameCount + 1;
            error = cached.error;
            data = cached.data;
        }
    }

    public static class Caching
    {
        internal static readonly Dictionary<string, WWW> cache = new Dictionary<string, WWW>();
        public static bool ready { get { return true; } }
        public static bool CleanCache() { cache.Clear(); return true; }
    }

    /// <summary>Made from text that lists one asset name a line; serves the host's registered assets of those names.</summary>
    public class AssetBundle : Object
    {
        readonly List<string> names;
        bool unloaded;

        internal AssetBundle(string text)
        {
            names = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        }

        public Object mainAsset { get { return unloaded || names.Count == 0 ? null : Host.FindAsset(names[0], typeof(Object)); } }

        public Object Load(string name, Type type)
        {
            if (unloaded || !names.Contains(name)) return null;
            return Host.FindAsset(name, type);
        }

        /// <summary>
        /// The argument is ignored, so loaded objects survive, unlike Unity, which destroys them
        /// when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { unloaded = true; }
    }

    public static class Resources
    {
        public static Object Load(string path, Type type)
        {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".txt");
            // Only TextAsset from a .txt file under Assets/Resources loads, whereas Unity loads
            // any asset type from Resources folders.
            if (type != typeof(TextAsset) || !File.Exists(file)) return null;
            return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
        }
    }
}
