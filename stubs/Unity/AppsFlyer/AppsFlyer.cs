// Stand-in for the AppsFlyer analytics SDK: every call is only logged.
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyer
{
	public static void setAppsFlyerKey(string key) { }
	public static void setCustomerUserID(string id) { Debug.Log("[AppsFlyer] customer " + id); }
	public static void setIsDebug(bool shouldEnable) { }
	public static void setAppID(string appleAppId) { }
	public static void init(string devKey) { Debug.Log("[AppsFlyer] init"); }
	public static void enableUninstallTracking(string senderId) { }
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { Debug.Log("[AppsFlyer] " + eventName); }

	/// <summary>
	/// Checks nothing and sends nothing, unlike the real SDK, which sends the receipt to
	/// AppsFlyer's servers for validation.
	/// </summary>
	public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
	{
		Debug.Log("[AppsFlyer] validateReceipt " + price + " " + currency);
	}
}
