// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.MiniJSON): Init succeeds, a
// login logs the stand-in user in (FB.UserId, token "standin-fb:" + id, which the server stand-in
// reads) and is kept on the device (PlayerPrefs) for the next Init; the graph call "me/friends"
// answers FB.Friends (none unless the Player or a test lists some); app events and purchases are
// only logged. Answers come on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Json = Facebook.MiniJSON.Json;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json) { return UnityEngine.Purchasing.MiniJson.JsonDecode(json); }
		public static string Serialize(object obj) { return UnityEngine.Purchasing.MiniJson.JsonEncode(obj); }
	}
}

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { }

	class StandInResult : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
		internal AccessToken(string token, string userId, IEnumerable<string> permissions)
		{
			TokenString = token;
			UserId = userId;
			Permissions = permissions;
		}
	}

	public static class FB
	{
		const string SESSION = "StandIn.FB.Session";
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		public static string GraphApiVersion { get { return "v3.1"; } }

		/// <summary>Stand-in only: the signed-in user's id; null means "fb-" + the device id.</summary>
		public static string UserId;
		/// <summary>Stand-in only: the friends "me/friends" answers, each "id" or "id:name"; set by the Player's option or a test.</summary>
		public static readonly List<string> Friends = new List<string>();

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			SdkLater.Next(() =>
			{
				IsInitialized = true;
				// As the SDK restores the session it keeps on the device.
				var saved = PlayerPrefs.GetString(SESSION, "");
				if (saved != "") AccessToken.CurrentAccessToken = new AccessToken("standin-fb:" + saved, saved, new[] { "public_profile", "user_friends" });
				if (onInitComplete != null) onInitComplete();
			});
		}

		public static void ActivateApp() { Debug.Log("[FB] ActivateApp"); }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			SdkLater.Next(() =>
			{
				var id = UserId ?? "fb-" + SystemInfo.deviceUniqueIdentifier;
				AccessToken.CurrentAccessToken = new AccessToken("standin-fb:" + id, id, permissions ?? new string[0]);
				PlayerPrefs.SetString(SESSION, id);
				var raw = Json.Serialize(new Dictionary<string, object> { { "user_id", id }, { "access_token", AccessToken.CurrentAccessToken.TokenString } });
				if (callback != null) callback(new StandInResult { RawResult = raw, AccessToken = AccessToken.CurrentAccessToken });
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			PlayerPrefs.DeleteKey(SESSION);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			SdkLater.Next(() =>
			{
				var r = new StandInResult();
				if (!IsLoggedIn)
					r.Error = "not logged in";
				else if (query.TrimStart('/').StartsWith("me/friends"))
					r.RawResult = Json.Serialize(new Dictionary<string, object> {
						{ "data", Friends.Select(x => x.Split(new[] { ':' }, 2)).Select(x => (object)new Dictionary<string, object> { { "id", x[0] }, { "name", x.Length > 1 ? x[1] : "Friend " + x[0] } }).ToList() } });
				else
					r.Error = "the stand-in answers only me/friends";
				if (r.Error != null) r.RawResult = Json.Serialize(new Dictionary<string, object> { { "error", r.Error } });
				if (callback != null) callback(r);
			});
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("[FB] LogAppEvent " + logEvent + " " + valueToSum + " " + Json.Serialize(parameters));
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
			Debug.Log("[FB] LogPurchase " + logPurchase + " " + currency + " " + Json.Serialize(parameters));
		}
	}
}
