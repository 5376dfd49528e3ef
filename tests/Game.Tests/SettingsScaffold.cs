using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

// The game's next start on the device, a changed server catalog, and the back key of the settings jobs.
public static class SettingsScaffold
{
    // A copy of the server stand-in's catalog with one game setting changed.
    public static string Catalog(string p_folder, string p_setting, int p_value)
    {
        JsonNode catalog = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.json")));
        catalog["game_settings"][p_setting] = p_value;
        string path = Path.Combine(p_folder, "catalog.json");
        File.WriteAllText(path, catalog.ToJsonString());
        return path;
    }

    // The game's next start on this device: a new process finds the same files, while the files the old objects still
    // hold open (DLC keeps loaded files open) stay with the old one; so the next start runs on a copy of the data folder.
    public static string NextStart(string p_folder)
    {
        GameStart.End();
        EngineLoop.Reset();
        string next = Path.Combine(p_folder, "next");
        foreach (string file in Directory.GetFiles(p_folder, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(next, Path.GetRelativePath(p_folder, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        return next;
    }

    public static void PressBack()
    {
        Input.SetKey(KeyCode.Escape, true);
        EngineLoop.Step();
        Input.SetKey(KeyCode.Escape, false);
    }
}
