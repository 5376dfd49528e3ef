// Stand-in for the Unity engine's AssetBundle and Caching (UnityEngine); no engine on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // A bundle file here holds its assets, each as a line with its class name (and, after a space, its
    // name; the first asset is the main one) and a line with its serialized fields as JSON. A GameObject
    // can't be written so: it is the prefab the host added (EngineLoop.AddPrefab) as "<bundle>/<name>"
    // ("<bundle>" for a main asset without a name); "{}" makes a blank object (art).
    public sealed class AssetBundle : Object
    {
        internal byte[] m_data;
        List<KeyValuePair<string, Object>> m_assets;

        List<KeyValuePair<string, Object>> Assets
        {
            get
            {
                if (m_assets == null)
                {
                    m_assets = new List<KeyValuePair<string, Object>>();
                    string[] lines = m_data == null ? new string[0] : Encoding.UTF8.GetString(m_data).Split('\n');
                    for (int i = 0; i + 1 < lines.Length; i += 2)
                    {
                        string[] header = lines[i].Trim().Split(' ');
                        string assetName = header.Length > 1 ? header[1] : string.Empty;
                        Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(header[0])).First(t => t != null);
                        Object asset;
                        if (type == typeof(GameObject))
                            asset = LoadedCopy(EngineLoop.s_prefabs[assetName == string.Empty ? name : name + "/" + assetName]);
                        else if (lines[i + 1].Trim() == "{}")
                            asset = CreateBlank(type);
                        else
                            asset = (Object)JsonSerializer.Deserialize(lines[i + 1], type, new JsonSerializerOptions { IncludeFields = true });
                        if (type != typeof(GameObject))
                            asset.name = assetName;
                        m_assets.Add(new KeyValuePair<string, Object>(assetName, asset));
                    }
                }
                return m_assets;
            }
        }

        // Each load of a bundle reads its assets anew, so a GameObject asset is a fresh asset copy of the host's
        // prefab: one the game destroys (DestroyImmediate of a loaded asset) is whole again on the next load.
        static GameObject LoadedCopy(GameObject p_prefab)
        {
            p_prefab.m_activeSelf = false;
            GameObject copy = (GameObject)Instantiate(p_prefab);
            p_prefab.m_activeSelf = true;
            copy.name = p_prefab.name;
            EngineLoop.AddPrefab(null, copy);
            return copy;
        }

        public Object mainAsset
        {
            get { return Assets.Count > 0 ? Assets[0].Value : null; }
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        public Object Load(string name, System.Type type)
        {
            foreach (KeyValuePair<string, Object> asset in Assets)
            {
                if (asset.Key == name && type.IsInstanceOfType(asset.Value))
                    return asset.Value;
            }
            return null;
        }

        public Object[] LoadAll()
        {
            return LoadAll(typeof(Object));
        }

        public Object[] LoadAll(System.Type type)
        {
            return ToTypedArray(Assets.Select(a => a.Value).Where(a => type.IsInstanceOfType(a)).ToList(), type);
        }

        public AssetBundleRequest LoadAsync(string name, System.Type type)
        {
            return new AssetBundleRequest { m_asset = Load(name, type) };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal Object m_asset;

        public Object asset { get { return m_asset; } }
    }

    public static class Caching
    {
        public static bool CleanCache()
        {
            return true;
        }
    }
}
