/*
 * Turns a purchase JSON string into AndroidIAPOrder records. GetOrdersFromJSON flattens
 * string-wrapped nested objects, parses the text once and passes the resulting object to the
 * constructor. The constructor copies the purchase fields into read-only properties. Each call
 * produces at most one order, which is added to a list that is cleared first.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using ServiceCalls;

public class AndroidIAPOrder {
	public AndroidIAPOrder(JSONObject p_json) {
		// A null object leaves every property at its default: null strings and zero numbers.
		if (p_json == null) return;
					
		notificationId = ServiceCallUtils.GetStringField(p_json, "notificationId", string.Empty);
		orderId = ServiceCallUtils.GetStringField(p_json, "orderId", string.Empty);
		packageName = ServiceCallUtils.GetStringField(p_json, "packageName", string.Empty);
		productId = ServiceCallUtils.GetStringField(p_json, "productId", string.Empty);
		// A missing purchaseTime or purchaseState becomes 0, while missing string fields become
		// empty strings.
		purchaseTime = p_json.GetField("purchaseTime") == null ? 0 : (long)p_json.GetField("purchaseTime").n;
		purchaseState = p_json.GetField("purchaseState") == null ? 0 : (int)p_json.GetField("purchaseState").n;
		purchaseToken = ServiceCallUtils.GetStringField(p_json, "purchaseToken", string.Empty);
		// This is rebuilt from the parsed object by ToString, not copied from the input text.
		originalJson = p_json.ToString();
	}
	
	public string notificationId {
		get;
		private set;
	}
	public string orderId {
		get;
		private set;
	}
	public string packageName {
		get;
		private set;
	}
	public string productId {
		get;
		private set;
	}
	public long purchaseTime {
		get;
		private set;
	}
	public int purchaseState {
		get;
		private set;
	}
	public string purchaseToken {
		get;
		private set;
	}
	public string originalJson {
		get;
		private set;
	}
	
	public static void GetOrdersFromJSON(string p_json, ref List<AndroidIAPOrder> p_iapOrders) {
		if (p_json == null || p_iapOrders == null) {
			Dbg.LogWarn("GetOrdersFromJSON cannot accept null parameters.", Dbg.NBLogType.COMMON_WARNING);
			return;
		}
		
		p_iapOrders.Clear();
		
		// Removing every backslash and the quotes around braces turns a stringified inner object
		// into a real one, so {"a":"{\"b\":1}"} becomes {"a":{"b":1}}. Backslashes inside other
		// string values are lost as well.
		string cleanedStr = p_json.Replace("\\", string.Empty);
		cleanedStr = cleanedStr.Replace("\"{", "{");
		cleanedStr = cleanedStr.Replace("}\"", "}");
			
		JSONObject jsonObject = new JSONObject(cleanedStr);
		if (jsonObject != null) {
			Dbg.Log(jsonObject.ToString(), Dbg.NBLogType.COMMON_LOG);
			
			AndroidIAPOrder inapOrder = new AndroidIAPOrder(jsonObject);
			Dbg.Log("json order added to list " + inapOrder.productId, Dbg.NBLogType.COMMON_LOG);
			
			p_iapOrders.Add(inapOrder);
		} else {
			Dbg.LogWarn("Cannot create JSON object.", Dbg.NBLogType.COMMON_WARNING);
		}
		
	}
}
