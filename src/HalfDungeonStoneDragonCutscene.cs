/*
 * Stone dragon cutscene scene. After base setup, it activates the player clone and plays
 * "Runloop".
 */
using UnityEngine;

public class HalfDungeonStoneDragonCutscene : HalfDungeonCutscene
{
	public HalfDungeonStoneDragonCutscene()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		if (this.m_playerGameObject != null)
		{
			this.m_playerGameObject.SetActiveRecursively(true);
			this.m_playerGameObject.animation.Play("Runloop");
		}
	}

	protected override void OnCutsceneEnabled(object p_objectName)
	{
		if (this.m_playerGameObject == null)
		{
			return;
		}
		// The payload is looked up by name. When found, the clone is parented to its "Male"
		// transform and reset to zero local position and identity rotation.
		GameObject anchorObject = GameObject.Find((string)p_objectName);
		if (anchorObject != null)
		{
			Transform maleBone = anchorObject.transform.FindInHierarchy("Male");
			this.m_playerGameObject.transform.parent = maleBone;
			this.m_playerGameObject.transform.localPosition = Vector3.zero;
			this.m_playerGameObject.transform.localRotation = Quaternion.identity;
		}
	}
}
