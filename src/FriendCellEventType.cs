/// <summary>
/// Actions a friend cell can raise; MAX equals 8, one past the last.
/// </summary>
public enum FriendCellEventType
{
	FRIEND_SELECT,
	FRIEND_INFO,
	FRIEND_ADD,
	FRIEND_REMOVE,
	FRIEND_ACCEPT,
	FRIEND_REJECT,
	FRIEND_GIFT,
	FRIEND_INVITE,
	MAX
}
