using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>A job's test: scene "Main" as the start joins it (Test.TestBase), then a player's taps and waits.</summary>
public abstract class JobTest : Test.TestBase
{
	static string s_Server;

	public override IEnumerator SetUp()
	{
		if (App.Instance == null)
			App.OnStart += SceneGaps;
		yield return base.SetUp();
		SceneGaps();
	}

	/// <summary>
	/// What the game's scene holds and the Player's scene builder does not give yet (reported to the
	/// coordinator): each block is one missing wire. Remove it once Player/Scenes.cs sets it.
	/// </summary>
	static void SceneGaps()
	{
		// LifePanel, LifePopup and SettingsPopup switch their parts through a TogglebleController on their object.
		foreach (var go in new[] { App.UI.Get<LifePanel>().gameObject, App.UI.Get<LifePopup>().gameObject, App.UI.Get<SettingsPopup>().gameObject })
			if (go.GetComponent<TogglebleController>() == null)
				go.AddComponent<TogglebleController>();
		// LifePopup.m_SpritesLifeText: one sprite per life count, 0..LifeLimit.
		var lifeSprites = Field(typeof(LifePopup), "m_SpritesLifeText");
		if (((Sprite[])lifeSprites.GetValue(App.UI.Get<LifePopup>())).Length == 0)
		{
			var sprites = new Sprite[App.Data.Setting.LifeLimit + 1];
			for (int i = 0; i < sprites.Length; i++)
				sprites[i] = Resources.Load<Sprite>("life_" + i);
			lifeSprites.SetValue(App.UI.Get<LifePopup>(), sprites);
		}
		// BankPopup: TogglebleAnimation components named FirstSection and ScrollSection on its object.
		var bank = App.UI.Get<BankPopup>().gameObject;
		if (bank.GetComponent<TogglebleAnimation>() == null)
			foreach (var name in new[] { "FirstSection", "ScrollSection" })
				bank.AddComponent<TogglebleAnimation>().TogglebleName = name;
		// ErrorPopup.types: an entry per ErrorPopupType (sprite, locale key).
		var error = App.UI.Get<ErrorPopup>();
		var types = (IList)Field(typeof(ErrorPopup), "types").GetValue(error);
		if (types.Count == 0)
			foreach (ErrorPopupType type in Enum.GetValues(typeof(ErrorPopupType)))
			{
				var info = Activator.CreateInstance(typeof(ErrorPopup).GetNestedType("TypeInfo", BindingFlags.NonPublic));
				info.GetType().GetField("Type").SetValue(info, type);
				info.GetType().GetField("Locale").SetValue(info, "error_" + type);
				types.Add(info);
			}
		// The App's first child is the holder of the triggers (BotManager.StartRun switches it off), not the AudioManager.
		if (App.Instance.transform.GetChild(0).GetComponent<AudioManager>() != null)
		{
			var triggers = new GameObject("Triggers").transform;
			triggers.SetParent(App.Instance.transform, false);
			triggers.SetAsFirstSibling();
		}
		// LevelManager.Container lies two levels under the level's root object, which Hide switches off.
		var container = App.LevelManager.Container.transform;
		if (container.parent == App.Instance.transform)
		{
			var level = new GameObject("Level").transform;
			var board = new GameObject("Board").transform;
			board.SetParent(level, false);
			container.SetParent(board, false);
		}
		// FriendsPopup.Scroll: a GridLayoutGroup on its ScrollRect's content, and a FriendsPopupItem prefab as ItemPrefab.
		var scroll = (InfinityScroll)Field(typeof(FriendsPopup), "Scroll").GetValue(App.UI.Get<FriendsPopup>());
		if (scroll.ScrollRect.content.GetComponent<UnityEngine.UI.GridLayoutGroup>() == null)
		{
			scroll.ScrollRect.content.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
			var holder = new GameObject("Prefabs");
			holder.SetActive(false);
			scroll.ItemPrefab = Scenes.Prefab(holder, "FriendsPopupItem", typeof(RectTransform), typeof(FriendsPopupItem));
		}
		// SettingsPopup: its General section (music and sound toggle buttons) and its Languages section (a button per language).
		var settings = App.UI.Get<SettingsPopup>().transform;
		if (settings.GetComponentInChildren<SettingsPopupSectionGeneral>(true) == null)
		{
			var general = Part<SettingsPopupSectionGeneral>(settings, "General");
			foreach (var name in new[] { "m_MusicButton", "m_SoundButton" })
				Field(typeof(SettingsPopupSectionGeneral), name).SetValue(general, Part<TogglebleButton>(general.transform, name));
			Engine.FillPlaceholders(general.gameObject);
			var languages = Part<SettingsPopupSectionLanguages>(settings, "Languages");
			var list = new GameObject("List", typeof(RectTransform), typeof(TogglebleController));
			list.transform.SetParent(languages.transform, false);
			foreach (var key in new[] { "en", "ru" })
				Field(typeof(SettingsPopupButtonLanguage), "m_LanguageKey").SetValue(Part<SettingsPopupButtonLanguage>(list.transform, key), key);
		}
	}

