// The start: boots the game against the server stand-in on a fresh data folder and prints its log.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        string dataFolder = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));
        GameStart.Begin(dataFolder);
        string[] next = new string[] { "BattleView", "NameInput", "MainMenu" };
        GameStart.RunUntil(() => Array.IndexOf(next, Application.loadedLevelName) >= 0, 3000);

        SaveData.MsData data = SingletonComponent<SaveData>.Instance.GameData;
        Console.WriteLine("[Player] Language: " + data.Language + ", text: " + SingletonComponent<NBLocalization>.Instance.Get("common_loading_systeminit"));
        Console.WriteLine("[Player] Account: " + data.ValladorId + " on device " + data.DeviceId + ", registered: " + GameStart.Server.Accounts.ContainsKey(data.ValladorId) + ", session key: " + (Services.Key != string.Empty));
        Console.WriteLine("[Player] Parameter tables loaded: " + SingletonComponent<ParameterManager>.Instance.ParameterMap.Count);
        Console.WriteLine("[Player] Stopped in scene " + Application.loadedLevelName + " after " + Time.frameCount + " frames");
        GameStart.End();
        Directory.Delete(dataFolder, true);
        return 0;
    }
}
