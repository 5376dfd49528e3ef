/*
 * Timed animation sequencers and cutscene hand-off helpers. Each BlendAnimSeq class adds frame
 * time in Update and, once it passes the next sequenceTime entry, cross-fades into the matching
 * animationList clip and steps forward. Entries are offsets from enable, not gaps between clips,
 * and every per-step array must be at least as long as animationList. CutsceneAnimationDelay holds
 * its clip until a timer fires, and CutscenePlaySequence swaps to the next cutscene object.
 */
using UnityEngine;

public class BlendAnimSeq_PreBattle : MonoBehaviour {
	float time = 0;
	int index;

	string [] animationList = new string[]{
		"Idle",
		"Runloop",
		"Idle",		
	};

	float [] sequenceTime = new float[]{
		0,
		0.5f,
		3,
	};
	
	void Awake()
	{
	}

	void Update ()
	{
		time += Time.deltaTime;
		// At most one step fires per frame; with sequenceTime 0 the first clip starts on the first
		// Update.
		if(time > sequenceTime[index]){
			animation.CrossFadeQueued(animationList[index],0.3f,QueueMode.PlayNow);
			index ++;
			if(index >= animationList.Length){
				enabled = false;
			}
		}
	}
}
public class BlendAnimSeq_PreBattle1Mob : MonoBehaviour {
	float time = 0;	
	int index;

	string [] animationList = new string[]{
		"Idle_01",
		"Eat",
		"Idle_03",
		"Idle_01",
	};

	float [] sequenceTime = new float[]{
		0,
		3f,
		6.5f,
		7.2f,
	};
	
	void Awake()
	{
	}

	void Update ()
	{
		time += Time.deltaTime;
		if(time > sequenceTime[index]){
			animation.CrossFadeQueued(animationList[index],0.3f,QueueMode.PlayNow);
			index ++;
			if(index >= animationList.Length){
				// Loops: after Idle_01 at 7.2 s both counters reset, so the sequence replays from
				// Idle_01.
				time = 0 ;
				index = 0;
			}
		}
	}
}

public class BlendAnimSeq_PreBattle2Mob : MonoBehaviour {
	float time = 0;	
	int index;
	
	string [] animationList = new string[]{
		"Rage",
		"OrientRight",
		"Idle_01",
	};
	
	float [] sequenceTime = new float[]{
		0,
		2,
		3
	};
	
	void Awake()
	{
	}
	
	void Update ()
	{
		time += Time.deltaTime;
		if(time > sequenceTime[index]){
			animation.CrossFadeQueued(animationList[index],0.3f,QueueMode.PlayNow);
			index ++;
			if(index >= animationList.Length){
				enabled = false;
			}
		}
	}
	}
public class BlendAnimSeq_WithSlowMoControls : MonoBehaviour {
	float time = 0;
	int index;
	
	string [] animationList = new string[]{
		"A","B","C","D","E"
	};

		float [] blendTime = new float[]{
		0,0.3f,0.3f,0.3f,0.3f,
	};
		
	float [] timeScale = new float[]{
		1.0f,1.0f,1.0f,1.0f,1.0f
	};
	
	float [] sequenceTime = new float[]{
		0,0.5f,1f,1.5f,2f
	};
	
	void Awake()
	{
	}
	
	void Update ()
	{
		time += Time.deltaTime;
		if(time > sequenceTime[index]){
			animation.CrossFadeQueued(animationList[index],blendTime[index],QueueMode.PlayNow);
			// Time.timeScale is global, so it also scales Time.deltaTime and therefore the timer
			// above.
			Time.timeScale = timeScale[index];
			index ++;
			if(index >= animationList.Length){
				enabled = false;
				index= 0;
				time = 0;
			}
		}
	}
}
public class CutsceneAnimationDelay : MonoBehaviour {

	NBTimer m_delayTimer;
	public float m_delay;
	
	void OnDelayEnd()
	{
		animation.Play(animation.clip.name);
	}
	
	void Start () {
		m_delayTimer = gameObject.AddComponent<NBTimer>();
		// The clip is stopped after scheduling, so it stays still until OnDelayEnd plays it.
		m_delayTimer.CountDown(m_delay, "OnDelayEnd");
		animation.Stop();
	}
}
public class CutscenePlaySequence : MonoBehaviour {

	public GameObject m_nextObject;
	
	void PlayNextCutscene()
	{
		if(m_nextObject != null)
		{
			m_nextObject.SetActiveRecursively(true);
			// Start is called explicitly so the next object's components run it again even if they
			// already started.
			m_nextObject.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
			gameObject.SetActiveRecursively(false);
		}
	}
}

internal class CutsceneScripts {

}
