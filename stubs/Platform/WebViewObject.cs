// Stand-in for the unity-webview plug-in (WebViewObject); no web view here: pages are logged and nothing calls back.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public void Init(Action<string> callback)
    {
    }

    public void LoadURL(string url)
    {
        Debug.Log("[WebViewObject] LoadURL " + url + " (no web view)");
    }

    public void SetVisibility(bool visibility)
    {
    }
}
