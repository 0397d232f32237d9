using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>Jobs that come with time and people: the daily bonus, a gift, the caterpillar event, the referral.</summary>
[Order(1)] // before the level-playing fixtures, whose level flow may leave the app off the map
public class SocialJobs : JobTest
{
	[UnityTest]
	public IEnumerator DailyBonus_OpensOnTheMapAndGrantsTheDay()
	{
		yield return Authorize();
		App.User.Progress = App.Data.Setting.DailyBonusLevel;
		App.User.DailyTimestamp = 0;
		yield return App.OpenMap();
		yield return Shown<DailyPopup>();
		var reward = App.DailyBonusManager.DayReward.Select(x => new Quantity(x.ID, App.User.GetItem(x.ID).Amount + x.Amount)).ToList();
		Tap<DailyPopup>("OnExitButtonClick");
		yield return Until(() => !App.UI.Get<DailyPopup>().IsShow, "daily popup closed");
		foreach (var item in reward)
			Assert.AreEqual(item.Amount, App.User.GetItem(item.ID).Amount, item.ID);
		Assert.IsFalse(App.DailyBonusManager.IsAvailable);
	}

	/// <summary>A preset saved before the preset list shrank: the popup wraps it around, as the manager does.</summary>
	[UnityTest]
	public IEnumerator DailyBonus_NextDayOfAPresetBeyondTheListIsShownAndGranted()
	{
		yield return Authorize();
		App.User.Progress = App.Data.Setting.DailyBonusLevel;
		App.User.DailyTimestamp = App.ServerManager.Timestamp - 60 * 60 * 36;
		App.User.DailyDay = 1;
		App.User.DailyPreset = App.Data.Setting.DailyRewards.Presets.Length;
		yield return App.OpenMap();
		yield return Shown<DailyPopup>();
		Assert.AreEqual(2, App.DailyBonusManager.DayIndex);
		Tap<DailyPopup>("OnExitButtonClick");
		yield return Until(() => !App.UI.Get<DailyPopup>().IsShow, "daily popup closed");
		Assert.AreEqual(2, App.User.DailyDay);
		Assert.IsFalse(App.DailyBonusManager.IsAvailable);
	}

	[UnityTest]
	public IEnumerator Gift_ShowsItsItemsAndGrantsThem()
	{
		yield return OnTheMap();
		int hammers = App.User.GetItem("Booster_Hammer").Amount;
		App.Do(new GiftItemsTask(new List<Quantity> { new Quantity("Booster_Hammer", 2) }));
		yield return Shown<GiftPopup>();
		Tap<GiftPopup>("OnExitButtonClick");
		yield return Until(() => App.User.GetItem("Booster_Hammer").Amount == hammers + 2, "gift granted");
	}

	/// <summary>Nothing in the game opens these two: opened as its code would, they work from their own buttons.</summary>
	[UnityTest]
	public IEnumerator RateAndAcceptGift_WorkFromTheirButtons()
	{
		yield return OnTheMap();
		PlayerPrefs.DeleteKey("IsGameRated");
		string store = null;
		Application.LogCallback onLog = (message, stack, type) => { if (message.StartsWith("Application.OpenURL")) store = message; };
		Application.logMessageReceived += onLog;
		var rate = App.UI.OpenPopup<RateGamePopup>();
		yield return Shown<RateGamePopup>();
		Tap<RateGamePopup>("Stars/Toggle3");
		CollectionAssert.AreEqual(new[] { true, true, true, true, false }, rate.GetComponentsInChildren<UnityEngine.UI.Toggle>().Select(x => x.isOn));
		Tap<RateGamePopup>("Rate");
		Application.logMessageReceived -= onLog;
		yield return Until(() => !rate.IsShow, "rate popup closed");
		Assert.AreEqual("true", PlayerPrefs.GetString("IsGameRated"));
		Assert.IsNotNull(store, "four stars open the store");

		int hammers = App.User.GetItem("Booster_Hammer").Amount;
		App.UI.OpenPopup<AcceptGiftPopup>().SetItem(new Quantity("Booster_Hammer", 2));
		yield return Shown<AcceptGiftPopup>();
		Tap<AcceptGiftPopup>("Claim");
		yield return Shown<GiftPopup>();
		Tap<GiftPopup>("OnExitButtonClick");
		yield return Until(() => App.User.GetItem("Booster_Hammer").Amount == hammers + 2, "gift claimed");
	}

	[UnityTest]
	public IEnumerator Caterpillar_StartsOnTheMapAndRewardsWins()
	{
		yield return Authorize();
		var config = App.Data.Setting.WormConfig;
		App.User.Progress = config.Progress;
		App.User.WormTimestamp = 0;
		// The event's window opens SpanFrom seconds after the week's start: the clock is moved into it.
		var now = App.ServerManager.UTC.ToLocalTime();
		double fromMonday = (now - now.AddDays(-((7 + (int)now.DayOfWeek - 1) % 7)).Date).TotalSeconds;
		long shift = (long)((config.SpanFrom + config.SpanTo) / 2 - fromMonday);
		App.ServerManager.Session.Timestamp += shift;
		bool started = false;
		System.Action onStart = () => started = true;
		App.OnWormEventStart += onStart;
		yield return App.OpenMap();
		App.OnWormEventStart -= onStart;
		App.ServerManager.Session.Timestamp -= shift;
		Assert.IsTrue(started && App.CaterpillerManager.IsActive, "the event did not start");

		// The first step is one level won after the start: a level won by its swipes.
		var step = config.Steps[0];
		int before = App.User.GetItem(step.Reward[0].ID).Amount;
		yield return OpenLevelFromPath("DraftLevels/bug_tests/basic", new OpenLevelOptions(0) { DisableSuperGame = true });
		yield return Test.Board.BoardUtility.DoSwipeAndWait(4, 3, Vector2.down);
		yield return Test.Board.BoardUtility.DoSwipeAndWait(6, 2, Vector2.left);
		yield return Test.Board.BoardUtility.DoSwipeAndWait(3, 4, Vector2.left);
		yield return Test.Board.BoardUtility.DoSwipeAndWait(4, 4, Vector2.up);
		yield return Shown<WinPopup>();
		yield return new WaitForSeconds(2f);
		Tap<WinPopup>("OnExitButtonClick");
		// The worm eats the level, one lump of as many as the event's levels, and hands its step's reward.
		yield return Shown<GiftPopup>();
		Assert.AreEqual($"{step.Level}/{config.Progress}", App.UI.Get<WinPopup>().GetComponentInChildren<Caterpillar>(true).Counter.text);
		Tap<GiftPopup>("OnExitButtonClick");
		yield return new WaitForMapOpened();
		Assert.AreEqual(App.User.ProgressOnWormStart + step.Level, App.User.Progress);
		Assert.AreEqual(before + step.Reward[0].Amount, App.User.GetItem(step.Reward[0].ID).Amount);
	}

	[UnityTest]
	public IEnumerator NotificationReferral_IsObtained()
	{
		yield return OnTheMap();
		bool obtained = false;
		System.Action onReferral = () => obtained = true;
		App.OnReferralObtained += onReferral;
		OneSignal.Open(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload { additionalData = new Dictionary<string, object> { { "referral", "friend42" } } } } });
		App.OnReferralObtained -= onReferral;
		Assert.IsTrue(obtained);
		Assert.AreEqual("friend42", App.NotificationsManager.Referral);
	}
}
