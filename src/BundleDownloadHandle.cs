/*
 * Downloads an asset bundle or raw file through Unity's WWW and reports the outcome through
 * per-handle callbacks and two static events. DownloadAssetBundle and DownloadAndCache are
 * coroutines that the caller must run. The asset bundle path admits at most one handle at a time
 * through a static slot counter. A handle keeps its slot after a successful load and frees it only
 * when UnloadAssets runs. The loaders read the bundle from the finished request, and the async
 * loader and unloader run as coroutines on the DLC singleton.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class BundleDownloadHandle
{
    public string url = string.Empty;
    public string filename = string.Empty;
    public WWWCallback onComplete;
    public WWWCallback onError;
    /// <summary>
    /// Starts at InProgress, the enum's first member, until a download coroutine sets Failure or
    /// Success.
    /// </summary>
    public DownloadState state;

    public int version;
    /// <summary>
    /// Every loader reads the bundle through this request, so it needs a finished successful
    /// DownloadAssetBundle; while it is null those direct calls throw NullReferenceException.
    /// </summary>
    public WWW www;
    /// <summary>
    /// Holds the start Time.time while a download runs and the elapsed seconds once it ends.
    /// </summary>
    public float loadingTime;

    /// <summary>
    /// Both events start with a no-op handler, so raising them needs no subscriber.
    /// </summary>
    public static event Action<string> OnDownloadStart = a => { };
    public static event Action<string> OnDownloadEnd = a => { };

    public BundleDownloadHandle(string p_url, int p_version, string p_filename, WWWCallback p_onComplete, WWWCallback p_onError)
    {
        url = p_url;
        version = p_version;
        filename = p_filename;
        onComplete = p_onComplete;
        onError = p_onError;

        if (www != null)
        {
            www.Dispose();
            www = null;
        }
    }

    public object LoadAssetSync(string p_assetName)
    {
        return www.assetBundle.Load(p_assetName);
    }

    public object LoadAssetSync(string p_assetName, Type p_type)
    {
        return www.assetBundle.Load(p_assetName, p_type);
    }

    /// <summary>
    /// A null type loads every object in the bundle, otherwise only objects of that type.
    /// </summary>
    public UnityEngine.Object[] LoadAll(Type _type = null)
    {
        if (_type == null)
            return www.assetBundle.LoadAll();
        else
            return www.assetBundle.LoadAll(_type);
    }

    public object LoadMainAsset()
    {
        return www.assetBundle.mainAsset;
    }

    /// <summary>
    /// This class is not a MonoBehaviour, so the DLC singleton hosts the coroutine; the call
    /// returns at once and the asset arrives through p_onLoad.
    /// </summary>
    public void LoadAssetAsync(string p_assetName, Type p_type, LoaderCallback p_onLoad)
    {
        SingletonComponent<DLC>.Instance.StartCoroutine(_LoadAssetAsync(p_assetName, p_type, p_onLoad));
    }

    protected IEnumerator _LoadAssetAsync(string p_assetName, Type p_type, LoaderCallback p_onLoad)
    {
        // Without a request or a loaded bundle the callback still runs, with null, so callers
        // always hear back.
        if (www != null && www.assetBundle != null)
        {
            AssetBundleRequest request = www.assetBundle.LoadAsync(p_assetName, p_type);

            yield return request;

            if (p_onLoad != null)
            {
                p_onLoad.Invoke(request.asset);
            }
        }
        else
        {
            if (p_onLoad != null)
            {
                p_onLoad.Invoke(null);
            }
        }

        yield break;
    }

    /// <summary>
    /// Also hosted on the DLC singleton, so the bundle is released only over later frames.
    /// </summary>
    public void UnloadAssets(bool _allAssets = true)
    {
        SingletonComponent<DLC>.Instance.StartCoroutine(UnloadBundle(_allAssets));
    }

    /// <summary>
    /// Unloads the bundle, waits for the request to finish, then releases it and frees the download
    /// slot it holds, if any.
    /// </summary>
    private IEnumerator UnloadBundle(bool _allAssets = true)
    {
        // A handle with no request does nothing here and releases no slot.
        if (www != null)
        {
            //Unload asset
            if (www.assetBundle != null)
                www.assetBundle.Unload(_allAssets);

            //Wait for end of the loading the asset
            while (!www.isDone)
                yield return null;

            www.Dispose();
            www = null;

            // Only a handle that still holds a slot decrements the shared counter, so repeated
            // unloads can't take it below the real count.
            if (m_holdsSlot)
            {
                Dbg.Assert((0 < s_nAssetBundleCount), "Missing reference.");
                s_nAssetBundleCount--;
                m_holdsSlot = false;
            }
        }
    }

    /// <summary>
    /// Shared by all handles; it counts bundles downloaded or loaded that have not yet been
    /// unloaded or failed.
    /// </summary>
    private static int s_nAssetBundleCount = 0;
    private bool m_holdsSlot = false;
    /// <summary>
    /// With a limit of 1, a second handle waits until the first one fails or is unloaded.
    /// </summary>
    private static int s_nMaxAssetBundle = 1;

    public IEnumerator DownloadAssetBundle()
    {
        // Polls once per frame until a slot frees, then claims it before starting the request.
        while (s_nMaxAssetBundle <= s_nAssetBundleCount)
        {
            yield return null;
        }

        s_nAssetBundleCount++;
        m_holdsSlot = true;

        if (OnDownloadStart != null)
        {
            OnDownloadStart(url);
        }

        loadingTime = Time.time;

        string dlUrl = url;
        if (dlUrl.IndexOf("file://") < 0)
        {
            int index = dlUrl.IndexOf(":");
            if (0 <= index)
            {
                dlUrl = dlUrl.Remove(0, index + 1);
            }

            dlUrl = "file://" + dlUrl;
        }

        www = new WWW(dlUrl);

        while (!www.isDone)
        {
            yield return null;
        }

        loadingTime = Time.time - loadingTime;

        // Both failure paths give the slot back, but OnDownloadEnd is raised only on success.
        if (www.error != null)
        {
            s_nAssetBundleCount--;
            m_holdsSlot = false;
            state = DownloadState.Failure;
            if (onError != null)
            {
                onError(this);
            }

            yield break;
        }
        else
        {
            if (www.assetBundle == null)
            {
                s_nAssetBundleCount--;
                m_holdsSlot = false;
                state = DownloadState.Failure;
                if (onError != null)
                {
                    onError(this);
                }

                yield break;
            }
        }

        // On success the slot stays held until UnloadAssets frees it.
        state = DownloadState.Success;
        if (onComplete != null)
        {
            onComplete(this);
        }

        if (OnDownloadEnd != null)
        {
            OnDownloadEnd(url);
        }

        yield break;
    }

    /// <summary>
    /// Uses the URL as given and takes no slot, so any number can run together; the bytes are
    /// written to disk instead of kept as a bundle.
    /// </summary>
    public IEnumerator DownloadAndCache()
    {
        if (OnDownloadStart != null)
        {
            OnDownloadStart(url);
        }

        loadingTime = Time.time;

        www = new WWW(url);

        while (!www.isDone)
            yield return null;

        loadingTime = Time.time - loadingTime;

        if (www.error != null)
        {
            state = DownloadState.Failure;
            if (onError != null)
            {
                onError(this);
            }

            yield break;
        }
        else
        {
            if (www.bytes == null)
            {
                state = DownloadState.Failure;
                if (onError != null)
                {
                    onError(this);
                }

                yield break;
            }
        }

        // récupère le chemin et le nom du fichier trimé
        // crée le directory
        string pathInCache = DLC.CacheAssetsBasePath + DLC.TrimFilename(filename);
        if (!Directory.Exists(pathInCache))
        {
            Directory.CreateDirectory(pathInCache);
        }

        // onComplete runs only after this write, so its handler can read the cached file.
        File.WriteAllBytes(DLC.CacheAssetsBasePath + filename, www.bytes); //cache it

        state = DownloadState.Success;
        if (onComplete != null)
            onComplete(this);

        if (OnDownloadEnd != null)
        {
            OnDownloadEnd(url);
        }
    }

    public enum DownloadState
    {
        InProgress,
        Failure,
        Success
    }
}
