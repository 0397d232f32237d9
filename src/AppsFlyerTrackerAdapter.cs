/*
 * Sends app events to AppsFlyer as analytics events. Initialize sets up the SDK with the session's
 * stat ID and the app ID, then subscribes handlers to App events, and each handler calls Track or
 * TrackOnce. TrackOnce keeps a per-event flag in PlayerPrefs so a one-time event is sent at most
 * once while those prefs remain. Real-money purchases also unpack the store receipt and pass it to
 * AppsFlyer receipt validation. Coin purchases add to a running total kept in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public class AppsFlyerTrackerAdapter : ITrackerAdapter {
	private string APP_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
	private string PREF_TOTAL_SPENDED_CREDITS = "TotalSpendedCredits";

	/// <summary>
	/// Cached in Initialize before the listeners are registered; OnTutorStepEnd compares each
	/// finished step with it to send the tutorial completion event.
	/// </summary>
	string LAST_TUTOR_STEP;

	public AppsFlyerTrackerAdapter() {
	}

	public IEnumerator Initialize() {
		this.LAST_TUTOR_STEP = App.TrackManager.GetLastTutorialLevelNumber();
		AppsFlyer.setAppsFlyerKey( this.APP_DEV_KEY );
		AppsFlyer.setCustomerUserID( App.ServerManager.Session.StatID.ToString() );
		AppsFlyer.setIsDebug( false );
		AppsFlyer.setAppID( App.Config.AppID );
		AppsFlyer.init( this.APP_DEV_KEY );
		AppsFlyer.enableUninstallTracking( "YOUR_SENDER_ID" );

		// Listeners are registered before the first TrackOnce, so the SDK is already configured
		// when any handler runs.
		this.InitializeListeners();
		this.TrackOnce( "af_loading_started" );

		App.Log( this, "AppsFlyer initialization fiinished" );
		yield break;
	}

	private void InitializeListeners() {
		App.OnPreloaderStartButtonPushed += () => this.TrackOnce( "af_tap_play" );
		App.OnStartingMenuLoaded += () => this.TrackOnce( "af_initial_window_shown" );
		App.OnFacebookConnected += connected => this.TrackOnce( "af_fb_connected" );
		// The suffix is App.User.Progress read when the win event fires, e.g. progress 5 gives
		// "af_complenet_puzzle_5".
		App.OnLevelWin += () => this.Track( "af_complenet_puzzle_" + App.User.Progress );
		App.OnBuyTurnsPushed += () => this.Track( "af_buy_turns_tap" );
		App.OnLifesSent += () => this.Track( "af_sent_lives" );
		App.OnPopupOpened += popup => {
			if ( popup && popup.GetComponent<BankPopup>() != null ) {
				this.Track( "af_tap_bank" );
			}
		};
		App.OnTutorStepEnd += tutorId => {
			if ( tutorId == this.LAST_TUTOR_STEP )
				this.Track( "af_tutorial_completion" );
		};

		App.OnPurchaseReal += ( product, realProduct ) => {
			// Adds up Amount over items whose ID is "Coin", e.g. items of 100 and 50 give "150"; a
			// product with no coin items gives 0.
			var sumOfCredits = product.Items.Where( item => item.ID == "Coin" ).Sum( x => x.Amount );
			var eventValue = new Dictionary<string, string>() {
				{ "af_content_type", "Coin" },
				{ "af_content_id", "Coin" },
				{ "af_content", "Coin" },
				{ "af_quantity", sumOfCredits.ToString() }
			};

			// The receipt is JSON whose "Payload" field is itself a JSON string holding "json" and
			// "signature". A missing key throws from the dictionary indexer; the exception is
			// logged and validation is skipped for that purchase.
			try {
				var dict = MiniJson.JsonDecode( realProduct.receipt ) as Dictionary<string, object>;
				var payloadJson = dict[ "Payload" ] as string;
				var TransactionID = dict[ "TransactionID" ] as string;
				var payload = MiniJson.JsonDecode( payloadJson ) as Dictionary<string, object>;
				var json = payload[ "json" ] as string;
				var signature = payload[ "signature" ] as string;
				AppsFlyer.validateReceipt( "YOUR_GOOGLE_PLAY_PUBLIC_KEY",
						json, signature, realProduct.metadata.localizedPriceString, realProduct.metadata.isoCurrencyCode, eventValue );
			} catch ( Exception e ) {
				App.LogException( this, e );
				App.LogException( this, "Error while reciept validation" );
			}
		};
		App.OnPurchase += product => {

			// The total is read, increased by product.Coins and stored again on every coin
			// purchase, e.g. 900 stored plus 150 gives 1050, which crosses 1000; later purchases
			// reach TrackOnce again but its flag stops a repeat.
			var spendedCredits = this.GetPref( this.PREF_TOTAL_SPENDED_CREDITS, 0 );
			spendedCredits += product.Coins;
			this.SetPref( this.PREF_TOTAL_SPENDED_CREDITS, spendedCredits );
			if ( spendedCredits >= 1000 ) {
				this.TrackOnce( "af_hc_1000_spent" );
			}

			// Parameters are passed as a flat key, value, key, value array, which Track pairs up.
			this.Track( "af_spent_credits", new string[] { "af_content_id", product.ID, "af_price", product.Coins.ToString(), "offer_id", product.OfferID } );
		};
	}

	/// <summary>
	/// The flag is stored under the event name itself and is set before Track runs, so an event
	/// whose send fails is not retried.
	/// </summary>
	private void TrackOnce( string eventName ) {
		if ( this.GetPref( eventName, 0 ) == 0 ) {
			this.SetPref( eventName, 1 );
			this.Track( eventName );
		}
	}

	/// <summary>
	/// eventParams alternates keys and values. An odd length makes the read at i + 1 throw, and a
	/// duplicate key makes Add throw; both are caught and the whole event is dropped. Pairs with a
	/// null key are skipped.
	/// </summary>
	public void Track( string eventName, object[] eventParams = null ) {
		try {
			var dict = new Dictionary<string, string>();
			if ( eventParams != null ) {
				for ( var i = 0; i < eventParams.Length; i += 2 ) {
					var key = eventParams[ i ] == null ? null : eventParams[ i ].ToString();
					var value = eventParams[ i + 1 ] == null ? null : eventParams[ i + 1 ].ToString();
					if ( key != null )
						dict.Add( key, value );
				}
			}

			App.Log( this, eventName + "\n" + MiniJson.JsonEncode( dict ) );
			AppsFlyer.trackRichEvent( eventName, dict );
		} catch ( Exception e ) {
			App.LogException( this, e );
			// The logged count is -1 when no parameter array was given.
			App.LogException( this, "Error while Track: " + eventName + ", " + ( eventParams == null ? -1 : eventParams.Length ) );
		}
	}

	private void SetPref( string key, int value ) {
		PlayerPrefs.SetInt( key, value );
	}

	/// <summary>
	/// Returns defaultValue when the key was never stored, so TrackOnce treats an unseen event as
	/// 0.
	/// </summary>
	private int GetPref( string key, int defaultValue ) {
		return !PlayerPrefs.HasKey( key ) ? defaultValue : PlayerPrefs.GetInt( key );
	}
}
