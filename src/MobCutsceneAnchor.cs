/*
 * When a cutscene event object that contains this transform is enabled, moves this object onto the
 * line from m_anchor through its current position, at BattleManager's reference distance from the
 * anchor.
 */
using UnityEngine;

public class MobCutsceneAnchor : MonoBehaviour
{
	public Transform m_anchor;

	public MobCutsceneAnchor()
	{
	}

	private void Awake()
	{
		Messenger<GameObject>.AddListener(CutsceneMessage.CUTSCENE_EVENT_ENABLED, new Callback<GameObject>(this.OnCutsceneEnabled));
	}

	private void OnDestroy()
	{
		Messenger<GameObject>.RemoveListener(CutsceneMessage.CUTSCENE_EVENT_ENABLED, new Callback<GameObject>(this.OnCutsceneEnabled));
	}

	private void OnCutsceneEnabled(GameObject p_obj)
	{
		if (!base.transform.IsChildOf(p_obj.transform))
		{
			return;
		}
		BattleManager battleManager = SingletonComponent<BattleManager>.Instance;
		if (this.m_anchor != null && battleManager != null)
		{
			Vector3 position = this.m_anchor.position;
			// For example, with the anchor at (0,0,0), this object at (3,0,4) and distance 10, the
			// direction is (0.6,0,0.8) and the new position is (6,0,8).
			Vector3 direction = (base.transform.position - this.m_anchor.position).normalized;
			position += direction * battleManager.BattleReferenceDistance;
			base.transform.position = position;
		}
	}
}
