/*
 * Plays Idle and then Run. Each clip is cross-faded once its start time passes, the global time
 * scale is set for that step, and the component turns itself off after the last clip.
 */
using UnityEngine;

public class BlendAnimSeq_DungeonProg_Male01 : MonoBehaviour
{	
	private float time = 0;
	private int index = 0;
	private string[] animationList = {	"Idle", 
										"Run" };
	private float[] timeScale = {		1, 
										1};
	private float[] sequenceTime = {	0,
										2 };
	
	void Awake()
	{
		animation.Play(animationList[0]);
		animation.Sample();
		animation.Stop();
	}
	
	void Update()
	{
		// Dividing by timeScale counts unscaled seconds, so the time scale this script sets does
		// not stretch its own schedule.
		time+=Time.deltaTime/Time.timeScale;
		
		if(time>sequenceTime[index])
		{
			animation.CrossFadeQueued(animationList[index],0.3f,QueueMode.PlayNow);
			Time.timeScale = timeScale[index];
			++index;
			
			
			if(index>=animationList.Length)
			{
				enabled = false;
			}
		}
	}
}
// End of BlendAnimSeq_DungeonProg_Male01.cs
