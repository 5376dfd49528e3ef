// Stand-in for the Unity engine's AssetBundle and Caching (UnityEngine); no engine on this machine.
using System;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // A bundle file here holds at most its main asset: the asset's class name on the first line and
    // its serialized fields as JSON after it. Every other load finds nothing.
    public sealed class AssetBundle : Object
    {
        internal byte[] m_data;
        Object m_mainAsset;

        public Object mainAsset
        {
            get
            {
                if ((object)m_mainAsset == null && m_data != null && m_data.Length > 0)
                {
                    string[] parts = Encoding.UTF8.GetString(m_data).Split('\n', 2);
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(parts[0].Trim())).First(t => t != null);
                    m_mainAsset = (Object)JsonSerializer.Deserialize(parts[1], type, new JsonSerializerOptions { IncludeFields = true });
                }
                return m_mainAsset;
            }
        }

        public Object Load(string name)
        {
            return null;
        }

        public Object Load(string name, System.Type type)
        {
            return null;
        }

        public Object[] LoadAll()
        {
            return new Object[0];
        }

        public Object[] LoadAll(System.Type type)
        {
            return (Object[])System.Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), 0);
        }

        public AssetBundleRequest LoadAsync(string name, System.Type type)
        {
            return new AssetBundleRequest();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get { return null; } }
    }

    public static class Caching
    {
        public static bool CleanCache()
        {
            return true;
        }
    }
}
