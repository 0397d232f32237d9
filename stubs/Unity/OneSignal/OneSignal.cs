// Stand-in for the OneSignal push SDK: initialisation is only logged; no notification ever
// arrives, so the handlers are kept but never called.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal
{
	public enum OSInFocusDisplayOption { None, InAppAlert, Notification }
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;

	public class UnityBuilder
	{
		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate) { return this; }
		public void EndInit() { Debug.Log("[OneSignal] EndInit"); }
	}

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		Debug.Log("[OneSignal] StartInit " + appID);
		return new UnityBuilder();
	}

	public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate) { Debug.Log("[OneSignal] IdsAvailable"); }
}

public class OSNotificationOpenedResult
{
	public OSNotification notification;
}

public class OSNotification
{
	public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
	public Dictionary<string, object> additionalData;
}
