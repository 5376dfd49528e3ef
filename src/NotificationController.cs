/*
 * Shows queued achievement notifications one at a time. ShowNotification enqueues an item,
 * activates the notification object and raises checkQueue. Update then dequeues one item, sets the
 * localized title and the fixed description, and plays the object's animation. When the animation
 * stops, Update either flags the queue for the next item or hides the object once the queue is
 * empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NotificationController : MonoBehaviour {
	[SerializeField] private GameObject notificationGameObj;
	[SerializeField] private UILabel notificationTitle;
	[SerializeField] private UILabel notificationDesc;

	private AchievementManager.AchievementItem curShowingNotification = null;
	private Queue<AchievementManager.AchievementItem> notificationQueue = new Queue<AchievementManager.AchievementItem>();
	
	private bool checkQueue = false;
	private bool isShowing = false;

	public void Update() {
		// isShowing blocks dequeuing while an animation runs, so items added mid-animation wait
		// for it to finish.
		if(checkQueue && !isShowing) {
			if(notificationQueue.Count > 0) {
				curShowingNotification = null;
				curShowingNotification = notificationQueue.Dequeue();
	
				notificationTitle.text = NBLocalization.Instance.Get(curShowingNotification.title);
				notificationDesc.text = NBLocalization.Instance.Get("achievement_completed");
				notificationGameObj.animation.Play();
			}
			checkQueue = false;
			isShowing = true;
		}
		
		if(curShowingNotification != null && isShowing) {
			if(!notificationGameObj.animation.isPlaying) {
				if(notificationQueue.Count > 0) {
					checkQueue = true;
				}else{
					curShowingNotification = null;
					notificationGameObj.SetActiveRecursively(false);
				}
				isShowing = false;
			}
		}
	}

	public void ShowNotification(AchievementManager.AchievementItem p_achiItem) {
		Dbg.Log("[Info] ShowNotification, achievement: " + p_achiItem.ToString(), Dbg.NBLogType.COMMON_LOG);
		
		notificationQueue.Enqueue(p_achiItem);
				
		notificationGameObj.SetActiveRecursively(true);
		
		checkQueue = true;
	}
}