	static T Part<T>(Transform parent, string name) where T : Toggleble
	{
		var go = new GameObject(name, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
		go.SetActive(typeof(TogglebleButton).IsAssignableFrom(typeof(T)));
		go.transform.SetParent(parent, false);
		var part = go.AddComponent<T>();
		part.TogglebleName = name;
		return part;
	}

	static FieldInfo Field(Type type, string name)
	{
		return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
	}

	/// <summary>Taps the element's wired button (Player/Scenes.cs WireClicks): its own, or the child named after the handler.</summary>
	protected static void Tap<T>(string handler = null) where T : UIBase.UIElement
	{
		var element = App.UI.Get<T>();
		var target = handler == null ? element.gameObject : element.transform.Find(handler)?.gameObject;
		Assert.IsNotNull(target, "{0} has no button {1}", typeof(T).Name, handler);
		Assert.IsTrue(Device.Tap(target), "tap on {0}/{1} was not taken", typeof(T).Name, handler);
	}

	/// <summary>The map as the player reaches it at start: opened, the preloader's start button tapped.</summary>
	protected static IEnumerator OnTheMap()
	{
		yield return new WaitForMapOpened();
		var preloader = App.UI.Get<PreloaderPanel>();
		if (preloader.IsShow)
		{
			var start = preloader.transform.Find("m_Button").gameObject;
			yield return Until(() => start.activeInHierarchy, "preloader's start button");
			Device.Tap(start);
			yield return Until(() => !preloader.IsShow, "preloader closed");
		}
	}

	/// <summary>Runs frames until done, failing after the given game seconds.</summary>
	protected static IEnumerator Until(Func<bool> done, string what, float seconds = 15)
	{
		float end = Time.unscaledTime + seconds;
		while (!done() && Time.unscaledTime < end)
			yield return null;
		Assert.IsTrue(done(), "not seen within {0} s: {1}", seconds, what);
	}

	protected static IEnumerator Shown<T>() where T : UIBase.UIElement
	{
		return Until(() => App.UI.Get<T>().IsShow && !App.UI.Get<T>().IsTransit, typeof(T).Name + " shown");
	}

	/// <summary>A request of the test's own to the server stand-in (as another device would make); answers its JSON.</summary>
	protected static string Server(string pathAndQuery, string body = null)
	{
		using (var http = new System.Net.Http.HttpClient())
		{
			var answer = body == null ? http.GetAsync(s_Server + pathAndQuery) : http.PostAsync(s_Server + pathAndQuery, new System.Net.Http.StringContent(body));
			return answer.Result.Content.ReadAsStringAsync().Result;
		}
	}

	/// <summary>Starts the server stand-in (stubs/Server) in this process on a free port of 127.0.0.1 and logs in to it.</summary>
	protected static IEnumerator Authorize()
	{
		if (s_Server == null)
		{
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var main = Assembly.Load("Server").GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true }.Start();
			s_Server = "http://127.0.0.1:" + port + "/";
			Thread.Sleep(300);
		}
		App.Config.AuthQuery = s_Server;
		if (!App.ServerManager.Authorized)
			yield return App.ServerManager.Auth();
		Assert.IsTrue(App.ServerManager.Authorized, "not authorized by the server stand-in");
	}
}
