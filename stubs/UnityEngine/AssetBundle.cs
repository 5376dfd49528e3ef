// Stand-in for the Unity engine's AssetBundle and Caching (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    // A bundle with no assets in it: every load finds nothing.
    public sealed class AssetBundle : Object
    {
        public Object mainAsset { get { return null; } }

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
