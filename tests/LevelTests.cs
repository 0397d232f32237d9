/*
 * Plays levels through simulated input. ScreenOf maps a board cell to screen pixels through the
 * main camera. Swipe presses on one cell, moves, releases on its neighbour and then waits until
 * the board stops changing, so assertions read a settled board. Tap finds a UI object by path and
 * taps it. Each test starts from a cleared user or opens a draft level by path, acts, then checks
 * turns, counts of board objects, popups or progress, and ends either with ExitLevel or back on
 * the map. ScreenOf, Swipe and Count are internal and static so other fixtures can reuse them.
 */
using System.Collections;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

namespace Test
{
	/// <summary>The level jobs as a player does them: taps on the popups, swipes with the finger on the board.</summary>
	public class LevelTests : JobTest
	{
		/// <summary>
		/// The cell's Floor object is the anchor for the screen point; First throws when the cell
		/// holds no floor, so x,y must name a floored cell.
		/// </summary>
		internal static Vector2 ScreenOf(int x, int y)
		{
			var floor = App.LevelManager.Board.GetCell(x, y).First(o => o.Type == BoardObjectType.Floor);
			return Camera.main.WorldToScreenPoint(floor.transform.position);
		}

		/// <summary>A finger swipe from a cell to its neighbour, then the board's calm.</summary>
		internal static IEnumerator Swipe(int x, int y, int dx, int dy)
		{
			// Both screen points are taken before the press; callers pass a neighbour, e.g.
			// (4,3,0,-1) swipes from (4,3) to (4,2).
			Vector2 from = ScreenOf(x, y), to = ScreenOf(x + dx, y + dy);
			Device.Press(from);
			// A frame passes between the press, the move to the midpoint and the release, so each
			// lands in its own frame.
			yield return null;
			Device.Move((from + to) / 2);
			yield return null;
			Device.Release(to);
			yield return null;
			// The coroutine returns only once IsChanging is false, so a check right after a swipe
			// sees the board after its matches and falls.
			yield return new WaitWhile(() => App.LevelManager.Board.IsChanging);
		}

		static IEnumerator Tap(string path)
		{
			var target = Commands.FindByPath(path);
			Assert.IsNotNull(target, "nothing to tap at " + path);
			Device.Tap(target);
			// A missing target fails the test with its path in the message; the tenth of a second
			// after the tap gives the interface time to react before the next step.
			yield return new WaitForSeconds(0.1f);
		}

		internal static int Count(BoardObjectType type)
		{
			// The null check lets the count run over Objects even when some entries are null.
			return App.LevelManager.Board.Objects.Count(o => o != null && o.Type == type);
		}

		[UnityTest]
		public IEnumerator Level_OpensFromMapStartPopup()
		{
			ClearUser();
			yield return App.OpenMap();
			yield return Until(() => App.UI.Get<StartPanel>().IsShow, "map's start panel shown");
			yield return Tap("StartPanel");
			yield return Until(() => App.UI.Get<StartPopup>().IsShow, "start popup shown");
			yield return Tap("StartPopup/OnPlayClick");
			bool opened = false;
			App.OnLevelOpened += () => opened = true;
			yield return Until(() => opened, "level opened");
			// The level panel must show the starting turn count of the user's current level, as
			// text.
			Assert.AreEqual(App.User.GetLevelOrNull().turns.ToString(), App.UI.Get<LevelPanel>().Turns.text);
			yield return ExitLevel();
		}

		[UnityTest]
		public IEnumerator Level_WonBySwipes_ShowsRewardAndRaisesProgress()
		{
			ClearUser();
			yield return OpenLevelFromPath("DraftLevels/bug_tests/basic", new OpenLevelOptions(0) { DisableSuperGame = true });
			int turns = App.LevelManager.Turns;
			yield return Swipe(4, 3, 0, -1);
			// Only the first swipe's cost is checked: one matching swipe, one turn.
			Assert.AreEqual(turns - 1, App.LevelManager.Turns, "a swipe takes a turn");
			yield return Swipe(6, 2, -1, 0);
			yield return Swipe(3, 4, -1, 0);
			yield return Swipe(4, 4, 0, 1);
			yield return Until(() => App.UI.Get<WinPopup>().IsShow, "win popup shown");
			Assert.AreNotEqual("0", App.UI.Get<LevelPanel>().CoinText.text, "reward shown");
			yield return new WaitForSeconds(2f);
			yield return Tap("WinPopup/OnExitButtonClick");
			yield return Until(() => App.MapManager.IsActive, "back on the map");
			// Winning the level from a cleared user is expected to leave progress at 1.
			Assert.AreEqual(1, App.User.Progress);
		}

