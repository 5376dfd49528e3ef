/*
 * On Awake, requests a burst of interleaved OK and medium message popups, then several shop
 * popups, through UIPopupController.Instance; nothing is requested if no instance exists.
 */
using UnityEngine;

public class PopControllerTest : MonoBehaviour {
	
	// Use this for initialization
	void Awake () {
	    UIPopupController popUpController = UIPopupController.Instance;
	    if (popUpController != null)
	    {
	        popUpController.ShowOKPopupMSG("test", "test1");
			popUpController.ShowOKPopupMSG("test", "test2");
			popUpController.ShowOKPopupMSG("test", "test3");
			popUpController.ShowOKPopupMSG("test", "test4");
			
			popUpController.ShowMediumPopupMSG("testM", "testMedium1");
			popUpController.ShowMediumPopupMSG("testM", "testMedium2");
            
			popUpController.ShowOKPopupMSG("test", "test5");
			popUpController.ShowMediumPopupMSG("testM", "testMedium3");
			popUpController.ShowShopBagSlotsSuccess();
			// Both shop popups here are passed null for both of their arguments.
			popUpController.ShowDiamondShop(null, null);
			popUpController.ShowShopStaminaSuccess();
			popUpController.ShowShopBagSlots(null, null);
	    }
	}
}
