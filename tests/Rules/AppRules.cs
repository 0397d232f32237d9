/*
 * Checks lower-level mechanics in the started app by calling them directly instead of tapping.
 * These are a panel's Require requests keyed by owner objects, a LoadPanel's open and close
 * tweens, and the merging of cutscene actions. They also cover ConditionManager's choice among
 * conditions and the time-based counts of unlimited lives and the strongbox. Event handlers added
 * in a test are removed before its assertions.
 */
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>The rules the jobs rest on, in the started app: panel requests, conditions, timers.</summary>
[Order(1)] // before the level-playing fixtures, whose level flow may leave the app off the map
public class AppRules : JobTest
{
	[UnityTest]
	public IEnumerator Require_LargestRequestWinsAndWithdrawingRestoresTheScene()
	{
		yield return OnTheMap();
		var panel = App.UI.Get<OfferPanel>();
		// Two plain objects act as request owners. A later request from an owner replaces its
		// earlier one, and the largest magnitude wins, the later one on a tie. For example, a at 1
		// and b at -2 hides; a at 2 ties b and shows; a at 0 leaves b's -2 to hide. The call on b
		// without a value withdraws it, returning the panel to its scene state.
		object a = new object(), b = new object();
		bool scene = panel.IsShow;
		panel.Require(a, 1);
		Assert.IsTrue(panel.IsShow);
		panel.Require(b, -2);
		Assert.IsFalse(panel.IsShow, "-2 hides over 1");
		panel.Require(a, 2);
		Assert.IsTrue(panel.IsShow, "of equal magnitude the latest wins");
		panel.Require(a, 0);
		Assert.IsFalse(panel.IsShow);
		panel.Require(b);
		Assert.AreEqual(scene, panel.IsShow, "no request: as the scene had it");
		yield return Until(() => !panel.IsTransit, "panel settled");
	}

	[UnityTest]
	public IEnumerator LoadPanel_ANewTargetStopsTheTweenOfTheOldOne()
	{
		yield return OnTheMap();
		var panel = App.UI.Get<LoadPanel>();
		panel.Open();
		// Closing 0.1 s after opening leaves the open's tween unfinished. A further second after
		// the close checks that ShowValue stays 0 and is not pushed back up by that tween.
		yield return new WaitForSeconds(0.1f);
		panel.Close();
		yield return Until(() => !panel.IsAnimating && !panel.IsShow, "closed");
		yield return new WaitForSeconds(1);
		Assert.AreEqual(0f, panel.ShowValue, "the open's tween does not outlive the close");
		bool opened = false;
		// The Then callback runs when the open completes; asserting false right after the call
		// shows the open does not complete at once.
		panel.Open().Then(() => { opened = true; });
		Assert.IsFalse(opened, "the next open animates");
		yield return Until(() => opened, "opened");
		panel.Close();
		yield return Until(() => !panel.IsAnimating, "closed again");
	}

	/// <summary>Actions played while the last step of a scripted cutscene runs join it; a delay's dot reads the same on a comma locale.</summary>
	[UnityTest]
	public IEnumerator Cutscene_ActionsPlayedDuringItsLastStepJoinTheRunningOne()
	{
		yield return OnTheMap();
		int begun = 0, completed = 0;
		System.Action onBegin = () => begun++, onComplete = () => completed++;
		App.OnCutsceneBegin += onBegin;
		App.OnCutsceneComplete += onComplete;
		// A single Delay action whose Arg2 is written with a dot. de-DE uses a comma as its
		// decimal separator, so the culture is switched only around the first Play and restored
		// right after.
		var delay = new List<Database.CutsceneAction> { new Database.CutsceneAction { Action = "Delay", Arg2 = "0.5" } };
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		float start = Time.time;
		App.CutsceneManager.Play(delay);
		System.Globalization.CultureInfo.CurrentCulture = culture;
		var matte = App.UI.Get<MattePanel>();
		yield return Until(() => matte.IsShow && !matte.IsTransit, "the matte shown, the delay playing");
		// The second Play comes while the matte is up and the first delay runs. It is expected to
		// join that cutscene: one begin and one complete event, and under 3 s in all for the two
		// half-second delays.
		App.CutsceneManager.Play(delay);
		yield return Until(() => !App.CutsceneManager.IsTimelinePlaying, "the cutscene over");
		App.OnCutsceneBegin -= onBegin;
		App.OnCutsceneComplete -= onComplete;
		Assert.AreEqual(1, begun);
		Assert.AreEqual(1, completed);
		Assert.Less(Time.time - start, 3f, "two delays of 0.5 s");
	}

