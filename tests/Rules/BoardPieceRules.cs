/*
 * Builds small boards in code and checks how each board piece reacts. Open turns a row string into
 * a BoardInfo of floors, generators and chips, adds the given pieces and targets, and opens it
 * with 20 turns. The tests then swipe with LevelTests' Swipe or call the board's activation
 * methods directly, and read the pieces back by cell and type. TargetAmount reads what remains of
 * a target, and each test ends with ExitLevel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;
using static Test.LevelTests;

/// <summary>The board pieces' rules, as their classes and their prefabs (Player/BoardPrefabs.cs) make them: a level painted
/// here holding the pieces, a swipe or a blow next to or over them, what the pieces did.</summary>
[TestFixture]
public class BoardPieceRules : JobTest
{
	// Under generators; swiping (2,2) down matches row 1 at x 0..2 (its source (2,1)).
	const string PieceRows = "vvvvv/01234/23402/40123/11340/34012";
	// Swapping 2x2 up would line up three 1s in row 3.
	const string FenceRows = "01234/21013/34120/40302/12431";
	// Swiping (2,0) right matches the row beside the pots at (1,1) and (2,1).
	const string PotRows = ".234../2304../342042/4..320/110142";

	/// <summary>Opens a level of rows given top down ('/' between them): a digit a chip of that colour, '.' an empty floor,
	/// ' ' no floor, 'v' a generator; the pieces put on it; its targets: the one given (amount -1: counted on the board), if
	/// any, and chips enough to keep the level open.</summary>
	static YieldInstruction Open(string rows, (BoardObjectType type, int amount)? target, params BoardObjectInfo[] pieces)
	{
		return Open(OpenLevelOptions.Booster.None, rows, target, pieces);
	}

	/// <summary>As above, the level started with the given boosters.</summary>
	static YieldInstruction Open(OpenLevelOptions.Booster boosters, string rows, (BoardObjectType type, int amount)? target, params BoardObjectInfo[] pieces)
	{
		// Width is the longest row, so ragged rows fit. Refills draw the five chip colours 0 to 4
		// at an equal weight of 100 each, with limit -1.
		var lines = rows.Split('/');
		var board = new BoardInfo { width = lines.Max(l => l.Length), height = lines.Length, objects = new List<BoardObjectInfo>(), areas = new List<BoardArea>(),
			weights = Enumerable.Range(0, 5).Select(i => new BoardObjectWeight { type = BoardObjectType.Chip, counter = i, weight = 100, limit = -1 }).ToList(),
			targets = new List<BoardTarget> { new BoardTarget { type = BoardObjectType.Chip, amount = 40 } } };
		// The given target is inserted first, ahead of the 40-chip target.
		if (target != null)
			board.targets.Insert(0, new BoardTarget { type = target.Value.type, amount = target.Value.amount });
		for (int j = 0; j < lines.Length; j++)
			for (int x = 0; x < lines[j].Length; x++)
			{
				// Rows are given top down, but y counts up from the bottom. In a six-row string,
				// row 0 lands at y 5, so PieceRows' vvvvv gives generators at y 5 and its last row
				// 34012 gives y 0.
				int y = lines.Length - 1 - j;
				// Each character but a space gets a floor or a generator, with Direction.Bottom as
				// its counter. A digit also gets a chip whose counter is the digit, so '3' is
				// colour 3.
				if (lines[j][x] != ' ')
					board.objects.Add(Put(x, y, lines[j][x] == 'v' ? BoardObjectType.Generator : BoardObjectType.Floor, (int)Cell.Direction.Bottom));
				if (char.IsDigit(lines[j][x]))
					board.objects.Add(Put(x, y, BoardObjectType.Chip, lines[j][x] - '0'));
			}
		// Pieces are added after the grid, so a piece put on a digit's cell lies with that chip.
		board.objects.AddRange(pieces);
		// Every level opens with 20 turns and no seeds, so a refused swipe shows as Turns still at
		// 20.
		return App.OpenLevel(new LevelInfo { boards = new List<BoardInfo> { board }, seeds = new List<LevelSeed>(), turns = 20 }, new OpenLevelOptions(0) { Boosters = boosters });
	}

	static BoardObjectInfo Put(int x, int y, BoardObjectType type, int counter = 0)
	{
		return new BoardObjectInfo { x = x, y = y, type = type, counter = counter };
	}

	static BoardObject PieceAt(int x, int y, BoardObjectType type)
	{
		// FirstOrDefault gives null when the cell holds nothing of that type, which the IsNull
		// checks rely on.
		return App.LevelManager.Board.GetCell(x, y).FirstOrDefault(o => o.Type == type);
	}

	static int TargetAmount(BoardObjectType type)
	{
		// First throws when the level has no target of that type.
		return App.LevelManager.Board.Targets.First(t => t.type == type).amount;
	}

	[UnityTest]
	public IEnumerator Ice_AMatchOverItClearsIt_AndThatTurnGrowsNone()
	{
		// Swiping (2,2) down matches row 1 at x 0 to 2, over the ice at (1,1), while the ice at
		// (4,4) is away from it. Two ice less the one cleared leaves a target of 1, and one ice on
		// the board shows none grew.
		yield return Open(PieceRows, (BoardObjectType.Ice, -1), Put(1, 1, BoardObjectType.Ice), Put(4, 4, BoardObjectType.Ice));
		yield return Swipe(2, 2, 0, -1);
		Assert.IsNull(PieceAt(1, 1, BoardObjectType.Ice), "the match left its ice");
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Ice));
		Assert.AreEqual(1, Count(BoardObjectType.Ice), "ice grew in the turn that cleared some");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Ice_LeftAloneForATurnGrowsANewborn()
	{
		yield return Open(PieceRows, (BoardObjectType.Ice, -1), Put(4, 4, BoardObjectType.Ice));
		yield return Swipe(2, 2, 0, -1);
		// x + y == 7 takes in (3,4) and (4,3), the neighbours of (4,4) to its left and below,
		// besides (2,5) in the generator row.
		var grown = App.LevelManager.Board.Objects.OfType<BoardGrowableIce>().Where(o => o.Cell != null && o.Cell.X + o.Cell.Y == 7).ToList();
		Assert.AreEqual(1, grown.Count, "no ice grew next to the ice");
		Assert.IsTrue(grown[0].IsNewborn);
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Ice), "a newborn counts only when grown up");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cover_SpreadsOverAMatchMadeOnIt()
	{
		// The cover lies on a cell of the match other than the swiped chip's.
		yield return Open(PieceRows, (BoardObjectType.Cover, -1), Put(0, 1, BoardObjectType.Cover));
		// The cover at (0,1) is expected to spread over the whole match at (0,1) to (2,1). The 25
		// floors below the generators less those three covered leave 22.
		yield return Swipe(2, 2, 0, -1);
		Assert.IsTrue(Enumerable.Range(0, 3).All(x => PieceAt(x, 1, BoardObjectType.Cover)), "the match's cells are not all covered");
		Assert.AreEqual(22, TargetAmount(BoardObjectType.Cover), "25 floors, 3 covered");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cloud_LosesALayerToEachNeighbouringMatch_AndHoldsItsChip()
	{
		// The cloud at (0,2) has counter 0 and the one at (1,2) counter 1, both just above the
		// match on row 1. The first is expected to go and the second to drop to 0, leaving a
		// target of 1 and the chip at (1,2) in place.
		yield return Open(PieceRows, (BoardObjectType.Cloud, -1), Put(0, 2, BoardObjectType.Cloud), Put(1, 2, BoardObjectType.Cloud, 1));
		var chip = PieceAt(1, 2, BoardObjectType.Chip);
		yield return Swipe(2, 2, 0, -1);
		Assert.IsNull(PieceAt(0, 2, BoardObjectType.Cloud), "a cloud of one layer stayed");
		Assert.AreEqual(0, PieceAt(1, 2, BoardObjectType.Cloud).Counter);
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Cloud));
		Assert.AreSame(chip, PieceAt(1, 2, BoardObjectType.Chip), "the chip under the cloud fell or died");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cloud_ItsChipMakesNoMatch()
	{
		// (0,1) is one of the three match cells. With its chip under a cloud, the line no longer
		// counts, so the swipe is refused and turns stay at 20.
		yield return Open(PieceRows, (BoardObjectType.Cloud, -1), Put(0, 1, BoardObjectType.Cloud));
		yield return Swipe(2, 2, 0, -1);
		Assert.AreEqual(20, App.LevelManager.Turns, "a match was made with the chip under the cloud");
		Assert.IsNotNull(PieceAt(0, 1, BoardObjectType.Cloud));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cloud_ShieldsItsChipFromABlow()
	{
		// The '.' in 40.23 leaves (2,2) free for the bomb. Activating it directly, with no swipe,
		// hits (1,2) beside it: the cloud there drops from 1 to 0 and the chip under it stays
		// Idle.
		yield return Open("vvvvv/01234/23402/40.23/11340/34012", (BoardObjectType.Cloud, -1), Put(1, 2, BoardObjectType.Cloud, 1), Put(2, 2, BoardObjectType.Bomb));
		BoardObject cloud = PieceAt(1, 2, BoardObjectType.Cloud), chip = PieceAt(1, 2, BoardObjectType.Chip);
		App.LevelManager.Board.DoActivate(new[] { PieceAt(2, 2, BoardObjectType.Bomb) });
		Assert.AreEqual(0, cloud.Counter, "the blow did not hit the cloud");
		Assert.AreEqual(BoardObjectState.Idle, chip.State, "the blow took the chip under the cloud");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Chain_HoldsItsChipUntilAMatchBreaksIt()
	{
		// (1,1) lies in the match and (0,2) only next to it. The chained chip in the match is
		// expected to stay as its chain breaks, and the chain beside the match to stay whole.
		yield return Open(PieceRows, (BoardObjectType.Chain, -1), Put(1, 1, BoardObjectType.Chain), Put(0, 2, BoardObjectType.Chain));
		BoardObject matched = PieceAt(1, 1, BoardObjectType.Chip), held = PieceAt(0, 2, BoardObjectType.Chip);
		yield return Swipe(2, 2, 0, -1);
		Assert.IsNull(PieceAt(1, 1, BoardObjectType.Chain), "the match left the chain");
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Chain));
		Assert.AreSame(matched, PieceAt(1, 1, BoardObjectType.Chip), "the match took the chained chip with the chain");
		Assert.IsNotNull(PieceAt(0, 2, BoardObjectType.Chain), "a match next to a chain broke it");
		Assert.AreSame(held, PieceAt(0, 2, BoardObjectType.Chip), "a chained chip fell");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Shield_StaysAndLosesALayerToANeighbouringMatch()
	{
		// The '.' in 4.123 leaves (1,2) without a chip, above the match cell (1,1). The shield
		// there is expected to stay in place as its counter goes from 1 to 0.
		yield return Open("vvvvv/01234/23402/4.123/11340/34012", (BoardObjectType.Shield, -1), Put(1, 2, BoardObjectType.Shield, 1));
		var shield = PieceAt(1, 2, BoardObjectType.Shield);
		yield return Swipe(2, 2, 0, -1);
		Assert.AreSame(shield, PieceAt(1, 2, BoardObjectType.Shield), "the shield fell or went");
		Assert.AreEqual(0, shield.Counter, "the shield took no hit");
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Shield));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Apples_EachHitCountsToItsTarget()
	{
		// The crate holds (0,2) to (1,3); the match hits it from (0,1) and from (1,1).
		yield return Open("vvvvv/01234/..402/..123/11340/34012", (BoardObjectType.Apples, -1), Put(0, 2, BoardObjectType.Apples, 2));
		// With the crate at counter 2, the target starts at 3. The two hits from the match take it
		// to 1, and the counter read at (1,3) reaches 0.
		Assert.AreEqual(3, TargetAmount(BoardObjectType.Apples));
		yield return Swipe(2, 2, 0, -1);
		Assert.AreEqual(0, PieceAt(1, 3, BoardObjectType.Apples).Counter);
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Apples));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Color_PairedWithAColorClearsTheBoard_AndEachPieceLandsWhenMoreFlyThanThePanelsEffects()
	{
		// 9 by 9 with ice on each chip: the 79 ice pieces fly to their target at once, more than the panel's 64 flight effects.
		var rows = string.Join("/", Enumerable.Range(0, 9).Select(j => string.Concat(Enumerable.Range(0, 9).Select(x => j == 8 && x < 2 ? '.' : (char)('0' + (x + 2 * j) % 5)))));
		// Ice goes on cells 2 to 80 in row order (x = i % 9, y = i / 9), so from (2,0) to (8,8)
		// and not under the two colour bombs: 79 pieces.
		var ice = Enumerable.Range(2, 79).Select(i => Put(i % 9, i / 9, BoardObjectType.Ice));
		yield return Open(rows, (BoardObjectType.Ice, -1), ice.Concat(new[] { Put(0, 0, BoardObjectType.Color), Put(1, 0, BoardObjectType.Color) }).ToArray());
		yield return Swipe(0, 0, 1, 0);
		yield return Until(() => !App.UI.Get<LevelPanel>().IsAnimating, "every flight landed");
		Assert.AreEqual(0, TargetAmount(BoardObjectType.Ice));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Berry_CollectedWhenTheCloudOverItGoes()
	{
		// Berry and cloud share (1,2), the chipless '.' cell above the match cell (1,1).
		yield return Open("vvvvv/01234/23402/4.123/11340/34012", (BoardObjectType.Berry, -1), Put(1, 2, BoardObjectType.Berry), Put(1, 2, BoardObjectType.Cloud));
		Assert.IsNotNull(PieceAt(1, 2, BoardObjectType.Berry));
		yield return Swipe(2, 2, 0, -1);
		Assert.IsNull(PieceAt(1, 2, BoardObjectType.Berry), "the berry stayed when its cloud went");
		Assert.AreEqual(0, TargetAmount(BoardObjectType.Berry));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Fence_StopsASwapAcrossIt()
	{
		// The fence at (2,2) lies between it and (2,3), so swapping them up is refused and turns
		// stay at 20.
		yield return Open(FenceRows, null, Put(2, 2, BoardObjectType.Fence, 2));
		yield return Swipe(2, 2, 0, 1);
		Assert.AreEqual(20, App.LevelManager.Turns, "the swap across the fence was played");
		Assert.AreEqual(1, App.LevelManager.Board.GetCell(2, 2).Solid.Counter);
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Fence_BreaksUnderAMissileAlongItsSideOnly()
	{
		yield return Open(FenceRows, null, Put(2, 2, BoardObjectType.Fence, 2));
		var board = App.LevelManager.Board;
		// After the missile along row 2 from (0,2), one fence piece must remain; after the one up
		// column 2 from (2,0), none. Each call gets its own empty HashSet.
		board.DoMissiles(board.GetCell(0, 2), TouchType.MissileHorizontal, new HashSet<Cell>());
		Assert.AreEqual(1, Count(BoardObjectType.Fence), "a missile along the row broke a top fence");
		board.DoMissiles(board.GetCell(2, 0), TouchType.MissileVertical, new HashSet<Cell>());
		Assert.AreEqual(0, Count(BoardObjectType.Fence), "a missile up the column left the top fence");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Portal_PassesFallingChipsToItsExit()
	{
		// Column 0 drops through its entry at the bottom into the exit atop column 2, once a match there makes room.
		yield return Open("3 2/4 1/3 0/4 1/3 1", null, Put(0, 0, BoardObjectType.Portal, 1), Put(2, 4, BoardObjectType.Portal, -1));
		yield return Swipe(2, 2, 0, 1);
		var board = App.LevelManager.Board;
		Assert.AreEqual(5, Enumerable.Range(0, 5).Count(y => board.GetCell(2, y).Solid != null), "the exit's column was not refilled");
		Assert.AreEqual(2, Enumerable.Range(0, 5).Count(y => board.GetCell(0, y).Solid != null));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Rune_ReachingTheBottomCountsForItsTarget()
	{
		// Swiping (2,0) right swaps the bottom row's 0 and 1 into 1110, a match at x 0 to 2 that
		// frees (1,0). The rune at (1,1), on the row's only empty cell, then falls onto the
		// catcher there; the target is 1 here, not counted from the board.
		yield return Open("2342/3.24/1101", (BoardObjectType.Rune, 1), Put(1, 1, BoardObjectType.Rune), Put(1, 0, BoardObjectType.RuneCatcher));
		yield return Swipe(2, 0, 1, 0);
		yield return Until(() => Count(BoardObjectType.Rune) == 0, "the rune taken at the bottom");
		Assert.AreEqual(0, TargetAmount(BoardObjectType.Rune));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Pot_AtZeroCountsForTheTargetElseGivesTheBankACoin()
	{
		// Swapping x 2 and 3 of the bottom row 110142 gives 111 at x 0 to 2, just under the pots
		// at (1,1) and (2,1). The bank stands on the empty floor at (4,3). Pot counter 0 is the
		// one expected to count for the target, and counter 1 the one to give the bank its coin.
		yield return Open(PotRows, (BoardObjectType.Pot, 2),
			Put(1, 1, BoardObjectType.Pot, 0), Put(2, 1, BoardObjectType.Pot, 1), Put(4, 3, BoardObjectType.PotBank));
		var bank = (BoardPotBank)App.LevelManager.Board.Objects.First(o => o.Type == BoardObjectType.PotBank);
		yield return Swipe(2, 0, 1, 0);
		yield return Until(() => bank.NumCoins == 1, "the coin in the bank");
		Assert.AreEqual(0, Count(BoardObjectType.Pot), "the match beside the pots broke them");
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Pot), "the pot at 0 alone counts");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Pot_WithNoBankPaysItsCoinToTheLevelPanel_AndTheLevelEnds()
	{
		yield return Open(PotRows, (BoardObjectType.Pot, 2),
			Put(1, 1, BoardObjectType.Pot, 0), Put(2, 1, BoardObjectType.Pot, 1));
		// With one turn left, this swipe is the last one, so the lose popup follows. The panel's
		// coin text, read before, must then have grown by one.
		App.LevelManager.Turns = 1;
		var coins = App.UI.Get<LevelPanel>().CoinText;
		var before = coins.text;
		yield return Swipe(2, 0, 1, 0);
		yield return Until(() => App.UI.Get<LosePopup>().IsShow, "the lose popup after the last turn");
		Assert.AreEqual((int.Parse(before) + 1).ToString(), coins.text, "the pot's coin on the panel's counter");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator RocketAim_OnlyTheRocketItDrawsClearsIt()
	{
		// Replacing /1 empties (0,0) in the bottom row for the rocket. Swiping (2,2) up puts a 1
		// at (2,3) and lines up 1s at x 1 to 3 in row 3, over the aim. The aim must outlive that
		// match and go only once the rocket is pressed.
		yield return Open(FenceRows.Replace("/1", "/."), null, Put(0, 0, BoardObjectType.Rocket), Put(2, 3, BoardObjectType.RocketAim));
		yield return Swipe(2, 2, 0, 1);
		Assert.AreEqual(1, Count(BoardObjectType.RocketAim), "a match cleared the aim");
		Device.Press(ScreenOf(0, 0));
		yield return null;
		Device.Release(ScreenOf(0, 0));
		yield return Until(() => Count(BoardObjectType.RocketAim) == 0, "the rocket at the aim");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Rocket_PairedWithAMissileUnderTheDoubleRocketBooster_BothRocketsCarryAMissile()
	{
		// Replacing /12 empties (0,0) and (1,0) in the bottom row for the rocket and the missile,
		// which the swipe then pairs. The handler counts missile activations over the whole turn,
		// and two are expected.
		yield return Open(OpenLevelOptions.Booster.Booster_3, FenceRows.Replace("/12", "/.."), null, Put(0, 0, BoardObjectType.Rocket), Put(1, 0, BoardObjectType.Missile));
		int missiles = 0;
		App.LevelManager.Board.OnObjectActivate += o => missiles += o.Type == BoardObjectType.Missile ? 1 : 0;
		yield return Swipe(0, 0, 1, 0);
		yield return Until(() => Count(BoardObjectType.Rocket) == 0 && !App.LevelManager.Board.IsChanging, "both rockets landed");
		Assert.AreEqual(2, missiles, "missiles set off where the rockets landed");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator TallBoard_ItsRightmostColumnTakesSwipes_WhenItsFloorsStartPastColumn0()
	{
		// Ten rows make two windows, the top one in play; swiping (5,8) down lines up three 4s in row 8.
		yield return Open(" 01234/ 23441/ 40124/ 12340/ 34012/ 01234/ 23401/ 40123/ 12340/ 34012", null);
		yield return Swipe(5, 8, 0, -1);
		Assert.AreEqual(19, App.LevelManager.Turns, "the swipe on the rightmost column was refused");
		yield return ExitLevel();
	}
}
