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
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		foreach (var arg in new[] { Path.Combine(System.AppContext.BaseDirectory, "Player.dll"), "--scene", "Editor", "--data", dir })
			start.ArgumentList.Add(arg);
		string output;
		using (var player = Process.Start(start))
		{
			player.StandardInput.Write($"wait 1\nsfb {level}\ntap btnLoad\nwait 1\ntap btnPlay\nwait 3\nscreen\nkey Escape\nwait 2\nsfb {saved}\nkey S\nwait 1\nquit\n");
			player.StandardInput.Close();
			output = player.StandardOutput.ReadToEnd();
			player.WaitForExit();
		}
		StringAssert.Contains("text Turns: 18", output, "the loaded level did not open for play");
		Assert.IsTrue(File.Exists(saved), "the level was not saved");
		LevelInfo before = JsonUtility.FromJson<LevelInfo>(File.ReadAllText(level)), after = JsonUtility.FromJson<LevelInfo>(File.ReadAllText(saved));
		Assert.AreEqual(before.turns, after.turns);
		CollectionAssert.AreEquivalent(before.boards[0].objects.Select(o => (o.x, o.y, o.type, o.counter)), after.boards[0].objects.Select(o => (o.x, o.y, o.type, o.counter)));
	}
}
