// Stand-in for the platform sign-in and billing plug-in (ValladorPlatformBinding); no device here: a local account kept in the data folder, Facebook and Twitter not signed in, billing unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class ValladorPlatformBinding
{
    private const string AccountFileName = "platform_account.txt";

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

    public static void InitFacebook(string appId, string secret)
    {
    }

    public static bool IsLoggedInToFacebook()
    {
        return false;
    }

    public static void LoginFacebook(bool allowLoginUI)
    {
        Debug.Log("[ValladorPlatform] LoginFacebook: not signed in");
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookDidNotLogin?.Invoke());
    }

    public static void GetUserIdOnFacebook()
    {
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookGetUserIdDidNotComplete?.Invoke());
    }

    public static void TryGetFacebookFriendsWithAccessToken()
    {
        EngineLoop.NextFrame(() => ValladorPlatformManager.OnFacebookGetFriendsWithAccessTokenDidNotComplete?.Invoke("not logged in"));
    }

    public static string GetFacebookToken()
    {
        return "";
    }

    public static string GetFacebookFriendInfo(int index)
    {
        return "";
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
