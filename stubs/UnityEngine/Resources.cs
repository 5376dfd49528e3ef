// Stand-in for the Unity engine's Resources, TextAsset and ScriptableObject (UnityEngine); no engine on this machine.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_bytes;

        public byte[] bytes { get { return m_bytes; } }

        public string text
        {
            get
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    // Reads <dataPath>/Resources/<path>.<any extension> as a TextAsset; art comes back as a blank
    // object of the asked type and prefabs as a blank GameObject (or the one the host added for that
    // path), since no such assets exist here.
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            GameObject prefab;
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
                return EngineLoop.s_prefabs.TryGetValue(path, out prefab) ? prefab.GetComponent(systemTypeInstance) : null;
            if ((systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object)) && EngineLoop.s_prefabs.TryGetValue(path, out prefab))
                return prefab;
            if (systemTypeInstance == typeof(GameObject))
                return BlankPrefab(path);
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))
            {
                string file = FindFile(path);
                if (file == null)
                    return systemTypeInstance == typeof(Object) ? BlankPrefab(path) : null;
                TextAsset asset = new TextAsset();
                asset.name = Path.GetFileNameWithoutExtension(file);
                asset.m_bytes = File.ReadAllBytes(file);
                return asset;
            }
            Object blank = Object.CreateBlank(systemTypeInstance);
            blank.name = Path.GetFileName(path);
            return blank;
        }

        // A prefab that is not in the scene: the blank placeholder of missing art.
        static GameObject BlankPrefab(string p_path)
        {
            GameObject prefab = new GameObject(Path.GetFileName(p_path));
            EngineLoop.s_gameObjects.Remove(prefab);
            return prefab;
        }

        static string FindFile(string p_path)
        {
            string full = Path.Combine(Application.dataPath, "Resources", p_path);
            string folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
                return null;
            string name = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(folder))
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                    return file;
            }
            return null;
        }

        // Loading by asset path works in the editor only; a player gets null.
        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            return null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.FindAllLoaded(type);
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
