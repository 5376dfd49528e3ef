using UnityEngine;

public class AchievementMenuPanel : StandardMenuPanel
{
	/// <summary>
	/// This is overridden with an empty body so the base panel start logic does not run.
	/// </summary>
	protected override void Start()
	{
		// Empty on purpose
	}
}
