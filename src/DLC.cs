/*
 * Keeps a registry of content files, keyed by path relative to the app or cache folder, and loads
 * them on request. CompareAndDownload rebuilds the registry from a text asset listing bundled
 * files, then applies a patch list; any patch file whose cached copy is missing or fails its CRC
 * check is queued and downloaded with a cap on concurrent handles. Callers get content through
 * GetAssetBundle or GetFileData, which subscribe the caller by GameObject instance ID or by string
 * id and load the item on demand. Unload removes one subscription and releases the item once
 * neither subscriber list has entries. The registry starts empty, so lookups made before the
 * rebuild coroutine has run return null or empty results. Items already in the old registry are
 * reused by filename, so their load state and subscribers carry over a rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using System.Xml.Serialization;

using Models;
using UnityEngine;

/// <summary>
/// Singleton component; every download and list-building step runs as a coroutine started on this
/// component.
/// </summary>
public class DLC : SingletonComponent<DLC>
{
    /// <summary>
    /// Plain (non-bundle) files waiting for download, filled by CompareAndDownloadCoroutine and
    /// taken from the front by PerformDownloadProcedure.
    /// </summary>
    List<PatchFileInfo> m_downloadList = new List<PatchFileInfo>();
    /// <summary>
    /// Files ending in .assetbundle waiting for download; they are taken only after m_downloadList
    /// is empty.
    /// </summary>
    List<PatchFileInfo> m_assetBundleList = new List<PatchFileInfo>();
    /// <summary>
    /// Registry keyed by relative filename, for example ui/main.assetbundle, rebuilt on each
    /// CompareAndDownload.
    /// </summary>
    Dictionary<string, DlcItem> m_dlcs = new Dictionary<string, DlcItem>();
    public enum Type
    {
        NormalFile,
        AssetBundleFile,
        Max
    }
    public enum AssetBundleLocation
    {
        PatchServer,
        StreamingAssets,
        Max
    }

    /// <summary>
    /// One registry entry: a reference count of Load calls, two subscriber lists, and either a
    /// bundle handle or an open FileStream. The DLC methods track subscribers and call Unload only
    /// once no subscribers remain; the reference count then decides when resources are released.
    /// </summary>
    public class DlcItem
    {
        string m_filename = string.Empty;
        int m_version = 0;
        string m_url = string.Empty;
        Type m_type = Type.NormalFile;
        /// <summary>
        /// For bundles this becomes true only in InternalSuccessCallback; for plain files it is set
        /// right after the stream opens.
        /// </summary>
        bool m_isLoaded = false;
        /// <summary>
        /// Raised by every Load call, including calls made while a download is in flight or after
        /// loading; Unload releases resources when it falls back to 0.
        /// </summary>
        int m_nRefCount = 0;
        BundleDownloadHandle m_bundle = null;
        #region Normal file loading
        System.IO.FileStream m_file = null;
        #endregion
        
        /// <summary>
        /// GameObject instance IDs; Subscribe rejects duplicates, so each ID appears at most once.
        /// </summary>
        List<int> m_subscribers = new List<int>();
        List<string> m_subscribersId = new List<string>(); // To avoid creating GameObject just to read file.

        /// <summary>
        /// Once an Unload call passes false this stays false for later calls; it is set back to
        /// true only when a plain file is released.
        /// </summary>
        bool m_unloadAllAssets = true;
        

        /// <summary>
        /// Success and fail delegates from one Load request, held until the bundle download reports
        /// back.
        /// </summary>
        private struct Callbacks
        {
            public WWWCallback successCb;
            public WWWCallback failCb;
            public Callbacks(WWWCallback _successCb, WWWCallback _failCb) { successCb = _successCb; failCb = _failCb; }
        }
        /// <summary>
        /// A non-empty list means a bundle download is in flight; Load uses it as that flag.
        /// </summary>
        List<Callbacks> m_callbacks = new List<Callbacks>();

        /// <summary>
        /// The type comes from the extension: a name ending in .assetbundle, in any case, becomes
        /// AssetBundleFile, and anything else becomes NormalFile. Items seeded from the app list
        /// keep the default version 0.
        /// </summary>
        public DlcItem(string p_filename, string p_url, int p_version = 0)
        {
            m_filename = p_filename;
            m_version = p_version;
            m_url = p_url;
            if (DLC.IsAssetBundle(p_filename))
            {
                m_type = Type.AssetBundleFile;
            }
            else
            {
                m_type = Type.NormalFile;
            }
        }

        /// <summary>
        /// Counts a reference, then returns at once if the item is already loaded, without invoking
        /// either callback. If a bundle download is in flight, it only queues the callbacks.
        /// Otherwise it resolves the path and either starts a bundle download or opens the file
        /// synchronously.
        /// </summary>
        public void Load(WWWCallback p_successCallback = null, WWWCallback p_failCallback = null)
        {
            // This is incremented before the early returns, so each call, even one made during a
            // download, adds a reference that Unload has to drop.
            m_nRefCount++;
            if (m_isLoaded)
            {
                return;
            }

            // A second request during a download joins the pending callbacks instead of starting
            // another download of the same bundle.
            if (m_callbacks.Count > 0)
            {
                m_callbacks.Add(new Callbacks(p_successCallback, p_failCallback));
                return;
            }

            // The cached copy, which holds the patched version, is preferred. For
            // ui/main.assetbundle, temporaryCachePath/ui/main.assetbundle is checked first, then
            // streamingAssetsPath/ui/main.assetbundle.
            string cachedPath = DLC.CacheAssetsBasePath + m_filename;
            string uncachePath = DLC.AppAssetsBasePath + m_filename;
            string fullPath = cachedPath;

            if (!File.Exists(fullPath))
                fullPath = uncachePath;

            if (m_type == Type.AssetBundleFile)
            {
                // The callback is queued before the download starts, so any later Load call sees a
                // non-empty list and waits instead of downloading again.
                m_callbacks.Add(new Callbacks(p_successCallback, p_failCallback));
                m_bundle = DLC.Instance.DownloadAssetBundle(
                    fullPath
                    , m_version
                    , m_filename
                    , InternalSuccessCallback
                    , InternalFailCallback);
            }
            else
            {
                #region Normal file loading
                // FileMode.Open throws if the file is missing at the fallback path; that happens
                // before m_isLoaded is set.
                m_file = new FileStream(fullPath, FileMode.Open);
                m_isLoaded = true;
                #endregion
            }
        }

        /// <summary>
        /// Drops one reference and releases the bundle or stream when the count reaches zero. Calls
        /// made when the count is already zero change nothing except the m_unloadAllAssets flag.
        /// </summary>
        public void Unload(bool _allAssets)
        {
            if (m_unloadAllAssets)
            {
                // If this is unloaded twice with _allAssets as false.
                // main game assets still will not be unloaded. 
                // As when a part of the game is unloaded, main assets are usually loaded.
                m_unloadAllAssets = _allAssets;
            }

            // This guard keeps the count from going negative when Unload calls outnumber Load
            // calls.
            if (m_nRefCount == 0)
            {
                return;
            }

            if (--m_nRefCount == 0)
            {
                if (m_type == Type.AssetBundleFile)
                {
                    if (m_bundle != null)
                    {
                        // Passes the accumulated flag rather than the argument, so an earlier
                        // false still applies here.
                        m_bundle.UnloadAssets(m_unloadAllAssets);
                    }
                    m_bundle = null;
                    m_isLoaded = false;
                }
                else
                {
                    #region Normal file reading
                    if (m_file != null)
                    {
                        m_file.Close();
                        m_file = null;
                        m_isLoaded = false;
                    }
                    #endregion

                    // Subscriber lists are cleared only in the plain-file branch; bundle items
                    // keep their lists.
                    ClearAllSubscribers();
                    // This is to prevent unloading of game assets
                    // on ending of subparts of game.
                    m_unloadAllAssets = true;
                }
            }
        }

        public bool IsAssetBundle() { return m_type == Type.AssetBundleFile; }

        public bool IsLoaded() { return m_isLoaded; }

        public BundleDownloadHandle BundleHandle
        {
            get { return m_bundle; }
        }
        #region Normal file loading
        public FileStream FileHandle
        {
            get { return m_file; }
        }
        #endregion

        public void ClearSubscribers() { m_subscribers.Clear(); }
        public void ClearSubscribersId() { m_subscribersId.Clear(); }
        public void ClearAllSubscribers() { ClearSubscribers(); ClearSubscribersId(); }


        /// <summary>
        /// Linear search by instance ID; returns -1 for a null GameObject or when no entry matches.
        /// </summary>
        public int FindInSubscribers(GameObject p_go)
        {
            if (p_go == null)
            {
                return -1;
            }

            int nInstanceId = p_go.GetInstanceID();

            for (int i = 0; i < m_subscribers.Count; i++)
            {
                if (nInstanceId == m_subscribers[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses string equality on each entry and returns the first matching index, or -1 when none
        /// matches.
        /// </summary>
        public int FindInSubscribers(string p_uniqueId)
        {

            for (int i = 0; i < m_subscribersId.Count; i++)
            {
                if (p_uniqueId == m_subscribersId[i])
                {
                    return i;
                }
            }

            return -1;
        }

        public bool IsSubscribed(GameObject p_go) { return FindInSubscribers(p_go) >= 0; }
        public bool IsSubscribed(string p_uniqueId) { return FindInSubscribers(p_uniqueId) >= 0; }
        /// <summary>
        /// Either list being non-empty counts, so a string-id subscriber alone keeps the item from
        /// being unloaded through DLC.Unload.
        /// </summary>
        public bool HasSubscribers() { return m_subscribers.Count > 0 || m_subscribersId.Count > 0; }

        /// <summary>
        /// Idempotent: a null GameObject or an existing subscriber is ignored.
        /// </summary>
        public void Subscribe(GameObject p_go)
        {
            if (IsSubscribed(p_go) || p_go == null)
                return;

            m_subscribers.Add(p_go.GetInstanceID());
        }

        public void Subscribe(string p_uniqueId)
        {
            if (IsSubscribed(p_uniqueId))
                return;

            m_subscribersId.Add(p_uniqueId);
        }

        /// <summary>
        /// Removes the first matching ID. CheckForCleanUp uses this when the GameObject itself can
        /// no longer be found.
        /// </summary>
        public void Unsubscribe(int p_instanceId)
        {
            m_subscribers.Remove(p_instanceId);
        }

        /// <summary>
        /// Removes the entry by the index FindInSubscribers returns; a GameObject that is not
        /// subscribed is ignored.
        /// </summary>
        public void Unsubscribe(GameObject p_go)
        {
            if (!IsSubscribed(p_go))
                return;

            int nIndex = FindInSubscribers(p_go);

            m_subscribers.RemoveAt(nIndex);
        }

        public void Unsubscribe(string p_uniqueId)
        {
            if (!IsSubscribed(p_uniqueId))
                return;

            int nIndex = FindInSubscribers(p_uniqueId);

            m_subscribersId.RemoveAt(nIndex);
        }

        /// <summary>
        /// These return the live internal lists, so changing them changes subscription state
        /// directly.
        /// </summary>
        public List<int> Subscribers { get { return m_subscribers; } }
        public List<string> SubscribersId { get { return m_subscribersId; } }
        /// <summary>
        /// The setters let the rebuild coroutine update the URL and version of a reused item in
        /// place.
        /// </summary>
        public string Filename { get { return m_filename; } set { m_filename = value; } }
        public int Version { get { return m_version; } set { m_version = value; } }
        public string URL { get { return m_url; } set { m_url = value; } }

        /// <summary>
        /// Marks the item loaded and invokes every queued success callback with m_bundle. The queue
        /// is swapped for a fresh list first, so the foreach never walks a list that Load could
        /// append to during a callback.
        /// </summary>
        void InternalSuccessCallback(BundleDownloadHandle p_handle)
        {
            m_isLoaded = true;
            List<Callbacks> callbacks = m_callbacks;
            m_callbacks = new List<Callbacks>();

            foreach (Callbacks cbs in callbacks)
            {
                if (cbs.successCb != null)
                {
                    cbs.successCb(m_bundle);
                }
            }

            callbacks.Clear();
        }

        /// <summary>
        /// If the item was marked loaded, this releases its bundle, then passes the handle to every
        /// queued fail callback. The item ends up unloaded with an empty queue, so a later Load
        /// starts a new download.
        /// </summary>
        void InternalFailCallback(BundleDownloadHandle p_handle)
        {
            if (m_isLoaded)
            {
                m_isLoaded = false;
                m_bundle.UnloadAssets(true);
                m_bundle = null;
            }
            List<Callbacks> callbacks = m_callbacks;
            m_callbacks = new List<Callbacks>();

            foreach (Callbacks cbs in callbacks)
            {
                if (cbs.failCb != null)
                {
                    cbs.failCb(p_handle);
                }
            }

            callbacks.Clear();
        }
    }

    #region VARIABLES
    /// <summary>
    /// Invoked by CompareAndDownloadCoroutine when nothing needs downloading, and by
    /// InternalOnDownloadSuccess after each finished file.
    /// </summary>
    private VoidCallback    m_onSuccess = null;
    /// <summary>
    /// Invoked at most once per failed batch and then cleared.
    /// </summary>
    private VoidCallback    m_onError = null;


    /// <summary>
    /// Progress counters, exposed through FilesDownloadedCount and FilesToDownloadCount.
    /// </summary>
    private int             m_filesDownloadedCount = 0;
    private int             m_fileCount = 0;
    private int             m_filesErrorCount = 0;


    /// <summary>
    /// Public, so it can be set per instance; it caps how many download handles are in flight at
    /// once.
    /// </summary>
    public int              m_simultaneousDownloads = 5;
    /// <summary>
    /// Handles currently downloading; the success and fail handlers remove them, which frees a
    /// slot.
    /// </summary>
    private List<BundleDownloadHandle> m_filesDownloading = new List<BundleDownloadHandle>();
    #endregion

    #region FILE_OPERATION_SERVICES
    /// <summary>
    /// Copies raw UTF-16 code units with no text encoding, two bytes per char, so "ab" becomes 4
    /// bytes.
    /// </summary>
    private static byte[] GetBytes(string p_stringToConvert)
    {
        byte[] bytes = new byte[p_stringToConvert.Length * sizeof(char)];
        System.Buffer.BlockCopy(p_stringToConvert.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    /// <summary>
    /// Reverses GetBytes and expects an even byte count, two bytes for each char.
    /// </summary>
    private static string GetString(byte[] p_bytesToConvert)
    {
        char[] chars = new char[p_bytesToConvert.Length / sizeof(char)];
        System.Buffer.BlockCopy(p_bytesToConvert, 0, chars, 0, p_bytesToConvert.Length);
        return new string(chars);
    }
    #endregion

    #region DOWNLOADING_METHODS
    // This is used to indicate where the assetBundle data is coming from.
    // Two possible origins: PatchServer or StreamingAssets.
    public AssetBundleLocation  m_bundleLocation = AssetBundleLocation.PatchServer;

    // Saves the list of files in saving.lst in the cache folder,
    // one line per file with its filename, url and version.
    private void SaveFileListToCache()
    {
        // Each line has the form filename^url^version; items seeded from the app list are written
        // with version 0.
        string directory = CacheAssetsBasePath;
        string savingNoticeFilename = directory + "saving.lst";
        // The folder is created first because File.CreateText does not create missing directories.
        if(!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
            
        // CreateText overwrites any existing saving.lst.
        StreamWriter writer = File.CreateText(savingNoticeFilename);
        foreach (var item in m_dlcs)
        {
            DlcItem dlcItem = item.Value;
            writer.WriteLine(dlcItem.Filename + "^" + dlcItem.URL + "^" + dlcItem.Version);
        }

        writer.Close();
    }


    /// <summary>
    /// Resets the queues, callbacks and progress counters, starts the rebuild coroutine and returns
    /// true at once; results arrive only through the callbacks. The error count is reset later, in
    /// PerformDownloadProcedure.
    /// </summary>
    public bool CompareAndDownload(List<PatchFileInfo> p_patchList, VoidCallback p_onSuccess, VoidCallback p_onError)
    {
        m_downloadList.Clear();
        m_assetBundleList.Clear();

        m_onSuccess = p_onSuccess;
        m_onError = p_onError;
        m_filesDownloadedCount = 0;
        m_fileCount = 0;

        StartCoroutine(CompareAndDownloadCoroutine(p_patchList));

        return true;
    }

    /// <summary>
    /// Rebuilds m_dlcs in two passes, first from the app's bundle list and then from the patch
    /// list, then queues and downloads every patch file that is missing or stale in the cache. Both
    /// loops yield once more than 16 ms of work has built up, so a long list is spread over several
    /// frames.
    /// </summary>
    IEnumerator CompareAndDownloadCoroutine(List<PatchFileInfo> p_patchList)
    {
        // The old registry is kept so existing items can be reused by filename.
        Dictionary<string, DlcItem> dlcsOld = m_dlcs;
        // Clear to build again.
        m_dlcs = new Dictionary<string, DlcItem>();


        List<string> filesInApp = new List<string>();

        // Waits until GetBundleListAsync has filled filesInApp, which may take several frames.
        yield return StartCoroutine(GetBundleListAsync(filesInApp));
        yield return null;

        // Iterate filesInApp to seed the initial dlc list.
        float start = Time.realtimeSinceStartup;
        foreach(string file in filesInApp)
        {
            // With base /app/StreamingAssets/, the entry /app/StreamingAssets/ui/a.assetbundle
            // becomes the key ui/a.assetbundle.
            string filename = GetRelativePath(file, AppAssetsBasePath);

            DlcItem dlcItem;
            if (false == dlcsOld.TryGetValue(filename, out dlcItem))
            {
                // A new app item uses its listed path as its URL and keeps version 0.
                dlcItem = new DlcItem(filename, file);
            }

            // Dictionary.Add throws if the bundle list holds the same relative name twice.
            m_dlcs.Add(filename, dlcItem);
            
            float now = Time.realtimeSinceStartup;
            if (start + 0.016f < now)
            {   // Can't do more, wait for the next frame
                start = now;  // assume Time doesn't pass over the next 2 lines
                yield return null;
            }
        }
        
        // With an empty patch list the coroutine ends here and invokes neither callback.
        if (p_patchList.Count > 0)
        {
            foreach (PatchFileInfo patchItem in p_patchList)
            {
                // A filename that resolves outside the cache folder, such as ../x, is skipped
                // entirely: it is neither registered nor downloaded.
                if (!IsInsideDirectory(CacheAssetsBasePath, patchItem.filename))
                {
                    continue;
                }

                // A file that exists only in the patch reuses its old item when there is one,
                // otherwise it gets a new item with the patch version.
                if (m_dlcs.ContainsKey(patchItem.filename) == false)
                {
                    DlcItem dlcItem;
                    if (dlcsOld.TryGetValue(patchItem.filename, out dlcItem))
                    {
                        dlcItem.URL = patchItem.url;
                        // int.Parse throws a FormatException on a non-numeric version, which ends
                        // the coroutine.
                        dlcItem.Version = int.Parse(patchItem.version);
                    }
                    else 
                    {
                        dlcItem = new DlcItem(patchItem.filename, patchItem.url, int.Parse(patchItem.version));
                    }

                    m_dlcs.Add(patchItem.filename, dlcItem);
                }
                else
                {
                    // A file shipped in the app and also listed in the patch keeps its item, but
                    // now points at the patch URL and version.
                    DlcItem existingItem = m_dlcs[patchItem.filename];
                    existingItem.URL = patchItem.url;
                    existingItem.Version = int.Parse(patchItem.version);
                }
               
                #region Files are checked for download & not yet downloaded.
                string fullpathInCache = DLC.CacheAssetsBasePath + patchItem.filename;
                
                // The cache copy is checked for existence first, so IsCrcMatch, which opens the
                // file, runs only on files that exist.
                if (File.Exists(fullpathInCache) == false
                    || IsCrcMatch(fullpathInCache, patchItem.checksum) == false)
                {
                    // Splitting by extension means plain files are downloaded before any bundle.
                    if (IsAssetBundle(patchItem.filename))
                    {
                        m_assetBundleList.Add(patchItem);
                    }
                    else
                    {
                        m_downloadList.Add(patchItem);
                    }
                }
                #endregion
                
                float now = Time.realtimeSinceStartup;
                if (start + 0.016f < now)
                {   // Can't do more, wait for the next frame
                    start = now;  // assume Time doesn't pass over the next 2 lines
                    yield return null;
                }
            }
            
            // For example, 3 plain files and 2 bundles give m_fileCount 5.
            m_fileCount = m_downloadList.Count + m_assetBundleList.Count;
            // When nothing needs downloading, success is reported at once and saving.lst is not
            // rewritten.
            if (m_fileCount == 0)
            {
                if (m_onSuccess != null)
                {
                    m_onSuccess();
                }

                yield break;
            }

            yield return null;

            // Saving file list
            SaveFileListToCache();

            // Download all required resources.
            yield return StartCoroutine(PerformDownloadProcedure());
        }
        
    }

    /// <summary>
    /// Each frame, while fewer than m_simultaneousDownloads handles are in flight, it starts one
    /// download. It stops once the downloaded count reaches m_fileCount or any download fails.
    /// After a failure it waits for the in-flight handles to settle, then reports the error once.
    /// On full success it simply ends, because InternalOnDownloadSuccess has already reported each
    /// finished file.
    /// </summary>
    IEnumerator PerformDownloadProcedure()
    {
        m_filesDownloading.Clear();

        m_filesErrorCount = 0;
        // With m_fileCount 5, the loop ends after the fifth success or at the first failure.
        while (false == ((m_fileCount <= m_filesDownloadedCount) 
                || (m_filesErrorCount > 0)) /* Some downloads failed. */)
        {
            // At most one download starts per frame, so with a cap of 5 the first five start over
            // five consecutive frames.
            if (m_filesDownloading.Count < m_simultaneousDownloads)
            {
                if (m_downloadList.Count > 0)
                {
                    // Queues are taken first in, first out, and plain files before bundles.
                    PatchFileInfo patchItem = m_downloadList[0];
                    m_downloadList.RemoveAt(0);

                    m_filesDownloading.Add(
                        DownloadNormalAssets(
                        patchItem.url
                        , patchItem.filename
                        , InternalOnDownloadSuccess
                        , InternalOnDownloadFail));
                }
                else if (m_assetBundleList.Count > 0)
                {
                    PatchFileInfo patchItem = m_assetBundleList[0];
                    m_assetBundleList.RemoveAt(0);

                    // Bundles are fetched through DownloadNormalAssets as well, with version 0.
                    m_filesDownloading.Add(
                        DownloadNormalAssets(
                        patchItem.url
                        , patchItem.filename
                        , InternalOnDownloadSuccess
                        , InternalOnDownloadFail));
                }
            }
            yield return null;
        }

        if (m_filesErrorCount > 0)
        {
            // Polls every 2 seconds until the handlers have removed every in-flight handle, so the
            // error is reported after all downloads have finished.
            while (m_filesDownloading.Count > 0)
            {
                yield return new WaitForSeconds(2f);
            }
            
            if (m_onError != null)
            {
                m_onError();
                // Cleared, so a batch reports its error once.
                m_onError = null;
            }

            yield break;
        }
    }
	
	/// <summary>
	/// These pair as progress, for example 3 of 5 files downloaded.
	/// </summary>
	public int FilesDownloadedCount {get{return m_filesDownloadedCount;}}
	public int FilesToDownloadCount {get{return m_fileCount;}}
    #endregion


    /// <summary>
    /// Returns null for an unknown key or a plain file. Otherwise it subscribes the requester and
    /// returns the item's handle, calling the success callback at once when the bundle is already
    /// available. Load is reached only while the item is not loaded, so requests made during a
    /// download each add a reference, while requests made after success do not.
    /// </summary>
    public BundleDownloadHandle GetAssetBundle(GameObject p_requestor, string p_assetBundleKey,
        WWWCallback p_successCallback = null, WWWCallback p_failCallback = null)
    {
        DlcItem dlcItem = null;
        if(m_dlcs.TryGetValue(p_assetBundleKey, out dlcItem))
        {


            if (dlcItem.IsAssetBundle() == false)
            {
                return null;
            }

            if (dlcItem.IsSubscribed(p_requestor) == false)
            {
                dlcItem.Subscribe(p_requestor);
            }
        
            // A finished handle answers immediately, before the IsLoaded check.
            if(dlcItem.BundleHandle != null && dlcItem.BundleHandle.state == BundleDownloadHandle.DownloadState.Success)
            {
                if(p_successCallback != null)
                {
                    p_successCallback(dlcItem.BundleHandle);
                }
                return dlcItem.BundleHandle;
            }

            if (dlcItem.IsLoaded() == false)
            {
                dlcItem.Load(p_successCallback, p_failCallback);
                // During an in-flight download this is the handle created by the first request;
                // the callbacks run when the download reports back.
                return dlcItem.BundleHandle;
            }
            else
            {
                if(p_successCallback != null)
                {
                    p_successCallback(dlcItem.BundleHandle);
                }
                return dlcItem.BundleHandle;
            }
        }
        return null;
    }

    // To load assetbundle without creating dummy GameObjects. 
    // Use case: to load assetbundle from other assetbundles being loaded.
    public BundleDownloadHandle GetAssetBundle(string p_uId, string p_assetBundleKey,
        WWWCallback p_successCallback = null, WWWCallback p_failCallback = null)
    {
        // Same flow as the GameObject overload, except the id goes into the separate string-id
        // list.
        DlcItem dlcItem = null;
        if (m_dlcs.TryGetValue(p_assetBundleKey, out dlcItem))
        {
            if (dlcItem.IsAssetBundle() == false)
            {
                return null;
            }

            if (dlcItem.IsSubscribed(p_uId) == false)
            {
                dlcItem.Subscribe(p_uId);
            }

            if (dlcItem.BundleHandle != null && dlcItem.BundleHandle.state == BundleDownloadHandle.DownloadState.Success)
            {
                if (p_successCallback != null)
                {
                    p_successCallback(dlcItem.BundleHandle);
                }
                return dlcItem.BundleHandle;
            }

            if (dlcItem.IsLoaded() == false)
            {
                dlcItem.Load(p_successCallback, p_failCallback);
                return dlcItem.BundleHandle;
            }
            else
            {
                if (p_successCallback != null)
                {
                    p_successCallback(dlcItem.BundleHandle);
                }
                return dlcItem.BundleHandle;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns every key that contains the pattern, plain files included, using case-sensitive
    /// ordinal matching; an empty pattern matches every key.
    /// </summary>
    public List<string> GetAssetBundleList(string p_pattern)
    {
        List<string> assetBundles = new List<string>();
        foreach(var item in m_dlcs)
        {
            if (false == item.Key.Contains(p_pattern)) continue;

            assetBundles.Add(item.Key);
        }
        return assetBundles;
    }

    /// <summary>
    /// Returns the first matching key in dictionary enumeration order, which the Dictionary type
    /// does not guarantee; returns an empty string when nothing matches.
    /// </summary>
    public string GetAssetBundle(string _pattern)
    {
        foreach (var item in m_dlcs)
        {
            if (item.Key.Contains(_pattern))
            {
                return item.Key;
            }
        }
        return string.Empty;
    }

    // _pattern is just the identifier of the character, 
    // Eg. leona, garnier, etc.
    public string GetCharacterBase(string _pattern)
    {
        // Both sides are lowercased, so Leona matches a key containing LEONA, and the key is
        // returned as stored.
        string _keytofind = _pattern.ToLower();
        foreach (var item in m_dlcs)
        {
            string _key = item.Key.ToLower();

            if (_key.Contains(_keytofind))
            {
                return item.Key;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Loads the file with the specified key and returns a String.
    /// </summary>
    /// <param name="p_requestor">P_requestor.</param>
    /// <param name="p_fileKey">P_file key.</param>
    public string GetFile(GameObject p_requestor, string p_fileKey)
    {
        // Decodes the bytes as UTF-8; a null result from GetFileData is passed through as null.
        byte[] bytes = GetFileData(p_requestor, p_fileKey);
        if (bytes == null)
            return null;

        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Loads the file with the specified key (and binds it to the Loading object passed) and returns a byte array.
    /// </summary>
    /// <param name="p_requestor">Loader.</param>
    /// <param name="p_fileKey">Key of the file to Load.</param>
    /// <returns>Byte array of the file content.</returns>
    public byte[] GetFileData(GameObject p_requestor, string p_fileKey)
    {
        // Returns null for an unknown key or for a bundle. A null requester is allowed: the file
        // is still loaded, just without a subscriber. Load is called only while the item is not
        // loaded, so repeated reads add one reference in total.
        DlcItem dlcItem = null;

        // Try to retrieve the file with the specified key from the Dlc list
        if (!m_dlcs.TryGetValue(p_fileKey, out dlcItem))
            return null;

        // Check the file is an Asset Bundle
        if (dlcItem.IsAssetBundle() == true)
            return null;

        // Subscribe the Loader to the File
        if(p_requestor != null && dlcItem.IsSubscribed(p_requestor) == false)
        {
            dlcItem.Subscribe(p_requestor);
        }

        // Load the file
        if (dlcItem.IsLoaded() == false)
            dlcItem.Load();

        //=========================
        // Read the File Content
        byte[] bytes = new byte[dlcItem.FileHandle.Length];
        // The stream stays open between calls, so its position is reset and each call reads the
        // whole file again.
        dlcItem.FileHandle.Position = 0;
        dlcItem.FileHandle.Read(bytes, 0, (int)dlcItem.FileHandle.Length);
        return bytes;
    }

    #region Unloading
    public void Unload(GameObject p_requestor, string p_key, bool _allAssets = true)
    {
        // Drops the requester's subscription, then releases one reference only if neither
        // subscriber list has entries left. A null requester skips the unsubscribe but can still
        // trigger the release.
        DlcItem dlcItem = null;

        // Try to retrieve the file with the specified key from the Dlc list
        if (!m_dlcs.TryGetValue(p_key, out dlcItem))
            return;

        // unsubscribe the Loader from the File
        if (p_requestor != null && dlcItem.IsSubscribed(p_requestor))
        {
            dlcItem.Unsubscribe(p_requestor);
        }

        // Unload the file
        if (!dlcItem.HasSubscribers())
            dlcItem.Unload(_allAssets);
    }

    public void Unload(string p_uniqueId, string p_key, bool _allAssets = true)
    {
        // Same as the GameObject overload, but for string-id subscribers.
        DlcItem dlcItem = null;

        // Try to retrieve the file with the specified key from the Dlc list
        if (!m_dlcs.TryGetValue(p_key, out dlcItem))
            return;

        // unsubscribe the Loader from the File
        if (p_uniqueId != null && dlcItem.IsSubscribed(p_uniqueId))
        {
            dlcItem.Unsubscribe(p_uniqueId);
        }

        // Unload the file
        if (!dlcItem.HasSubscribers())
            dlcItem.Unload(_allAssets);
    }

    /// <summary>
    /// Calls Unload(true) once per item, which drops one reference each; items that were loaded
    /// several times keep their remaining references. Subscriber lists are not touched here.
    /// </summary>
    public void UnloadAll()
    {
        foreach(var item in m_dlcs)
        {
            DlcItem dlcItem = item.Value;
            dlcItem.Unload(true);
        }
        // Collecting managed garbage first lets Resources.UnloadUnusedAssets find more assets that
        // are no longer referenced.
        GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    // This is an incomplete feature. To unload noticed that is not used by in the scene.
    public void CheckForCleanUp()
    {
        // FindObjectsOfType returns only active objects, so a subscriber on an inactive GameObject
        // is treated as gone.
        UnityEngine.Object[] objects = FindObjectsOfType(typeof(GameObject));
        List<DlcItem> subscrediedButUsed = new List<DlcItem>();
        foreach (var item in m_dlcs)
        {
            DlcItem dlcItem = item.Value;
            if (dlcItem.Subscribers.Count > 0)
            {
                List<int> usedSubscribers = new List<int>();
                foreach (int subscriberId in dlcItem.Subscribers)
                {
                    GameObject subscriber = (GameObject)FindObjectInCollection(objects, subscriberId);
                    if (subscriber == null)
                    {
                        usedSubscribers.Add(subscriberId);
                        // An item is added once for each missing subscriber, so it can appear in
                        // this list more than once.
                        subscrediedButUsed.Add(dlcItem);
                    }
                }
                // Removal happens after the scan, because removing from Subscribers while
                // iterating it would throw.
                foreach (int unusedSubscriber in usedSubscribers)
                {
                    dlcItem.Unsubscribe(unusedSubscriber);
                }
                usedSubscribers = null;
            }
        }

        foreach (DlcItem dlcItem in subscrediedButUsed)
        {
            if (dlcItem.Subscribers.Count < 0)
            {
                dlcItem.Unload(true);
            }
        }
    }

    /// <summary>
    /// Linear search by instance ID; returns null for a null array or when no object matches.
    /// </summary>
    UnityEngine.Object FindObjectInCollection(UnityEngine.Object[] p_objects, int p_instanceId)
    {
        if (p_objects == null)
            return null;

        foreach (UnityEngine.Object item in p_objects)
        {
            if (p_instanceId == item.GetInstanceID())
            {
                return item;
            }
        }
        return null;
    }

    #endregion

    /// <summary>
    /// Parses the string version with int.Parse, which throws on non-numeric text, then behaves
    /// like the int overload.
    /// </summary>
    BundleDownloadHandle DownloadAssetBundle(string p_url, string p_version,
        string p_filename, WWWCallback p_onCompleteCallback, WWWCallback p_onErrorCallback)
    {
        BundleDownloadHandle handle = new BundleDownloadHandle(p_url, int.Parse(p_version), p_filename, p_onCompleteCallback, p_onErrorCallback);
        StartCoroutine(handle.DownloadAssetBundle());
        return handle;
    }

    /// <summary>
    /// Creates the handle, starts its download coroutine on this component and returns the handle
    /// before the download finishes.
    /// </summary>
    BundleDownloadHandle DownloadAssetBundle(string p_url, int p_version,
        string p_filename, WWWCallback p_onCompleteCallback, WWWCallback p_onErrorCallback)
    {
        BundleDownloadHandle handle = new BundleDownloadHandle(p_url, p_version, p_filename, p_onCompleteCallback, p_onErrorCallback);
        StartCoroutine(handle.DownloadAssetBundle());
        return handle;
    }

    /// <summary>
    /// Uses version 0 and runs the handle's DownloadAndCache coroutine instead of
    /// DownloadAssetBundle.
    /// </summary>
    BundleDownloadHandle DownloadNormalAssets(string p_url,
        string p_filename, WWWCallback p_onCompleteCallback, WWWCallback p_onErrorCallback)
    {
        BundleDownloadHandle handle = new BundleDownloadHandle(p_url, 0, p_filename, p_onCompleteCallback, p_onErrorCallback);
        StartCoroutine(handle.DownloadAndCache());
        return handle;
    }

    #region UTIL_METHODS
    /// <summary>
    /// The trailing slash lets callers append a relative filename directly.
    /// </summary>
    public static string CacheAssetsBasePath
    {
        get
        {
            string directory = Application.temporaryCachePath + "/";
            return directory;
        }
    }

    public static string AppAssetsBasePath
    {
        get
        {
            string directory = Application.streamingAssetsPath + "/";
            return directory;
        }
    }


    /// <summary>
    /// Only the expected checksum is lowercased; the generated string is compared exactly as
    /// Services.ByteToString returns it.
    /// </summary>
    public static bool IsCrcMatch(string p_filepath, string p_crc)
    {
        string crc = GenerateCrc(p_filepath);

        return (0 == crc.CompareTo(p_crc.ToLower()));
    }
    /// <summary>
    /// Hashes the whole file with Crc32; the using block closes the stream even if hashing throws.
    /// File.Open throws when the file is missing.
    /// </summary>
    public static string GenerateCrc(string p_filepath)
    {
        string crc = string.Empty;
        using (FileStream fopen = File.Open(p_filepath, FileMode.Open))
        {
            crc = Services.ByteToString(Crc32.ComputeHash(fopen));
        }
        return crc;
    }


    /// <summary>
    /// The comparison ignores case under the current culture, so A.AssetBundle also counts.
    /// </summary>
    public static bool IsAssetBundle(string p_filename)
    {
        string filename = p_filename;
        return filename.EndsWith(".assetbundle", StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Returns the directory part including its trailing slash, so ui/icons/a.png gives ui/icons/;
    /// a name with no forward slash is returned unchanged.
    /// </summary>
    public static string TrimFilename(string p_fullfilename)
    {
        string fullFilename = p_fullfilename;

        int nIndex = fullFilename.LastIndexOf('/');

        if (nIndex < 0)
        {
            return p_fullfilename;
        }

        string filename = fullFilename.Substring(0, nIndex + 1);
        return filename;
    }

    #endregion

    #region HANDLERS
    /// <summary>
    /// Counts one finished file, frees a slot for PerformDownloadProcedure and invokes m_onSuccess
    /// after every file.
    /// </summary>
    void InternalOnDownloadSuccess(BundleDownloadHandle p_handle)
    {
        m_filesDownloadedCount++;
        m_filesDownloading.Remove(p_handle);

        if (m_onSuccess != null)
        {
            m_onSuccess();
        }
    }

    /// <summary>
    /// The raised error count ends the download loop the next time it checks its condition.
    /// </summary>
    void InternalOnDownloadFail(BundleDownloadHandle p_handle)
    {
        m_filesDownloading.Remove(p_handle);
        m_filesErrorCount++;
    }
    #endregion

    #region public methods
    /// <summary>
    /// Recursively deletes every file under the cache folder except the names GetFilesInDirectory
    /// filters out; folders stay. Caching.CleanCache then clears Unity's own cache.
    /// Directory.GetFiles throws if the cache folder does not exist.
    /// </summary>
    public static void ClearCache()
    {
        List<string> files = GetFilesInDirectory(CacheAssetsBasePath);
        foreach (string file in files)
        {
            File.Delete(file);
        }
        Caching.CleanCache();
    }
    #endregion

    #region private methods
    /// <summary>
    /// Recursive listing; a path containing .meta, .svn or .DS_Store anywhere is skipped, so
    /// a.metadata is skipped too. Backslashes become forward slashes.
    /// </summary>
    static List<string> GetFilesInDirectory(string p_directory, bool p_relative = false, string p_pattern = "*.*")
    {
        Dbg.Log("DLC.GetFilesInDirectory. Directory: " + p_directory, Dbg.NBLogType.COMMON_LOG);
        List<string> files = new List<string>();

        string[] bundlefiles = Directory.GetFiles(p_directory, p_pattern, SearchOption.AllDirectories);
        for (int i = 0; i < bundlefiles.Length; i++)
        {
            // Ignore meta files.
            if (bundlefiles[i].Contains(".meta") || bundlefiles[i].Contains(".svn") || bundlefiles[i].Contains(".DS_Store"))
            {
                continue;
            }
          
            bundlefiles[i] = bundlefiles[i].Replace('\\', '/');
            files.Add(bundlefiles[i]);
        }
                
        Dbg.Log("DLC.GetFilesInDirectory. Return: " + files, Dbg.NBLogType.COMMON_LOG);
        return files;
    }

    /// <summary>
    /// Synchronous reader for the Resources text asset Utils/assetbundleInfo, one entry per line;
    /// returns an empty list when the asset is missing.
    /// </summary>
    static List<string> GetBundleList()
    {
        string bundleListPath = "Utils/assetbundleInfo";
        TextAsset bundleListAsset = Resources.Load(bundleListPath, typeof(TextAsset)) as TextAsset;
        List<string> bundleList = new List<string>();
        if (bundleListAsset != null)
        {
            StringReader reader = new StringReader(bundleListAsset.text);
            string file = reader.ReadLine();
            while (file != null)
            {               
                bundleList.Add(file);
                file = reader.ReadLine();
            }
        }
        return bundleList;
    }

    /** Replaces GetBundleList to be able to create the list piecemeal,
     * rather than building the entire list in a single frame.
     * So there are
     *      yields at the top of bigger loops.
     *      null time counting,  (StartTm = Time.realTimeSinceStartup)
     **/
    IEnumerator GetBundleListAsync(List<string> bundleList)
    {
        // Results go into the caller's list, because an iterator cannot return a value. A missing
        // asset leaves the list unchanged, and blank lines are added as empty entries.
        string bundleListPath = "Utils/assetbundleInfo";
        TextAsset bundleListAsset = Resources.Load(bundleListPath, typeof(TextAsset)) as TextAsset;
        
        yield return null;
        
        float start = Time.realtimeSinceStartup;  // null start
        if (bundleListAsset != null)
        {
            StringReader reader = new StringReader(bundleListAsset.text);
            string file = reader.ReadLine();
            while (file != null)
            {
                bundleList.Add(file);
                float now = Time.realtimeSinceStartup;
                if (start + 0.016f < now )
                {   // pause as needed
                    start = now;
                    yield return null;
                }

                file = reader.ReadLine();
            }
        }
    }

    /// <summary>
    /// Both paths are resolved with GetFullPath so that .. segments collapse, then compared by
    /// ordinal prefix. With base /tmp/c/, the name ../x resolves to /tmp/x and is rejected. Null or
    /// malformed input returns false.
    /// </summary>
    private static bool IsInsideDirectory(string p_baseDirectory, string p_filename)
    {
        if (p_filename == null)
            return false;
        try
        {
            string basePath = Path.GetFullPath(p_baseDirectory);
            // The trailing separator keeps a base like /cache from matching /cache2/file.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, p_filename));
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Normalizes slashes and removes the first occurrence of the base wherever it appears:
    /// /app/sa/ui/a.txt with /app/sa/ gives ui/a.txt. The path comes back unchanged when the base
    /// is absent or not shorter than it.
    /// </summary>
    public static string GetRelativePath(string p_fullFile, string p_fromDirectory)
    {
        p_fullFile = p_fullFile.Replace('\\', '/');
        p_fromDirectory = p_fromDirectory.Replace('\\', '/');
        int nIndex = p_fullFile.IndexOf(p_fromDirectory);
        if (nIndex >= 0 && p_fromDirectory.Length < p_fullFile.Length)
        {
            p_fullFile = p_fullFile.Remove(nIndex, p_fromDirectory.Length);
        }
        return p_fullFile;
    }
    #endregion
}
