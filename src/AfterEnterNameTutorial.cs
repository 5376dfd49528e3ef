/*
 * Finishes the after-name tutorial: it hides the subtitle, logs a first-install analytics event,
 * and broadcasts completion.
 */
using UnityEngine;

public class AfterEnterNameTutorial : Tutorial
{
	private void End()
	{
		HideSubtitle();
		
		AnalyticsManager.FirstInstallEvents("tut_ochalasttalk");
		
		Messenger<State>.Invoke("tutorial_completed", State.AfterEnterName);
	}
}
