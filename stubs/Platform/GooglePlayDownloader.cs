// Stand-in for the Google Play OBB downloader plug-in (GooglePlayDownloader); no device here: the expansion folder is a folder under the data folder.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    private const string MainFileName = "main.1.expansion.obb";

    public static string GetExpansionFilePath()
    {
        string path = Path.Combine(Application.persistentDataPath, "obb");
        Directory.CreateDirectory(path);
        return path;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
        return files.Length > 0 ? files[0] : null;
    }

    public static void FetchOBB()
    {
        string path = Path.Combine(GetExpansionFilePath(), MainFileName);
        Debug.Log("[GooglePlayDownloader] FetchOBB: " + path);
        File.WriteAllBytes(path, new byte[0]);
    }
}
