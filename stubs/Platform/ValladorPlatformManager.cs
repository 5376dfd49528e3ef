// Stand-in for the platform sign-in and billing plug-in's event hub (ValladorPlatformManager); no device plug-in here.
using System;

public static class ValladorPlatformManager
{
    public static Action OnConnectionSuccess;
    public static Action OnConnectionFailed;

    public static Action OnFacebookDidLogin;
    public static Action OnFacebookDidNotLogin;
    public static Action<string> OnFacebookGetUserIdDidComplete;
    public static Action OnFacebookGetUserIdDidNotComplete;
    public static Action<int> OnFacebookGetFriendsWithAccessTokenDidComplete;
    public static Action<string> OnFacebookGetFriendsWithAccessTokenDidNotComplete;
    public static Action OnFacebookPostDidComplete;
    public static Action OnFacebookPostDidNotComplete;

    public static Action OnTwitterDidLogin;
    public static Action OnTwitterDidNotLogin;
    public static Action<string> OnTwitterGetUserId;
    public static Action OnTwitterGetUserIdFailed;
    public static Action OnTwitterPostDone;
    public static Action OnTwitterPostCancelled;

    public static Action<GooglePaymentTransaction> OnPurchaseStateChanged;
    public static Action<string> OnPurchaseUserCancelled;
    public static Action<string> OnPurchaseItemUnavailable;
    public static Action<string> OnPurchaseOtherError;
}
