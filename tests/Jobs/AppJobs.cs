using System.Collections;
using System.Linq;
using Modules.Core.Tasks;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

/// <summary>The app's own jobs: start, save and load, settings, console, level refresh, quit.</summary>
[Order(1)] // before the level-playing fixtures, whose level flow may leave the app off the map
public class AppJobs : JobTest
{
	[UnityTest]
	public IEnumerator StartUp_OpensTheMapWithItsHud()
	{
		yield return OnTheMap();
		Assert.IsTrue(App.MapManager.IsActive);
		Assert.IsTrue(App.UI.Get<StartPanel>().IsShow && App.UI.Get<CoinPanel>().IsShow && App.UI.Get<LifePanel>().IsShow && App.UI.Get<SettingsPanel>().IsShow);
		Assert.Greater(int.Parse(App.UI.Get<StartPanel>().GetComponentInChildren<TMPro.TMP_Text>().text), 0, "the next level's number");
	}

	[UnityTest]
	public IEnumerator SaveThenLoad_RestoresCoinsAndProgress()
	{
		App.User.NumCoins = 1234;
		App.User.Progress = 3;
		// Coins and progress are saved first and the user is cleared next, so the asserts can only
		// pass if LoadTask reads the values back from the save.
		yield return App.Do(new SaveTask(false));
		ClearUser();
		yield return App.Do<LoadTask>().Begin();
		Assert.AreEqual(1234, App.User.NumCoins);
		Assert.AreEqual(3, App.User.Progress);
	}

	[UnityTest]
	public IEnumerator Settings_MusicSoundAndLanguage()
	{
		yield return OnTheMap();
		Tap<SettingsPanel>();
		yield return Shown<SettingsPopup>();
		// The settings are read before the taps, both to know what each toggle should flip to and
		// to put them back at the end.
		bool music = App.Config.EnableMusic, sound = App.Config.EnableSounds;
		string locale = App.Config.Locale;
		var general = App.UI.Get<SettingsPopup>().GetComponentInChildren<SettingsPopupSectionGeneral>();
		Assert.IsNotNull(general, "SettingsPopup has no general section");
		Assert.IsTrue(Device.Tap(general.transform.Find("m_MusicButton").gameObject), "music button");
		Assert.IsTrue(Device.Tap(general.transform.Find("m_SoundButton").gameObject), "sound button");
		yield return null;
		Assert.AreEqual(!music, App.Config.EnableMusic);
		Assert.AreEqual(!sound, App.Config.EnableSounds);
		// includeInactive is true so the language buttons are found even if their tab is not
		// showing yet.
		var languages = App.UI.Get<SettingsPopup>().GetComponentsInChildren<SettingsPopupButtonLanguage>(true);
		Tap<SettingsPopup>("LanguagesTab");
		// The locale read earlier must equal the active button's name, so this test expects button
		// names to be locale codes such as DE.
		Assert.AreEqual(locale, languages.FirstOrDefault(x => x.IsActive)?.name, "the chosen language's button");
		var language = languages.FirstOrDefault(x => x.name == "DE");
		Assert.IsNotNull(language, "SettingsPopup has no DE button");
		Assert.IsTrue(Device.Tap(language.gameObject));
		Assert.AreEqual("DE", PlayerPrefs.GetString("UserLocale"));
		yield return ClosePopups();
		Tap<QuestsPanel>("m_Button");
		yield return Shown<DeskPopup>();
		var title = App.UI.Get<DeskPopup>().transform.Find("m_QuestItem/m_TitleText");
		// The quest title is read from a popup opened after the switch, and it must hold the
		// German text for its Translater key.
		Assert.AreEqual(App.Data.GetLocale(title.GetComponent<Translater>().Key).de, title.GetComponent<TMPro.TMP_Text>().text);
		// Music, sound and locale are set back here for later fixtures; JobTest's TearDown
		// restores only the user.
		App.Config.EnableMusic = music;
		App.Config.EnableSounds = sound;
		App.Config.Locale = locale;
	}

	[UnityTest]
	public IEnumerator SettingsHelp_MarksAnUnreadReplyAndLocksUntilTheHelpScreenShows()
	{
		yield return OnTheMap();
		HelpDesk.HelpCenter.AddReply("Fixed in the next update");
		Tap<SettingsPanel>();
		yield return Shown<SettingsPopup>();
		Assert.IsTrue(App.UI.Get<SettingsPopup>().transform.Find("General/m_SupportNotificationImage").GetComponent<UnityEngine.UI.Image>().enabled, "the Help mark");
		Tap<SettingsPopup>("General/OnHelpButtonClick");
		yield return Shown<LockPanel>();
		// The notification is checked only after the lock panel closes.
		yield return Until(() => !App.UI.Get<LockPanel>().IsShow, "LockPanel closed");
		Assert.IsFalse(App.ZendeskManager.HasNotification, "the reply is read once the help screen shows");
	}

