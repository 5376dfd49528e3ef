/*
 * Cycles the title animation through four idle clips in order. Update counts the timer down, and
 * once it drops below zero the index moves to (index + 1) % 4, so 3 wraps back to 0.
 */
using UnityEngine;

public class TitleDrangonAnimController : MonoBehaviour 
{
	private float timer;
	private string[] animationList = new string[] 
		{
		"Title_Idle_01",
		"Title_Idle_02",
		"Title_Idle_03",
		"Title_Idle_04"
		};
	/// <summary>
	/// Starting at -1 with the timer at 0 means the first Update selects clip 0.
	/// </summary>
	private int animIndex = -1;
	
	public int AnimIndex
	{
		get { return animIndex; }
		set
		{
			// Assigning the current index does nothing. A value outside 0 to 3 is stored but plays
			// nothing and leaves the timer unchanged.
			if (value == animIndex)
				return;
			
			animIndex = value;
			
			switch(animIndex)
			{
			// Clips 0 and 2 clamp on their last frame and hold for a random 5 to 6 seconds. Clips
			// 1 and 3 play once for their own length after a 1-second crossfade.
			case 0:
				animation[animationList[animIndex]].wrapMode = WrapMode.ClampForever;
				animation.CrossFadeQueued(animationList[animIndex], 0.35f, QueueMode.PlayNow);
				timer = Random.Range(5.0f, 6.0f);
				break;
			case 1:
				animation.CrossFadeQueued(animationList[animIndex], 1.0f, QueueMode.PlayNow);
				timer = animation[animationList[animIndex]].length;
				break;
			case 2:
				animation[animationList[animIndex]].wrapMode = WrapMode.ClampForever;
				animation.CrossFadeQueued(animationList[animIndex], 0.15f, QueueMode.PlayNow);
				timer = Random.Range(5.0f, 6.0f);
				break;
			case 3:
				animation.CrossFadeQueued(animationList[animIndex], 1.0f, QueueMode.PlayNow);
				timer = animation[animationList[animIndex]].length;
				break;
			}
		}
	}
		
	// Use this for initialization
	void Awake () 
	{
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		timer -= Time.deltaTime;	
		if (timer < 0)
		{
			AnimIndex = (animIndex + 1) % animationList.Length;
		}
	}
}
