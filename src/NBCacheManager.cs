/*
 * Keeps downloaded files in a disk cache under Unity's temporary cache folder, with an index file
 * that records each file's last access time, subfolder, hash text and lifetime in days. GetFile
 * either serves the cached bytes or starts a download coroutine on the JobManager singleton.
 * Requests that arrive while a file is downloading are queued on its entry, and Docallback answers
 * them all at once. Entries are keyed by filename alone, so the same filename under two folders or
 * URLs shares one entry. The in-memory index starts empty, so until Initialize loads it, every
 * request downloads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using System.Collections;

public class NBCacheManager
{
    /// <summary>
    /// Called once per request with the success flag, "Success" or an error text, the file bytes
    /// (null on failure), and the caller's two values returned unchanged.
    /// </summary>
    public delegate void DownloadCallback(bool p_bSuccess, string p_szError, byte[] p_fileContent, object p_arg1, object p_arg2);

    /// <summary>
    /// Kept in memory only; the index file does not store it, so entries loaded from disk take
    /// value 0, READY.
    /// </summary>
    public enum EDOWNLOAD_STATUS
    {
        READY = 0,
        ERROR = 1,
        DOWNLOADING = 2
    }

    /// <summary>
    /// One queued request: the callback plus the two opaque values to pass back to it.
    /// </summary>
    protected class CallbackInfo
    {
        private DownloadCallback m_pCallback;
        private System.Object m_arg1;
        private System.Object m_arg2;

        public CallbackInfo(DownloadCallback p_callback, System.Object p_arg1, System.Object p_arg2)
        {
            this.m_pCallback = p_callback;
            this.m_arg1 = p_arg1;
            this.m_arg2 = p_arg2;
        }

        public DownloadCallback Callback
        {
            get { return m_pCallback; }
            set { m_pCallback = value; }
        }

        public System.Object Variable1
        {
            get { return m_arg1; }
            set { m_arg1 = value; }
        }

        public System.Object Variable2
        {
            get { return m_arg2; }
            set { m_arg2 = value; }
        }
    };

    /// <summary>
    /// In-memory index entry for one cached filename. Every field except Status and CallbackList is
    /// written to the index file.
    /// </summary>
    protected class NBFileInfo
    {
        public NBFileInfo()
        {

        }

        /// <summary>
        /// The timestamp is in DateTime.ToBinary form. GetFile passes 0, which gives
        /// DateTime.MinValue for an entry whose download has not finished.
        /// </summary>
        public NBFileInfo(System.Int64 p_nLastAccess, string p_szDir, string p_szHash, int p_nValidPeriod)
        {
            m_cLastAccess = DateTime.FromBinary(p_nLastAccess);
            this.m_szDir = p_szDir;
            this.m_szHash = p_szHash;
            this.m_nValidPeriod = p_nValidPeriod;
        }

        public DateTime LastAccess
        {
            get { return m_cLastAccess; }
            set { m_cLastAccess = value; }
        }

        public string Hash
        {
            get { return m_szHash; }
            set { m_szHash = value; }
        }

        public int ValidPeriod
        {
            get { return m_nValidPeriod; }
            set { m_nValidPeriod = value; }
        }

        public string Dir
        {
            get { return m_szDir; }
            set { m_szDir = value; }
        }

        public EDOWNLOAD_STATUS Status
        {
            get { return m_eDownloadStatus; }
            set { m_eDownloadStatus = value; }
        }

        /// <summary>
        /// Requests waiting on this file, or null when there are none; Docallback calls them and
        /// then sets it back to null.
        /// </summary>
        public List<CallbackInfo> CallbackList
        {
            get { return m_listCallback; }
            set { m_listCallback = value; }
        }
        DateTime m_cLastAccess;
        string m_szDir;
        string m_szHash;
        EDOWNLOAD_STATUS m_eDownloadStatus;
        List<CallbackInfo> m_listCallback;
        /// <summary>
        /// Lifetime in days, added to LastAccess by Initialize to decide whether the file has
        /// expired.
        /// </summary>
        int m_nValidPeriod = 30;
    };

    /// <summary>
    /// Created eagerly on first use of the class; the public constructor still allows separate
    /// instances, each with its own index.
    /// </summary>
    private static NBCacheManager m_Instance = new NBCacheManager();

    public static NBCacheManager Instance
    {
        get
        {
            return m_Instance;
        }
    }
    /// <summary>
    /// Maps each filename to its entry and is the only record of what is cached; SaveCacheIndex
    /// writes it to disk.
    /// </summary>
    Dictionary<string, NBFileInfo> m_dictCache = new Dictionary<string, NBFileInfo>();
    /// <summary>
    /// Every cached file and the index sit under this folder. Subfolders are appended to it
    /// directly, so they need to end with '/'.
    /// </summary>
    string CACHE_PATH = Application.temporaryCachePath + "/Cache/";
    string CACHE_INDEX_NAME = "cacheindex.bin";

    public NBCacheManager ()
    {

    }

    public bool Initialize()
    {
        if (LoadCacheIndex() == false)
        {
            m_dictCache = new Dictionary<string,NBFileInfo>();
        }
        else
        {
            List<string> m_listRemovingFile = new List<string>();

            foreach (KeyValuePair<string, NBFileInfo> entry in m_dictCache)
            {
                // A file expires when LastAccess plus ValidPeriod days is earlier than now:
                // accessed on day 1 with 14 days, it is deleted from day 15 on. An entry saved
                // mid-download has DateTime.MinValue and expires at the next Initialize.
                int nResult = entry.Value.LastAccess.AddDays(entry.Value.ValidPeriod).CompareTo(DateTime.Now);

                if (nResult < 0)
                {
                    DeleteFile(entry.Value.Dir, entry.Key);

                    // Keys are collected and removed in the second loop, because a Dictionary
                    // cannot be changed while it is being enumerated.
                    m_listRemovingFile.Add(entry.Key);
                }
            }

            foreach (string szRemovingFile in m_listRemovingFile)
            {
                m_dictCache.Remove(szRemovingFile);
            }
        }

        return true;
    }

    /// <summary>
    /// Synchronous lookup that never downloads. It returns bytes only for a READY entry whose file
    /// exists, without checking hash or age and without updating LastAccess.
    /// </summary>
    public byte[] GetFileFromCacheOnly(string p_szDir, string p_szFilename)
    {
        NBFileInfo fileInfo = null;

        if (m_dictCache != null && m_dictCache.TryGetValue(p_szFilename, out fileInfo) && fileInfo.Status == EDOWNLOAD_STATUS.READY)
        {
            // Adds the '/' between folder and name here, so the folder is expected without a
            // trailing slash.
            byte[] content = GetFileContent(p_szDir + "/", p_szFilename);

            if (content == null)
            {
                return null;
            }

            return content;
        }

        return null;
    }
    
    public void GetFile(string p_szUrl, string p_szDir, string p_szFilename, string p_szMD5, DownloadCallback p_callback, System.Object p_arg1 = null, System.Object p_arg2 = null, int p_nValidPeriod = 14)
    {
        if (p_szUrl == null || p_szFilename == null)
        {
            Dbg.LogError("[NBCacheManager::GetFile] one or more of the essential arguments is null", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        // Ensures a trailing '/': "ui" becomes "ui/". An empty string stays empty, because
        // LastIndexOf returns -1, which equals Length - 1.
        if (p_szDir != null && p_szDir.LastIndexOf('/') != p_szDir.Length - 1)
        {
            p_szDir += '/';
        }

        Dbg.Log("[NBCacheManager::GetFile]\n\tUrl: " + p_szUrl + "\n\tDir:" + p_szDir + "\n\tFilename: " + p_szFilename, Dbg.NBLogType.COMMON_LOG);

        NBFileInfo fileInfo = null;

        // A known filename goes through RetrieveCache, which chooses between the cached copy,
        // queueing and downloading again. The existing entry's folder and URL are not compared.
        if (m_dictCache.TryGetValue(p_szFilename, out fileInfo))
        {
            SingletonComponent<JobManager>.Instance.StartCoroutine(RetrieveCache(p_szUrl, p_szDir, p_szFilename, p_szMD5, p_nValidPeriod, fileInfo, p_callback, p_arg1, p_arg2));
        }
        else
        {
            // The entry is registered as DOWNLOADING, with its callback queued, before the
            // download starts. A second request for the same file in the meantime is then queued
            // instead of starting another download.
            NBFileInfo fileInfoNew = new NBFileInfo(0, p_szDir, string.Empty, p_nValidPeriod);

            fileInfoNew.Status = EDOWNLOAD_STATUS.DOWNLOADING;

            AddToCallbackList(fileInfoNew, p_callback, p_arg1, p_arg2);

            m_dictCache.Add(p_szFilename, fileInfoNew);

            // The index is saved with this unfinished entry; its MinValue access time makes
            // Initialize expire it on the next run.
            SaveCacheIndex();

            SingletonComponent<JobManager>.Instance.StartCoroutine(DownloadFile(p_szUrl, p_szDir, p_szFilename, p_szMD5, p_nValidPeriod, fileInfoNew));
        }
    }

    IEnumerator RetrieveCache(string p_url, string p_dir, string p_filename, string p_szMD5, int p_nValidPeriod, NBFileInfo p_fileInfo, DownloadCallback p_callback, System.Object p_arg1, System.Object p_arg2)
    {
        if (p_fileInfo.Status == EDOWNLOAD_STATUS.READY)
        {
            // The cached copy is used only when the caller gives an MD5 equal to the stored hash.
            // With no MD5, or an empty stored hash, the file is always fetched again.
            if (p_szMD5 == null || p_fileInfo.Hash.CompareTo(string.Empty) == 0 || p_szMD5.CompareTo(p_fileInfo.Hash) != 0)
            {
                Dbg.Log("[NBCacheManager::RetrieveCache] hash not given or hash mis-matched. redownloading the file", Dbg.NBLogType.COMMON_LOG);

                AddToCallbackList(p_fileInfo, p_callback, p_arg1, p_arg2);

                // StartCoroutine runs DownloadFile up to its first yield right away, so the entry
                // is already DOWNLOADING and later requests get queued.
                SingletonComponent<JobManager>.Instance.StartCoroutine(DownloadFile(p_url, p_dir, p_filename, p_szMD5, p_nValidPeriod, p_fileInfo));

                yield break;
            }

            byte[] content = GetFileContent(p_dir, p_filename);

            yield return null;// wait for a frame;

            // A file missing from disk also falls back to downloading, with this request queued on
            // the entry.
            if (content == null)
            {
                AddToCallbackList(p_fileInfo, p_callback, p_arg1, p_arg2);

                SingletonComponent<JobManager>.Instance.StartCoroutine(DownloadFile(p_url, p_dir, p_filename, p_szMD5, p_nValidPeriod, p_fileInfo));

                yield break;
            }

            // The new access time stays in memory until the next SaveCacheIndex.
            p_fileInfo.LastAccess = DateTime.Now;

            Dbg.Log("[NBCacheManager::RetrieveCache] file exists, returning cached version", Dbg.NBLogType.COMMON_LOG);

            // A cache hit answers only this caller directly; the queued list is not touched.
            p_callback(true, "Success", content, p_arg1, p_arg2);
        }
        else if (p_fileInfo.Status == EDOWNLOAD_STATUS.DOWNLOADING)
        {
            AddToCallbackList(p_fileInfo, p_callback, p_arg1, p_arg2);
        }
        else
        {
            // ERROR stays on the entry in memory, so later requests for this filename in the same
            // session fail here without a new download.
            p_callback(false, "file failed to download", null, p_arg1, p_arg2);
        }
    }

    static void AddToCallbackList(NBFileInfo p_fileInfo, DownloadCallback p_callback, System.Object p_arg1, System.Object p_arg2)
    {
        if (p_fileInfo == null)
        {
            return;
        }

        if (p_fileInfo.CallbackList == null)
        {
            p_fileInfo.CallbackList = new List<CallbackInfo>();
        }

        p_fileInfo.CallbackList.Add(new CallbackInfo(p_callback, p_arg1, p_arg2));
    }

    string ProcessURL (string p_url)
    {
        int nStart = p_url.IndexOf("://") + 3;
        string szNew = p_url.Substring(nStart).Replace("//","/");
        string szURL = p_url.Substring(0,nStart) + szNew;
        Dbg.Log("New URL : "+szURL, Dbg.NBLogType.COMMON_LOG);
        return szURL;
    }
    
    IEnumerator DownloadFile(string p_url, string p_dir, string p_filename, string p_szMD5, int p_nValidPeriod, NBFileInfo p_fileInfo)
    {
        if (p_fileInfo != null)
        {
            p_fileInfo.Status = EDOWNLOAD_STATUS.DOWNLOADING;
        }

        string url = ProcessURL(p_url);

        WWW request = new WWW(url);

        if (request == null)
        {
            Docallback(p_fileInfo, false, "unable to create web request", null);

            yield break;
        }

        Dbg.Log("[NBCacheManager::DownloadFile] Downloading: " + url, Dbg.NBLogType.COMMON_LOG);

        // Unity's WWW request is yielded, so the coroutine resumes only once the transfer has
        // finished or failed.
        yield return request; // wait for web request to complete;

        // A request error marks the entry ERROR and fails every queued callback; nothing is
        // written to disk.
        if (request.error != null)
        {
            Docallback(p_fileInfo, false, request.error, null);

            yield break;
        }

        MD5 hasher = MD5.Create();
        // The hash of the downloaded bytes is turned into text by Services.ByteToString and
        // compared with the caller's MD5. A null MD5 skips the check. The computed text is what
        // the entry stores as its hash.
        byte[] hash = hasher.ComputeHash(request.bytes);

        string szHash = Services.ByteToString(hash);

        if (p_szMD5 != null && szHash.CompareTo(p_szMD5) != 0)
        {
            Dbg.LogError("Hash for both files is incorrect\nFile hash:" + szHash + "\nServer :" + p_szMD5, Dbg.NBLogType.COMMON_ERROR);

            Docallback(p_fileInfo, false, "Invalid hash", null);

            yield break;
        }

        // The frame waits spread writing and index saving over separate frames.
        yield return null;// wait for a frame;

        WriteFileContent(p_dir, p_filename, request.bytes);

        yield return null;// wait for a frame;

        if (p_fileInfo != null)
        {
            p_fileInfo.LastAccess = DateTime.Now;
            p_fileInfo.Dir = p_dir;
            p_fileInfo.Hash = szHash;
            p_fileInfo.ValidPeriod = p_nValidPeriod;
        }
        else
        {
            NBFileInfo fileInfo = new NBFileInfo(DateTime.Now.ToBinary(), p_dir, szHash, p_nValidPeriod);
            m_dictCache.Add(p_filename, fileInfo);
        }

        // The index is saved before any callback runs, so the new hash and time are on disk before
        // callers see the bytes.
        SaveCacheIndex();

        Docallback(p_fileInfo, true, "Success", request.bytes);
    }

    /// <summary>
    /// Sets READY or ERROR first, then calls each queued callback in the order added, with its own
    /// two values. Finally it drops the list, so a later download starts with no old requests.
    /// </summary>
    void Docallback(NBFileInfo p_fileInfo, bool p_bSuccess, string p_szMessage, byte[] p_data)
    {
        //Invoke any callbacks:
        if(p_bSuccess)
        {
            p_fileInfo.Status = EDOWNLOAD_STATUS.READY;
        }
        else
        {
            p_fileInfo.Status = EDOWNLOAD_STATUS.ERROR;
        }
        if (p_fileInfo.CallbackList != null)
        {
            foreach (CallbackInfo entry in p_fileInfo.CallbackList)
            {
                entry.Callback(p_bSuccess, p_szMessage, p_data, entry.Variable1, entry.Variable2);
            }

            p_fileInfo.CallbackList = null;
        }
    }
    
    void CheckCreateDirectory(string p_szDirectory)
    {
        if (Directory.Exists(p_szDirectory) == false)
        {
            Dbg.Log("[NBCacheManager::CheckCreateDirectory] Directory " + p_szDirectory + " does not exists, creating.", Dbg.NBLogType.COMMON_LOG);

            Directory.CreateDirectory(p_szDirectory);
        }
    }

    /// <summary>
    /// Creates the folder as a side effect even when only reading. A missing file gives null rather
    /// than an exception.
    /// </summary>
    byte[] GetFileContent(string p_dir, string p_filename)
    {
        if (p_filename == null)
        {
            return null;
        }

        string filepath = null;

        if (p_dir != null)
        {
            CheckCreateDirectory(CACHE_PATH + p_dir);

            filepath = CACHE_PATH + p_dir + p_filename;
        }
        else
        {
            CheckCreateDirectory(CACHE_PATH);

            filepath = CACHE_PATH + p_filename;
        }

        Dbg.Log("[NBCacheManager::GetFileContent] " + filepath, Dbg.NBLogType.COMMON_LOG);

        if (File.Exists(filepath))
        {
            return File.ReadAllBytes(filepath);
        }

        return null;
    }

    /// <summary>
    /// Builds the path the same way as GetFileContent and overwrites any existing file.
    /// </summary>
    bool WriteFileContent(string p_dir, string p_filename, byte[] p_contents)
    {
        if (p_filename == null)
        {
            return false;
        }

        string filepath = null;

        if (p_dir != null)
        {
            CheckCreateDirectory(CACHE_PATH + p_dir);

            filepath = CACHE_PATH + p_dir + p_filename;
        }
        else
        {
            CheckCreateDirectory(CACHE_PATH);

            filepath = CACHE_PATH + p_filename;
        }

        Dbg.Log("[NBCacheManager::WriteFileContent] " + filepath, Dbg.NBLogType.COMMON_LOG);

        File.WriteAllBytes(filepath, p_contents);

        return false;
    }

    /// <summary>
    /// Does not create folders; returns true only when the file existed and was deleted.
    /// </summary>
    bool DeleteFile(string p_dir, string p_filename)
    {
        if (p_filename == null)
        {
            return false;
        }

        string filepath = null;

        if (p_dir != null)
        {
            filepath = CACHE_PATH + p_dir + p_filename;
        }
        else
        {
            filepath = CACHE_PATH + p_filename;
        }

        Dbg.Log("[NBCacheManager::DeleteFile] " + filepath, Dbg.NBLogType.COMMON_LOG);

        if (File.Exists(filepath))
        {
            File.Delete(filepath);
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Layout: an Int32 count, then for each entry the filename, LastAccess as ToBinary Int64,
    /// folder, hash and valid days as Int32. SaveCacheIndex writes the same order, so both have to
    /// change together. A missing file returns false and leaves the current index untouched.
    /// </summary>
    public bool LoadCacheIndex()
    {
        string filepath = CACHE_PATH + CACHE_INDEX_NAME;

        Dbg.Log("[NBCacheManager::LoadCacheIndex] " + filepath, Dbg.NBLogType.COMMON_LOG);

        if (File.Exists(filepath) == false)
        {
            return false;
        }

        using (FileStream fileStream = File.OpenRead(filepath))
        {
            if (fileStream == null)
            {
                return false;
            }

            if (m_dictCache != null)
            {
                // Existing entries are dropped, so the file fully replaces the in-memory index,
                // including any queued requests.
                m_dictCache.Clear();
            }
            else
            {
                m_dictCache = new Dictionary<string,NBFileInfo>();
            }

            BinaryReader reader = new BinaryReader(fileStream);

            int count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                string name = reader.ReadString();
                long timestamp = reader.ReadInt64();
                string dir = reader.ReadString();
                string hash = reader.ReadString();
                int nValidPeriod = reader.ReadInt32();

                // Loaded entries start READY with no callbacks. Dictionary.Add throws on a
                // repeated name, but the saved index comes from a dictionary, so names are unique.
                m_dictCache.Add(name, new NBFileInfo(timestamp, dir, hash, nValidPeriod));
            }
        }
        
        return true;
    }

    public bool SaveCacheIndex()
    {
        CheckCreateDirectory(CACHE_PATH);

        using (FileStream fileStream = File.OpenWrite(CACHE_PATH + CACHE_INDEX_NAME))
        {
            if (fileStream == null)
            {
                return false;
            }

            BinaryWriter writer = new BinaryWriter(fileStream);

            // Writes every entry, including those still downloading, with whatever time and hash
            // they hold now.
            writer.Write(m_dictCache.Count);

            foreach (KeyValuePair<string, NBFileInfo> entry in m_dictCache)
            {
                writer.Write(entry.Key);
                writer.Write(entry.Value.LastAccess.ToBinary());
                // BinaryWriter.Write(string) throws on null, so a null directory is saved as empty.
                writer.Write(entry.Value.Dir ?? string.Empty);
                writer.Write(entry.Value.Hash);
                writer.Write(entry.Value.ValidPeriod);
            }

            writer.Flush();
        }

        return true;
    }
}
