/*
 * Specializes NBUIGrid2D for WeiboFriendCell cells and WeiboUser data, adding no members.
 */
using UnityEngine;

public class WeiboFriendGrid : NBUIGrid2D<WeiboFriendCell, WeiboUser>
{
}
