/// <summary>
/// Sent by a FriendCell to its eventTarget: which cell was used and what the player asked for.
/// </summary>
public class FriendCellEvent
{
	public FriendCell cell;

	public FriendCellEventType type;
}
