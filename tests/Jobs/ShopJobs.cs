/*
 * Drives the shop's purchases through the interface as a player would. Each test puts the app on
 * the map and sets the user's counters directly. It then taps popup buttons by name and waits for
 * the granted coins, lives or strongbox state to show on the user. The offer and strongbox tests
 * call StandInStore.PayNext just before tapping their buy button, and the bank test does not. The
 * tear-down resets StandInStore after every test, so each test starts from that reset store.
 */
using System.Collections;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

/// <summary>What the player buys or earns: lives, the bank, an offer, a rewarded ad, the strongbox.</summary>
[Order(1)] // before the level-playing fixtures, whose level flow may leave the app off the map
public class ShopJobs : JobTest
{
	/// <summary>
	/// Runs after each test in the fixture, as NUnit tear-downs do even when the test failed; the
	/// lone yield break only makes it a coroutine.
	/// </summary>
	[UnityTearDown]
	public IEnumerator Unpaid()
	{
		StandInStore.Reset();
		yield break;
	}

	[UnityTest]
	public IEnumerator Lives_BoughtForCoinsAndRefilledByTime()
	{
		yield return OnTheMap();
		int limit = App.Data.Setting.LifeLimit;
		App.User.NumLifes = 0;
		App.User.NumCoins = 1000;
		Tap<LifePanel>("OpenLifeBank");
		yield return Shown<LifePopup>();
		Tap<LifePopup>("OnBuyClick");
		// Lives go from 0 to the limit in one purchase, and the test waits on the value because
		// the grant follows the tap. The expected balance is the 1000 set above minus the Coins
		// price of the product whose ID is PRODUCT_LIFE.
		yield return Until(() => App.User.NumLifes == limit, "lives bought");
		Assert.AreEqual(1000 - App.Data.Products.First(x => x.ID == AppProduct.PRODUCT_LIFE).Coins, App.User.NumCoins);

		App.User.NumLifes = 1;
		// The timestamp is put two full timeouts plus 5 seconds back with one life stored, and
		// nothing is called before the read, so the count read back must already include the
		// elapsed periods: 1 + 2 = 3.
		App.User.LifeTimestamp = App.Timestamp - 2 * App.Data.Setting.LifeTimeout - 5;
		Assert.AreEqual(3, App.User.NumLifes, "two timeouts passed refill two lives");
	}

	[UnityTest]
	public IEnumerator Bank_UnpaidPurchaseShowsAnErrorAndGrantsNothing()
	{
		yield return Authorize();
		yield return OnTheMap();
		int coins = App.User.NumCoins;
		Tap<CoinPanel>("OnPlusClick");
		yield return Shown<BankPopup>();
		// No StandInStore.PayNext precedes this tap, which is what leaves the purchase unpaid; the
		// error popup and an unchanged balance are expected.
		Tap<BankPopup>("m_ScrollRect/Bank_1");
		yield return Shown<ErrorPopup>();
		Assert.AreEqual(coins, App.User.NumCoins);
	}

	[UnityTest]
	public IEnumerator Offer_ShownOnTheMapAndBought()
	{
		yield return Authorize();
		yield return OnTheMap();
		// Progress 5, no stored offers, zero coins and a session number of 2 in PlayerPrefs are
		// the inputs the refresh runs with. From a zero balance, exactly 3000 coins must then
		// arrive, and the offerconversion entry is marked Purchased.
		App.User.Progress = 5;
		App.User.Offers.Clear();
		App.User.NumCoins = 0;
		PlayerPrefs.SetInt("TrackSessionNumber", 2);
		App.OfferManager.Refresh();
		yield return Shown<OfferPopup>();
		StandInStore.PayNext();
		Tap<OfferPopup>("OnBuyButtonClick");
		yield return Until(() => App.User.NumCoins == 3000, "the offer's coins granted");
		Assert.IsTrue(App.User.Offers.Single(x => x.ID == "offerconversion").Purchased);
	}

	[UnityTest]
	public IEnumerator RewardedAd_WatchedForLivesGrantsThemAndItsReward()
	{
		yield return OnTheMap();
		App.User.NumLifes = 0;
		int coins = App.User.NumCoins;
		Tap<LifePanel>("OpenLifeBank");
		yield return Shown<LifePopup>();
		Tap<LifePopup>("OnAdClick");
		yield return Shown<GiftPopup>();
		Tap<GiftPopup>("OnExitButtonClick");
		// The reward is checked as 10 coins over the balance read before the tap, and the lives as
		// refilled from 0 to the limit.
		yield return Until(() => App.User.NumCoins == coins + 10, "the ad's 10 coins");
		Assert.AreEqual(App.Data.Setting.LifeLimit, App.User.NumLifes);
	}

	/// <summary>Offering the quests desk's ad is no show; watching it is one, whose cooldown then takes the offer away.</summary>
	[UnityTest]
	public IEnumerator RewardedAd_OfferedOnTheQuestsDeskCountsOneShowWhenWatched()
	{
		yield return Authorize();
		// With the ad history deleted, the count of QUEST_PANEL in it at the end covers only this
		// test: one match means the watch was recorded once and offering the ad recorded nothing.
		PlayerPrefs.DeleteKey("ad_history");
		App.User.Progress = 5;
		yield return App.OpenMap();
		yield return ClosePopups();
		Tap<QuestsPanel>("m_Button");
		yield return Shown<DeskPopup>();
		var ad = Object.FindObjectOfType<DeskPopupSectionQuestsAdsItem>();
		Assert.IsNotNull(ad, "the desk offers no ad");
		Assert.IsTrue(Device.Tap(ad.transform.Find("Button").gameObject));
		yield return Shown<GiftPopup>();
		Tap<GiftPopup>("OnExitButtonClick");
		yield return Until(() => !ad.gameObject.activeSelf, "the offer taken away");
		Assert.AreEqual(1, System.Text.RegularExpressions.Regex.Matches(PlayerPrefs.GetString("ad_history"), "QUEST_PANEL").Count);
	}

	[UnityTest]
	public IEnumerator Strongbox_PaidPurchaseMovesItsCoins()
	{
		yield return Authorize();
		// The strongbox starts Disabled at the minimum progress and coins; the assertion after
		// OnTheMap expects opening the map to move it to Open.
		App.User.Progress = App.Data.Setting.StrongboxMinProgress;
		App.User.StrongboxState = StrongboxManager.State.Disabled;
		App.User.NumStrongboxCoins = App.Data.Setting.StrongboxMinCoins;
		yield return App.OpenMap();
		yield return OnTheMap();
		Assert.AreEqual(StrongboxManager.State.Open, App.User.StrongboxState);
		// What else the map opens with (an offer, the daily bonus) is closed first, as a player would.
		yield return new WaitForSeconds(1);
		yield return ClosePopups();
		yield return Shown<StrongboxPanel>();
		UnityEngine.StandIn.Device.Tap(App.UI.Get<StrongboxPanel>().transform.Find("m_Button").gameObject);
		yield return Shown<StrongboxPopup>();
		int coins = App.User.NumCoins;
		StandInStore.PayNext();
		Tap<StrongboxPopup>("OnOKButtonClick");
		yield return Until(() => App.User.StrongboxState == StrongboxManager.State.Bought, "strongbox bought");
		// The paid purchase moves the box's coins into the user's balance: the StrongboxMinCoins
		// put in above are added to the balance read just before paying, and the box is left at 0.
		Assert.AreEqual(coins + App.Data.Setting.StrongboxMinCoins, App.User.NumCoins);
		Assert.AreEqual(0, App.User.NumStrongboxCoins);
	}
}
