/*
 * Debug GUI with two buttons: one posts a status stamped with the current time, the other logs the
 * friend list. Each button passes its action to UniWeibo.DoAction, so login happens first, and the
 * action may run only later, after the web-view callback.
 */
using UnityEngine;

public class UniWeiboTest : MonoBehaviour
{
    static System.Action<UniWeibo> postStatusAction = delegate(UniWeibo weibo)
    {
        var status = weibo.Client.API.Statuses.Update(string.Format("我用 NetDimension.Weibo 发布了一条微博 Time: {0}", System.DateTime.Now.ToShortTimeString()), 0, 0, string.Empty);
        if (status == null)
        {
            Debug.Log("[WEIBO] POST NOT");
        }
        else
        {
            Debug.Log("[WEIBO] POSTED");
        }
    };

    static System.Action<UniWeibo> getFriendsAction = delegate(UniWeibo weibo)
    {
        // Holds at most two pages of friends, logged one per line as uid, name and image URL.
        WeiboUser[] users = weibo.GetFriendList();
        foreach (WeiboUser u in users)
        {
            Debug.Log("[WEIBO]" + u.uid + " - " + u.name + " - " + u.imgUrl);
        }
    };

    void OnGUI()
    {
        if (GUI.Button(new Rect(350, 250, 200, 40), "POST"))
        {
            UniWeibo.DoAction(postStatusAction);
        }
        
        if (GUI.Button(new Rect(350, 300, 200, 40), "GET FRIENDS"))
        {
            UniWeibo.DoAction(getFriendsAction);
        }
    }
}