		[UnityTest]
		public IEnumerator Level_LostWhenTurnsRunOut_ContinuesThenExits()
		{
			ClearUser();
			yield return OpenLevelFromPath("DraftLevels/level_tests/one_turn", new OpenLevelOptions(0));
			yield return Swipe(4, 3, 0, -1);
			var lose = App.UI.Get<LosePopup>();
			yield return Until(() => lose.IsShow && !lose.IsTransit, "lose popup shown");
			// Continuing through the ad button is expected to add turns, close the lose popup and
			// leave the close mode at None.
			yield return Tap("LosePopup/OnAdButtonClick");
			yield return Until(() => App.LevelManager.Turns > 0, "continue gives turns");
			Assert.IsFalse(lose.IsShow, "continue closes the lose popup");
			Assert.AreEqual(LevelManager.CloseMode.None, App.LevelManager.Mode);
			// Spends the turns the continue gave with real matching swipes, one turn per pass,
			// until none are left and the lose popup returns.
			while (App.LevelManager.Turns > 0)
			{
				// Any swipe that matches: a turn's cell to the neighbour its match is made at.
				var turn = App.LevelManager.Board.FindPossibleTurns().First(t => t.Match.Any(c => System.Math.Abs(c.X - t.Cell.X) + System.Math.Abs(c.Y - t.Cell.Y) == 1));
				var to = turn.Match.First(c => System.Math.Abs(c.X - turn.Cell.X) + System.Math.Abs(c.Y - turn.Cell.Y) == 1);
				yield return Swipe(turn.Cell.X, turn.Cell.Y, to.X - turn.Cell.X, to.Y - turn.Cell.Y);
				yield return new WaitForSeconds(0.5f);
			}
			yield return Until(() => lose.IsShow && !lose.IsTransit, "lose popup shown again");
			yield return Tap("LosePopup/OnExitButtonClick");
			yield return Until(() => App.UI.Get<StartPopup>().IsShow, "exit offers the level again");
			// After the lose popup's exit, the mode is Lose and the start popup offers the level
			// again; closing that popup too returns to the map.
			Assert.AreEqual(LevelManager.CloseMode.Lose, App.LevelManager.Mode);
			yield return Tap("StartPopup/OnExitButtonClick");
			yield return Until(() => App.MapManager.IsActive, "back on the map");
		}

		[UnityTest]
		public IEnumerator StartBoostersAndHammer()
		{
			ClearUser();
			// Progress 6 matches the saved player of the set-up fixture, past which the level's
			// hammer booster is active.
			App.User.Progress = 6;
			// Two hammers: the one left re-fills the booster while the rocket flies.
			App.User.GetItem("Booster_Hammer").Amount = 2;
			// Booster_1 and Booster_2 are combined as flags; the first is expected to place a bomb
			// and a missile, the second a colour bomb.
			var boosters = OpenLevelOptions.Booster.Booster_1 | OpenLevelOptions.Booster.Booster_2;
			yield return OpenLevelFromPath("DraftLevels/bug_tests/basic", new OpenLevelOptions(0) { Boosters = boosters });
			Assert.AreEqual(1, Count(BoardObjectType.Bomb), "booster 1 gives a bomb");
			Assert.AreEqual(1, Count(BoardObjectType.Missile), "and a missile");
			Assert.AreEqual(1, Count(BoardObjectType.Color), "booster 2 a colour bomb");

			// The chip is kept before the blow because a refill may put another chip at (1,1). The
			// check afterwards is that this chip is gone or has left the cell, not that the cell
			// is empty.
			var chip = App.LevelManager.Board.GetCell(1, 1).Solid;
			yield return Tap("LevelPanel/OnBoosterClick");
			Assert.IsTrue(App.UI.Get<LevelPanel>().LevelPanelBooster.IsReadyToFly, "hammer ready");
			Device.Press(ScreenOf(1, 1));
			yield return null;
			Device.Release(ScreenOf(1, 1));
			yield return new WaitForSeconds(3f);
			Assert.AreEqual(1, App.User.GetItem("Booster_Hammer").Amount, "hammer used");
			Assert.IsTrue(chip == null || chip.Cell != App.LevelManager.Board.GetCell(1, 1), "the hammer broke the chip");
			yield return ExitLevel();
		}

		[UnityTest]
		public IEnumerator Shuffle_WhenNoTurnIsLeft()
		{
			yield return OpenLevelFromPath("DraftLevels/level_tests/no_moves");
			bool shuffled = false;
			App.OnLevelShuffle += () => shuffled = true;
			// The no_moves level is expected to shuffle on its own. The test waits for the shuffle
			// event, then for the board to settle, before looking for a possible turn.
			yield return Until(() => shuffled, "board shuffled");
			yield return new WaitWhile(() => App.LevelManager.Board.IsChanging);
			Assert.IsTrue(App.LevelManager.Board.FindPossibleTurns().Any(), "a turn after the shuffle");
			yield return ExitLevel();
		}

		[UnityTest] public IEnumerator Missile_MadeByMatchAndSetOff() { return Special(BoardObjectType.Missile); }
		[UnityTest] public IEnumerator Rocket_MadeByMatchAndSetOff() { return Special(BoardObjectType.Rocket); }
		[UnityTest] public IEnumerator Bomb_MadeByMatchAndSetOff() { return Special(BoardObjectType.Bomb); }
		[UnityTest] public IEnumerator Color_MadeByMatchAndSetOff() { return Special(BoardObjectType.Color); }

		/// <summary>
		/// Each special type has a draft level named make_ plus the lower-cased type, e.g. Missile
		/// opens make_missile. The rocket's match comes from swiping (2,1) left, the others from
		/// swiping (2,0) up, and exactly one piece of the type must result. That piece is then
		/// swiped right when its column is under 6, else left, and a second later none of the type
		/// may remain.
		/// </summary>
		IEnumerator Special(BoardObjectType type)
		{
			yield return OpenLevelFromPath("DraftLevels/level_tests/make_" + type.ToString().ToLower());
			if (type == BoardObjectType.Rocket)
				yield return Swipe(2, 1, -1, 0);
			else
				yield return Swipe(2, 0, 0, 1);
			Assert.AreEqual(1, Count(type), "the match makes a " + type);
			var special = App.LevelManager.Board.Objects.First(o => o.Type == type).Cell;
			yield return Swipe(special.X, special.Y, special.X < 6 ? 1 : -1, 0);
			yield return new WaitForSeconds(1f);
			Assert.AreEqual(0, Count(type), "the swipe sets the " + type + " off");
			yield return ExitLevel();
		}
	}
}
