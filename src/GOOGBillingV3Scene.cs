/*
 * Android test screen for Google Play billing v3 that calls a Java GooglePaymentManager through
 * JNI. Start attaches the thread, looks up the class and caches the method IDs of getInstance,
 * checkPendingPurchases, requestPurchase and confirmPurchase. OnGUI draws buttons to buy one item,
 * check pending purchases and confirm the purchase string last stored by onCheckPurchase.
 */
using UnityEngine;

public class GOOGBillingV3Scene : MonoBehaviour {

	System.IntPtr m_midGetInstance;
	System.IntPtr m_midCheckPendingPurchases;
	System.IntPtr m_midRequestPurchase;
	System.IntPtr m_midConfirmPurchase;

	string m_szItemPurchased;

	string m_szItemName = "com.vallador.monsterslayer.diamondslot1";
	string m_szItemType = "inapp";
	string m_szItemLoad = "developer_payload";
	
	static string m_szGooglePaymentManager = "com/vallador/platform/payment/android/v3/GooglePaymentManager";
		
	/// <summary>
	/// Its argument is shown by the label in OnGUI and is what CONFIRM sends to confirmPurchase.
	/// </summary>
	public void onCheckPurchase(string szItem)
	{
		Debug.LogError("GOOGBillingV3Scene: " + szItem);
		m_szItemPurchased = szItem;
	}

	void Start () 
	{
		Dbg.Log("GOOGBillingV3Scene.Start", Dbg.NBLogType.COMMON_LOG);
		// call default constructor first to bind currentthread to JVM
		// otherwise the FindClass call will fail
		AndroidJNI.AttachCurrentThread();
		System.IntPtr cls = AndroidJNI.FindClass(m_szGooglePaymentManager);
		// The JNI signatures mean: getInstance takes no arguments and returns a
		// GooglePaymentManager, requestPurchase takes three Strings, confirmPurchase takes one
		// String, and all three instance methods return void.
		m_midGetInstance = AndroidJNI.GetStaticMethodID(cls, "getInstance", "()Lcom/vallador/platform/payment/android/v3/GooglePaymentManager;");
		m_midCheckPendingPurchases = AndroidJNI.GetMethodID(cls, "checkPendingPurchases","()V");
		m_midRequestPurchase = AndroidJNI.GetMethodID(cls, "requestPurchase","(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
		m_midConfirmPurchase = AndroidJNI.GetMethodID(cls, "confirmPurchase","(Ljava/lang/String;)V");		
		jvalue[] args = AndroidJNIHelper.CreateJNIArgArray(new System.Object[0]);
		
	 	System.IntPtr middleman = AndroidJNI.CallStaticObjectMethod(cls, m_midGetInstance, args);
		
		Debug.Log("GooglePaymentScript: cls: " + cls);
		Debug.Log("GooglePaymentScript: mid: " + m_midGetInstance);
		Debug.Log("GooglePaymentScript: cpp: " + m_midCheckPendingPurchases);
		Debug.Log("GooglePaymentScript: rpp: " + m_midRequestPurchase);
		Debug.Log("GooglePaymentScript: con: " + m_midConfirmPurchase);
		Debug.Log("GooglePaymentScript: obj: " + middleman);
	}

	/// <summary>
	/// OnGUI can run several times per frame, and each run finds the class again and fetches the
	/// Java instance through the method ID cached in Start.
	/// </summary>
	void OnGUI ()
	{		
		jvalue[] args = AndroidJNIHelper.CreateJNIArgArray(new System.Object[0]);
		System.IntPtr cls = AndroidJNI.FindClass(m_szGooglePaymentManager);
	 	System.IntPtr middleman = AndroidJNI.CallStaticObjectMethod(cls, m_midGetInstance, args);
 	
 	
 		// Purchase Android item
		if (GUI.Button(new Rect(20, 20, 240, 60), m_szItemName))
		{
			// Array with parameters just the same as java method accepting strings
			jvalue[] pObject = AndroidJNIHelper.CreateJNIArgArray(new string[]{ m_szItemName,m_szItemType,m_szItemLoad});
			// The arguments go in the order of the Java method: product ID, item type, payload.
			AndroidJNI.CallVoidMethod(middleman, m_midRequestPurchase, pObject);
		}
		
		// Check for any pending purchases
		string szPPLabel = "Check Pending Purchase";
		if (GUI.Button(new Rect(20, 120, 240, 60), szPPLabel))
		{
			AndroidJNI.CallVoidMethod(middleman, m_midCheckPendingPurchases, args);
		}
		
		// Label to show purchased result
		GUI.Label(new Rect(20, 220, 480, 240), m_szItemPurchased);
		
		// Show confirm button if we have something purchased
		string szLabel = "CONFIRM";
		if (GUI.Button(new Rect(20, 520, 240, 60), szLabel))
		{
			// Nothing is sent until onCheckPurchase has stored a non-empty purchase string.
			if(!string.IsNullOrEmpty(m_szItemPurchased))
			{
				jvalue[] pObject = AndroidJNIHelper.CreateJNIArgArray(new string[]{ m_szItemPurchased});
				AndroidJNI.CallVoidMethod(middleman, m_midConfirmPurchase, pObject);
			}
			else
			{
				Debug.Log("Nothing to confirm");
			}
		}
	}
}
