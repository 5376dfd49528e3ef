/*
 * Sizes the shop's two background halves to the camera view, makes sure the store is enabled when
 * the screen opens, and sets up the menu panel stack. OnEnable pushes the first menu panel and
 * hides the shared back button, and OnDisable clears the stack.
 */
using UnityEngine;

public class ShopScreen : NBUIMenuScreen
{
	StoreManager store;
	
	public UISprite m_bgLeft;
	public UISprite m_bgRight;
	
	private void Awake()
	{
		Camera cameraParent = null;
	
		//search self and parents upwards until it finds a camera
		for(Transform t = transform; t.parent != null; t = t.parent)
		{
			// Checks this transform and each ancestor that has a parent, stopping at the first
			// Camera found.
			cameraParent = t.gameObject.GetComponent<Camera>();
			
			if(cameraParent != null)
			{
				break;
			}
		}
		
		if(cameraParent != null)
		{
			// This is the orthographic view size in world units. With orthographicSize 5 and
			// aspect 1.6, ssRes is 16 by 10, and each half is 8.16 wide.
			Vector2	ssRes = new Vector2(cameraParent.aspect * cameraParent.orthographicSize * 2.0f, cameraParent.orthographicSize * 2.0f);
			float width = ssRes.x * 0.51f;
			
			if(m_bgLeft != null)
			{
				m_bgLeft.transform.localScale = new Vector3(width, ssRes.y, 1.0f);
			}
			
			if(m_bgRight != null)
			{
				// The negative x scale mirrors the right half.
				m_bgRight.transform.localScale = new Vector3(-width, ssRes.y, 1.0f);
			}
		}
	}

	public override void OnEnable()
	{
		store = SingletonComponent<StoreManager>.Instance;

		// A disabled store gets a loading popup while ReEnableStore runs; OnCompleted reports the
		// outcome.
		if(store != null && !store.IsEnabled)
		{
			UIPopupController.Instance.ShowLoadingPopup("shop_header", "shop_not_enable", true);
			store.ReEnableStore(new StoreManager.CompletedCB(OnCompleted));
		}

		// The shared back button is taken over only when none is set yet, and is then hidden
		// below.
		if(MainMenu.Instance != null && backButton == null && MainMenu.Instance.m_sharedBackButton != null)
		{
			backButton = MainMenu.Instance.m_sharedBackButton.gameObject;
			m_backButton = MainMenu.Instance.m_sharedBackButton;
		}
		
		PushPanel(menuPanels[0]);

		if(backButton != null)
		{
			backButton.gameObject.SetActiveRecursively(false);
		}
	}
	
	public override void OnDisable()
	{
		// Resets the stack, the panel in transition and input, so the next OnEnable starts with an
		// empty stack and input on.
		ClearStack();
		_currentPanelInTransition = null;
		inputEnabled = true;
	}
	
	private void OnCompleted(bool _completed)
	{
		// Closes the loading popup before the outcome message is shown.
		UIPopupController.Instance.HidePopup(); 

		if(_completed)
		{
			UIPopupController.Instance.ShowOKPopupMSG("shop_header", "shop_became_enable", null, null);
		}
		else
		{
			UIPopupController.Instance.ShowOKPopupMSG("shop_header", "shop_not_enable", null, null);
		}	
	}
}
