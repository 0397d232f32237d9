/*
 * Starts the OneSignal push SDK and extracts an optional referral value from notifications the
 * user opens. When an opened notification's additional data holds a non-null "referral" entry, its
 * string form is stored and OnReferralObtained is raised. Other code reads the stored value
 * through Referral.
 */
using UnityEngine;

public class NotificationsManager : MonoBehaviour {
	const string APP_ID                                       = "YOUR_ONESIGNAL_APP_ID";
	const string KEY_REFERRAL = "referral";

	string referral;

	public void Initialize() {
		App.Log(this, "Initializing...");

		OneSignal.StartInit(APP_ID, null)
			.HandleNotificationOpened(HandleNotificationOpened)
			.EndInit();

		// Notifications received while the app is in focus are still shown as notifications.
		OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
		OneSignal.IdsAvailable(HandleIdsAvailable);

		App.Log(this, "Initialized");
	}

	void HandleNotificationOpened(OSNotificationOpenedResult result) {
		// Every opened notification overwrites the stored referral, so one without a referral
		// resets it to null; the event fires only for non-empty values.
		referral = GetReferralOrNull(result);
		if (!string.IsNullOrEmpty(referral)) {
			App.Log(this, "Referral: " + referral);
			App.OnReferralObtained.Invoke();
		}
	}

	void HandleIdsAvailable(string playerID, string pushToken) {
	}

	public string GetReferralOrNull(OSNotificationOpenedResult result) {
		// Each step of the payload path is checked, so a missing part at any level gives null
		// instead of throwing.
		if (result == null)                                                return null;
		if (result.notification == null)                                   return null;
		if (result.notification.payload == null)                           return null;
		if (result.notification.payload.additionalData == null)            return null;
		if (result.notification.payload.additionalData.ContainsKey(KEY_REFERRAL) == false) return null;
		if (result.notification.payload.additionalData[KEY_REFERRAL] == null) return null;

		// ToString turns non-string values, such as numbers, into their text form.
		return result.notification.payload.additionalData[KEY_REFERRAL].ToString();
	}

	public string Referral {
		get { return referral; }
	}
}
