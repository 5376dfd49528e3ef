// Stand-in for the Unity engine's Application (UnityEngine); no engine on this machine.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Always LinuxPlayer in this stub, unlike Unity, which reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        public static string persistentDataPath
        {
            get { return DataSubfolder("Persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return DataSubfolder("Cache"); }
        }

        static string DataSubfolder(string p_name)
        {
            string folder = Path.Combine(EngineLoop.DataFolder, p_name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string loadedLevelName
        {
            get { return EngineLoop.s_loadedLevelName; }
        }

        public static void LoadLevel(string name)
        {
            EngineLoop.QueueLevelLoad(name, -1, false);
        }

        public static void LoadLevel(int index)
        {
            EngineLoop.QueueLevelLoad(null, index, false);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return EngineLoop.QueueLevelLoad(levelName, -1, false);
        }

        public static void LoadLevelAdditive(string name)
        {
            EngineLoop.QueueLevelLoad(name, -1, true);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return EngineLoop.QueueLevelLoad(levelName, -1, true);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// Opens nothing here, unlike Unity, which opens the link in a browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            EngineLoop.LastOpenedURL = url;
        }

        /// <summary>
        /// Only logs the file name and writes no file, unlike Unity, which saves a PNG screenshot.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            Debug.Log("Application.CaptureScreenshot: " + filename);
        }
    }
}
