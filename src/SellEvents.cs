/*
 * Sell flow event kinds, plus a struct carrying a kind and the selected inventory cells.
 */
using System.Collections.Generic;


public struct SellEvent
{
	public SellEventType type;
	public List<InventoryCell> items;
}


public enum SellEventType
{
	OPEN_INVENTORY,
	CLOSE_INVENTORY,
	SELL_ITEMS_WARNING,
	SELL_ITEMS_CONFIRM
}
