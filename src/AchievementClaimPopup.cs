/*
 * Fills a two-slot reward popup from an achievement's rewards. SetItemInfo first blanks every
 * label, inventory cell and currency icon, then fills slots in a fixed order (item ids, premium
 * currency, XP, in-game currency) and stops once two slots are used. Currency icons are moved onto
 * their slot's anchor by HookIcon, while items show through their inventory cell. DeleteEffects
 * destroys the particle objects when asked.
 */
using UnityEngine;

public class AchievementClaimPopup : MonoBehaviour 
{
    [SerializeField]
    private InventoryCell[] invCells;

    [SerializeField]
    private UILabel[] amountTexts;

    [SerializeField]
    private UISprite igcIcon;
    [SerializeField]
    private UISprite pgcIcon;
    [SerializeField]
    private UISprite xpIcon;

    [SerializeField]
    private Transform IconPos_1;
    [SerializeField]
    private Transform IconPos_2;
    [SerializeField]
    private ParticleSystem[] m_effects;
	
    public void SetItemInfo(AchievementManager.AchievementRewards p_achiReward)
    {
		igcIcon.enabled = false;
		pgcIcon.enabled = false;
		xpIcon.enabled = false;
		foreach (UILabel label in amountTexts)
		{
			label.text = string.Empty;
		}
		
		//clear up all amount first
		int index = 0;
		foreach (InventoryCell cell in invCells)
		{
		    cell.HideChildren();
		    cell.enabled = false;
		}
		
		// Each non-empty id takes the next slot with amount "1", and the two-slot check runs after
		// every id. With ids "a", "", "b", "c", slots 0 and 1 get "a" and "b", and the method
		// returns before any currency is shown.
		foreach (string itemId in p_achiReward.rewardItemIds)
		{
		    if (!string.IsNullOrEmpty(itemId))
		    {
		        ItemDetails itemDetails = SingletonComponent<InventoryManager>.Instance.CreateItem(itemId);
		        invCells[index].enabled = true;
		        invCells[index].data = itemDetails;
				amountTexts[index].gameObject.SetActiveRecursively (true);
		        amountTexts[index].text = "1";
				index++;
		    }
		    if (index >= 2)
		    {
		        return;
		    }
		}
		
		// Currency entries continue from the running index. With one item plus premium and XP
		// rewards, premium lands in slot 1 and XP is never shown.
		if (p_achiReward.rewardPrem > 0)
		{
		    pgcIcon.enabled = true;
			amountTexts[index].gameObject.SetActiveRecursively (true);
		    amountTexts[index].text = p_achiReward.rewardPrem.ToString();
			HookIcon (index, pgcIcon.transform);
		    index++;
		    if (index >= 2)
		    {
		        return;
		    }
		}
		
		
		if (p_achiReward.rewardXP > 0)
		{
		    xpIcon.enabled = true;
			amountTexts[index].gameObject.SetActiveRecursively (true);
		    amountTexts[index].text = p_achiReward.rewardXP.ToString();
			HookIcon (index, xpIcon.transform);
		    index++;
		    if (index >= 2)
		    {
		        return;
		    }
		}
		
		
		if (p_achiReward.rewardIgc > 0)
		{
		    igcIcon.enabled = true;
		    amountTexts[index].gameObject.SetActiveRecursively(true);
		    amountTexts[index].text = p_achiReward.rewardIgc.ToString();
			HookIcon (index, igcIcon.transform);
		    index++;
		    if (index >= 2)
		    {
		        return;
		    }
		}
		
        // Reached only when fewer than two slots were filled.
        Dbg.Log("[Info] Show achievement reward: " + p_achiReward.ToString(), Dbg.NBLogType.COMMON_LOG);
    }

    public void DeleteEffects()
    {
        // Null entries are skipped, and DestroyImmediate removes each object at once rather than
        // at the end of the frame.
        foreach (ParticleSystem system in m_effects)
        {
            if (system != null)
            {
                DestroyImmediate(system.gameObject);
            }
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
	
	/// <summary>
	/// Hooks the icon gameobject to positions.
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="trans">Trans.</param>
	private void HookIcon(int index, Transform trans)
	{
		// The icon stays where it is if it or either anchor is missing, and indexes other than 0
		// and 1 move nothing.
		if(trans == null)
		{
			return;
		}
		if(IconPos_1 == null)
		{
			return;
		}
		if(IconPos_2 == null)
		{
			return;
		}
		
		if(index == 0)
		{
			trans.position = IconPos_1.position;
		}
		
		if(index == 1)
		{
			trans.position = IconPos_2.position;
		}
	}
	
	/// <summary>
	/// Index 0 maps to the negative x offset; every other index maps to the mirrored positive one.
	/// </summary>
	private Vector3 DefineIconPosition(int p_index)
	{
		if (p_index == 0)
		{
			return new Vector3(-150, 0, -5);
		}
		else
		{
			return new Vector3(150, 0, -5);
		}
	}
}
