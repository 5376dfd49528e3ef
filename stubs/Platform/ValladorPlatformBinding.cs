// Stand-in for the platform sign-in and billing plug-in (ValladorPlatformBinding); no device here: a local account kept in the data folder,
// Facebook not signed in until LoginFacebook, then a local Facebook user kept in the data folder, Twitter not signed in, billing unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ValladorPlatformBinding
{
    private const string AccountFileName = "platform_account.txt";
    private const string FacebookFileName = "facebook_account.txt";

    // Test hooks: only a test's own call turns billing on or delivers a purchase.
    public static bool PaymentSupportedForTest;
    public static readonly List<string> RequestedPurchases = new List<string>();
    public static readonly List<string> ConfirmedPurchases = new List<string>();

    public static void TryConnect(string appId, string salt)
    {
        Debug.Log("[ValladorPlatform] TryConnect " + appId);
        ReadAccount();
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnConnectionSuccess?.Invoke());
    }

    public static string GetValladorID()
    {
        return ReadAccount()[0];
    }

    public static string GetDeviceInfo()
    {
        return ReadAccount()[1];
    }

    // The account is made once per data folder (a new random id) and read back on later starts.
    private static string[] ReadAccount()
    {
        string path = Path.Combine(Application.persistentDataPath, AccountFileName);
        if (!File.Exists(path))
        {
            string valladorId = System.Random.Shared.NextInt64(100000000L, 1000000000L).ToString();
            string deviceId = Guid.NewGuid().ToString("N");
            File.WriteAllLines(path, new string[] { valladorId, deviceId });
        }
        return File.ReadAllLines(path);
    }

    // The device's Facebook user, one line each: id, name, token (empty while signed out), then its friends' ids; null
    // before the first sign-in.
    internal static string[] ReadFacebookUser()
    {
        string path = Path.Combine(Application.persistentDataPath, FacebookFileName);
        return File.Exists(path) ? File.ReadAllLines(path) : null;
    }

    public static void InitFacebook(string appId, string secret)
    {
    }

    public static bool IsLoggedInToFacebook()
    {
        string[] user = ReadFacebookUser();
        return user != null && user[2] != string.Empty;
    }

    // The user is made at the first sign-in (a new id below 2^24, which the game's JSON numbers hold exactly, and no
    // friends) and gets its token when it signs in.
    public static void LoginFacebook(bool allowLoginUI)
    {
        string[] user = ReadFacebookUser() ?? new string[] { System.Random.Shared.Next(1000000, 16777216).ToString(), "Local User", string.Empty };
        if (user[2] == string.Empty)
        {
            user[2] = Guid.NewGuid().ToString("N");
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, FacebookFileName), user);
        }
        Debug.Log("[ValladorPlatform] LoginFacebook: signed in as " + user[1]);
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookDidLogin?.Invoke());
    }

    public static void GetUserIdOnFacebook()
    {
        if (!IsLoggedInToFacebook())
        {
            EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookGetUserIdDidNotComplete?.Invoke());
            return;
        }
        string[] user = ReadFacebookUser();
        string[] name = user[1].Split(' ', 2);
        string me = new JsonObject { ["id"] = user[0], ["first_name"] = name[0], ["last_name"] = name.Length > 1 ? name[1] : string.Empty }.ToJsonString();
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookGetUserIdDidComplete?.Invoke(me));
    }

    public static void TryGetFacebookFriendsWithAccessToken()
    {
        if (!IsLoggedInToFacebook())
        {
            EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookGetFriendsWithAccessTokenDidNotComplete?.Invoke("not logged in"));
            return;
        }
        int count = ReadFacebookUser().Length - 3;
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookGetFriendsWithAccessTokenDidComplete?.Invoke(count));
    }

    public static string GetFacebookToken()
    {
        return IsLoggedInToFacebook() ? ReadFacebookUser()[2] : "";
    }

    public static string GetFacebookFriendInfo(int index)
    {
        string[] user = ReadFacebookUser();
        return IsLoggedInToFacebook() && 3 + index < user.Length ? "{\"uid\":" + user[3 + index] + "}" : "";
    }

    public static void LoginTwitter()
    {
        Debug.Log("[ValladorPlatform] LoginTwitter: not signed in");
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnTwitterDidNotLogin?.Invoke());
    }

    public static void GetUserIdOnTwitter()
    {
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnTwitterGetUserIdFailed?.Invoke());
    }

    public static bool IsPaymentSupported()
    {
        return PaymentSupportedForTest;
    }

    public static void RequestPurchaseV3(string productId)
    {
        Debug.Log("[ValladorPlatform] RequestPurchaseV3 " + productId + ": no store here, item unavailable");
        RequestedPurchases.Add(productId);
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnPurchaseItemUnavailable?.Invoke(productId));
    }

    public static void ConfirmPurchaseV3(string purchase)
    {
        Debug.Log("[ValladorPlatform] ConfirmPurchaseV3 " + purchase);
        ConfirmedPurchases.Add(purchase);
    }

    public static void DeliverPurchaseForTest(GooglePaymentTransaction transaction)
    {
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnPurchaseStateChanged?.Invoke(transaction));
    }
}
