/*
 * On start, gives the attached label the localization's current font when one is set.
 */
using UnityEngine;

public class NBUIChangeFont : MonoBehaviour
{
	void Start()
	{
		UILabel label = GetComponent<UILabel>();
		if (Dbg.Assert(label, "label null ref")) return;
		
		if (NBLocalization.Instance.currentFont != null){
			label.font = NBLocalization.Instance.currentFont;
		}
	}
}
