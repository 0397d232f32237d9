/*
 * Checks the analytics events and item transactions that gameplay reports through the tracker
 * adapter. SetUp boots the app through the base class, then builds a fresh in-memory collector and
 * initializes an adapter over it. Each test plays or opens a level, or opens the map, through the
 * public app API and then inspects the collector. Most assertions require exactly one matching
 * event or transaction and compare its fields, including the IDs that link level, battle and
 * level-info records.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.TestTools;
using NUnit.Framework;

using Transaction = JalrinorTrackerAdapterBase.TrackTransaction;
using Event = JalrinorTrackerAdapterBase.TrackEvent;

namespace Test {

public class TrackerTests : TestBase {

	MockTrackEventCollector collector;

	/// <summary>
	/// A stub collector: Run ends at once and Track does nothing, so events stay in the Events
	/// collection for the assertions to read.
	/// </summary>
	private class MockTrackEventCollector : JalrinorTrackerAdapterBase.ITrackEventCollector {

		public MockTrackEventCollector() {
			Events = new JalrinorTrackerAdapterBase.TrackEventCollection();
		}

		public JalrinorTrackerAdapterBase.TrackEventCollection Events { get; private set; }

		public IEnumerator Run() {
			yield break;
		}

		public void Track() {}
	}

	Event AssertFindSingleEvent(Func<Event, bool> filter, string identifier) {
		// All matches are gathered, and any count other than one fails, so duplicate events are
		// caught as well as missing ones.
		var events = collector.Events.events.Where(filter).ToList();
		Assert.AreEqual(1, events.Count, $"there should be single {identifier} event");
		return events[0];
	}

	Transaction AssertFindSingleTransaction(Func<Transaction, bool> filter, string identifier) {
		var transactions = collector.Events.transactions.Where(filter).ToList();
		Assert.AreEqual(1, transactions.Count, $"there should be single {identifier} transaction");
		return transactions[0];
	}

	void LogEvents() {
		App.Log(this, $"collected events:\n{collector.Events.ToString()}");
	}

	[UnitySetUp]
	public override IEnumerator SetUp() {

		yield return base.SetUp();

		// A new collector for each test keeps events from earlier tests out of the assertions.
		collector = new MockTrackEventCollector();

		// create tracker
		var tracker = new JalrinorTrackerAdapter(collector);
		// The adapter is fully initialized before any test body runs.
		yield return tracker.Initialize();
	}

	[UnityTearDown]
	public override IEnumerator TearDown() {
			collector = null;
			yield return base.TearDown();
	}

	[UnityTest]
	public IEnumerator LevelOpenWithoutTurns_DoesntTrack() {

		yield return OpenLevelFromPath("DraftLevels/bug_tests/basic");
		yield return ExitLevel();
		// Opening and exiting a level with no swipe at all must produce no level_start event.
		Assert.False(collector.Events.events.Any(o => o.eventName == "level_start"),
			"shouldn't have level_start event without a single turn");
	}

	[UnityTest]
	public IEnumerator LevelOpenTurns_Tracks() {

		// Progress 0 selects the level whose file name is later expected to be 001a.
		yield return OpenLevelByProgress(0);
		yield return Board.BoardUtility.DoSwipeAndWait(1, 6, Vector2.right);
		yield return ExitLevel();

		// check event logged
		LogEvents();

		// level_open
		var levelOpenEvent = AssertFindSingleEvent(o => (
			o.eventName == "level_start" &&
			o.location == "play_popup" &&
			o.group == "level"
		), "level open");

			// level_complete
		var levelCompleteEvent = AssertFindSingleEvent(o => (
			o.eventName == "level_complete" &&
			o.location == "level" &&
			o.group == "level"
		), "level complete");

		// level_exit
		var levelExitEvent = AssertFindSingleEvent(o => (
			o.eventName == "level_exit" &&
			o.location == "exit_popup" &&
			o.group == "level"
		), "level exit");

		// should have same level_id (between open and complete)
		Assert.AreEqual(levelOpenEvent.eventId, levelCompleteEvent.eventId,
			"open and complete level events should have the same event id");

		// eventId acts as the level ID and must be shared by the start, complete and exit events.
		Assert.AreEqual(levelOpenEvent.eventId, levelExitEvent.eventId,
			"open and exit level events should have the same event id");

		// should have same battle id (between open and complete)
		Assert.AreEqual(levelOpenEvent.itemId, levelCompleteEvent.itemId,
			"open and complete level events should have the same battle_id (item id)");

		// itemId carries the battle ID and must match across the same three events.
		Assert.AreEqual(levelOpenEvent.itemId, levelExitEvent.itemId,
			"open and exit level events should have the same battle_id (item id)");

		// complete event should have delta == -1 because level exit
		Assert.AreEqual(levelCompleteEvent.delta, -1,
			"delta should be -1 when level exited by user");

		// check level info recorded
		{
			// Exactly one level-info record is expected, with levelId equal to the start event's
			// eventId.
			var levelInfos = collector.Events.levelInfos;
			Assert.AreEqual(levelInfos.Count, 1, "level info should have contained 1 level");
			var info = levelInfos[0];
			Assert.AreEqual(info.levelId, levelOpenEvent.eventId,
				"level should have matching levelId");
			Assert.AreEqual(info.fileName, "001a", "wrong file name");
		}

		// assert battle tracked
		{
			// Exactly one battle record is expected, linked by battleId to the start event's
			// itemId and by levelId to its eventId.
			var battles = collector.Events.battles;
			Assert.AreEqual(1, battles.Count, "battles should have contained 1 battle");
			var battle = battles[0];
			Assert.AreEqual(battle.battleId, levelOpenEvent.itemId,
				"battle should have the same battle_id as level open event's item_id");
			Assert.AreEqual(battle.levelId, levelOpenEvent.eventId,
				"battle should have the same level_id as level open event's event_id");
		}
	}

	[UnityTest]
	public IEnumerator NewGame_Tracks1000Coins() {

		// turn on story
		App.TriggerManager.SetSectionActive("Story", true);

		// go to map and click enter game
		ClearUser();
		// ClearUser sets coins to 0 first, so the 1000 checked below comes only from the new-game
		// grant. OnMapOpened is raised by hand after the map opens.
		yield return App.OpenMap();
		App.OnMapOpened.Invoke();

		// Puts the Story section back to the config setting, which SetUp turned off.
		App.TriggerManager.SetSectionActive("Story", !App.Config.NoStory);

		// check event
		LogEvents();
		Assert.AreEqual(1000, App.User.NumCoins, "User should get 1000 coins at game start");

		// find first transaction
		var firstTransaction = AssertFindSingleTransaction(
			t => t.spec == "initial_1000", "initial_1000");

		Assert.AreEqual("Coin", firstTransaction.itemId, "should have Coin as item");
		Assert.IsTrue(string.IsNullOrEmpty(firstTransaction.location), "should have empty location");
		Assert.AreEqual("receive", firstTransaction.eventName, "should have 'receive' event id");
		// amount is the balance before the grant (0 after ClearUser), and delta is the grant
		// itself.
		Assert.AreEqual(0, firstTransaction.amount, "should have 0 as pre-transaction amount");
		Assert.AreEqual(1000, firstTransaction.delta, "should have 1000 as delta");
	}

	[UnityTest]
	[Timeout(50000)]
	public IEnumerator CompleteLevel_TracksCoins() {
		// Starts from a cleared user and opens the level with the super game disabled.
		ClearUser();
		yield return OpenLevelFromPath("DraftLevels/bug_tests/basic",
			new OpenLevelOptions(0) { DisableSuperGame = true });

		// These four swipes on the basic level must lead to exactly one Coin transaction with spec
		// level_completion.
		yield return Board.BoardUtility.DoSwipeAndWait(4, 3, Vector2.down);
		yield return Board.BoardUtility.DoSwipeAndWait(6, 2, Vector2.left);
		yield return Board.BoardUtility.DoSwipeAndWait(3, 4, Vector2.left);
		yield return Board.BoardUtility.DoSwipeAndWait(4, 4, Vector2.up);

		yield return ExitLevel();

		LogEvents();

		// find transaction
		var completeTransaction = AssertFindSingleTransaction(
			t => t.spec == "level_completion" && t.itemId == "Coin", "level_completion");
		Assert.AreEqual("level", completeTransaction.location);
		Assert.AreEqual("receive", completeTransaction.eventName);
	}

	[UnityTest]
	public IEnumerator MrRocket_TracksTransaction() {
			// Adds one hammer booster so the level panel has one to spend.
			App.User.GetItem("Booster_Hammer").Amount += 1;
			yield return OpenLevelFromPath("DraftLevels/bug_tests/basic");

			// trigger mr rocket
			var panel = App.UI.Get<LevelPanel>();
			// Launches the booster and then clicks cell (5,5) as its target.
			panel.LevelPanelBooster.TakeOff();
			var board = App.LevelManager.Board;
			var cell = board.GetCell(5, 5);
			App.LevelManager.OnBoardClick(cell);
			// After a one-second wait, exactly one exploit transaction of -1 hammer at location
			// level is expected.
			yield return new WaitForSeconds(1);  // wait for booster to reach

			yield return ExitLevel();

			// check event logged
			LogEvents();

			// find transaction
			var heldTransaction = AssertFindSingleTransaction(
				t => t.itemId == "Booster_Hammer" && t.location == "level" && t.eventName == "exploit" && t.delta == -1,
				"booster_hammer");
	}
}

}
