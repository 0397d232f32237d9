using System.Collections;
using System.Linq;
using NUnit.Framework;
using Test.Board;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>The board pieces' rules, as their classes and their prefabs (Player/BoardPrefabs.cs) make them: a level of
/// fixed chips holding the pieces, a match next to or over them, what the pieces did.</summary>
[TestFixture]
public partial class BoardPieceRules : JobTest
{
	/// <summary>The chips of the 5x5 levels, rows from the top (y 4); no chip at '.'.</summary>
	protected static readonly string[] PieceLevelChips = { "01234", "23402", "40123", "11340", "34012" };

	/// <summary>Opens a 5x5 level of the chips under generators, holding the pieces (x, y, type, counter); its two targets
	/// (the level panel's two): the first piece's type counted on the board, and chips enough to keep the level open.</summary>
	protected static IEnumerator OpenPieceLevel(string[] chips, params (int x, int y, BoardObjectType type, int counter)[] pieces)
	{
		var level = JsonUtility.FromJson<LevelInfo>("{\"turns\":20,\"boards\":[{\"width\":5,\"height\":5,\"weights\":[" +
			string.Join(",", Enumerable.Range(0, 5).Select(c => "{\"type\":1,\"counter\":" + c + ",\"weight\":1,\"limit\":-1}")) + "]}]}");
		var board = level.boards[0];
		board.targets.Add(new BoardTarget { type = pieces[0].type, amount = -1 });
		board.targets.Add(new BoardTarget { type = BoardObjectType.Chip, counter = 4, amount = 99 });
		for (int x = 0; x < 5; x++)
		{
			board.objects.Add(new BoardObjectInfo { x = x, y = 5, type = BoardObjectType.Generator, counter = 4 });
			for (int y = 0; y < 5; y++)
			{
				board.objects.Add(new BoardObjectInfo { x = x, y = y, type = BoardObjectType.Floor, counter = 4 });
				if (chips[4 - y][x] != '.')
					board.objects.Add(new BoardObjectInfo { x = x, y = y, type = BoardObjectType.Chip, counter = chips[4 - y][x] - '0' });
			}
		}
		foreach (var p in pieces)
			board.objects.Add(new BoardObjectInfo { x = p.x, y = p.y, type = p.type, counter = p.counter });
		yield return App.OpenLevel(level, new OpenLevelOptions(0) { DisableSuperGame = true });
	}

	/// <summary>The swipe of (2,2) down: the match of row 1 at x 0..2 (its source (2,1)) on the level's chips.</summary>
	protected static YieldInstruction MatchRow1()
	{
		return BoardUtility.DoSwipeAndWait(2, 2, Vector2.down);
	}

	protected static BoardObject PieceAt(int x, int y, BoardObjectType type)
	{
		return App.LevelManager.Board.GetCell(x, y).FirstOrDefault(o => o.Type == type);
	}

	protected static int TargetAmount(BoardObjectType type)
	{
		return App.LevelManager.Board.Targets.First(t => t.type == type).amount;
	}

