/*
 * Slides a button from startPosition to its scene position on "OnEnter" and back out on "OnExit",
 * using TweenPosition after an optional startDelay. The collider is off while the button moves. It
 * comes back on only after the enter tween finishes, and only if the button is not locked.
 * Disabling the object snaps it back to startPosition.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(UIButton))]
public class UIButtonMove : MonoBehaviour
{	
	public Vector3 startPosition;
	public float startDelay = 0f;
	
	public float enterDuration;
	public float exitDuration;
	
	public UITweener.Method enterEaseType;
	public UITweener.Method exitEaseType;
	
	private Vector3 _initPosition;

	private UIButton _button;

	void Awake()
	{
        // The scene position is saved before the move to startPosition, and it becomes the enter
        // tween's destination.
        _initPosition = transform.localPosition;
		transform.localPosition = startPosition;

		_button = GetComponent<UIButton>();
	}

	// Use this for initialization
	void Start ()
	{
        
	}

	void OnDisable()
	{
		Reset();
	}

	void Reset() {
		transform.localPosition = startPosition;
	}

	void OnEnter()
	{
        if (collider) collider.enabled = false;
		if (startDelay > 0) {
			StartCoroutine(DoEnterAnimation(startDelay));
		} else {
			EnterAnimation();
		}
	}
	
	IEnumerator DoEnterAnimation(float delay) {
		yield return new WaitForSeconds(delay);
		EnterAnimation();
	}
	
	void EnterAnimation() {
		TweenPosition tween = TweenPosition.Begin(gameObject, enterDuration, _initPosition);
        tween.method = enterEaseType;

        tween.eventReceiver = gameObject;
        // The tween calls OnEnterDone on this object when it finishes, which is what allows clicks
        // again.
        tween.callWhenFinished = "OnEnterDone";
	}

	void OnEnterDone()
	{
		if (collider && !_button.isLocked) collider.enabled = true;
	}

	void OnExit()
	{
        if (collider) collider.enabled = false;
		
		if (startDelay > 0) {
			StartCoroutine(DoExitAnimation(startDelay));
		} else {
			ExitAnimation();
		}
	}

	void ExitAnimation()
	{
		// The exit tween has no finish callback, so the collider stays off until the next enter
		// completes.
		TweenPosition tween = TweenPosition.Begin(gameObject, exitDuration, startPosition);
        tween.method = exitEaseType;
	}
	
	IEnumerator DoExitAnimation(float delay) {
		yield return new WaitForSeconds(delay);
		ExitAnimation();
	}
}
