/*
 * Plays clip A at start and cross-fades to B once more than 2 seconds have passed, then disables
 * itself; times are measured from enable.
 */
using UnityEngine;

public class PlayAnimationSequence : MonoBehaviour {
	float time = 0;
	int index;
	
	string [] animationList = new string[]{
		"A",
		"B",		
	};
	
	float [] sequenceTime = new float[]{
		0,
		2,
	};
	
	void Awake()
	{
	}
	
	// Update is called once per frame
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
