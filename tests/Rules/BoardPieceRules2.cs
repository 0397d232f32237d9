using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;
using static Test.LevelTests;

/// <summary>The rules of fence, portal, rune, pot and pot bank, rocket aim, on levels painted here and played by swipes.</summary>
public partial class BoardPieceRules : JobTest
{
	/// <summary>A level of rows given top down ('/' between them): a digit a chip of that colour, '.' an empty floor,
	/// ' ' no floor; the pieces put on it, and the targets (chips of colour 0 when none), with no generator.</summary>
	static LevelInfo PaintLevel(string rows, BoardTarget[] targets, params BoardObjectInfo[] pieces)
	{
		var lines = rows.Split('/');
		var board = new BoardInfo { width = lines.Max(l => l.Length), height = lines.Length, objects = new List<BoardObjectInfo>(), areas = new List<BoardArea>(),
			weights = Enumerable.Range(0, 5).Select(i => new BoardObjectWeight { type = BoardObjectType.Chip, counter = i, weight = 100, limit = -1 }).ToList(),
			targets = (targets ?? new[] { new BoardTarget { type = BoardObjectType.Chip, amount = 40 } }).ToList() };
		for (int j = 0; j < lines.Length; j++)
			for (int x = 0; x < lines[j].Length; x++)
			{
				int y = lines.Length - 1 - j;
				if (lines[j][x] != ' ')
					board.objects.Add(Put(x, y, BoardObjectType.Floor, (int)Cell.Direction.Bottom));
				if (char.IsDigit(lines[j][x]))
					board.objects.Add(Put(x, y, BoardObjectType.Chip, lines[j][x] - '0'));
			}
		board.objects.AddRange(pieces);
		return new LevelInfo { boards = new List<BoardInfo> { board }, seeds = new List<LevelSeed>(), turns = 20 };
	}

	static BoardObjectInfo Put(int x, int y, BoardObjectType type, int counter = 0)
	{
		return new BoardObjectInfo { x = x, y = y, type = type, counter = counter };
	}

	// Swapping 2x2 up would line up three 1s in row 3.
	const string FenceRows = "01234/21013/34120/40302/12431";

	[UnityTest]
	public IEnumerator Fence_StopsASwapAcrossIt()
	{
		yield return OpenLevel(PaintLevel(FenceRows, null, Put(2, 2, BoardObjectType.Fence, 2)), new OpenLevelOptions(0));
		yield return Swipe(2, 2, 0, 1);
		Assert.AreEqual(20, App.LevelManager.Turns, "the swap across the fence was played");
		Assert.AreEqual(1, App.LevelManager.Board.GetCell(2, 2).Solid.Counter);
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Fence_BreaksUnderAMissileAlongItsSideOnly()
	{
		yield return OpenLevel(PaintLevel(FenceRows, null, Put(2, 2, BoardObjectType.Fence, 2)), new OpenLevelOptions(0));
		var board = App.LevelManager.Board;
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
		yield return OpenLevel(PaintLevel("3 2/4 1/3 0/4 1/3 1", null, Put(0, 0, BoardObjectType.Portal, 1), Put(2, 4, BoardObjectType.Portal, -1)), new OpenLevelOptions(0));
		yield return Swipe(2, 2, 0, 1);
		var board = App.LevelManager.Board;
		Assert.AreEqual(5, Enumerable.Range(0, 5).Count(y => board.GetCell(2, y).Solid != null), "the exit's column was not refilled");
		Assert.AreEqual(2, Enumerable.Range(0, 5).Count(y => board.GetCell(0, y).Solid != null));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Rune_ReachingTheBottomCountsForItsTarget()
	{
		var runes = new BoardTarget { type = BoardObjectType.Rune, amount = 1 };
		yield return OpenLevel(PaintLevel("2342/3.24/1101", new[] { runes, new BoardTarget { type = BoardObjectType.Chip, amount = 40 } },
			Put(1, 1, BoardObjectType.Rune), Put(1, 0, BoardObjectType.RuneCatcher)), new OpenLevelOptions(0));
		yield return Swipe(2, 0, 1, 0);
		yield return Until(() => Count(BoardObjectType.Rune) == 0, "the rune taken at the bottom");
		Assert.AreEqual(0, App.LevelManager.Board.Targets[0].amount);
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Pot_AtZeroCountsForTheTargetElseGivesTheBankACoin()
	{
		var pots = new BoardTarget { type = BoardObjectType.Pot, amount = 2 };
		yield return OpenLevel(PaintLevel(".234../2304../342042/4..320/110142", new[] { pots, new BoardTarget { type = BoardObjectType.Chip, amount = 40 } },
			Put(1, 1, BoardObjectType.Pot, 0), Put(2, 1, BoardObjectType.Pot, 1), Put(4, 3, BoardObjectType.PotBank)), new OpenLevelOptions(0));
		var bank = (BoardPotBank)App.LevelManager.Board.Objects.First(o => o.Type == BoardObjectType.PotBank);
		yield return Swipe(2, 0, 1, 0);
		yield return Until(() => bank.NumCoins == 1, "the coin in the bank");
		Assert.AreEqual(0, Count(BoardObjectType.Pot), "the match beside the pots broke them");
		Assert.AreEqual(1, App.LevelManager.Board.Targets[0].amount, "the pot at 0 alone counts");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator RocketAim_OnlyTheRocketItDrawsClearsIt()
	{
		yield return OpenLevel(PaintLevel(FenceRows.Replace("/1", "/."), null, Put(0, 0, BoardObjectType.Rocket), Put(2, 3, BoardObjectType.RocketAim)), new OpenLevelOptions(0));
		yield return Swipe(2, 2, 0, 1);
		Assert.AreEqual(1, Count(BoardObjectType.RocketAim), "a match cleared the aim");
		Device.Press(ScreenOf(0, 0));
		yield return null;
		Device.Release(ScreenOf(0, 0));
		yield return Until(() => Count(BoardObjectType.RocketAim) == 0, "the rocket at the aim");
		yield return ExitLevel();
	}
}
