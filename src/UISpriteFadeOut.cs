using UnityEngine;

/// <summary>
/// Sets the target widget's alpha to 0.2 once at start. The counter has no effect on it.
/// </summary>
public class UISpriteFadeOut : MonoBehaviour
{
	public Transform tweenTarget;
	private int timeCounter = 0;
	// Use this for initialization
	void Start ()
	{
		if (tweenTarget != null)
		{
			// Assumes tweenTarget has a UIWidget on it.
			UIWidget widget = tweenTarget.gameObject.GetComponent<UIWidget>();
			Color var = widget.color;
			Color varNew = new Color(var.r, var.g, var.b, 0.2f);
			widget.color = varNew;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		timeCounter++;
	}

}