	[UnityTest]
	public IEnumerator Ice_AMatchOverItClearsIt_AndThatTurnGrowsNone()
	{
		yield return OpenPieceLevel(PieceLevelChips, (1, 1, BoardObjectType.Ice, 0), (4, 4, BoardObjectType.Ice, 0));
		yield return MatchRow1();
		Assert.IsNull(PieceAt(1, 1, BoardObjectType.Ice), "the match left its ice");
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Ice));
		Assert.AreEqual(1, App.LevelManager.Board.CountOf(BoardObjectType.Ice, -1), "ice grew in the turn that cleared some");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Ice_LeftAloneForATurnGrowsANewborn()
	{
		yield return OpenPieceLevel(PieceLevelChips, (4, 4, BoardObjectType.Ice, 0));
		yield return MatchRow1();
		var grown = App.LevelManager.Board.Objects.OfType<BoardGrowableIce>().Where(o => o.Cell != null && o.Cell.X + o.Cell.Y == 7).ToList();
		Assert.AreEqual(1, grown.Count, "no ice grew next to the ice");
		Assert.IsTrue(grown[0].IsNewborn);
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Ice), "a newborn counts only when grown up");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cover_SpreadsOverAMatchMadeOnIt()
	{
		yield return OpenPieceLevel(PieceLevelChips, (2, 1, BoardObjectType.Cover, 0));
		yield return MatchRow1();
		Assert.IsTrue(Enumerable.Range(0, 3).All(x => PieceAt(x, 1, BoardObjectType.Cover)), "the match's cells are not all covered");
		Assert.AreEqual(22, TargetAmount(BoardObjectType.Cover), "25 floors, 3 covered");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cloud_LosesALayerToEachNeighbouringMatch_AndHoldsItsChip()
	{
		yield return OpenPieceLevel(PieceLevelChips, (0, 2, BoardObjectType.Cloud, 0), (1, 2, BoardObjectType.Cloud, 1));
		var chip = PieceAt(1, 2, BoardObjectType.Chip);
		yield return MatchRow1();
		Assert.IsNull(PieceAt(0, 2, BoardObjectType.Cloud), "a cloud of one layer stayed");
		Assert.AreEqual(0, PieceAt(1, 2, BoardObjectType.Cloud).Counter);
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Cloud));
		Assert.AreSame(chip, PieceAt(1, 2, BoardObjectType.Chip), "the chip under the cloud fell or died");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cloud_ItsChipMakesNoMatch()
	{
		yield return OpenPieceLevel(PieceLevelChips, (0, 1, BoardObjectType.Cloud, 0));
		yield return BoardUtility.DoSwipeAndWait(2, 2, Vector2.down, false);
		Assert.AreEqual(20, App.LevelManager.Turns, "a match was made with the chip under the cloud");
		Assert.IsNotNull(PieceAt(0, 1, BoardObjectType.Cloud));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Cloud_ShieldsItsChipFromABlow()
	{
		yield return OpenPieceLevel(new[] { "01234", "23402", "40.23", "11340", "34012" }, (1, 2, BoardObjectType.Cloud, 1), (2, 2, BoardObjectType.Bomb, 0));
		BoardObject cloud = PieceAt(1, 2, BoardObjectType.Cloud), chip = PieceAt(1, 2, BoardObjectType.Chip);
		App.LevelManager.Board.DoActivate(new[] { PieceAt(2, 2, BoardObjectType.Bomb) });
		Assert.AreEqual(0, cloud.Counter, "the blow did not hit the cloud");
		Assert.AreEqual(BoardObjectState.Idle, chip.State, "the blow took the chip under the cloud");
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Chain_HoldsItsChipUntilAMatchBreaksIt()
	{
		yield return OpenPieceLevel(PieceLevelChips, (1, 1, BoardObjectType.Chain, 0), (0, 2, BoardObjectType.Chain, 0));
		BoardObject matched = PieceAt(1, 1, BoardObjectType.Chip), held = PieceAt(0, 2, BoardObjectType.Chip);
		yield return MatchRow1();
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
		yield return OpenPieceLevel(new[] { "01234", "23402", "4.123", "11340", "34012" }, (1, 2, BoardObjectType.Shield, 1));
		var shield = PieceAt(1, 2, BoardObjectType.Shield);
		yield return MatchRow1();
		Assert.AreSame(shield, PieceAt(1, 2, BoardObjectType.Shield), "the shield fell or went");
		Assert.AreEqual(0, shield.Counter, "the shield took no hit");
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Shield));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Apples_EachHitCountsToItsTarget()
	{
		// The crate holds (0,2) to (1,3); the match hits it from (0,1) and from (1,1).
		yield return OpenPieceLevel(new[] { "01234", "..402", "..123", "11340", "34012" }, (0, 2, BoardObjectType.Apples, 2));
		Assert.AreEqual(3, TargetAmount(BoardObjectType.Apples));
		yield return MatchRow1();
		Assert.AreEqual(0, PieceAt(1, 3, BoardObjectType.Apples).Counter);
		Assert.AreEqual(1, TargetAmount(BoardObjectType.Apples));
		yield return ExitLevel();
	}

	[UnityTest]
	public IEnumerator Berry_CollectedWhenTheCloudOverItGoes()
	{
		yield return OpenPieceLevel(new[] { "01234", "23402", "4.123", "11340", "34012" }, (1, 2, BoardObjectType.Berry, 0), (1, 2, BoardObjectType.Cloud, 0));
		Assert.IsNotNull(PieceAt(1, 2, BoardObjectType.Berry));
		yield return MatchRow1();
		Assert.IsNull(PieceAt(1, 2, BoardObjectType.Berry), "the berry stayed when its cloud went");
		Assert.AreEqual(0, TargetAmount(BoardObjectType.Berry));
		yield return ExitLevel();
	}
}
