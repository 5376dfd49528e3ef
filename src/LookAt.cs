using UnityEngine;

/// <summary>
/// Turns this transform toward target after every frame's movement. Cut-scene cameras name their
/// target by the character's tag ("Player", "Enemy", "Ally") and a path inside it; a missing target
/// is looked up that way.
/// </summary>
public class LookAt : MonoBehaviour
{
	public Transform target;
	public string targetPath = string.Empty;
	public string targetTagName = string.Empty;

	void LateUpdate()
	{
		if (target == null && !string.IsNullOrEmpty(targetTagName))
		{
			GameObject character = GameObject.FindWithTag(targetTagName);
			if (character != null)
			{
				target = string.IsNullOrEmpty(targetPath) ? character.transform : character.transform.Find(targetPath);
			}
		}

		if (target != null)
		{
			transform.LookAt(target);
		}
	}
}
