using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>The bot's run: the configured levels played by BoardBot one after another, back to the map each time (a lost one too), then the app quits.</summary>
public class BotTests : JobTest
{
	[UnityTest]
	public IEnumerator Bot_WinsEachConfiguredLevelThenQuits()
	{
		// One level by name from the game's data, one from a file, as a config file would list them; a one-turn level between them is lost.
		string file = Path.Combine(Scenes.Root, "tests", "Resources", "DraftLevels", "bug_tests", "basic.json");
		string lost = Path.Combine(Scenes.Root, "tests", "Resources", "DraftLevels", "level_tests", "one_turn.json");
		var before = App.Config.BotManagerConfig;
		App.Config.BotManagerConfig = JsonUtility.FromJson<BotManager.Config>(
			"{\"botConfig\":{\"runBot\":true,\"waitChanges\":true},\"timeMultiplier\":4,\"levels\":[{\"name\":\"001a\",\"seeds\":[1]},{\"name\":\""
			+ lost.Replace("\\", "\\\\") + "\"},{\"name\":\"" + file.Replace("\\", "\\\\") + "\"}]}");
		var closed = new List<LevelManager.CloseMode>();
		bool quit = false;
		Action onClose = () => closed.Add(App.LevelManager.Mode), onQuit = () => quit = true;
		App.OnLevelClose += onClose;
		Application.quitting += onQuit;
		try
		{
			// What the start does with a bot config: InitTask calls Initialize, App.OnStart calls StartRun.
			App.BotManager.Initialize();
			App.BotManager.StartRun();
			yield return new WaitUntil(() => quit);
			CollectionAssert.AreEqual(new[] { LevelManager.CloseMode.Win, LevelManager.CloseMode.Lose, LevelManager.CloseMode.Win }, closed);
			Assert.IsTrue(App.MapManager.IsActive, "the bot's last level did not go back to the map");
		}
		finally
		{
			App.OnLevelClose -= onClose;
			Application.quitting -= onQuit;
			App.OnStart -= App.BotManager.StartRun;
			App.Config.BotManagerConfig = before;
			Time.timeScale = 1;
		}
	}
}
