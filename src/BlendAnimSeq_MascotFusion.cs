/*
 * Cross-fades through Happy, then Excited at 2 seconds and Angry at 3.5 seconds of scaled time,
 * blending 0.3 seconds each, then turns itself off.
 */
using UnityEngine;

public class BlendAnimSeq_MascotFusion : MonoBehaviour
{	
	private float time = 0;
	private int index = 0;
	private string[] animationList = {	"Happy",
										"Excited", 
										"Angry"};
	private float[] sequenceTime = {	0, 
										2, 
										3.5f};
	
	void Awake()
	{
	}
	
	void Update()
	{
		time+=Time.deltaTime;
		
		if(time>sequenceTime[index])
		{
			animation.CrossFadeQueued(animationList[index],0.3f,QueueMode.PlayNow);
			++index;
			
			if(index>=animationList.Length)
			{
				enabled = false;
			}
		}
	}
}
// End of BlendAnimSeq_MascotFusion.cs
