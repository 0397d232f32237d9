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

	/// <summary>Taps the element's wired button (Player/Scenes.cs WireClicks): its own, or the child named after the handler.</summary>
	protected static void Tap<T>(string handler = null) where T : UIBase.UIElement
	{
		var element = App.UI.Get<T>();
		var target = handler == null ? element.gameObject : element.transform.Find(handler)?.gameObject;
		Assert.IsNotNull(target, "{0} has no button {1}", typeof(T).Name, handler);
		Assert.IsTrue(Device.Tap(target), "tap on {0}/{1} was not taken", typeof(T).Name, handler);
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
