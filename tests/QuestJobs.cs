/*
 * Tests the story's first quest from start to end. SetUp clears the user, adds quest 1 as
 * Unstarted, turns the Story trigger section on and opens the map, then waits until the first
 * quest is Started. TearDown turns the section off before the base tear-down. The tests tap the
 * quests desk by object path once each object appears. ClickUntil advances the dialog and the gift
 * with taps on the screen's middle. The tests then check coins, cheese and quest states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

/// <summary>
/// The story's quest: a new user's first map open starts quest 0 with 1000 coins (TriggerEntrance);
/// completing it from the quests desk spends its cheese, plays its end dialog phrase by phrase and
/// gives its gift.
/// </summary>
public class QuestJobs : JobTest
{
	public override IEnumerator SetUp()
	{
		yield return base.SetUp();
		ClearUser();
		App.User.Quests.Add(new UserQuest { ID = "1", State = UserQuest.QuestState.Unstarted });
		App.TriggerManager.SetSectionActive("Story", true);
		yield return App.OpenMap();
		// Quest 0 being Started is the state each test here begins from.
		yield return Until(() => App.User.Quests[0].State == UserQuest.QuestState.Started, "quest 0 started");
	}

	public override IEnumerator TearDown()
	{
		App.TriggerManager.SetSectionActive("Story", false);
		yield return base.TearDown();
	}

	[UnityTest]
	public IEnumerator Quest0_StartsOnTheFirstMapAndCompletesFromTheDesk()
	{
		// The 1000 coins are the entrance's grant on this first map open; one cheese is given so
		// that completing is possible.
		Assert.AreEqual(1000, App.User.NumCoins);
		App.User.NumCheese = 1;
		yield return Tap("QuestsPanel/m_Button");
		yield return Tap("m_QuestItem/m_CompleteButton");

		var view = App.UI.Get<DialogPanel>().view;
		var dialog = App.Data.Dialogs.Find(d => d.ID == "q0e_0");
		// Each phrase is found by the start of the body matching its translated text, and its
		// title must be the translation of Char plus the phrase's Name. Taps go on until the body
		// no longer starts with that text or the panel has closed, which also ends the last
		// phrase.
		foreach (var phrase in dialog.Phrases)
		{
			string text = App.Translate(phrase.Text);
			yield return Until(() => view.textBody.text.StartsWith(text), "phrase " + phrase.Text);
			Assert.AreEqual(App.Translate("Char" + phrase.Name), view.textTitle.text);
			yield return ClickUntil(() => !view.textBody.text.StartsWith(text) || !App.UI.Get<DialogPanel>().IsShow, "next after " + phrase.Text);
		}
		yield return Until(() => App.UI.Get<GiftPopup>().IsShow, "gift shown");
		Assert.IsFalse(App.UI.Get<DialogPanel>().IsShow);
		GiftPopupItem coins = null;
		// The assignment inside the condition keeps the first GiftPopupItem found, so the checks
		// below read the item the taps revealed.
		yield return ClickUntil(() => (coins = App.UI.Get<GiftPopup>().GetComponentInChildren<GiftPopupItem>()) != null, "gift opened");
		Assert.AreEqual("Coin", coins.ItemName);
		Assert.AreEqual(50, coins.Count);
		yield return ClickUntil(() => !App.UI.Get<GiftPopup>().IsShow, "gift taken");
		yield return Until(() => !App.CutsceneManager.IsTimelinePlaying, "cutscene over");
		yield return Until(() => !App.UI.Get<MattePanel>().IsShow && App.UI.Get<CoinPanel>().IsShow, "HUD back");

		Assert.AreEqual(0, App.User.NumCheese);
		// 1000 coins from the entrance plus the gift's 50.
		Assert.AreEqual(1050, App.User.NumCoins);
		Assert.AreEqual(UserQuest.QuestState.Completed, App.User.Quests[0].State);
		Assert.AreEqual(UserQuest.QuestState.Started, App.User.Quests[1].State);
	}

	[UnityTest]
	public IEnumerator Quest_WithoutEnoughCheeseIsPlayedForNotCompleted()
	{
		yield return Tap("QuestsPanel/m_Button");
		yield return Until(() => Commands.FindByPath("m_QuestItem/m_PlayButton") != null, "play offered");
		Assert.IsNull(Commands.FindByPath("m_QuestItem/m_CompleteButton"));
		yield return Tap("m_QuestItem/m_PlayButton");
		yield return Until(() => App.UI.Get<StartPopup>().IsShow, "level offered");
		Assert.AreEqual(UserQuest.QuestState.Started, App.User.Quests[0].State);
		Assert.AreEqual(0, App.User.NumCheese);
	}

	[UnityTest]
	public IEnumerator Entrance_GivesTheCoinsOnlyOnce()
	{
		// The map is opened again with the balance at 5. A second entrance grant would change the
		// balance, so an unchanged 5 half a second later shows the grant came once.
		App.User.NumCoins = 5;
		yield return App.OpenMap();
		yield return new WaitForSeconds(0.5f);
		Assert.AreEqual(5, App.User.NumCoins);
	}

	/// <summary>Taps the object at path once it is on screen.</summary>
	static IEnumerator Tap(string path)
	{
		GameObject target = null;
		// The assignment in the condition keeps the found object for the tap, and the path serves
		// as Until's message.
		yield return Until(() => (target = Commands.FindByPath(path)) != null, path);
		Device.Tap(target);
	}

	/// <summary>A player's taps on the screen's middle, one each quarter second, until done.</summary>
	static IEnumerator ClickUntil(Func<bool> done, string what)
	{
		// Integer halves give the centre pixel, e.g. 1920 by 1080 gives (960, 540).
		var middle = new Vector2(Screen.width / 2, Screen.height / 2);
		// There are at most 60 taps, each followed by up to 15 frames that end early once done
		// holds. done is checked before the first tap, so nothing is tapped when it already holds.
		for (int i = 0; !done(); i++)
		{
			Assert.Less(i, 60, "timed out tapping: " + what);
			Device.Press(middle);
			yield return null;
			Device.Release(middle);
			for (int frame = 0; frame < 15 && !done(); frame++)
				yield return null;
		}
	}
}
