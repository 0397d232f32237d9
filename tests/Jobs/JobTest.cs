using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>A job's test: scene "Main" as the start joins it (Test.TestBase), then a player's taps and waits.</summary>
public abstract class JobTest : Test.TestBase
{
	static string s_Server;
	string m_User;

	public override IEnumerator SetUp()
	{
		m_User = null;
		yield return base.SetUp();
		m_User = JsonUtility.ToJson(App.User);
	}

	/// <summary>The player is given back as the test found them, so later tests start alike.</summary>
	public override IEnumerator TearDown()
	{
		yield return base.TearDown();
		if (m_User != null)
			App.Instance.user = JsonUtility.FromJson<AppUser>(m_User);
	}

	/// <summary>Taps a button of the element (Player/Scenes.cs): its own, or the one at the path under it.</summary>
	protected static void Tap<T>(string path = null) where T : UIBase.UIElement
	{
		var element = App.UI.Get<T>();
		var target = path == null ? element.gameObject : element.transform.Find(path)?.gameObject;
		Assert.IsNotNull(target, "{0} has no button {1}", typeof(T).Name, path);
		Assert.IsTrue(Device.Tap(target), "tap on {0}/{1} was not taken", typeof(T).Name, path);
	}

	/// <summary>The map as the player reaches it at start: opened, the preloader's start button tapped.</summary>
	protected IEnumerator OnTheMap()
	{
		// A level left open by an earlier test is left for the map.
		if (!App.MapManager.IsActive && App.LevelManager.Info != null)
		{
			yield return ClosePopups();
			App.OpenMap();
		}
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
		// Telegram follows AuthQuery to the server stand-in, as the Player's scene points it.
		typeof(Telegram).GetField("url", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App.Telegram, s_Server + "telegram");
		if (!App.ServerManager.Authorized)
			yield return App.ServerManager.Auth();
		Assert.IsTrue(App.ServerManager.Authorized, "not authorized by the server stand-in");
	}
}
