using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Facebook.Unity;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

/// <summary>
/// The server's jobs against the server stand-in (stubs/Server), run in this process on a free port of
/// 127.0.0.1: the Player's start-up, a Facebook account's merge, a life sent from one user to another.
/// </summary>
public class ServerTests : Test.TestBase
{
	static string s_Url;

	/// <summary>The running server: the one this App is authorized with, or one started here.</summary>
	internal static string Url
	{
		get
		{
			if (App.Instance != null && App.ServerManager.Authorized)
				return s_Url = App.ServerManager.Session.ServerURL;
			if (s_Url == null)
			{
				var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
				probe.Start();
				int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				var main = Assembly.Load("Server").GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
				new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true }.Start();
				s_Url = "http://127.0.0.1:" + port + "/";
				for (int i = 0; i < 50 && Http("") == null; i++)
					Thread.Sleep(100);
			}
			return s_Url;
		}
	}

	/// <summary>A request of the test's own (another device's); its JSON answer, or null.</summary>
	internal static JsonNode Http(string path, string body = null)
	{
		using (var http = new HttpClient())
		{
			try
			{
				var answer = body == null ? http.GetAsync(s_Url + path).Result : http.PostAsync(s_Url + path, new StringContent(body)).Result;
				return JsonNode.Parse(answer.Content.ReadAsStringAsync().Result);
			}
			catch (System.AggregateException) { return null; }
		}
	}

	/// <summary>Another device's account on the server, signed in to Facebook as fbId with this save; its token.</summary>
	static string Account(string fbId, AppUser save = null)
	{
		var token = (string)Http("auth?id=" + fbId + "-device")["token"];
		if (save != null)
			Http("user/save?token=" + token, JsonUtility.ToJson(save));
		Http("user/fb/connect?token=" + token + "&fb_token=standin-fb:" + fbId);
		return token;
	}

	IEnumerator Authorize()
	{
		App.Config.AuthQuery = Url;
		yield return App.ServerManager.Auth();
		Assert.IsTrue(App.ServerManager.Authorized, "not authorized");
		yield return new WaitForMapOpened();
	}

	/// <summary>The player signs in to Facebook as fbId on this device (FacebookConnectTask).</summary>
	static Promise Connect(string fbId, params string[] friends)
	{
		FB.LogOut();
		FB.UserId = fbId;
		FB.Friends.Clear();
		FB.Friends.AddRange(friends);
		return App.Do(new FacebookConnectTask());
	}

	static IEnumerator Until(System.Func<bool> done, string what, float seconds = 20)
	{
		float end = Time.unscaledTime + seconds;
		while (!done() && Time.unscaledTime < end)
			yield return null;
		Assert.IsTrue(done(), "not seen: " + what);
	}

	static IEnumerator Tap(string path)
	{
		yield return Until(() => Commands.FindByPath(path) != null, path + " shown");
		Assert.IsTrue(Device.Tap(Commands.FindByPath(path)), "tap on " + path + " not taken");
	}

	AppUser saved;

	/// <summary>Each test plays on a copy of the user, which the tear-down puts back.</summary>
	public override IEnumerator SetUp()
	{
		yield return base.SetUp();
		saved = App.User;
		App.Instance.user = JsonUtility.FromJson<AppUser>(JsonUtility.ToJson(saved));
	}

	public override IEnumerator TearDown()
	{
		FB.UserId = null;
		FB.Friends.Clear();
		yield return base.TearDown();
		App.Instance.user = saved;
	}

	[UnityTest]
	public IEnumerator Merge_ServerUserThatDiffersIsOfferedAndTheChoiceKept()
	{
		yield return Authorize();
		// This Facebook account was played further on another device, with fewer coins than here.
		var far = JsonUtility.FromJson<AppUser>(JsonUtility.ToJson(App.User));
		far.Device = "st-far-device";
		far.Progress = App.User.Progress + 3;
		far.NumCoins = 0;
		var token = Account("st-far", far);
		App.User.NumCoins = 300;

		var connect = Connect("st-far");
		yield return Until(() => App.UI.Get<UserMergePopup>().IsShow && !App.UI.Get<UserMergePopup>().IsTransit, "UserMergePopup shown");
		// The left save is the server's ("previous").
		yield return Tap("UserMergePopup/ChoosePreviousSave");
		yield return connect;
		Assert.AreEqual(far.Progress, App.User.Progress);
		yield return Until(() => !App.ServerManager.IsPosting(), "saved");
		Assert.AreEqual(far.Progress, (int)Http("auth?token=" + token)["state"]["Progress"], "the choice did not reach the server");
	}

	/// <summary>The stored sign-in outlives the SDK's session: posts go on without a Facebook token.</summary>
	[UnityTest]
	public IEnumerator Mail_IsFetchedAfterTheFacebookSessionEnded()
	{
		yield return Authorize();
		yield return Connect("st-out");
		yield return Until(() => App.SocialManager.IsConnected, "signed in");
		FB.LogOut();
		bool fetched = false;
		App.ServerManager.PostMailGet().Then(() => fetched = true);
		yield return Until(() => fetched, "the mail fetched");
		yield return Until(() => !App.ServerManager.IsPosting(), "the post queue emptied");
	}

	[UnityTest]
	public IEnumerator Mail_LifeSentByOneUserIsAcceptedByTheOther()
	{
		yield return Authorize();
		var tokenB = Account("st-B");
		// User A on this device sends a life from the LifePopup to friend B.
		yield return Connect("st-A", "st-B");
		yield return Until(() => App.SocialManager.IsConnected && App.SocialManager.Friends.Length == 1, "A signed in with friend B");
		App.User.Mailbox.Clear();
		App.User.NumLifes = 1;
		yield return ClosePopups();
		App.UI.Get<LifePanel>().OpenLifeBank();
		yield return Tap("LifePopup/m_SendButton");
		yield return Tap("FriendsPopup/Accept");
		yield return Until(() => ((JsonArray)Http("user/request/get?token=" + tokenB)["data"]).Count == 1, "the life on the server for B");
		yield return ClosePopups();

		// User B signs in on this device.
		yield return Connect("st-B", "st-A");
		// The map's opening fetches mail at most every 300 s of the device's clock: a debug build's clock is moved on.
		UnityEngine.Debug.isDebugBuild = true;
		App.Config.TimestampOffset += 301;
		yield return App.OpenMap();
		App.Config.TimestampOffset -= 301;
		UnityEngine.Debug.isDebugBuild = false;
		yield return Until(() => App.User.Mailbox.Any(x => x.inbox && x.type == "life" && x.userId == "st-A"), "the life in B's mailbox");

		// With no lives the LifePanel opens the mail desk, where B accepts it.
		yield return ClosePopups();
		App.User.NumLifes = 0;
		App.UI.Get<LifePanel>().OpenLifeBank();
		yield return Until(() => App.UI.Get<DeskPopup>().IsShow && !App.UI.Get<DeskPopup>().IsTransit, "DeskPopup shown");
		Assert.AreEqual(DeskPopup.Section.Mail, App.UI.Get<DeskPopup>().CurrentSection);
		var row = Object.FindObjectsOfType<DeskPopupSectionMailItemLifes>().FirstOrDefault(x => x.gameObject.activeInHierarchy);
		Assert.IsNotNull(row, "no life row in the mail desk");
		Assert.IsTrue(Device.Tap(row.transform.Find("m_ReceiveButton").gameObject), "the row's receive button not tappable");
		yield return Until(() => App.User.NumLifes == 1, "the life accepted");
		Assert.IsFalse(App.User.Mailbox.Any(x => x.inbox));
		Assert.AreEqual(0, ((JsonArray)Http("user/request/get?token=" + tokenB)["data"]).Count);
	}

	[UnityTest]
	public IEnumerator Tracking_APlayedLevelsEventsArePostedToTheServer()
	{
		yield return Authorize();
		int before = ((JsonArray)Http("stats")).Count;
		yield return OpenLevelByProgress(0);
		yield return Test.Board.BoardUtility.DoSwipeAndWait(1, 6, Vector2.right);
		yield return ExitLevel();
		yield return Until(() => ((JsonArray)Http("stats")).Skip(before).Any(x => x["data"]["events"] is JsonArray events
			&& events.Any(e => (string)e["eventName"] == "level_start")), "the level's start on the server", 30);
	}

	[UnityTest]
	public IEnumerator Tracking_SettingsOpenedOnTheMapIsPosted()
	{
		yield return Authorize();
		int before = ((JsonArray)Http("stats")).Count;
		yield return ClosePopups();
		yield return Tap("SettingsPanel");
		yield return Until(() => ((JsonArray)Http("stats")).Skip(before).Any(x => x["data"]["events"] is JsonArray events
			&& events.Any(e => (string)e["eventName"] == "settings_start" && (string)e["location"] == "map_settings")), "settings_start on the server", 30);
	}
}

