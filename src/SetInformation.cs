/// <summary>
/// An armour set shown as a demo: its name and the item id of each piece.
/// </summary>
public class SetInformation
{
	public string SetName;
	public string WeaponItemId;
	public string HelmItemId;
	public string ShoulderItemId;
	public string ChestItemId;
	public string LeggingItemId;
}
