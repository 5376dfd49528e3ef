/*
 * Spawns the shockwave prefab, when one is assigned, attached at this monster's origin.
 */
using UnityEngine;

public class EpicDragonSpecialFx : MonsterSpecialFx 
{
	[SerializeField] SelfDestroy m_shockWaveFxPrefab = null;

	void PlayShockWaveFx()
	{
		if (null != m_shockWaveFxPrefab)
		{
			SelfDestroy fx = Instantiate(m_shockWaveFxPrefab) as SelfDestroy;
			fx.gameObject.transform.AttachTo(transform, TransformAttachMode.PARENT_ORIGIN);
		}
	}
}