/// <summary>The Player's start-up against the server stand-in: a process of its own, as a device starts the game.</summary>
public class ServerStartUpTests
{
	[Test, Timeout(120000)]
	public void StartUp_AuthorizesAndSavesTheUserOnTheServer()
	{
		// The Player started as device "st-start" with NoServer off and AuthQuery at the server.
		var dir = Path.Combine(Path.GetTempPath(), "st-start-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		var config = JsonNode.Parse(File.ReadAllText(Path.Combine(Scenes.Root, "Resources", "AppConfig.json")));
		config["NoServer"] = false;
		config["AuthQuery"] = ServerTests.Url;
		File.WriteAllText(Path.Combine(dir, "config.json"), config.ToJsonString());
		var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
		foreach (var arg in new[] { Path.Combine(System.AppContext.BaseDirectory, "Player.dll"), "--no-input", "--device", "st-start", "--data", dir, "--config", Path.Combine(dir, "config.json") })
			start.ArgumentList.Add(arg);
		using (var player = Process.Start(start))
		{
			player.StandardOutput.ReadToEndAsync();
			player.StandardError.ReadToEnd();
			player.WaitForExit();
			Assert.AreEqual(0, player.ExitCode, "the Player did not reach OnStart");
		}
		// The device keeps the token the server gave; the server logs it in with the saved user.
		var prefs = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")));
		var token = (string)prefs["string"]["session"];
		Assert.IsNotEmpty(token, "no session token kept");
		var auth = ServerTests.Http("auth?token=" + token);
		Assert.AreEqual(true, (bool)auth["ok"]);
		Assert.AreEqual("st-start", (string)auth["state"]["Device"], "the user's save did not reach the server");
	}
}
