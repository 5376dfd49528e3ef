/// <summary>
/// Sent when a pet event cell is clicked; the receiver only logs it.
/// </summary>
public class PetEventCellEvent
{
}
