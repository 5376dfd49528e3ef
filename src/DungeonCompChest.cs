/*
 * Reveals a dropped item from a chest on the dungeon completion screen. Awake shrinks the item
 * cell to near zero and prepares two iTween argument tables; SetItemData looks up the item and
 * ShowItem shrinks the chest picture while growing the item cell and starting particles a frame
 * later. Through either the scale-up callback or Update's 1.9 s fallback timer, the object's scale
 * becomes one and the item cell's collider is enabled. OnButtonClick then opens the item stats
 * popup only when m_canClick is set and item data exists.
 */
using UnityEngine;
using System.Collections;

public class DungeonCompChest: MonoBehaviour
{
	[SerializeField]
	private UISprite m_chestPic;
	[SerializeField]
	private ParticleSystem[] m_particles;
	public InventoryCell m_itemCell;
	public DungeonCompletePanel m_dungeonCompletePanelRef;
	
	private ItemDetails m_itemData;
	private GameObject m_mysteryLabel;
	
	
	private float scalingUpTimer;
	
	private Hashtable m_scaleDownArg = new Hashtable();
	
	private Hashtable m_scaleUpArg = new Hashtable();
	
	// indicate is it a newly drop item
	public bool m_isNewItem = false;
	
	public bool m_canClick = false;
	
	void Awake ()
	{
		StopParticleEffects();

		Dbg.Assert(m_itemCell, "Missing reference.");
		if (m_itemCell)
		{
			// A tiny nonzero scale keeps the cell invisible but gives iTween a start size to grow
			// from.
			m_itemCell.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			m_itemCell.HideChildren();
			
			UIButtonMessage button = m_itemCell.GetComponent<UIButtonMessage>();
			if (button)
			{
				// Routes the item cell's button messages to this object so its handler here
				// receives the taps.
				button.target = gameObject;
			}
		}
		
		// Only a direct child with this exact name is found; without it ShowMysteryLabel does
		// nothing.
		Transform temp = gameObject.transform.FindChild("MysteryTreasure");
		if(temp != null)
		{
			m_mysteryLabel = temp.gameObject;
			m_mysteryLabel.SetActiveRecursively(false);
		}else
			m_mysteryLabel = null;
		
		// Hashtable.Add throws on a duplicate key, so each key is added only if absent. The chest
		// shrinks in 0.4 s while the item grows in 0.6 s after a 0.3 s delay, finishing at about
		// 0.9 s.
		if (!m_scaleDownArg.Contains("scale"))
		{
			m_scaleDownArg.Add("scale", new Vector3(0f, 0f, 0f));
		}
		if (!m_scaleDownArg.Contains("time"))
		{
			m_scaleDownArg.Add("time", 0.4f);
		}
		if (!m_scaleDownArg.Contains("oncomplete"))
		{
			m_scaleDownArg.Add("oncomplete", "OnScaleDownComp");
		}
		if (!m_scaleUpArg.Contains("scale"))
		{
			m_scaleUpArg.Add("scale", new Vector3(1f, 1f, 1f));
		}
		if (!m_scaleUpArg.Contains("time"))
		{
			m_scaleUpArg.Add("time", 0.6f);
		}
		if (!m_scaleUpArg.Contains("delay"))
		{
			m_scaleUpArg.Add("delay", 0.3f);
		}	
		if (!m_scaleUpArg.Contains("oncomplete"))
		{
			m_scaleUpArg.Add("oncomplete", "OnScaleUpComp");
		}		
	}
	
	void Start ()
	{
	}
	
	void Update ()
	{
		// Fallback that sets the final scale and enables the collider 1.9 s after ShowItem, even
		// if the iTween callback does not arrive.
		if (scalingUpTimer > 0)
		{
			scalingUpTimer -= Time.deltaTime;
			if (scalingUpTimer <= 0)
			{
				gameObject.transform.localScale = Vector3.one;
				m_itemCell.gameObject.collider.enabled = true;
			}
		}
	}
	
	public void SetItemData(string p_itemDbId, bool p_isNewItem)
	{
		m_isNewItem = p_isNewItem;
		m_itemData = SingletonComponent<InventoryManager>.Instance.GetByDBID(p_itemDbId);
	}
	
	public void ShowItem()
	{
		iTween.ScaleTo(m_chestPic.gameObject, m_scaleDownArg);
		
		if (m_itemData != null)
		{
			// Without item data the cell keeps whatever data it already showed.
			m_itemCell.data = m_itemData;
		}
		scalingUpTimer = 1.9f;
		
		StartCoroutine(DelayPlayParticle());
		
		iTween.ScaleTo(m_itemCell.gameObject, m_scaleUpArg);
	}
	
	private IEnumerator DelayPlayParticle()
	{
		// Particles start one frame after the tweens begin.
		yield return null;
		PlayParticleEffects();
	}
	
	private void OnButtonClick ()
	{
		if (!m_canClick)
		{
			return;
		}
		
		if (m_dungeonCompletePanelRef != null && m_itemData != null)
		{
			Dbg.Log("[Info] Show item info for: " + m_itemData.ItemID, Dbg.NBLogType.COMMON_LOG);
			UIPopupController.Instance.ShowItemStats(m_itemData, null, true, true);			
		}		
	}
	
	public void OnScaleUpComp()
	{
		gameObject.transform.localScale = Vector3.one;
		m_itemCell.gameObject.collider.enabled = true;
	}
	
	public ItemEnum.Chest GetChestLevel()
	{
		if (m_itemData != null)
		{
			return m_itemData.Chest;
		}
		// Without item data the chest reports the lowest level.
		return ItemEnum.Chest.LOWEST;
	}
	
	public ItemDetails GetItemData()
	{
		return m_itemData;
	}
	
	public void PlayParticleEffects()
	{
		foreach (var temp in m_particles)
		{
			temp.Play();
		}
	}
	
	public void StopParticleEffects()
	{
		foreach (var temp in m_particles)
		{
			temp.Stop();
		}
	}
	
	private void OnScaleDownComp()
	{
	}
	
	public void ShowMysteryLabel()
	{
		if(m_mysteryLabel != null)
			m_mysteryLabel.SetActiveRecursively(true);
	}
}
