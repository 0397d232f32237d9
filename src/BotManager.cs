/*
 * Drives automated bot play through a configured list of levels and seeds, then quits the
 * application. Initialize hooks in only when the config lists levels. App start begins the run,
 * and each time the map reopens the next (level, seed) pair is taken from a lazy enumerator and
 * opened, optionally with profiling. A BoardBot is created for each new board and ticked every
 * frame, popups close automatically, and any error-level log or unhandled exception marks the run
 * failed. After the last run it waits for server posts to finish and exits with code 1 if an error
 * was seen, else 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;

public class BotManager : MonoBehaviour
{
	[Serializable]
	public class Config
	{
		public BoardBot.Config botConfig;

		public string runId;

		/// <summary>
		/// Applied to Time.timeScale before each level opens.
		/// </summary>
		public float timeMultiplier = 1.0f;

		public List<LevelConfig> levels;

		/// <summary>
		/// How many times each seed is played; 0 yields no runs for that level.
		/// </summary>
		public int seedRunAmount = 1;

		/// <summary>
		/// Count of random seeds drawn when neither the level config nor the level supplies any.
		/// </summary>
		public int randomSeedAmount = 10;

		/// <summary>
		/// Quits at the first error instead of after the run.
		/// </summary>
		public bool exitOnError = false;

		public bool fpsCounter = false;

		public bool profiler = false;

		public bool Active => levels != null && levels.Any();
	}

	[Serializable]
	public class LevelConfig
	{
		public LevelInfo level;

		public string name;

		public List<int> seeds;
	}

	public void Initialize()
	{
		if (!App.Config.BotManagerConfig.Active)
			return;

		App.OnStart += StartRun;

		AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		Application.logMessageReceived += Application_logMessageReceived;

		App.OnBotRunFinished += WaitServerExitApp;
	}

	private void Update()
	{
		if (BoardBot != null)
			BoardBot.Update();

		fpsCounter?.Update();
		profiler?.Update();
	}

	public void StartRun()
	{
		try
		{
			// Hides the first child of a TriggerManager; a missing object or child is ignored.
			FindObjectOfType<TriggerManager>().transform.GetChild(0).gameObject.SetActive(false);
		}
		catch
		{
		}

		var config = App.Config.BotManagerConfig;
		if (config.fpsCounter)
			fpsCounter = new BotFPSCounter();
		if (config.profiler)
		{
			if (!Debug.isDebugBuild)
				App.LogException(this, "profiler can only be enabled in debug build");
			else
				App.Log(this, "configured profiler");
		}

		// A missing run id gets a random one, so the run-started event always carries a value.
		if (config.runId == null)
			config.runId = new System.Random().Next().ToString();
		App.Log(this, "starting run {0}, {1} levels", config.runId, config.levels.Count);
		App.OnBotRunStarted.Invoke(config.runId);

		App.OnMapOpened += RunAgainOrFinish;
		App.OnPopupOpened += OnPopupOpened;

		if (App.Config.BotManagerConfig.botConfig.runBot)
			App.OnLevelBoardChanged += OnLevelBoardChanged;

		// The first run starts here, and later runs advance through OnMapOpened.
		runEnumerator = EnumerateRuns().GetEnumerator();
		RunAgainOrFinish();
	}

	/// <summary>
	/// Seeds come in priority order: the level config's own list, then the level's stored seeds,
	/// then randomSeedAmount random values.
	/// </summary>
	private List<int> GetSeeds(LevelConfig lvlConfig, LevelInfo lvl)
	{
		if (lvlConfig.seeds != null && lvlConfig.seeds.Any())
		{
			App.Log(this, "using level config seeds");
			return lvlConfig.seeds;
		}
		else if (lvl.seeds != null && lvl.seeds.Any())
		{
			App.Log(this, "using level seeds");
			return lvl.seeds.Select(s => s.seed).ToList();
		}
		else
		{
			App.Log(this, "using random seeds");
			var rng = new System.Random();
			var count = App.Config.BotManagerConfig.randomSeedAmount;
			if (count == 0)
				App.LogException(this, "bot seedAmount set to 0, fix this");
			return Enumerable.Range(0, App.Config.BotManagerConfig.randomSeedAmount).Select(_ => rng.Next()).ToList();
		}
	}

	/// <summary>
	/// Lazy, so each level is resolved only when the enumerator reaches it. A level comes from the
	/// config instance if it has boards, else from the data by name, else from a file by name. One
	/// that still can't be found is logged and skipped.
	/// </summary>
	private IEnumerable<KeyValuePair<LevelInfo, int?>> EnumerateRuns()
	{
		foreach (var lvlConfig in App.Config.BotManagerConfig.levels)
		{
			var lvl = lvlConfig.level;
			if (lvl != null && lvl.boards != null && lvl.boards.Any()) // a serialized config always holds an instance; an empty one is none
			{
				App.Log(this, "using provided level instance");
			}
			else
			{
				App.Log(this, "trying to load level name {0}", lvlConfig.name);
				lvl = App.Data.Levels.FirstOrDefault(l => l.name == lvlConfig.name);
			}

			if (lvl == null)
			{
				App.Log(this, "trying to load level from filesystem...");
				lvl = LevelInfo.LoadFromFile(lvlConfig.name);
			}

			if (lvl == null)
			{
				App.LogException(this, "couldn't load level {0}", lvlConfig.name);
				continue;
			}

			App.Log(this, "successfully loaded {0}", lvl.name);

			foreach (var x in EnumerateLevel(lvlConfig, lvl))
				yield return x;
		}
	}

	/// <summary>
	/// Each seed is yielded seedRunAmount times in a row. Example: seeds [7, 9] with seedRunAmount
	/// 2 give 7, 7, 9, 9.
	/// </summary>
	private IEnumerable<KeyValuePair<LevelInfo, int?>> EnumerateLevel(LevelConfig lvlConfig, LevelInfo lvl)
	{
		var seeds = GetSeeds(lvlConfig, lvl);
		App.Log(this, "got {0} seeds", seeds.Count);

		foreach (var seed in seeds)
		{
			var result = new KeyValuePair<LevelInfo, int?>(lvl, seed);

			if (App.Config.BotManagerConfig.seedRunAmount == 0)
				App.LogException(this, "bot seedRunAmount is sed to 0, fix this");

			for (var i = 0; i < App.Config.BotManagerConfig.seedRunAmount; i++)
			{
				yield return result;
			}
		}
	}

	private void RunAgainOrFinish()
	{
		// Reached at start and on every map open, so finishing a level and returning to the map
		// starts the next run.
		if (runEnumerator.MoveNext())
		{
			var run = runEnumerator.Current;
			App.Log(this, "moving to the next run, level {0} seed {1}", run.Key, run.Value);
			var options = new OpenLevelOptions(run.Value);
			Time.timeScale = App.Config.BotManagerConfig.timeMultiplier;

			if (App.Config.BotManagerConfig.profiler)
			{
				// The handlers remove themselves, so each run creates one profiler when its level
				// begins and disposes it when the level closes.
				void OnLevelBegin()
				{
					profiler = new BotProfiler(run.Key.name);
					App.OnLevelBegin -= OnLevelBegin;
				}
				App.OnLevelBegin += OnLevelBegin;
				void OnLevekClose()
				{
					profiler.Dispose();
					profiler = null;
					App.OnLevelClose -= OnLevekClose;
				}
				App.OnLevelClose += OnLevekClose;
			}

			App.OpenLevel(run.Key, options);
		}
		else
		{
			App.Log(this, "bot runner finished run");
			if (fpsCounter != null)
			{
				var stats = fpsCounter.GetStats();
				App.Log(this, "Bot run stats: " + stats);
				fpsCounter = null;
			}

			// Unhooking before raising the finished event keeps later map openings from advancing
			// the spent enumerator.
			App.OnMapOpened -= RunAgainOrFinish;
			App.OnLevelBoardChanged -= OnLevelBoardChanged;
			App.OnPopupOpened -= OnPopupOpened;
			App.OnBotRunFinished.Invoke();
		}
	}

	public BoardBot BoardBot { get; private set; }

	private IEnumerator<KeyValuePair<LevelInfo, int?>> runEnumerator;
	private bool encounteredError;
	private BotFPSCounter fpsCounter;
	private BotProfiler profiler;

	private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		App.Log(this, "handling unhandled exception");
		HandleError();
	}

	private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
	{
		// Errors, asserts and exceptions count as failures; plain logs and warnings do not.
		if (type != LogType.Warning && type != LogType.Log)
		{
			App.Log(this, "handling log message error or exception");
			HandleError();
		}
	}

	private void HandleError()
	{
		encounteredError = true;
		if (App.Config.BotManagerConfig.exitOnError)
		{
			App.Log(this, "exiting on error");
			ImmediatelyExitApp();
		}
	}

	private void WaitServerExitApp() => StartCoroutine(WaitServerExitAppCoroutine());

	private System.Collections.IEnumerator WaitServerExitAppCoroutine()
	{
		App.Log(this, "Finished bot run in batch mode, waiting for server requests to finish");
		// Checked each frame until no server request is posting, so pending results are sent
		// before quitting.
		yield return new WaitWhile(App.ServerManager.IsPosting);
		App.Log(this, "server requests finished, quitting game");
		ImmediatelyExitApp();
	}

	/// <summary>
	/// The handlers are removed first, so messages logged during shutdown don't call HandleError
	/// again.
	/// </summary>
	private void ImmediatelyExitApp()
	{
		Application.logMessageReceived -= Application_logMessageReceived;
		AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
		Application.Quit(encounteredError ? 1 : 0);
	}

	private void OnLevelBoardChanged()
	{
		// A new board gets a fresh bot, and a cleared board drops the current one.
		var board = App.LevelManager.Board;
		if (board != null)
		{
			App.Log(this, "creating bot instance for new board");
			BoardBot = new BoardBot(board, App.Config.BotManagerConfig.botConfig);
		}
		else
		{
			if (BoardBot != null)
				App.Log(this, "destroying bot instance");
			BoardBot = null;
		}
	}

	private void OnPopupOpened(BasePopup popup)
	{
		// Lose and exit popups get an explicit exit result so the level ends; the start popup a lost
		// level opens for a replay is left by its exit button, so the map reopens; others are just
		// closed.
		App.Log(this, "automatically closing popup {0}", popup.GetType().ToString());
		if (popup is LosePopup)
		{
			((LosePopup)popup).Result = LosePopup.LosePopupResult.Exit;
			popup.Close();
		}
		else if (popup is ExitPopup)
		{
			((ExitPopup)popup).Result = true;
			popup.Close();
		}
		else if (popup is StartPopup)
		{
			popup.OnExitButtonClick();
		}
		else
		{
			popup.Close();
		}
	}
}
