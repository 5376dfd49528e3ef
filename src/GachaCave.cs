/*
 * Holds the scene objects for the premium and social gacha caves and publishes the enabled
 * instance through the static Instance. ShowChest picks the section's GachaChest, hides all of its
 * chest models, then shows the one matching the requested tier.
 */
using UnityEngine;

public class GachaCave : MonoBehaviour
{
	public GameObject premiumCave;
	public GameObject premiumDoor;
	public GameObject premiumChestFx;
	public GameObject premiumChest;
	public GameObject premiumFx;
	public GameObject premiumCamera1;
	public GameObject premiumCamera2;
	public Transform premiumChestTransform;
	public GameObject socialCave;
	public GameObject socialFx;
	public GameObject socialChestFx;
	public GameObject socialChest;
	public GameObject socialCamera1;
	public Transform socialChestTransform;


	private static GachaCave s_instance = null;

	public static GachaCave Instance
	{
		get
		{
			return s_instance;
		}
	}

	void OnDestroy()
	{
		s_instance = null;
	}

	void OnDisable()
	{
		s_instance = null;
	}

	/// <summary>
	/// Instance follows enable state: it is set on enable and cleared on disable or destroy, so it
	/// is null while the cave is inactive.
	/// </summary>
	void OnEnable()
	{
		s_instance = this;
	}

	void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}

		if (Instance == null)
		{
			Dbg.LogError("No Gacha Cave found.", Dbg.NBLogType.COMMON_ERROR);
		}
	}

	public void ShowChest(int p_tier, GachaScreen.Choice p_section)
	{
		GachaChest gachaChest = null;

		// The social branch tests the enum's zero value, while the premium branch tests PREMIUM by
		// name.
		if (0 == p_section && null != socialChest)
		{
			gachaChest = socialChest.GetComponent<GachaChest>();
		}
		else if (GachaScreen.Choice.PREMIUM == p_section && null != premiumChest)
		{
			gachaChest = premiumChest.GetComponent<GachaChest>();
		}

		bool foundChest = false;
		if (null != gachaChest && null != gachaChest.m_chests && gachaChest.m_chests.Length > 0)
		{
			// hide all first
			for (int i = 0; i < gachaChest.m_chests.Length; i++)
			{
				if (null != gachaChest.m_chests[i])
				{
					gachaChest.m_chests[i].SetActiveRecursively(false);
				}
			}

			// show chest of the corresponding tier while clamp if it's out of bound
			int tier = Mathf.Clamp(p_tier - 1, 0, (gachaChest.m_chests.Length - 1));
			// Tiers are 1-based and clamped: with five chests, tier 3 shows index 2, tier 0 index
			// 0 and tier 9 index 4.
			if (null != gachaChest.m_chests[tier])
			{
				foundChest = true;
				gachaChest.m_chests[tier].SetActiveRecursively(true);
			}
		}

		// Logged when no section matched, the list is null or empty, or the clamped slot is null.
		// In that last case every chest stays hidden.
		if (!foundChest)
		{
			Dbg.LogError("No chest of tier " + p_tier + " found in the gacha cave.", Dbg.NBLogType.GACHA);
		}
	}
}
