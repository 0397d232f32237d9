/*
 * Connects the app to the MRGS SDK for user registration and login, purchase reporting, app
 * lifecycle and the GDPR agreement dialog. Initialize must run first: it creates the SDK
 * singletons, subscribes to the app's auth and real-purchase events, and catches up on an auth
 * that has already happened. OpenGDPR works on its own and is resolved later through the SDK's
 * delegate callbacks. Those callbacks share the pending gdprPromise field with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MRGS;
using MRGS.MRGSGDPR;
using UnityEngine;
using UnityEngine.Purchasing;

public class MRGSManager : MonoBehaviour, IMRGSServerDataDelegate, IMRGSGDPRDelegate {
	public const string APP_ID     = "YOUR_MRGS_APP_ID";
    public const string APP_SECRET = "YOUR_MRGS_APP_SECRET";

	MRGService		mrgsService;
	MRGSBank		mrgsBank;
	MRGSUsers 		mrgsUsers;
	MRGSMetrics 		mrgsMetrics;
	MRGSGDPR		mrgsGdpr;
	MRGSMyTracker 		mrgsTracker;
	/// <summary>
	/// The pending agreement promise; it is non-null only while the dialog is open and is cleared
	/// by either delegate callback.
	/// </summary>
	Promise			gdprPromise;
	bool			mrgsAuth;

	public void Initialize () {
		App.Log(this, "Initialize");

		mrgsService 	= MRGService.getInstance();
		mrgsService.init(this, APP_ID, APP_SECRET);

		mrgsUsers 	= MRGSUsers.getInstance();
		mrgsBank 	= MRGSBank.getInstance();
		mrgsMetrics 	= MRGSMetrics.getInstance();
		mrgsTracker 	= MRGSMyTracker.getInstance();

		App.OnAuth				+= OnAuth;
		App.OnPurchaseReal		+= OnPurchaseReal;

		// The auth event may already have fired before this subscription, so an existing session
		// is handled at once rather than waiting for the next login.
		if (App.ServerManager.Authorized) {
			OnAuth();
		}
	}

	public Promise OpenGDPR () {
		// The GDPR instance is created and its delegate is set lazily, only on the first call.
		if (mrgsGdpr == null) {
			mrgsGdpr	= MRGSGDPR.getInstance();
			mrgsGdpr.Delegate	= this;
			mrgsGdpr.onlyForEU(false);
		}
		// A second call while the dialog is still open gets the same promise, so no second dialog
		// is shown.
		if (gdprPromise != null) {
			return gdprPromise;
		}
		if (mrgsGdpr.isUserAgreedWithAgreement()) {
			return Promise.Resolved();
		}
		gdprPromise	= new Promise();
		if (Application.platform == RuntimePlatform.Android) {
			mrgsGdpr.showAgreementFromFile(APP_ID, "gdpr.html");
		} else {
			mrgsGdpr.showDefaultAgreement(APP_ID);
		}
		return gdprPromise;
	}

	void OnAuth () {
		var userId 	= App.ServerManager.Session.StatID.ToString();
		// A user counts as new when none of the users the SDK already holds has this stat ID;
		// registration and the customInstall event then run only on Android.
		var isNewUser 	= mrgsUsers.getAllUsers().All(x => x.UserId != userId);
		if (isNewUser && Application.platform == RuntimePlatform.Android) {
			App.Log(this, "Registering user with id {0}", userId);
			mrgsUsers.registerUserWithId(userId);
			App.Log(this, "Tracking customInstall event");
			var ep = new Dictionary<string, string>();
			ep["userId"] = userId;
			mrgsTracker.trackEvent("customInstall", ep);
		}

		// Authorization is attempted for every user, new or returning, and its result is kept in
		// mrgsAuth.
		mrgsAuth	= mrgsUsers.authorizeUserWithId(userId);
		App.Log(this, "Register ({0}) & Login ({1})", isNewUser, mrgsAuth);
	}

	void OnPurchaseReal (AppProduct product, Product realProduct) {
		LogPurchaseAndroid(product, realProduct);
	}

    void LogPurchaseAndroid (AppProduct product, Product realProduct) {
		App.Log(this, "LogPurchaseAndroid");

		// The receipt is nested JSON: its "Payload" field is a string that holds another JSON
		// object with "json" and "signature" fields, and both go to the bank. If a key is missing,
		// the dictionary indexer throws.
		var jsonHash	= (Dictionary<string, object>)MiniJson.JsonDecode(realProduct.receipt);
		var json 	= (string)jsonHash["Payload"];

		var subHash	= (Dictionary<string, object>)MiniJson.JsonDecode(json);
		var info 	= (string)subHash["json"];
		var signature 	= (string)subHash["signature"];

		App.Log(this, info);
		App.Log(this, signature);
		mrgsBank.sendPaymentInfo(info, signature);
    }

	void OnApplicationFocus (bool hasFocus) {
		// Focus events can arrive before Initialize, when there is no service yet to forward them
		// to.
		if (mrgsService != null) {
			if (hasFocus) {
				mrgsService.onStart();
			} else {
				mrgsService.onStop();
			}
		}
	}



	void IMRGSServerDataDelegate.loadServerDataDidFinished (string jsonString) {
	}



	public void onUserHasAcceptedGDPR (bool withAdvertising) {
		if (gdprPromise != null) {
			gdprPromise.Fulfill();
		}
		// The promise is cleared after settling, so the next OpenGDPR checks the agreement state
		// again.
		gdprPromise	= null;
	}

	public void onGDPRError () {
		if (gdprPromise != null) {
			gdprPromise.Reject(new GDPRExeption());
		}
		gdprPromise	= null;
	}
}

public class GDPRExeption : System.Exception {
}
