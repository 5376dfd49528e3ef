/* Item Select Events that have actions */
public enum ItemSelectEventType
{
	ITEM_FUSION,
	ITEM_EVOLVE,
	ITEM_SELL,
	/// <summary>
	/// A sell action that skips the confirmation popup.
	/// </summary>
	ITEM_SELL_NO_POPUP,
	ITEM_EQUIP,
	ITEM_CANCEL
}
