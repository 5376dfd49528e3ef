/*
 * Links the bag panel's lifecycle and item selections to eventTarget by sending BagEvent messages
 * to its OnBagEvent handler; CharacterMenuScreen defines a matching handler. Enabling the panel
 * asks for the inventory to open, but only once until Reset clears the _init guard. A cancel
 * selection asks for the inventory to close. An equip selection applies the first selected item to
 * the player data and then announces the equip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BagPanel : NBUIMenuPanel 
{
	public GameObject eventTarget;

    /// <summary>
    /// Set once Init has sent the open request, and cleared by Reset so that the next OnEnable
    /// opens the inventory again.
    /// </summary>
    private bool _init = false;


	void OnEnable()
	{
		Init();
	}


	void OnDisable()
	{

	}


	void Start()
	{
	}


	public override void Reset()
	{
        _init = false;
	}


    private void Init()
    {
        if (_init == true) return;

        // Turns off popup inputs before the target is asked to open the inventory.
        UIPopupController.SetAllInputsEnabled(false);

        StartCoroutine(DoOpenInventory(0.0f));
		_init = true;
    }


	private IEnumerator DoOpenInventory(float delay)
	{
		// The message goes out in the same frame that StartCoroutine runs, before the coroutine's
		// only yield.
		BagEvent evt = new BagEvent();
        evt.type = BagEventType.OPEN_INVENTORY;
        // DontRequireReceiver keeps SendMessage from raising an error when eventTarget has no
        // OnBagEvent method.
        eventTarget.SendMessage("OnBagEvent", evt, SendMessageOptions.DontRequireReceiver);

		yield return null;
	}


	// Update is called once per frame
	void Update()
	{

	}


	void OnItemSelectEvent(ItemSelectEvent evt) 
	{
		if (evt.eventType == ItemSelectEventType.ITEM_CANCEL)
		{
			// Reset runs before the close message, so the next enable sends OPEN_INVENTORY again.
			Reset();
			
			BagEvent e = new BagEvent();
			e.type = BagEventType.CLOSE_INVENTORY;
			eventTarget.SendMessage("OnBagEvent", e, SendMessageOptions.DontRequireReceiver);
		}
		else if (evt.eventType == ItemSelectEventType.ITEM_EQUIP)
		{
			Reset();
			
			// Only the first selected cell is equipped; a null or empty selection sends no event
			// at all.
			if (evt.selectedItems != null && evt.selectedItems.Count > 0)
			{
				InventoryCell cell = evt.selectedItems[0];
				ItemDetails details = cell.data;

                // If the manager or its player data is missing, the equip on the player data is
                // skipped, but the broadcast and the EQUIP_ITEM message still go out.
                if((PlayerDataManager)null != SingletonComponent<PlayerDataManager>.Instance)
                {
                    PlayerData pd = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
                    if (null != pd)
                    {
                        pd.Equip(details);
                    }
                }
				
				BagEvent e = new BagEvent();
				e.type = BagEventType.EQUIP_ITEM;
				e.item = details;
                
                // The global broadcast fires before the target receives EQUIP_ITEM.
                Messenger<ItemDetails>.Invoke("character_item_equipped", details);

				eventTarget.SendMessage("OnBagEvent", e, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
