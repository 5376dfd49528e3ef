/*
 * Plays the social (friendship) gacha reveal and walks the player through each received item. On
 * enable, Init takes the last gacha result and starts loading a character base. When the base
 * arrives, OnCharacterBaseModelCreated generates one hidden 3D model per distinct item id into
 * _3DModels. Meanwhile DoAnimation runs the camera and chest-opening sequence, then
 * DoGachaResultAnimation builds the result display for the first item. Each later close of the
 * item popup calls OnGachaItemPopupClose, which pops the next entry from the front of _items and
 * shows it via ShowItemStatsEx. Once _items is empty, the display is destroyed and control goes
 * home or into the inventory-excess flow; OnDisable resets the chest, camera and particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;

public class GachaSocialChestPanel : NBUIMenuPanel
{
	public GameObject gachaItemPrefab;
	public GameObject eventTarget;
    public GameObject socialCamera;
    public GameObject socialChestFx;
    public GameObject socialChest;

	/// <summary>
	/// Items still to reveal, consumed from the front; index 0 is removed as soon as it is shown.
	/// </summary>
	private List<ServerInventoryItem> _items;

	private GameObject m_resultAnimGameObject;
	private GachaResult m_resultAnim;
	private bool m_bLoading;

	private GameObject _prevItem;
	private GameObject _characterBase;
	/// <summary>
	/// Generated models keyed by item DB id. A null value means generation is still pending; a
	/// failed or unknown item has its key removed.
	/// </summary>
	private Dictionary<string, GameObject> _3DModels;
	/// <summary>
	/// Real time of the last item shown, used to ignore popup closes that arrive within one second.
	/// </summary>
	private float m_lastShowItemTime;

	public float smallMoveDistance = 5.0f;
	public float minSwipeDistance = 15.0f;
	public float maxSwipeDistance =40.0f;
    /// <summary>
    /// Tier of the first result item, used to pick which chest appears if the cave is shown again.
    /// </summary>
    int m_lastChestTier = 1;

	void OnDestroy() 
	{
	}
	
	void OnDisable()
	{
        Reset();

	}

    public override void Reset()
    {
        if (socialChest)
        {
            // Rewinding, playing, sampling and stopping poses the chest at the first frame of its
            // default clip without leaving it animating.
            socialChest.animation.Rewind();
            socialChest.animation.Play();
            socialChest.animation.Sample();
            socialChest.animation.Stop();
        }
        if (socialCamera)
        {
            socialCamera.SendMessage("Reset", null, SendMessageOptions.DontRequireReceiver);
            ChangeNGUIAlpha changeNguiAlpha = socialCamera.GetComponentInChildren<ChangeNGUIAlpha>();
            if (changeNguiAlpha)
            {
                changeNguiAlpha.m_alpha = 0.0f;
            }
        }
        if (socialChestFx)
        {
            ParticleSystem[] particles = socialChestFx.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particle in particles)
            {
                particle.Stop();
                particle.Clear();
            }
        }
    }

	void OnEnable()
	{
        Init();
    }
	
	// Use this for initialization
	void Awake () 
    {
        // These references are always taken from the GachaCave singleton, replacing any values set
        // in the inspector.
        socialCamera = GachaCave.Instance.socialCamera1;
        socialChestFx = GachaCave.Instance.socialChestFx;
        socialChest = GachaCave.Instance.socialChest;
        _3DModels = new Dictionary<string, GameObject>();
	}

	void Start () 
	{
	}

    private void Init()
	{
		// The back button stays hidden for the ceremony; only the excess-inventory path re-enables
		// a back-button mapping.
		parentScreen.backButton.SetActiveRecursively(false);

		_items = SingletonComponent<GachaManager>.Instance.GetLastGachaResult();
        if (_items.Count > 0)
        {
            m_lastChestTier = _items[0].tier;
            // Cleared so ShowItemStatsEx waits for the new base instead of using one from an
            // earlier ceremony.
            _characterBase = null;
            Singleton<CharacterGenerator>.Instance.LoadMainMenuCharacterBase(OnCharacterBaseModelCreated);
        }


		Dbg.LogWarn("Got items = " + _items.Count,Dbg.NBLogType.COMMON_WARNING);	

		
		StartCoroutine(DoAnimation());
	}

	private IEnumerator DoAnimation()
	{
		MainMenu.Instance.ShowTopAndBottomBar(false);
        socialCamera.SendMessage("PlayAnimation", null, SendMessageOptions.DontRequireReceiver);
        // Gives the camera animation 3.5 s in total before the chest opens.
        yield return new WaitForSeconds(3.0f);

        yield return new WaitForSeconds(0.5f);

		yield return StartCoroutine(DoOpenChest());
	}

	private IEnumerator DoOpenChest()
	{

        // Chest animation and sound first; particles start 0.5 s later, and the first item appears
        // after a further 1.5 s.
        socialChest.animation.Play();
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_social_gacha_reveal", 0.5f);
        yield return new WaitForSeconds(0.5f);

        ParticleSystem[] particles = socialChestFx.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in particles)
        {
            p.Play();
        }
        yield return new WaitForSeconds(1.5f);


		if (_items.Count > 0)
		{
			ServerInventoryItem item = _items[0];
			StartCoroutine(DoGachaResultAnimation(item));
			// The first item is removed here, so later items are taken from index 0 by
			// OnGachaItemPopupClose.
			_items.RemoveAt(0);
		}

		UIPopupController.Instance.EnableUI();
	}

    private void ShowGachaCave(bool p_show)
    {
        ParticleSystem[] particles = socialChestFx.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in particles)
        {
            if (p_show)
            {
                p.Play();
            }
            else
            {
                p.Stop();
                p.Clear();
            }
        }
        // Hiding the cave stops and clears its particles. Showing it restarts them and rebuilds
        // the chest for m_lastChestTier.
        GachaCave.Instance.socialCave.SetActiveRecursively(p_show);
        if (p_show)
        {
            GachaCave.Instance.ShowChest(m_lastChestTier, GachaScreen.Choice.FRIENDSHIP);
        }
    }

	private IEnumerator DoGachaResultAnimation(ServerInventoryItem p_item)
	{
        ShowGachaCave(false);
		GameObject go = Resources.Load(GLOBAL.GACHA_RESULT_ANIM_PATH) as GameObject;

		if (go != null)
		{
			m_resultAnimGameObject = Instantiate(go) as GameObject;

			if (m_resultAnimGameObject != null)
			{
				m_resultAnim = m_resultAnimGameObject.GetComponent<GachaResult>();
			}
			else
			{
				yield return null;
			}
		}
		else {
			yield return null;
		}

		if (m_resultAnim == null)
		{
			yield return null;
		}
		m_resultAnim.m_type = GachaResult.Type.Social;

		// Item info is not clickable until the reveal clip has finished.
		m_resultAnim.m_itemInfo.collider.enabled = false;

		UIPanel panel = UIPopupController.Instance.GetComponentInChildren<UIPanel>();

		// Parents the result under the popup UIPanel at its origin and unit scale so it renders in
		// the popup layer.
		m_resultAnim.transform.parent = panel.transform;
		m_resultAnim.transform.localPosition = Vector3.zero;
		m_resultAnim.transform.localScale = Vector3.one;

		ItemDetails item = SingletonComponent<InventoryManager>.Instance.GetByDBID(p_item.db_id);

		if(item != null)
		{
			StartCoroutine(ShowItemStatsEx(item));
			UIButtonMessage button = m_resultAnim.m_itemInfo.GetComponent<UIButtonMessage>();
			// Sends the item-info button's message to this panel.
			button.target = this.gameObject;
		}
		
		
		// Waits the length of the result prefab's clip before revealing the full item info and
		// re-enabling its collider.
		yield return new WaitForSeconds(m_resultAnim.animation.clip.length);
			
		m_resultAnim.m_uvAnimBackground.gameObject.SetActiveRecursively(false);
		m_resultAnim.m_itemInfo.alpha = 1.0f;
		m_resultAnim.m_itemInfo.collider.enabled = true;
		
		Messenger.Invoke("gacha_show_iteminfo");
	}

	private void ShowItemStats(ItemDetails item)
	{
		// Fills the result display from item details and shows its 3D model without the generated
		// character base.
		m_resultAnim.elementType = item.Element;
		m_resultAnim.m_spriteFrame.spriteName = item.ElementSprite;
		
		m_resultAnim.m_spriteItem.atlas = item.BGAtlas;
		m_resultAnim.m_spriteItem.spriteName = item.BGSpriteName;
		
		m_resultAnim.Show3DModel(item);
		m_resultAnim.m_itemInfo.ShowItem(item);
	}


    private void OnClose(GameObject source)
    {
        // Plays the confirm sound, then follows the same path as closing an item popup.
        SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
        OnGachaItemPopupClose();
    }
    
    private void OnGachaItemSelected(GameObject go)
	{
		GachaItem gachaItem = go.GetComponent<GachaItem>();
		
		UIPopupController.Instance.ShowItemStats(gachaItem.itemDetails.DB_ID, OnGachaItemPopupClose, true, true);
		
		// The grid entry is removed once its stats popup has been opened.
		Destroy(gachaItem.gameObject);
	}

	private void OnGachaItemPopupClose()
	{
		Dbg.Log("Trying to close the social chest panel",Dbg.NBLogType.COMMON_LOG);

		if (_items.Count > 0)
		{
			// Ignores the close while a model is loading or within one second of the last reveal,
			// in real time. For example, an item shown at 10.2 s ignores a close at 10.9 s and
			// accepts one at 11.3 s.
			if(m_bLoading || Time.realtimeSinceStartup < m_lastShowItemTime + 1)
				return;
			
			ItemDetails item = null;
			
			item = SingletonComponent<InventoryManager>.Instance.GetByDBID(_items[0].db_id);
			
			StartCoroutine(ShowItemStatsEx(item));

			_items.RemoveAt(0);
		}
		else 
		{
			m_resultAnim = null;
			if (m_resultAnimGameObject != null)
			{
				Destroy(m_resultAnimGameObject);
				m_resultAnimGameObject = null;
			}

			Messenger.Invoke("gacha_done");

			// During the gacha tutorial, inventory overflow is not checked and the panel returns
			// home directly.
			if (TutorialManager.Instance.enabled && TutorialManager.Instance.IsTutorialExisting(Tutorial.State.Gacha))
			{
				OnFinished();
			}
			else 
			{
				int NumExcessItems = MainMenu.Instance.inventory.HowManyExcessItems();

				if (NumExcessItems > 0)
				{
					// At the maximum slot count no purchase can be offered, so the player is
					// locked to the character menu to free space.
					if (InventoryManager.Instance.MaxSpace >= GLOBAL.GAME_SETTINGS.slot_limitation)
					{
						MainMenu.Instance.LockdownPlayerToCharacterMenuOnly();
					}
					else 
					{
						ShowGachaCave(true);
						// The cave reappears behind the purchase prompt; OnPurchaseSlotsYes and
						// OnPurchaseSlotsNo handle the answer.
						StoreManager.Instance.InventoryExcess(NumExcessItems, OnPurchaseSlotsYes, OnPurchaseSlotsNo);
						BackButtonMapping backButtonMapping = (BackButtonMapping)FindObjectOfType(typeof(BackButtonMapping)) as BackButtonMapping;
						if (backButtonMapping != null) {	backButtonMapping.enabled = true; }
					}
				}
				else
				{
					OnFinished();				
				}
			}
		}
	}

	private IEnumerator ShowItemStatsEx(ItemDetails item)
	{
		m_resultAnim.elementType = item.Element;
		m_resultAnim.m_spriteFrame.spriteName = item.ElementSprite;
		
		m_resultAnim.m_spriteItem.atlas = item.BGAtlas;
		m_resultAnim.m_spriteItem.spriteName = item.BGSpriteName;

		// Hides the model of the previous item so only one is visible.
		if (_prevItem != null) 
		{
			_prevItem.active = false;
			_prevItem = null;  
		}

		string key = string.Empty;

		key = item.DB_ID;

		GameObject im;
		// Polls every frame behind a loading popup until the base has loaded and generation has
		// finished or failed; m_bLoading blocks closing meanwhile.
		if (!_3DModels.TryGetValue(key, out im) || im == null) 
		{
			m_bLoading = true;
			UIPopupController.Instance.ShowLoadingPopup(string.Empty, string.Empty, true);
			do 
			{
				yield return null;
			} while(_characterBase == null || (_3DModels.TryGetValue(key, out im) && im == null));
			UIPopupController.Instance.HideLoadingPopup();
			m_bLoading = false;
		}


		if (im != null)
		{
			im.active = true;
			m_resultAnim.Show3DModel(item, _characterBase, im.GetComponent<SkinnedMeshRenderer>());
		}
		// Starts the one-second window in which OnGachaItemPopupClose ignores closes.
		this.m_lastShowItemTime = Time.realtimeSinceStartup;

		_prevItem = im;

		m_resultAnim.m_itemInfo.ShowItem(item);

	}
    void OnPurchaseSlotsYes()
    {
        // Checks again after the purchase: if items still exceed space, the player is sent to the
        // character screen, otherwise home.
        int NumExcessItems = MainMenu.Instance.inventory.HowManyExcessItems();
        if (NumExcessItems > 0)
        {
            OnGoToCharacterScreen();
        }
        else
        {
            OnFinished();
        }
    }
    
    void OnPurchaseSlotsNo()
    {
        OnGoToCharacterScreen();
    }

    void OnGoToCharacterScreen()
    {
        MainMenu mainMenu = MainMenu.Instance;
        // Skips the lockdown when the character menu is already current.
        if (null != mainMenu && !(mainMenu.currScreen is CharacterMenuScreen))
        {
            mainMenu.LockdownPlayerToCharacterMenuOnly();
        }
    }
    
    void OnFinished()
    {
        eventTarget.SendMessage("Home", null, SendMessageOptions.DontRequireReceiver);
    }
    
    void OnCharacterBaseModelCreated(GameObject obj)
    {
        // A null base is ignored, leaving _characterBase null.
        if (obj != null) 
        {
            _characterBase = obj;
            // Releases models and assets from any earlier ceremony before generating new ones.
            Clear3DModels();
            foreach (ServerInventoryItem inven in _items) 
            {
                string key = string.Empty;
                key = inven.db_id;
                
                if (!_3DModels.ContainsKey(key)) 
                {
                    // A null placeholder marks generation as pending, so ShowItemStatsEx waits;
                    // duplicate ids share one entry.
                    _3DModels.Add(key, null);
                    ItemDetails details = null;
                    
                    details = SingletonComponent<InventoryManager>.Instance.GetByDBID(inven.db_id);
                    
                    if (details != null)
                    {
                        // details is declared inside the loop, so each callback stores its model
                        // under its own item's id, hidden until shown.
                        CharacterGenerator.GenerateCharacterElementModel(_characterBase, (_obj) => 
                                                                         {
                            if (_obj != null) 
                            {
                                _obj.active = false;
                                string keyTemp = string.Empty;
                                keyTemp = details.DB_ID;
                                _3DModels[keyTemp] = _obj;
                            }
                            else
                            {
                                _3DModels.Remove(details.DB_ID);
                            }
                        },
                                                                         details.equipment.characterElement);
                    }
                    else
                    {
                        _3DModels.Remove(key);
                    }
                }
            }
        }
    }

    void Clear3DModels() 
    {
        foreach (KeyValuePair<string, GameObject> kv in _3DModels) 
        {
            // Releases each item's character-element assets and destroys any generated model
            // before emptying the dictionary.
            ItemDetails itemDetails = SingletonComponent<InventoryManager>.Instance.GetByDBID(kv.Key);

            if (itemDetails != null) 
            {
                itemDetails.equipment.characterElement.ReleaseAssets();
            }

            GameObject gObj = kv.Value;

            if (gObj != null) 
            {
                CharacterElement.DestroyAssetBundleCharacterModel(gObj);
            }
        }
        _3DModels.Clear();
    }

}
