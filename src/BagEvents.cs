/// <summary>
/// Bag event kinds, plus a struct pairing a kind with an item.
/// </summary>
public enum BagEventType
{
	OPEN_INVENTORY,
	CLOSE_INVENTORY,
	EQUIP_ITEM
}


public struct BagEvent
{
	public BagEventType type;
	public ItemDetails item;
}
