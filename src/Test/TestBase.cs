/*
 * Base for play-mode tests that drive the running game. SetUp boots the Main scene additively only
 * when no App instance exists, turns off the map, preloader, tutorial, story, server and
 * cutscenes, and waits for App.OnStart, so later tests reuse the same instance. Helpers open
 * levels by progress, by name or from a JSON resource path. ExitLevel leaves the level and waits
 * for the map, and TearDown closes any popups still showing.
 */
using UnityEngine;

using UnityEngine.TestTools;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using Debug = UnityEngine.Debug;

namespace Test {
public abstract class TestBase {

	float startTime;

	protected TestBase () {}

	class WaitForStart : CustomYieldInstruction {

		bool m_keepWaiting = true;

		public override bool keepWaiting { get { return m_keepWaiting; } }

		public WaitForStart() {
			Action callback = null;
			// The handler unsubscribes itself before releasing the wait, so each instruction
			// reacts to a single OnStart.
			callback = () => {
				App.OnStart -= callback;
				m_keepWaiting = false;
			};
			App.OnStart += callback;
		}
	}

	protected class WaitForMapOpened : CustomYieldInstruction {

		bool m_keepWaiting = true;

		public override bool keepWaiting { get { return m_keepWaiting; } }

		public WaitForMapOpened() {
			// If the map is already active no OnMapOpened event will come, so the wait ends at
			// once.
			if (!App.MapManager.IsActive) {
				Action callback = null;
				callback = () => {
					App.OnMapOpened -= callback;
					m_keepWaiting = false;
				};
				App.OnMapOpened += callback;
			} else {
				m_keepWaiting = false;
			}
		}
	}

	[UnitySetUp]
	public virtual IEnumerator SetUp() {

		// Every test starts at normal speed, whatever timescale an earlier test left behind.
		Time.timeScale = 1;

		startTime = Time.realtimeSinceStartup;
		App.Log(this, "starting set up at {0}", Time.realtimeSinceStartup );

		UnityEngine.Profiling.Profiler.enabled = false;

		// Only the first test of a run boots the app. The config flags are set after the scene
		// load and before waiting for OnStart.
		if (App.Instance == null) {
			App.Log(this, "clearing player prefs");

			// load the scene
			App.Log(this, "waiting to initialize app instance");
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Main", UnityEngine.SceneManagement.LoadSceneMode.Additive);

			// simulate no server
			App.Config.NoMap = true;
			App.Config.NoPreloader = true;
			App.Config.NoTutorial = true;
			App.Config.NoStory = true;
			App.Config.NoServer = true;
			App.Config.NoCutscenes = true;

			// wait for OnStart to be fired
			yield return new WaitForStart();
			App.Log(this, "app instance initialized");
		}

		App.Log(this, "set up complete at {0}", Time.realtimeSinceStartup );
	}

	[UnityTearDown]
	public virtual IEnumerator TearDown() {
		yield return ClosePopups();
		App.Log(this, "TearDown", Time.realtimeSinceStartup );
	}

	protected void ResetTimeScale() {
		Time.timeScale = 1;
	}

	protected IEnumerator ClosePopups() {
		App.Log(this, "ClosePopups waiting...");
		// Rechecks the topmost popup after each close, so popups that appear during closing are
		// closed as well.
		while (App.UI.GetTopmostPopup() != null) {
			yield return ClosePopup(App.UI.GetTopmostPopup() as BasePopup);
		}
		App.Log(this, "ClosePopups complete");
	}

	IEnumerator ClosePopup(BasePopup popup) {
		if (popup is LosePopup) {
			(popup as LosePopup).Result = LosePopup.LosePopupResult.Exit;
			(popup as LosePopup).Close();
			popup.Close();
		} else if (popup is ExitPopup) {
			(popup as ExitPopup).Result = true;
			(popup as ExitPopup).Close();
		} else {
			popup.Close();
		}
		return popup;
	}

	protected YieldInstruction OpenLevel(LevelInfo levelInfo, OpenLevelOptions options = null) {
		return App.OpenLevel(levelInfo, options);
	}

	protected YieldInstruction OpenLevelByProgress(int progress) {
		App.User.Progress = progress;
		return OpenLevelByProgress();
	}

	protected YieldInstruction OpenLevelByProgress() {
		App.Log(this, "opening level at progress {0}", App.User.Progress);
		// Progress has to be set before this lookup; a null result fails the test here instead of
		// inside OpenLevel.
		var levelInfo = App.User.GetLevelOrNull(0);
		Assert.IsNotNull(levelInfo, "no level at progress {0}", App.User.Progress );
		return OpenLevel(levelInfo);
	}

	protected YieldInstruction OpenLevelByName(string name) {
		// Takes the first level whose name matches exactly; no match fails the test.
		var levelInfo = App.Data.Levels.FirstOrDefault(l => l.name == name);
		if (levelInfo == null) {
			Assert.Fail("Level {0} not found", name);
		}
		return OpenLevel(levelInfo);
	}

	protected IEnumerator OpenLevelFromPath(string path, OpenLevelOptions options = null) {

		App.Log(this, "trying to open level {0}", path);
		// get level
		var levelJson = Resources.Load<TextAsset>(path);
		// Resources.Load gives null for a missing asset, so a wrong path fails here before any
		// parsing.
		Assert.IsNotNull(levelJson, "level {0} could not be read", path );
		var level = JsonUtility.FromJson<LevelInfo>(levelJson.text);
		Assert.IsNotNull(level, "level {0} could not be parsed", path);

		// open it in the app
		yield return OpenLevel(level, options);

		App.Log(this, "loaded level {0}", path );
	}

	protected IEnumerator ExitLevel() {
		// Popups are cleared both before and after Exit, and the routine ends only once the map
		// reports it is open.
		yield return new WaitForSeconds(0.5f);
		yield return ClosePopups();
		// Exit is called only in Normal mode; in other modes the routine still waits for the map.
		if (App.LevelManager.Mode == LevelMode.Normal)
			App.LevelManager.Exit();
		yield return ClosePopups();
		yield return new WaitForMapOpened();
	}

	protected void ClearUser() {
		var app = App.Instance;
		// Replaces the user with a fresh profile: zero progress, coins and cheese, five lives, and
		// one unstarted quest with ID "0".
		app.user = new AppUser {
			Progress = 0,
			Attempt = 0,
			LevelOpened = false,
			Items = new List<Quantity>() {
				new Quantity("Cheese", 0),
				new Quantity("Coin", 0),
				new Quantity("Life", 5),
				new Quantity("Life_Unlim", 0),
			},
			Quests = new List<UserQuest>() {
				new UserQuest() { ID = "0", State = UserQuest.QuestState.Unstarted },
			},
			Decors = new List<UserDecor>(),
		};
	}
}

}
