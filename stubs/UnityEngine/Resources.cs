// Stand-in for the engine's UnityEngine.Resources: assets load from the files of a Resources
// folder (Resources.rootPath, stand-in API). Text files (.txt .xml .bytes ...) become TextAssets
// and images (.png .jpg) Texture2Ds. Meshes, textures, materials and prefabs the folder lacks are
// blank placeholders of the asked type (the art is missing, not faked; a placeholder mesh has the
// bounds of a small box, half a unit wide, so that a ray can hit what shows it). Names are matched
// without regard to case, and a path loads the same object each time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".xml", ".bytes", ".html", ".htm", ".json", ".csv", ".yaml", ".fnt" };
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg" };

        static string s_RootPath;
        static bool s_RootSet;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        // Stand-in API: the first "src/Resources" found walking up from the current directory, else
        // from the directory of this assembly.
        public static string rootPath
        {
            get
            {
                if (!s_RootSet)
                {
                    s_RootPath = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                    s_RootSet = true;
                }
                return s_RootPath;
            }
        }

        static string FindRoot(string start)
        {
            for (string dir = start; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
            {
                string candidate = Path.Combine(Path.Combine(dir, "src"), "Resources");
                if (Directory.Exists(candidate))
                    return candidate;
            }
            return null;
        }

        internal static void ClearCache()
        {
            s_Cache.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path, systemTypeInstance);
            if (file != null)
                return LoadFile(file, systemTypeInstance);
            // For a Mesh, Material, GameObject, Texture or Texture2D path with no matching file
            // this stub returns a cached blank object, while Unity's Resources.Load returns null
            // when no asset exists at the path.
            if (!IsPlaceholderType(systemTypeInstance))
                return null;
            string key = "missing|" + systemTypeInstance.FullName + "|" + path.ToLowerInvariant();
            Object placeholder;
            if (!s_Cache.TryGetValue(key, out placeholder))
            {
                placeholder = MakePlaceholder(systemTypeInstance, path);
                s_Cache[key] = placeholder;
            }
            return placeholder;
        }

        // Every asset of the type in the folder and its subfolders, in name order.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> result = new List<Object>();
            string dir = FindDirectory(path);
            if (dir != null)
            {
                List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.OrdinalIgnoreCase);
                foreach (string file in files)
                {
                    if (Fits(file, systemTypeInstance))
                        result.Add(LoadFile(file, systemTypeInstance));
                }
            }
            return result.ToArray();
        }

        // Every object of the type, inactive ones and loaded assets included.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in EngineHost.s_GameObjects)
            {
                if (go.m_Destroyed)
                    continue;
                if (type.IsInstanceOfType(go))
                    result.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                        result.Add(c);
                }
            }
            foreach (Object asset in s_Cache.Values)
            {
                if (!asset.m_Destroyed && !(asset is GameObject) && type.IsInstanceOfType(asset))
                    result.Add(asset);
            }
            return result.ToArray();
        }

        // Loaded assets stay loaded; there is nothing to unload.
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unity frees assets that nothing references; here every cached asset, placeholders
            // included, stays loaded until ClearCache empties the cache.
            return new AsyncOperation();
        }

        static bool IsPlaceholderType(Type type)
        {
            return type == typeof(Mesh) || type == typeof(Material) || type == typeof(GameObject)
                || type == typeof(Texture) || type == typeof(Texture2D);
        }

        static Object MakePlaceholder(Type type, string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Object obj;
            if (type == typeof(GameObject))
            {
                GameObject go = new GameObject(name);
                go.m_IsAsset = true;
                return go;
            }
            if (type == typeof(Mesh))
                obj = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * 0.5f) };
            else if (type == typeof(Material))
                obj = new Material(Shader.Find(""));
            else
                obj = new Texture2D(8, 8);
            obj.name = name;
            return obj;
        }

        static bool HasExtension(string file, string[] extensions)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return Array.IndexOf(extensions, ext) >= 0;
        }

        /// <summary>
        /// Only files with the text and image extensions listed above are found in this stub; Unity
        /// loads any asset imported into a Resources folder, such as prefabs, materials or audio.
        /// </summary>
        static bool Fits(string file, Type type)
        {
            if (HasExtension(file, s_TextExtensions))
                return type.IsAssignableFrom(typeof(TextAsset));
            if (HasExtension(file, s_ImageExtensions))
                return type.IsAssignableFrom(typeof(Texture2D));
            return false;
        }

        static string Match(string[] entries, string name, Func<string, string> key)
        {
            foreach (string e in entries)
            {
                if (key(e) == name)
                    return e;
            }
            foreach (string e in entries)
            {
                if (string.Equals(key(e), name, StringComparison.OrdinalIgnoreCase))
                    return e;
            }
            return null;
        }

        static string FindDirectory(string path)
        {
            string dir = rootPath;
            if (dir == null)
                return null;
            foreach (string part in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dir = Match(Directory.GetDirectories(dir), part, Path.GetFileName);
                if (dir == null)
                    return null;
            }
            return dir;
        }

        static string FindFile(string path, Type type)
        {
            int slash = path.LastIndexOf('/');
            string dir = FindDirectory(slash < 0 ? "" : path.Substring(0, slash));
            if (dir == null)
                return null;
            string name = path.Substring(slash + 1);
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(dir))
            {
                if (Fits(file, type))
                    files.Add(file);
            }
            return Match(files.ToArray(), name, Path.GetFileNameWithoutExtension);
        }

        static Object LoadFile(string file, Type type)
        {
            string key = "file|" + file;
            Object asset;
            if (s_Cache.TryGetValue(key, out asset))
                return asset;
            byte[] bytes = File.ReadAllBytes(file);
            string name = Path.GetFileNameWithoutExtension(file);
            if (HasExtension(file, s_TextExtensions))
            {
                string text;
                using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
                    text = reader.ReadToEnd();
                asset = new TextAsset(text, name);
            }
            else
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                texture.name = name;
                asset = texture;
            }
            s_Cache[key] = asset;
            return asset;
        }
    }
}