	[UnityTest]
	public IEnumerator Conditions_FirstWhoseTermsAllHoldWins()
	{
		yield return OnTheMap();
		App.User.Progress = 5;
		App.User.NumCoins = 0;
		// The first condition in list order whose terms all hold is returned. At progress 5 with 0
		// coins, far fails (5 is not greater than 5) and broke holds. At 10 coins, broke's
		// coinsAmout less than 10 fails, so any wins.
		var conditions = new List<Database.Condition>
		{
			Condition("far", "progress", "greater", 5),
			Condition("broke", "progress", "greaterOrEqual", 5, "coinsAmout", "less", 10),
			Condition("any", "progress", "greaterOrEqual", 0),
		};
		Assert.AreEqual("broke", App.ConditionManager.Check(conditions));
		App.User.NumCoins = 10;
		Assert.AreEqual("any", App.ConditionManager.Check(conditions));
		// A single condition gives a bool, false for an operator or parameter the manager does not
		// know.
		Assert.IsFalse(App.ConditionManager.Check(Condition("bad", "progress", "near", 5)), "an unknown operator fails");
		Assert.IsFalse(App.ConditionManager.Check(Condition("bad", "height", "equal", 5)), "an unknown parameter fails");
	}

	static Database.Condition Condition(string id, params object[] terms)
	{
		// Terms are read in triples of parameter, operator and value, e.g. progress, greater, 5,
		// so their count must be a multiple of three with a string, a string and an int in each.
		var condition = new Database.Condition { ID = id, Terms = new List<Database.Condition.Term>() };
		for (int i = 0; i < terms.Length; i += 3)
			condition.Terms.Add(new Database.Condition.Term { Param = (string)terms[i], Operator = (string)terms[i + 1], Value = (int)terms[i + 2] });
		return condition;
	}

	[UnityTest]
	public IEnumerator Timers_UnlimitedLivesRunOutAndTheStrongboxWindowCloses()
	{
		yield return Authorize();
		var setting = App.Data.Setting;
		App.User.GetItem("Life_Unlim").Amount = 3;
		// Three periods are stored and the timestamp is put two periods plus 10 s back, which
		// leaves 3 - 2 = 1. Moving it one period plus 10 s back then runs the count out, and the
		// expected 0 relies on that first read having left 1. An exhausted count leaves the
		// timestamp at -1.
		App.User.LifeUnlimTimestamp = App.Timestamp - 2 * setting.LifeUnlimTimeout - 10;
		Assert.AreEqual(1, App.User.NumLifesUnlim, "two of three periods passed");
		App.User.LifeUnlimTimestamp = App.Timestamp - setting.LifeUnlimTimeout - 10;
		Assert.AreEqual(0, App.User.NumLifesUnlim);
		Assert.AreEqual(-1, App.User.LifeUnlimTimestamp, "idle once run out");

		App.User.Progress = setting.StrongboxMinProgress;
		App.User.StrongboxState = StrongboxManager.State.Open;
		// A box opened StrongboxBuyTimeout minus 60 s ago stays Open on Refresh. Moving the
		// timestamp 61 s further back puts it 1 s past the timeout, and Refresh marks it Missed.
		App.User.StrongboxTimestamp = App.ServerManager.Timestamp - setting.StrongboxBuyTimeout + 60;
		App.StrongboxManager.Refresh();
		Assert.AreEqual(StrongboxManager.State.Open, App.User.StrongboxState, "a minute left to buy");
		App.User.StrongboxTimestamp -= 61;
		App.StrongboxManager.Refresh();
		Assert.AreEqual(StrongboxManager.State.Missed, App.User.StrongboxState);
	}
}
