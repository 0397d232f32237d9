using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>The bot: a BotManagerConfig's level played by the board bot back to the map, then the app quits.</summary>
public class BotJobs : JobTest
{
	[UnityTest, Ignore("the level's scene is not wired yet: LevelPanel.BoosterDoubleRocketImage has no VFXShine child, LevelManager has no Floor prefab (reported)")]
	public IEnumerator Bot_PlaysTheConfiguredLevelAndQuits()
	{
		yield return OnTheMap();
		var before = App.Config.BotManagerConfig;
		App.Config.BotManagerConfig = new BotManager.Config
		{
			botConfig = new BoardBot.Config { runBot = true },
			levels = new List<BotManager.LevelConfig> { new BotManager.LevelConfig { name = App.Data.Levels[0].name, seeds = new List<int> { 0 } } },
			timeMultiplier = 4,
		};
		bool closed = false, quit = false;
		System.Action onClose = () => closed = true;
		System.Action onQuit = () => quit = true;
		App.OnLevelClose += onClose;
		Application.quitting += onQuit;
		try
		{
			// What the start does with a bot configuration (InitTask: Initialize; OnStart: StartRun).
			App.BotManager.Initialize();
			App.BotManager.StartRun();
			yield return Until(() => quit, "the bot's run ended", 600);
			Assert.IsTrue(closed, "the level was not played to its end");
		}
		finally
		{
			App.OnLevelClose -= onClose;
			Application.quitting -= onQuit;
			App.Config.BotManagerConfig = before;
			Time.timeScale = 1;
		}
	}
}
