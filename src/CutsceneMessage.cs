/// <summary>
/// Holds message names for cutscene notifications; CutsceneController sends CUTSCENE_START and
/// CUTSCENE_END through Messenger with the cutscene type.
/// </summary>
public class CutsceneMessage
{
	public static string CUTSCENE_START = "cutscene_start";
	public static string CUTSCENE_END = "cutscene_end";

	public static string CUTSCENE_EVENT_ENABLED = "cutscene_event_enabled";
	public static string CUTSCENE_EVENT_DISABLED = "cutscene_event_disabled";

	public static string CUTSCENE_PLAYER_BEGIN = "cutscene_player_begin";
	public static string CUTSCENE_PLAYER_FINISH = "cutscene_player_finish";
}
