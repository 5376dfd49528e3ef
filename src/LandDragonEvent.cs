/// <summary>
/// Holds string names for land dragon dive, emerge, jump and phase-change events; the fields are
/// static but not readonly, so any code can reassign them.
/// </summary>
public class LandDragonEvent
{
  public static string LAND_DRAGON_DIVE = "land_dragon_dive";
  public static string LAND_DRAGON_FINISH_DIVE = "land_dragon_finish_dive";
  public static string LAND_DRAGON_EMERGE = "land_dragon_emerge";
  public static string LAND_DRAGON_JUMP = "land_dragon_jump";
  public static string LAND_DRAGON_FINISH_JUMP = "land_dragon_finish_jump";
  public static string LAND_DRAGON_PHASE_CHANGE = "land_dragon_phase_change";
}
