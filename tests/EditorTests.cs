using System.Diagnostics;
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnityEngine;

/// <summary>The level editor, started as the Player starts it: a level loaded, played and saved again.</summary>
public class EditorTests
{
	[Test, Timeout(120000)]
	public void Editor_LoadsPlaysAndSavesALevel()
	{
		var dir = Path.Combine(Path.GetTempPath(), "editor-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string level = Path.Combine(Scenes.Root, "Resources", "Levels", "003a.json"), saved = Path.Combine(dir, "saved.json");
		string output = RunEditor(dir, $"wait 1\nsfb {level}\ntap btnLoad\nwait 1\ntap btnPlay\nwait 3\nscreen\nkey Escape\nwait 2\nsfb {saved}\nkey S\nwait 1\nquit\n");
		StringAssert.Contains("text Turns: 18", output, "the loaded level did not open for play");
		Assert.IsTrue(File.Exists(saved), "the level was not saved");
		LevelInfo before = JsonUtility.FromJson<LevelInfo>(File.ReadAllText(level)), after = JsonUtility.FromJson<LevelInfo>(File.ReadAllText(saved));
		Assert.AreEqual(before.turns, after.turns);
		CollectionAssert.AreEquivalent(before.boards[0].objects.Select(o => (o.x, o.y, o.type, o.counter)), after.boards[0].objects.Select(o => (o.x, o.y, o.type, o.counter)));
	}

	[Test, Timeout(120000)]
	public void Editor_ApplesOnTheRightEdgeLeaveTheCellAsItWas()
	{
		// A 2x2 piece does not fit at the last column: the editor logs it and keeps the cell's chip and cover.
		var (output, board) = PaintAndSave("tap palette/Cover 0\n" + Paint(8, 4) + "tap palette/Apples 0\n" + Paint(8, 4));
		Assert.IsNull(output.Split('\n').FirstOrDefault(l => l.StartsWith("[Exception]")), "painting threw");
		CollectionAssert.AreEquivalent(new[] { (BoardObjectType.Chip, -1), (BoardObjectType.Cover, 0) },
			board.objects.Where(o => o.x == 8 && o.y == 4 && o.type != BoardObjectType.Floor).Select(o => (o.type, o.counter)));
	}

	[Test, Timeout(120000)]
	public void Editor_SavesTheFloorsUnderApples()
	{
		// Apples at (2,2) cover (3,2), (2,3) and (3,3); emptied there, those cells still need floors for the 2x2 piece.
		var (_, board) = PaintAndSave("tap palette/Apples 0\n" + Paint(2, 2) + "tap palette/Floor -1\n" + Paint(3, 2) + Paint(2, 3) + Paint(3, 3));
		Assert.IsTrue(board.objects.Any(o => o.x == 2 && o.y == 2 && o.type == BoardObjectType.Apples), "the apples were not saved");
		foreach (var (x, y) in new[] { (3, 2), (2, 3), (3, 3) })
			Assert.IsTrue(board.objects.Any(o => o.x == x && o.y == y && o.type == BoardObjectType.Floor), $"no floor saved at {x},{y}");
	}

	/// <summary>Runs the editor in its own Player with these commands; what it printed.</summary>
	static string RunEditor(string dir, string commands)
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		foreach (var arg in new[] { Path.Combine(System.AppContext.BaseDirectory, "Player.dll"), "--scene", "Editor", "--data", dir })
			start.ArgumentList.Add(arg);
		using (var player = Process.Start(start))
		{
			player.StandardInput.Write(commands);
			player.StandardInput.Close();
			string output = player.StandardOutput.ReadToEnd();
			player.WaitForExit();
			return output;
		}
	}

	/// <summary>Paints on the editor's new 9x9 board, saves it (key S) and reads the saved board back.</summary>
	static (string output, BoardInfo board) PaintAndSave(string paint)
	{
		var dir = Path.Combine(Path.GetTempPath(), "editor-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string saved = Path.Combine(dir, "saved.json");
		string output = RunEditor(dir, $"wait 1\n{paint}sfb {saved}\nkey S\nwait 1\nquit\n");
		Assert.IsTrue(File.Exists(saved), "the level was not saved");
		return (output, JsonUtility.FromJson<LevelInfo>(File.ReadAllText(saved)).boards[0]);
	}

	/// <summary>A press and release on cell (x, y) of the new 9x9 board, painting the chosen palette piece. The board
	/// grid places its 90 cells (x by x, y 0 to 9) in rows of nine, 66x60 pixels, the first centred at 523 980.</summary>
	static string Paint(int x, int y)
	{
		int i = x * 10 + y, px = 523 + 66 * (i % 9), py = 980 - 60 * (i / 9);
		return $"press {px} {py}\nrelease {px} {py}\n";
	}
}
