/// <summary>
/// Event payload carrying which equipment part a cell refers to.
/// </summary>
public struct EquipmentCellEvent
{
	public Equipment.Part partType;
}
