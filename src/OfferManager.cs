/*
 * Activates timed offers for the user and shows their popups. Opening the map runs Refresh: it may
 * activate one offer, may show that offer's popup, and then requires or releases the offer panel.
 * Any lookup of the active offer that finds none also releases the panel, so the panel stays
 * hidden whenever no offer is active. Opening a level releases it as well.
 */
using System;
using System.Linq;
using UnityEngine;

public class OfferManager : MonoBehaviour {
	void Start () {
		App.OnMapOpened += OnMapOpened;
		App.OnLevelOpening += OnLevelOpening;
	}

	public int GetOfferTimeout () {
		var offer = GetActiveOffer();
		if (offer == null)
			return 0;
		return offer.GetTimeout();
	}

	bool HasActiveOffer {
		get { return GetActiveOffer() != null; }
	}

	public UserOffer GetActiveOffer () {
		var result = App.User.Offers.FirstOrDefault(x => x.IsActive());
		if (result == null) {
			// This side effect releases the panel for every caller, including the properties
			// below.
			App.UI.Get<OfferPanel>().Require(this, 0);
		}
		return result;
	}

	void OnMapOpened () {
		Refresh();
	}

	public void Refresh () {
		try {
			TryProcOffer();
			TryShowOffer();
			App.UI.Get<OfferPanel>().Require(this, !HasActiveOffer ? 0 : 1);
		} catch (Exception e) {
			App.LogException(this, e);
		}
	}

	void TryProcOffer () {
		if (!App.ServerManager.Authorized)
			return;

		// The cooldown counts from the latest purchase of any offer. With a purchase at 1000 and a
		// cooldown of 500, the check blocks at 1400 (1500 > 1400) and passes at 1500. A latest
		// timestamp of 0 means no purchase, so there is no cooldown.
		if (!HasActiveOffer) {
			var timestamp = 0f;
			foreach (var x in App.User.Offers) {
				timestamp	= Mathf.Max(timestamp, x.PurchasedTimestamp);
			}
			if (timestamp != 0 && timestamp + App.Data.Setting.OfferCooldown > App.ServerManager.Timestamp) {
				App.Log(
					this,
					"Cooldown: {0} / {1}",
					App.ServerManager.Timestamp - timestamp,
					App.Data.Setting.OfferCooldown
				);
				return;
			}

			// Offers are tried in data order. The first one that is not blocked and whose
			// condition check returns a non-empty string is activated, and the loop then stops, so
			// at most one offer is activated per refresh.
			foreach (var info in App.Data.Offers) {
				var userOffer	= App.User.Offers.FirstOrDefault(x => x.ID == info.ID);
				if (userOffer != null && !userOffer.IsReadyForActivate())
					continue;

				var condition	= App.ConditionManager.Check(info);
				if (!string.IsNullOrEmpty(condition)) {
					if (userOffer == null) {
						App.User.Offers.Add(userOffer = new UserOffer() {
							ID	= info.ID,
						});
					}
					userOffer.Timestamp	= App.ServerManager.Timestamp;
					userOffer.Condition	= condition;
					App.Do(new SaveTask());
					break;
				}
			}
		}
	}

	void TryShowOffer () {
		if (CanShowPopup) {
			App.PurchaseManager.Initialize().Then(() => {
				// The check runs again after purchase initialization because the map, the cutscene
				// or the offer's Shown flag may change while it is pending.
				if (CanShowPopup) {
					ShowOfferPopup();
				}
			}, null);
		}
	}

	bool CanShowPopup {
		get {
			var offer = GetActiveOffer();
			return 
				(offer != null) && 
				(offer.Shown == false) && 
				App.MapManager.IsActive && 
				!App.CutsceneManager.IsTimelinePlaying;
		}
	}

	public void ShowOfferPopup () {
		var offer	= GetActiveOffer();
		// The offer is marked shown before any popup opens, so it auto-opens only once. IDs other
		// than the two below are marked shown and logged, but no popup opens for them.
		offer.Shown	= true;
		if(offer.ID == "offerconversion"){
			App.UI.OpenPopup<OfferPopup>().SetAutoOpened();
		}
		else if(offer.ID == "difficultyOffer"){
			App.UI.OpenPopup<OfferPopupBigBattle>().SetAutoOpened();
		}
		App.Log(this, "Show offer with id : " + offer.ID);
	}

	void OnLevelOpening () {
		App.UI.Get<OfferPanel>().Require(this, 0);
	}
}
