// Stand-in for the OneSignal push SDK: initialisation is only logged; no notification ever
// arrives by itself: a test's own call or the Player's push command (Open) delivers an opened one
// to the kept handler.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal
{
	public enum OSInFocusDisplayOption { None, InAppAlert, Notification }
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
	static NotificationOpened s_Opened;

	/// <summary>For tests and the Player's push command: the user opens a notification with this result.</summary>
	public static void Open(OSNotificationOpenedResult result) { s_Opened?.Invoke(result); }

	public class UnityBuilder
	{
		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate) { s_Opened = inNotificationOpenedDelegate; return this; }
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