	[UnityTest]
	public IEnumerator Console_CoinRowChangesCoins()
	{
		yield return OnTheMap();
		// The console reads the build type once, at its start: a debug build's console.
		var release = App.Instance.GetComponent<ConsoleBehaviour>();
		release.enabled = false;
		Debug.isDebugBuild = true;
		// This console is added only after isDebugBuild is set, so the value it reads at its start
		// is the debug one.
		var console = App.Instance.gameObject.AddComponent<ConsoleBehaviour>();
		try
		{
			// A frame passes so the new component starts before the gesture.
			yield return null;
			yield return TapConsoleCorner();
			var drawn = GUI.Drawn.ToList();
			// The row is found by its label; the control drawn right after it is taken as its plus
			// button, so the test depends on that draw order.
			int row = drawn.FindIndex(c => c.text != null && c.text.StartsWith("Coin\n"));
			Assert.GreaterOrEqual(row, 0, "no Coin row in the console: " + string.Join(", ", drawn));
			int coins = App.User.NumCoins;
			var plus = drawn[row + 1].rect;
			Device.Press(new Vector2(plus.center.x, Screen.height - plus.center.y));
			yield return null;
			yield return null;
			Device.Release(new Vector2(plus.center.x, Screen.height - plus.center.y));
			// A single press must raise the coins by exactly one.
			Assert.AreEqual(coins + 1, App.User.NumCoins);
		}
		finally
		{
			// This block runs even when an assert fails, so the debug console is removed, the
			// release one is enabled again and isDebugBuild is reset.
			Object.Destroy(console);
			release.enabled = true;
			Debug.isDebugBuild = false;
		}
	}

	[UnityTest]
	public IEnumerator ConsoleSend_DeliversTheReport()
	{
		yield return OnTheMap();
		yield return Authorize();
		// A GUID makes the logged line unique, so finding it in the report shows that the report
		// carries this run's log.
		string line = "console report " + System.Guid.NewGuid();
		Debug.Log(line);
		yield return TapConsoleCorner();
		var send = GUI.Drawn.FirstOrDefault(c => c.kind == "button" && c.text == "Send").rect;
		Device.Press(new Vector2(send.center.x, Screen.height - send.center.y));
		yield return null;
		yield return null;
		Device.Release(new Vector2(send.center.x, Screen.height - send.center.y));
		yield return TapConsoleCorner();
		System.Text.Json.Nodes.JsonNode file = null;
		yield return Until(() => (file = System.Text.Json.Nodes.JsonNode.Parse(Server("telegram")).AsArray().LastOrDefault()) != null, "a file at the server stand-in");
		Assert.AreEqual("log.txt", (string)file["file_name"]);
		Assert.AreEqual(App.Config.DeviceInfo, (string)file["caption"]);
		// Each line in the report's log is expected to start with L: and end with a newline.
		StringAssert.Contains("L: " + line + "\n", (string)file["content"]);
	}

	/// <summary>The console's hidden gesture: three taps at the top-left corner.</summary>
	static IEnumerator TapConsoleCorner()
	{
		// Three taps at 20 pixels in from the top-left corner: each press is released one frame
		// later, a frame follows each release, and one more frame follows the third tap.
		for (int i = 0; i < 3; i++)
		{
			Device.Press(new Vector2(20, Screen.height - 20));
			yield return null;
			Device.Release(new Vector2(20, Screen.height - 20));
			yield return null;
		}
		yield return null;
	}

	[UnityTest]
	public IEnumerator RefreshLevels_ReadsTheLevelFolder()
	{
		var before = App.Data.Levels;
		// The level list is emptied first, so the compare can only pass if RefreshLevels has
		// filled it again from the folder.
		App.Data.Levels = new LevelInfo[0];
		yield return DatabaseUtil.RefreshLevels();
		// AreEquivalent ignores order, so only the set of level names has to match the TextAssets
		// in the folder.
		CollectionAssert.AreEquivalent(Resources.LoadAll<TextAsset>(DatabaseUtil.LEVEL_FOLDER).Select(x => x.name), App.Data.Levels.Select(x => x.name));
		// Both lists empty would pass the check above, so this assert rules that out.
		Assert.IsNotEmpty(App.Data.Levels);
		App.Data.Levels = before;
	}

	[UnityTest]
	public IEnumerator BackKeyOnTheMap_AsksThenQuits()
	{
		yield return OnTheMap();
		bool quit = false;
		System.Action onQuit = () => quit = true;
		Application.quitting += onQuit;
		// Escape on the map must open ExitMapPopup first; the quit is expected only after its Exit
		// button is tapped.
		Device.Key(KeyCode.Escape);
		yield return Shown<ExitMapPopup>();
		Tap<ExitMapPopup>("Exit");
		// The handler is removed before the assert, so a failed check does not leave it attached.
		Application.quitting -= onQuit;
		// The engine stand-in is told the player stays, so the tests after this one run on.
		Engine.QuitRequested = false;
		Assert.IsTrue(quit, "Application.Quit not asked");
	}
}
