// Stand-in for the AssetBundleManager package (namespace AssetBundles): bundles are zips of views and images, downloaded into a cache folder and loaded from there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AssetBundles
{
    /// <summary>
    /// A loaded bundle: a zip whose entries are views (`name.prefab`, a GameObject asset) and images
    /// (`name.png|jpg|jpeg`, a Texture2D or a Sprite over it). Folders in entry names are ignored.
    /// Each asset is made once and returned again on later loads.
    /// </summary>
    public class AssetBundle
    {
        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal AssetBundle(byte[] zip)
        {
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.Name.Length == 0)
                    {
                        continue;
                    }
                    using (Stream s = entry.Open())
                    {
                        MemoryStream m = new MemoryStream();
                        s.CopyTo(m);
                        files[entry.Name] = m.ToArray();
                    }
                }
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            name = Path.GetFileName(name ?? string.Empty);
            string key = name + "|" + type;
            if (assets.TryGetValue(key, out Object asset) && asset != null)
            {
                return asset;
            }
            bool wantsImage = type == typeof(Texture2D) || type == typeof(Sprite);
            byte[] view = wantsImage ? null : Find(name, ".prefab");
            if (view != null)
            {
                try
                {
                    asset = View.Parse(Encoding.UTF8.GetString(view));
                }
                catch (FormatException e)
                {
                    Debug.LogError("[AssetBundles] bad view " + name + ": " + e.Message);
                }
            }
            else if (type != typeof(GameObject))
            {
                byte[] image = null;
                foreach (string ext in imageExtensions)
                {
                    image = image ?? Find(name, ext);
                }
                if (image != null)
                {
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(image);
                    texture.name = Path.GetFileNameWithoutExtension(name);
                    asset = type == typeof(Sprite)
                        ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f))
                        : (Object)texture;
                }
            }
            if (asset != null)
            {
                assets[key] = asset;
            }
            return asset;
        }

        private byte[] Find(string name, string ext)
        {
            files.TryGetValue(name.EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? name : name + ext, out byte[] data);
            return data;
        }
    }

    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;

        internal LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
        }
    }

    /// <summary>A yield-able load: done when its bundle is loaded or has failed, never in the frame that made it.</summary>
    public abstract class AssetBundleLoadAssetOperation : IEnumerator
    {
        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool IsDone();

        public abstract T GetAsset<T>() where T : Object;
    }

    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        private readonly string bundleName;
        private readonly string assetName;
        private readonly Type type;
        private readonly int frame = Time.frameCount;
        private Object asset;
        private bool done;

        internal AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
        {
            this.bundleName = bundleName;
            this.assetName = assetName;
            this.type = type;
        }

        public override bool IsDone()
        {
            if (!done && Time.frameCount != frame)
            {
                LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(bundleName, out string error);
                if (error != null)
                {
                    done = true;
                }
                else if (bundle != null)
                {
                    done = true;
                    asset = bundle.m_AssetBundle.LoadAsset(assetName, type);
                    if (asset == null)
                    {
                        Debug.LogError("[AssetBundles] no asset " + assetName + " in " + bundleName);
                    }
                }
            }
            return done;
        }

        public override T GetAsset<T>()
        {
            IsDone();
            return asset as T;
        }
    }

    /// <summary>
    /// Downloads a bundle from BaseDownloadingURL + name (done by the next frame) into
    /// persistentDataPath + "/AssetBundleCache/" + name and loads it from there; a cached bundle is
    /// not downloaded again. A failure (offline, network, HTTP status, bad zip) is logged and is the
    /// bundle's error until the next load of it tries again.
    /// </summary>
    public static class AssetBundleManager
    {
        private static readonly Dictionary<string, LoadedAssetBundle> loaded = new Dictionary<string, LoadedAssetBundle>();
        private static readonly Dictionary<string, Task<string>> downloads = new Dictionary<string, Task<string>>();
        private static readonly Dictionary<string, string> errors = new Dictionary<string, string>();
        private static int generation;

        public static string BaseDownloadingURL { get; set; } = string.Empty;

        public static void SetSourceAssetBundleURL(string absolutePath)
        {
            BaseDownloadingURL = absolutePath.EndsWith("/") ? absolutePath : absolutePath + "/";
        }

        public static bool CheckAssetBundleCached(string assetBundleName)
        {
            return File.Exists(CachePath(assetBundleName));
        }

        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            Fresh();
            if (downloads.TryGetValue(assetBundleName, out Task<string> task) && task.IsCompleted)
            {
                downloads.Remove(assetBundleName);
                if (task.Result != null)
                {
                    Fail(assetBundleName, task.Result);
                }
                else
                {
                    LoadFromCache(assetBundleName);
                }
            }
            errors.TryGetValue(assetBundleName, out error);
            loaded.TryGetValue(assetBundleName, out LoadedAssetBundle bundle);
            return error == null ? bundle : null;
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            LoadAssetBundle(assetBundleName);
            return new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
        }

        /// <summary>
        /// Reads no manifest and loads no dependency bundles. AssetBundleManager instead loads the
        /// bundles its manifest lists as a bundle's dependencies before that bundle.
        /// </summary>
        private static void LoadAssetBundle(string assetBundleName)
        {
            Fresh();
            if (loaded.ContainsKey(assetBundleName) || downloads.ContainsKey(assetBundleName))
            {
                return;
            }
            errors.Remove(assetBundleName);
            // A file already in the cache folder is used whatever its version. AssetBundleManager
            // instead checks the cached copy against the bundle's hash from the manifest when it
            // downloads.
            if (CheckAssetBundleCached(assetBundleName))
            {
                LoadFromCache(assetBundleName);
            }
            else if (Application.Offline)
            {
                Fail(assetBundleName, "no network");
            }
            else
            {
                Task<string> task = Download(BaseDownloadingURL + assetBundleName, CachePath(assetBundleName));
                downloads[assetBundleName] = task;
                Player.Track(task);
            }
        }

        // After Player.Reset the bundles of the old run are forgotten (the cache folder stays).
        private static void Fresh()
        {
            if (SdkLoop.Restarted(ref generation))
            {
                loaded.Clear();
                downloads.Clear();
                errors.Clear();
            }
        }

        private static string CachePath(string assetBundleName)
        {
            return Application.persistentDataPath + "/AssetBundleCache/" + assetBundleName;
        }

        // Null when the bundle file is in the cache, else the error.
        private static async Task<string> Download(string url, string path)
        {
            try
            {
                (int status, byte[] body) = await SdkHttp.Get(new Uri(url));
                if (status < 200 || status > 299)
                {
                    return "HTTP " + status + " for " + url;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path + ".part", body);
                File.Move(path + ".part", path, true);
                return null;
            }
            catch (Exception e)
            {
                return e.Message + " (" + url + ")";
            }
        }

        private static void LoadFromCache(string assetBundleName)
        {
            try
            {
                loaded[assetBundleName] = new LoadedAssetBundle(new AssetBundle(File.ReadAllBytes(CachePath(assetBundleName))));
                Debug.Log("[AssetBundles] loaded " + assetBundleName);
            }
            catch (Exception e)
            {
                File.Delete(CachePath(assetBundleName));
                Fail(assetBundleName, "bad bundle file: " + e.Message);
            }
        }

        private static void Fail(string assetBundleName, string error)
        {
            errors[assetBundleName] = error;
            Debug.LogError("[AssetBundles] failed to load " + assetBundleName + ": " + error);
        }
    }

    public static class Utility
    {
        public static string GetVersion()
        {
            return Application.version;
        }

        public static bool NetworkIsAviable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
