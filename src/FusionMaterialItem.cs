/*
 * Hides every assigned tier star on wake; for a non-loot item it then shows one star per tier up
 * to the equipment's maximum, filled for tiers reached.
 */
using UnityEngine;

public class FusionMaterialItem : MonoBehaviour
{
    public UISprite[] tierStars;

	void Awake ()
    {
        foreach (UISprite uo in tierStars)
        {
            if (uo == null)
            {
                Dbg.LogWarn("Unable to show tier stars for fusion item icon",Dbg.NBLogType.COMMON_WARNING);
                continue;
            }

            uo.gameObject.SetActiveRecursively(false);
        }
	}

    void Start ()
    {
	}

	void Update ()
    {

	}

    public void ShowItemTierStars(ItemDetails p_data)
    {
        if(p_data.Category == ItemEnum.Category.LOOT)
        {
            return;
        }
        
        // Example: maxTier 5 and Tier 2 give filled stars at 0–1 and empty ones at 2–4; slots past
        // the array length are skipped.
        for(int i = 0; i < p_data.equipment.maxTier; i++)
        {
            if (i < tierStars.Length)
            {
                tierStars[i].gameObject.SetActiveRecursively(true);
                
                if(i < p_data.Tier)
                {
                    tierStars[i].spriteName = "star";
                }
                else
                {
                    tierStars[i].spriteName = "no_star";
                }
            }
        }
    }
}
