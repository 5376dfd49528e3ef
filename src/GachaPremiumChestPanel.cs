/*
 * Shows the outcome of a premium gacha pull: on enable it reads the last result list, opens the
 * cave door and chest with timed sounds and particles, then reveals the items one at a time in a
 * result animation placed under the popup panel. The character base model loads asynchronously,
 * and its callback fills _3DModels with one model per item db_id. ShowItemStats waits on that
 * shared dictionary before it shows each model. Each close of the item view takes the next entry
 * from _items until the list is empty; the panel then tears down the result animation, restores
 * the cave and offers another pull, which is routed to eventTarget by SendMessage. Disabling the
 * panel resets animations, particles, the result list and the loaded models.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Models;

public class GachaPremiumChestPanel : NBUIMenuPanel
{
	public GachaItem gachaItemPrefab = null;
	public GameObject premiumCamera2;
	public GameObject eventTarget;
	public GameObject premiumChestFx;
	public GameObject premiumChest;
	public GameObject premiumDoor;
	/// <summary>
	/// Pending results; the head is the next one to show and is removed as it is shown. Null
	/// between Reset and Init.
	/// </summary>
	private List<ServerInventoryItem> _items = null;
	/// <summary>
	/// Set by OnCharacterBaseModelCreated; ShowItemStats treats null as still loading.
	/// </summary>
	private GameObject _characterBase = null;
	/// <summary>
	/// Model currently visible, hidden before the next one is shown.
	/// </summary>
	private GameObject _prevItem = null;
	/// <summary>
	/// Keyed by db_id; a null value means the model is still being generated, and a missing key
	/// means there is no model or generation failed.
	/// </summary>
	private Dictionary<string, GameObject> _3DModels = null;
	public float smallMoveDistance = 5.0f;
	public float minSwipeDistance = 15.0f;	public float maxSwipeDistance = 40.0f;
	public Vector3[] itemScreenPositions = new Vector3[6];

	/// <summary>
	/// Instance of the prefab at GLOBAL.GACHA_RESULT_ANIM_PATH; m_resultAnim is its GachaResult
	/// component.
	/// </summary>
	private GameObject m_resultAnimGameObject = null;
	private GachaResult m_resultAnim = null;
	/// <summary>
	/// True while ShowItemStats waits for a model; OnGachaItemPopupClose ignores closes meanwhile.
	/// </summary>
	private bool m_bLoading = false;
	/// <summary>
	/// realtimeSinceStartup when the last item appeared, used for a one-second close debounce.
	/// </summary>
	private float m_lastShowItemTime = 0.0f;
	/// <summary>
	/// Chest tier of the first item of the last result, so ShowGachaCave can bring back the same
	/// chest; 3 until Init sees a non-empty result.
	/// </summary>
	private int m_lastChestTier = 3;

	void OnDisable()
	{
		Reset();
	}

    /// <summary>
    /// For each key, releases the element assets of the inventory item with that db_id and destroys
    /// its model, then empties the dictionary. Null values, whose models are still loading, are not
    /// destroyed, but their assets are still released when the item is found.
    /// </summary>
    void Clear3DModels()
    {
		foreach(KeyValuePair<string, GameObject> kvp in _3DModels)
		{
			ItemDetails itemDetails = InventoryManager.Instance.GetByDBID(kvp.Key);
			if (itemDetails != null)
			{
				itemDetails.equipment.characterElement.ReleaseAssets();
			}

			GameObject model = kvp.Value;
			if (model != null)
			{
				CharacterElement.DestroyAssetBundleCharacterModel(model, false);
			}
		}

		_3DModels.Clear();
    }

    /// <summary>
    /// Like Clear3DModels, but releases assets for each pending result, building its details from
    /// item_id through ItemManager instead of looking up the inventory by db_id; models are then
    /// destroyed the same way.
    /// </summary>
    void DebugClear3DModels()
    {
        if (_items != null)
        {
            foreach (ServerInventoryItem item in _items)
            {
                if (item != null)
                {
                    ItemDetails itemDetails = ItemManager.Instance.CreateItemDetails(item.item_id, -1, -1);
                    if (itemDetails != null)
                    {
                        itemDetails.equipment.characterElement.ReleaseAssets();
                    }
                }
            }
        }
        
        foreach(KeyValuePair<string, GameObject> kvp in _3DModels)
        {
            GameObject model = kvp.Value;
            if (model != null)
            {
                CharacterElement.DestroyAssetBundleCharacterModel(model, false);
            }
        }

        _3DModels.Clear();
    }

	/// <summary>
	/// Rewind, Play, Sample, Stop poses the door and chest at the first frame of their clips
	/// without leaving them playing, so the next DoAnimation starts from that pose.
	/// </summary>
	public override void Reset()
	{
		if(premiumChest)
		{
			premiumChest.animation.Rewind();
			premiumChest.animation.Play();
			premiumChest.animation.Sample();
			premiumChest.animation.Stop();
		}

		if(premiumDoor != null)
		{
			premiumDoor.animation.Rewind();
			premiumDoor.animation.Play();
			premiumDoor.animation.Sample();
			premiumDoor.animation.Stop();
		}
		if(premiumCamera2)
		{
			premiumCamera2.SendMessage("Reset", null, SendMessageOptions.DontRequireReceiver);
			// The child alpha is set back to zero, ready for the next PlayAnimation.
			ChangeNGUIAlpha change = premiumCamera2.GetComponentInChildren<ChangeNGUIAlpha>();
			if(change)
			{
				change.m_alpha = 0.0f;
			}
		}
		if(premiumChestFx)
		{
			ParticleSystem[] allParticles = premiumChestFx.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem particle in allParticles)
			{
				particle.Stop();
				particle.Clear();
			}
		}
        if (_items != null)
        {
            _items.Clear();
            _items = null;
        }
	    
	    Clear3DModels();
	    _prevItem = null;

		if( m_resultAnim != null )
		{
			Destroy( m_resultAnim );
		}

		// Runs after the models are destroyed, so their assets are no longer referenced.
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Scene references come from the GachaCave singleton and replace any inspector values. Awake
	/// runs before the first OnEnable, so _3DModels exists before Init's load callback can use it.
	/// </summary>
	void Awake()
	{
		premiumCamera2 = GachaCave.Instance.premiumCamera2;
		premiumChestFx = GachaCave.Instance.premiumChestFx;
		premiumChest = GachaCave.Instance.premiumChest;
		premiumDoor = GachaCave.Instance.premiumDoor;
		_3DModels = new Dictionary<string, GameObject>();
	}

	void OnEnable()
	{
		Init();
	}
	
	void Start()
	{
	}

	/// <summary>
	/// Each unique db_id first gets a null placeholder, which is what ShowItemStats waits on. A
	/// duplicate db_id is skipped, so two equal results share one model. The placeholder is
	/// replaced with the generated model, kept hidden, or removed if generation returns null or the
	/// item is not in the inventory.
	/// </summary>
	void OnCharacterBaseModelCreated(GameObject obj)
	{
		if (obj != null)
		{
			_characterBase = obj;
			Clear3DModels();
			
			foreach(ServerInventoryItem item in _items)
			{
				string key = string.Empty;
				key = item.db_id;
				if (!_3DModels.ContainsKey(key))
				{
					_3DModels.Add(key, null);
					// Declared inside the loop, so each lambda captures its own item.
					ItemDetails itemDetails = null;
					itemDetails = InventoryManager.Instance.GetByDBID(item.db_id);
					if (itemDetails != null)
					{
						CharacterGenerator.GenerateCharacterElementModel(_characterBase,
						     (GameObject _obj) => 
						      {
							        if (_obj != null)
							        {
										_obj.active = false;
										string key2 = string.Empty;
										// The model is stored under DB_ID, the same key that
										// ShowItemStats polls.
										key2 = itemDetails.DB_ID;
								        _3DModels[key2] = _obj;
							        }
							        else
							        {
								        _3DModels.Remove(itemDetails.DB_ID);
							        }
						      }, itemDetails.equipment.characterElement);
                    }
                    else
                    {
                        _3DModels.Remove(key);
                    }
				}
			}
		}
	}

	/// <summary>
	/// The chest tier comes from the first result item: a result whose first entry has tier 5 shows
	/// the tier 5 chest and stores 5 in m_lastChestTier. With an empty result no base model is
	/// loaded, and DoOpenChest goes straight to the closing path.
	/// </summary>
	void Init()
	{
		parentScreen.backButton.SetActiveRecursively(false);
		_items = GachaManager.Instance.GetLastGachaResult();
		if (_items.Count > 0)
		{
			int w = _items[0].tier;
			m_lastChestTier = w;
			GachaCave.Instance.ShowChest(w, GachaScreen.Choice.PREMIUM);
			
			_characterBase = null;
			CharacterGenerator.CreatedCallBack cb = new CharacterGenerator.CreatedCallBack(OnCharacterBaseModelCreated);
			CharacterGenerator.Instance.LoadMainMenuCharacterBase(cb);   
		}

		premiumCamera2.SendMessage("PlayAnimation", null, SendMessageOptions.DontRequireReceiver);
		StartCoroutine(DoAnimation());

	}

	/// <summary>
	/// The door opens and the intro plays; after 3.5 seconds in total, the chest opening runs to
	/// completion inside this coroutine.
	/// </summary>
	IEnumerator DoAnimation()
    {
		premiumDoor.animation.Play();
        SoundManager.Instance.PlayPlaylist( "list_ui_premium_gacha_intro", 0.5f );
		yield return new WaitForSeconds(3.0f);
		
		yield return new WaitForSeconds(0.5F);
		yield return StartCoroutine(DoOpenChest());
	}


	/// <summary>
	/// Chest animation, then particles after 0.5 s, then after another 1.5 s the first item is
	/// revealed and removed from _items; later items are shown by OnGachaItemPopupClose.
	/// </summary>
	IEnumerator DoOpenChest()
	{
		premiumChest.animation.Play();
        SoundManager.Instance.PlayPlaylist( "list_ui_premium_gacha_reveal", 0.5f ); 
		yield return new WaitForSeconds(0.5F);
		ParticleSystem[] particles = premiumChestFx.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem p in particles)
		{
			p.Play();
		}
		yield return new WaitForSeconds(1.5F);
		
		if (_items.Count == 0)
		{
			UIPopupController.Instance.EnableUI();
			OnGachaItemPopupClose();
			yield break;
		}
		ServerInventoryItem item = _items[0];
		StartCoroutine(DoGachaResultAnimation(item));
		_items.RemoveAt(0);

		UIPopupController.Instance.EnableUI();
	}

	/// <summary>
	/// Hides the cave while the result animation is on screen; showing it again replays the
	/// particles and the chest for m_lastChestTier.
	/// </summary>
	void ShowGachaCave( bool p_show )
	{
		if( null == GachaCave.Instance )
		{
			return;
		}

		ParticleSystem[] allParticles = premiumChestFx.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem particle in allParticles)
		{
			if( p_show )
			{
				particle.Play(); 
			}
			else
			{
				particle.Stop();
				particle.Clear();
			}
		}

		GachaCave.Instance.premiumCave.SetActiveRecursively( p_show );
		if( p_show )
		{
			GachaCave.Instance.ShowChest( m_lastChestTier, GachaScreen.Choice.PREMIUM );
		}
	}

	/// <summary>
	/// Hides the cave, instantiates the result animation under the popup controller's UIPanel at
	/// local origin and unit scale, and fills it through ShowItemStats. The item info collider
	/// stays off until the animation clip has played; then the background is hidden and
	/// "gacha_show_iteminfo" is broadcast.
	/// </summary>
	IEnumerator DoGachaResultAnimation( ServerInventoryItem p_item )
	{
		ShowGachaCave( false );

		GameObject go = ( Resources.Load ( GLOBAL.GACHA_RESULT_ANIM_PATH ) as GameObject );
		if( go != null )
		{
			m_resultAnimGameObject = ( Instantiate( go ) as GameObject );
			if( m_resultAnimGameObject != null )
			{
				m_resultAnim = m_resultAnimGameObject.GetComponent< GachaResult > ();
			}
			else
			{
				yield return null;
			}
		}
		else
		{
			yield return null;
		}

		if( m_resultAnim == null )
		{
			yield return null;
		}
		m_resultAnim.m_type = GachaResult.Type.Premium;

		m_resultAnim.m_itemInfo.collider.enabled = false;

		UIPanel panel = UIPopupController.Instance.GetComponentInChildren<UIPanel>();

		m_resultAnim.transform.parent = panel.transform;
		m_resultAnim.transform.localPosition = Vector3.zero;
		m_resultAnim.transform.localScale = Vector3.one;

		ItemDetails item = null;
		item = InventoryManager.Instance.GetByDBID(p_item.db_id);
		if (item != null)
		{
			StartCoroutine(ShowItemStats(item));

			UIButtonMessage button = m_resultAnim.m_itemInfo.GetComponent< UIButtonMessage >();
			// Clicks on the item info send their message to this panel.
			button.target = this.gameObject;
		}
        
		yield return new WaitForSeconds( m_resultAnim.animation.clip.length );
		m_resultAnim.m_uvAnimBackground.gameObject.SetActiveRecursively( false );
		m_resultAnim.m_itemInfo.alpha = 1;
		m_resultAnim.m_itemInfo.collider.enabled = true;

		Messenger.Invoke("gacha_show_iteminfo");
	}

	/// <summary>
	/// If the model is missing or still a placeholder, a loading popup is shown and the loop below
	/// waits.
	/// </summary>
	IEnumerator ShowItemStats(ItemDetails item)
	{   
		m_resultAnim.elementType = item.Element;
		m_resultAnim.m_spriteFrame.spriteName = item.ElementSprite;
		m_resultAnim.m_spriteItem.atlas = item.BGAtlas;
		m_resultAnim.m_spriteItem.spriteName = item.BGSpriteName;

		if (_prevItem != null)
		{
			_prevItem.active = false;
			_prevItem = null;
		}
        
        string key = string.Empty;
        key = item.DB_ID;
        GameObject model;
        if (!_3DModels.TryGetValue(key, out model) || model == null)
        {
			m_bLoading = true;
			UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);
			// Polls once per frame until the base has loaded and this key's model is filled or dropped.
			// The loading popup blocks input meanwhile.
			do 
			{
				yield return null;
			} while(_characterBase == null || (_3DModels.TryGetValue(key, out model) && model == null));
			UIPopupController.Instance.HideLoadingPopup(true);
			m_bLoading = false;
        }
        if (model != null)
            model.active = true;
        
		// Starts the one-second window during which OnGachaItemPopupClose ignores further closes.
		m_lastShowItemTime = Time.realtimeSinceStartup;
		if (model != null)
			m_resultAnim.Show3DModel(item, _characterBase, model.GetComponent<SkinnedMeshRenderer>() );
		_prevItem = model;
		m_resultAnim.m_itemInfo.ShowItem(item, false, true, false);
	}
	
	/// <summary>
	/// Advances to the next item or finishes, then plays the confirm sound.
	/// </summary>
	void OnClose(GameObject source)
	{
        OnGachaItemPopupClose();
        SoundManager.Instance.PlayPlaylist( "list_ui_popup_ok", 0.5f );
	}
	
	/// <summary>
	/// Spawns far above the scene at y 1000 and keeps its collider off for the length of its effect
	/// animation, so it can't be selected mid-effect.
	/// </summary>
	IEnumerator SpawnGachaItem(ServerInventoryItem item)
	{
		GachaItem gacha = Instantiate(gachaItemPrefab, Vector3.up * 1000.0f, Quaternion.identity) as GachaItem;
		Collider c = gacha.GetComponentInChildren<Collider>();
		c.enabled = false;
		gacha.transform.parent = this.transform;
		
		GachaItem gachaItem = gacha.GetComponent<GachaItem>();
        gachaItem.itemDetails = InventoryManager.Instance.GetByDBID(item.db_id);
		gacha.sprite.atlas = gachaItem.itemDetails.BGAtlas;
		gacha.sprite.spriteName = gachaItem.itemDetails.BGSpriteName;
		gachaItem.eventTarget = this.gameObject;
		gachaItem.PlayEffects();
		yield return new WaitForSeconds(gachaItem.animation.clip.length);
		
		c.enabled = true;
	}

	/// <summary>
	/// Shows the stats popup for the chosen item, with OnGachaItemPopupClose as its close callback,
	/// and destroys the item object.
	/// </summary>
	void OnGachaItemSelected(GameObject go)
	{
		GachaItem g = go.GetComponent<GachaItem>();
        UIPopupController.Instance.ShowItemStats(g.itemDetails.DB_ID,  new PopupCallback(OnGachaItemPopupClose), true, true);
		Destroy(g.gameObject);
	}
	
	/// <summary>
	/// With items left, the next one is shown unless a model is loading or less than a second has
	/// passed: a close at 10.4 s after an item shown at 10.0 s is dropped. With none left, the
	/// result animation is destroyed, "gacha_done" is broadcast, and the flow either goes home for
	/// the Gacha2 tutorial or restores the cave and moves to the retry prompt.
	/// </summary>
	void OnGachaItemPopupClose()
	{
		if(_items.Count > 0)
		{
            if (m_bLoading || (Time.realtimeSinceStartup < (m_lastShowItemTime + 1.0f)))
            {
                return;
            }

			ItemDetails item = null;
			item = InventoryManager.Instance.GetByDBID(_items[0].db_id);
            StartCoroutine(ShowItemStats(item));
			_items.RemoveAt(0);
		}
		else
		{
            this.m_resultAnim = null;
			if( m_resultAnimGameObject )
			{
				Destroy( m_resultAnimGameObject );
				m_resultAnimGameObject = null;
			}

            Messenger.Invoke("gacha_done");

			if (TutorialManager.Instance.enabled)
			{
				if (TutorialManager.Instance.IsTutorialExisting(Tutorial.State.Gacha2))
				{
					OnGoToGachaHome();
					return;
				}
			}

			ShowGachaCave( true );

			EnableBackButton();			
			// A false result leads straight to the retry prompt; otherwise OnPromptRetry is passed
			// as the callback.
			if( MainMenu.Instance.CheckExcessItem( null, new PopupCallback( OnPromptRetry ) ) == false )
			{
				OnPromptRetry();
			}
		}
	}

	void EnableBackButton()
	{
		BackButtonMapping back = GameObject.FindObjectOfType(typeof(BackButtonMapping)) as BackButtonMapping;
		if( back != null )
		{
			back.enabled = true;
		}
	}

	/// <summary>
	/// Yes checks currency and replays; No returns to the options.
	/// </summary>
	void OnPromptRetry()
	{
		UIPopupController.Instance.ShowMediumPopupMSG("common_prompt_gacha_get_more_header", "common_prompt_gacha_get_more",  new PopupCallback(OnTryAgainYes), new PopupCallback(OnTryAgainNo), null);
		EnableBackButton();
	}

	void OnTryAgainYes()
	{
		if( null != UIPopupController.Instance )
		{
			// The current popup's buttons are disabled first, for every branch below.
			UIPopupController.Instance.EnableCurPopupButtons( false );
		}

		int price = GachaManager.Instance.PreviousGachaPrice;
		// A negative previous price sends the player to the options instead of replaying.
		if( 0 > price )
		{
			OnGoToPremiumOptions();
			return;
		}

		PlayerData playerData = PlayerDataManager.Instance.GetPlayerData();
		if (!playerData.HasEnoughPremium( price ) )
		{
            // The shop is given the shortfall: a price of 300 with 120 premium currency asks for
            // 180 more.
            StoreManager.Instance.ShowDiamondsShop(new PopupCallback(OnPurchaseDiamondsYes), new PopupCallback(OnPurchaseDiamondsNo), "common_prompt_gacha_need_diamonds", price - playerData.m_userData.premiumCurrency);
		}
		else
		{   
			OnReplayGacha();
		}
	}

	void OnTryAgainNo()
	{
		OnGoToPremiumOptions();
	}

	/// <summary>
	/// Rechecks excess items with no callback and shows the retry prompt only when the check
	/// returns false.
	/// </summary>
	void OnPurchaseSlotsYes()
	{
		if( MainMenu.Instance.CheckExcessItem( null, null ) == false )
		{
			OnPromptRetry(); 
		}
	}

	void OnPurchaseSlotsNo()
	{
		OnGoToCharacterScreen();
	}

	void OnPurchaseDiamondsYes()
	{
		OnReplayGacha();

	}

	void OnPurchaseDiamondsNo()
	{
		OnGoToPremiumOptions();
	}

	/// <summary>
	/// Sends true to eventTarget; OnGoToPremiumOptions sends false with the same routing. An event
	/// filtered by "element" goes to OnGachaElementTryAgain, and any other goes to
	/// OnGachaPremiumTryAgain.
	/// </summary>
	void OnReplayGacha()
	{
		GachaManager gachaManager = GachaManager.Instance;
		if (gachaManager)
		{
			Models.GachaEventsInfo gachaEvent = gachaManager.GetLastGachaEvent();
			if( gachaEvent.filter_by != "element" )
			{
				eventTarget.SendMessage ("OnGachaPremiumTryAgain", true, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				// Go to gacha element
				eventTarget.SendMessage ("OnGachaElementTryAgain", true, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void OnGoToPremiumOptions()
	{
		// The cave is hidden before control passes to eventTarget.
		ShowGachaCave( false );

		GachaManager gachaManager = GachaManager.Instance;
		if (gachaManager)
		{
			Models.GachaEventsInfo gachaEvent = gachaManager.GetLastGachaEvent();
			if( gachaEvent.filter_by != "element" )
			{
				eventTarget.SendMessage ("OnGachaPremiumTryAgain", false, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				// Go to gacha element
				eventTarget.SendMessage ("OnGachaElementTryAgain", false, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	void OnGoToCharacterScreen()
	{	
		MainMenu mainMenu = MainMenu.Instance;
		// Locks the player to the character menu unless that menu is already the current screen.
		if (mainMenu != null && !(mainMenu.currScreen is CharacterMenuScreen))
		{
			mainMenu.LockdownPlayerToCharacterMenuOnly();
		}
	}

	void OnGoToGachaHome()
	{
		eventTarget.SendMessage("Home", null, SendMessageOptions.DontRequireReceiver);
	}
}
