/*
 * Talks to the game server over HTTP through a session obtained at auth. Auth fetches an API base
 * URL, then authenticates with the device ID and the stored token, and fills Session from the
 * response. It retries once without the token if the server rejects it. Posts are refused until
 * authorized, then queued and run one at a time by the Start coroutine, each settling its own
 * promise with the decoded response. The user ID, token and stat ID are stored in PlayerPrefs so
 * Awake can restore them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

public class ServerManager : MonoBehaviour {

	private const string USER_TOKEN = "session";
	private const string USER_ID = "user_id";
	private const string STAT_ID = "stat_id_int";
	/// <summary>
	/// Used in the auth request, the static URL path and the payment path.
	/// </summary>
	private static string PLATFORM = "an";
	
	/// <summary>
	/// A queued request whose Routine the Start loop runs; the generic subclass picks the response
	/// type Loader decodes into.
	/// </summary>
	private abstract class PostItem
	{
		public Promise Promise;
		public string Path;
		public string[] Args;

		public abstract IEnumerator Routine();
	}
	
	private class PostItem<T> : PostItem
	{
		public override IEnumerator Routine()
		{
			// Every post targets the server URL from auth and carries the session ID and token as
			// variables.
			var loader = new Loader<T>(App.ServerManager, App.ServerManager.Session.ServerURL + Path);
			loader.SetMethod("POST");
			loader.SetPostData(Args);
			loader.SetVariable("id", App.ServerManager.Session.UserID);
			loader.SetVariable("token", App.ServerManager.Session.UserToken);
			
			loader.SetVariable("fb_token", App.SocialManager.UserToken);
			loader.SetVariable("bot", App.Config.BotManagerConfig.Active ? "1" : null);
			
			yield return loader.Run();
			
			// Resolves the caller's promise with the decoded response, or rejects it with a
			// generic exception.
			if (loader.IsSuccess)
			{
				Promise.Fulfill(loader.Response);
			}
			else
			{
				Promise.Reject(new Exception("Loader.IsSuccess == false"));
			}
		}
	}
	
	public class Response
	{
		public bool ok;
	}
	
	[Serializable]
	class ResponseAmazonURL
	{
		public string url;
	}

	[Serializable]
	class ResponseAuth : Response
	{
		public long timestamp;
		public string id;
		public string token;
		public string srv;
		public string static_url;

		[Serializable]
		public struct ResponseAuthFiles
		{
			public string map;
			public string db;
		}

		public int stat_id;
		public string stat_url;
		public bool send_stats;

		public bool force_update;
		public AppUser state;
		public int last_pay;
		public int pay_count;
		public float total_amount;
		public string build;

		public ResponseAuthFiles files;
		public ResponseAuthFiles files2;
	}

	/// <summary>
	/// Implicit values follow CodeNotProvided: OK is 0, EmptyRequest 1, DatabaseDown 2 and NoToken
	/// 3.
	/// </summary>
	public enum ResponseErrorCode {
		CodeNotProvided = -1,
		OK,
		EmptyRequest,
		DatabaseDown,
		NoToken,
	}

	public class ResponseError: Response
	{
		public string error;
		public string message;
		public ResponseErrorCode code;
	}

	[Serializable]
	public class SessionInfo
	{
		public string UserID;
		public string UserToken;
		public string ServerURL;
		public string StaticURL;
		public string StatURL;
		public int StatID;
		public float PayUSD;
		public int PayCount;
		public int PayTimestamp;
		public long Timestamp;
		public AppUser State;
		public bool ForceUpdate;
		public string AdminMessage;
	}
	
	public class NoAuthException: Exception { }
	public class NoOkException: Exception { }
	public class NoDecodeException: Exception { }
	
	public bool Authorized { get; private set; }
	public SessionInfo Session { get; private set; }
	
	/// <summary>
	/// The running item stays at the head until its Routine ends, so IsPosting remains true during
	/// the request.
	/// </summary>
	Queue<PostItem> queue = new Queue<PostItem>();
	
	public bool IsPosting()
	{
		return queue.Count > 0;
	}

	public long Timestamp
	{
		get
		{
			// Server time at auth plus seconds since the app started, plus a config offset in
			// debug builds. For example, Session.Timestamp 1000000 with unscaledTime 12.6 gives
			// 1000013.
			return Session.Timestamp + Mathf.RoundToInt(Time.unscaledTime) + (Debug.isDebugBuild ? App.Config.TimestampOffset : 0);
		}
	}

	public DateTime UTC
	{
		get
		{
			// Treats Timestamp as Unix seconds and converts it to a UTC DateTime.
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromSeconds(Timestamp);
		}
	}
	
	void Awake()
	{
		// Session is non-null from the start, but its ServerURL stays empty until Auth replaces
		// it.
		Session = new SessionInfo()
		{
			UserID = PlayerPrefs.GetString(USER_ID, null),
			UserToken = PlayerPrefs.GetString(USER_TOKEN, null),
			StatID = PlayerPrefs.GetInt(STAT_ID, 0)
		};
	}

	/// <summary>
	/// Runs requests strictly in order, starting at most one per frame and removing each only after
	/// its Routine finishes.
	/// </summary>
	IEnumerator Start()
	{
		while (true)
		{
			
			if (queue.Count > 0)
			{
				var item = queue.Peek();
				
				yield return item.Routine();
				
				queue.Dequeue();
			}
			yield return null;
		}
	}

	public Promise Auth()
	{
		// Once authorized, later calls resolve at once; a call made before that starts its own
		// auth coroutine.
		if (Authorized)
		{
			return Promise.Resolved(null);
		}
		var result = new Promise();
		StartCoroutine(Auth(result));
		return result;
	}

	IEnumerator Auth(Promise promise)
	{
		//
		// API
		//
		
		var amazonLoader = new Loader<ResponseAmazonURL>(this, App.Config.AuthQuery);
		// One attempt; the response supplies the base URL used for auth and every later post.
		amazonLoader.SetNumTries(1);
		yield return amazonLoader.Run();
		if (!amazonLoader.IsSuccess)
		{
			promise.Reject(new Exception("Can't Obtain API"));
			yield break;
		}
		
		//Auth
		Loader<ResponseAuth> authLoader;
		
		// At most two auth requests: a NoToken error while a token was sent clears the stored
		// token and retries with none. Any other failure, or a NoToken error with no token sent,
		// rejects.
		var token = PlayerPrefs.GetString(USER_TOKEN, null);
		while (true) {
		
			authLoader = new Loader<ResponseAuth>(this, amazonLoader.Response.url + "auth");

			authLoader.SetNumTries(1);
			authLoader.SetVariable("id", SystemInfo.deviceUniqueIdentifier);
			authLoader.SetVariable("token", token);
			authLoader.SetVariable("version", Application.version);
			authLoader.SetVariable("platform", PLATFORM);
			authLoader.SetVariable("debug", Debug.isDebugBuild.ToString());
			yield return authLoader.Run();
			
			App.Log(this, "auth request success: {0}", authLoader.IsSuccess);
			if (authLoader.IsSuccess)
				break;
			
			if (authLoader.ErrorCode == ResponseErrorCode.NoToken && !string.IsNullOrEmpty(token))
			{
				App.Log(this, "got no token error, removing local token...");
				token = null;
				PlayerPrefs.SetString(USER_TOKEN, null);
			}
			else
			{
				promise.Reject(new Exception("Can't Auth"));
				yield break;
			}
		}

		//
		// Инициализация
		//
		Session = new SessionInfo
		{
			UserID = authLoader.Response.id,
			UserToken = authLoader.Response.token,
			
			ServerURL = amazonLoader.Response.url,
			StaticURL = authLoader.Response.static_url + "test_bucket/" + Application.version + "-" + PLATFORM + "/",
			StatURL = authLoader.Response.stat_url,
			
			StatID = authLoader.Response.stat_id,
			PayUSD = authLoader.Response.total_amount,
			PayTimestamp = authLoader.Response.last_pay,
			PayCount = authLoader.Response.pay_count,
			State = authLoader.Response.state,
			
			Timestamp = authLoader.Response.timestamp,
			ForceUpdate = authLoader.Response.force_update,
		};
		
		// Session has just been rebuilt from the auth response and the API URL; persisting these
		// three values lets Awake restore them on the next launch.
		PlayerPrefs.SetString(USER_ID, Session.UserID);
		PlayerPrefs.SetString(USER_TOKEN, Session.UserToken);
		PlayerPrefs.SetInt(STAT_ID, Session.StatID);
		
		// Set before the promise is fulfilled, so continuations can post at once; OnAuth is
		// invoked afterwards.
		Authorized = true;
		promise.Fulfill();
		
		App.OnAuth.Invoke();
	}
	
	public Promise HasInternet()
	{
		var result = new Promise();
		
		// A HEAD request with a 3-second timeout. A response code of 0 counts as failure too, and
		// the code is passed into InternetException.
		var request = UnityWebRequest.Head(App.Config.AuthQuery);
		request.timeout = 3;
		request.SendWebRequest().completed += _ => 
		{
			if (request.isNetworkError || request.isHttpError || request.responseCode == 0)
			{
				result.Reject(new InternetException(request.responseCode));
			}
			else
			{
				result.Fulfill();
			}
		};
		
		return result;
	}
	
	public Promise Post(string path, params string[] args)
	{
		return Post<string>(path, args);
	}
	
	public Promise Post<T>(string path, params string[] args)
	{
		if (string.IsNullOrEmpty(path))
		{
			return Promise.Rejected(new ArgumentException("Argument must be non-null", "path"));
		}
		// A single argument is allowed, as PostTrack sends one JSON string; 3 arguments are
		// rejected, while 0, 1, 2 or 4 pass.
		if (args != null && args.Length > 1 && args.Length % 2 == 1)
		{
			return Promise.Rejected(new ArgumentException("Args count must be 0, 1 or even number", "path"));
		}
		if (!Authorized)
		{
			return Promise.Rejected(new NoAuthException());
		}
		queue.Enqueue(new PostItem<T>() { Promise = new Promise(), Path = path, Args = args });
		// Enqueue appends, so Last is the item just added.
		return queue.Last().Promise;
	}

	public Promise PostValidate(string[] args)
	{
		return Post("payment/" + PLATFORM, args);
	}
	
	public Promise PostTrack(string json)
	{
		return Post("stats/add", json);
	}

	[Serializable]
	public class ResponseFacebookConnect : Response
	{
		public ResponseFacebookConnectData data;
	}

	[Serializable]
	public class ResponseFacebookConnectData
	{
		public AppUser user_progress;

		public bool newbie;
		public int stat_id;
		public int last_pay;
		public int pay_count;
		public float total_amount;
	}
	
	public Promise PostFacebookConnect(string token)
	{
		return Post<ResponseFacebookConnect>("user/fb/connect", "fb_token", token);
	}

	[Serializable]
	class ResponseRequestsList : Response
	{
		public List<ResponseRequestsList_Entry> data;
	}

	[Serializable]
	class ResponseRequestsList_Entry
	{
		public int id;
		public long created_at;
		public string request_type;
		public string from_fb_id;
		public string to_fb_id;
		public string to_stat_id;
		public string from_name;
		public string from_lastname;
		public string reward;
		public string msg;
	}

	[Serializable]
	class ListItems
	{
		public List<Quantity> items;
		
		public ListItems(List<Quantity> items)
		{
			this.items = items;
		}
	}
	
	public Promise PostMailSend(string[] to, string type, List<Quantity> attachment = null)
	{
		// The key/value pairs are encoded into one JSON string, sent as a single argument.
		return Post("/user/request/send", ToJson(
			"to_fb_id", to,
			"request_type", type,
			"reward", JsonUtility.ToJson(new ListItems(attachment))
			));
	}
	
	public Promise PostMailRemove(params int[] ids)
	{
		// Builds a JSON array of quoted IDs: ids 4 and 7 give ["4", "7"].
		return Post("user/request/accept",
			"request_id", "[" + string.Join(", ", (new List<int>(ids)).Select(id => "\"" + id + "\"").ToArray()) + "]"
			);
	}
	
	public Promise PostMailGet()
	{
		return Post<ResponseRequestsList>("user/request/get").Then(
			delegate(ResponseRequestsList response)
			{
				var result = new List<UserMail>();
			
				foreach (var entry in response.data)
				{
					// An empty or missing reward yields an empty attachment list.
					var attachment = !string.IsNullOrEmpty(entry.reward) ? JsonUtility.FromJson<ListItems>(entry.reward).items : new List<Quantity>();
										
					result.Add(new UserMail()
					{
						inbox = true,
						mailId = entry.id,
						userId = entry.from_fb_id,
						type = entry.request_type,
						timestamp = entry.created_at,
						attachments = attachment,
						message = entry.msg
					});
				}
				
				return result;
			}).Catch(
			e =>
			{
				// A failure is logged as a warning here rather than rethrown.
				App.LogWarning(this, e.Message);
			});
	}
	
	/// <summary>
	/// Takes alternating keys and values and throws on an odd count; keys use ToString, and a
	/// repeated key keeps its last value, so ("a",1,"a",2) encodes {"a":2}.
	/// </summary>
	string ToJson(params object[] data)
	{
		if (data.Length % 2 == 1)
		{
			throw new ArgumentException();
		}
		
		var args = new Dictionary<string, object>();
		for (var i = 0; i < data.Length; i += 2)
		{
			args[data[i].ToString()] = data[i + 1];
		}
		
		return MiniJson.JsonEncode(args);
	}
}
