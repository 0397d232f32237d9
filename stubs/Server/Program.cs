// Stand-in for the game's server (ServerManager, Loader, SaveTask, MailboxManager, FacebookConnectTask,
// PurchaseManager, the stats collector and BundleManager talk to it), and for the messenger that
// Telegram sends files to the testers through (POST /telegram, GET /telegram lists what came): an
// HttpListener on 127.0.0.1 that keeps users, their saved state, their mail, payments, posted stats
// and sent files in memory while it runs.
// Wire format (Loader): variables in the query string (id, token, fb_token, ...); POST data of one
// string is the raw body (JSON), of key/value pairs a form; answers are JSON with "ok", and on failure
// "code" (ServerManager.ResponseErrorCode, or PurchaseManager's 2 bad receipt / 3 duplicate).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

class User
{
	public string Id, Device, FbId, State;
	public readonly List<string> Tokens = new List<string>();
	public int StatId, PayCount, LastPay;
	public double TotalAmount;
}

class Mail
{
	public int Id;
	public long CreatedAt;
	public string Type, FromFb, ToFb, ToStat, Reward;
}

static class Program
{
	const int NoToken = 3, BadReceipt = 2, Duplicate = 3;
	/// <summary>The key the store stand-in (UnityEngine.Purchasing.StandInStore.SigningKey) signs receipts with.</summary>
	const string StoreKey = "stand-in store";

	static readonly List<User> users = new List<User>();
	static readonly List<Mail> mails = new List<Mail>();
	static readonly HashSet<string> transactions = new HashSet<string>();
	static readonly JsonArray stats = new JsonArray();
	static readonly JsonArray files = new JsonArray();
	static string root, dbPath;
	static int lastId, lastMail;

	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
		dbPath = args.Length > 1 ? args[1] : Find(Directory.GetCurrentDirectory()) ?? Find(AppContext.BaseDirectory);
		root = "http://127.0.0.1:" + port + "/";
		var listener = new HttpListener();
		listener.Prefixes.Add(root);
		listener.Start();
		Console.WriteLine("Server stand-in on " + root + " (AuthQuery " + root + "), db bundle: " + (dbPath ?? "none"));
		while (true)
		{
			var ctx = listener.GetContext();
			string path = string.Join("/", ctx.Request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries));
			Console.WriteLine(ctx.Request.HttpMethod + " /" + path);
			try { Handle(ctx, path); }
			catch (Exception e)
			{
				Console.WriteLine(e);
				try { Send(ctx, 500, Error(-1, e.Message)); }
				catch (Exception) { }
			}
		}
	}

	/// <summary>Resources/Database.json in the folder or the nearest one above it.</summary>
	static string Find(string dir)
	{
		for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
		{
			var p = Path.Combine(d.FullName, "Resources", "Database.json");
			if (File.Exists(p)) return p;
		}
		return null;
	}

	static void Handle(HttpListenerContext ctx, string path)
	{
		var req = ctx.Request;
		string body;
		using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
		var vars = HttpUtility.ParseQueryString(req.Url.Query);
		if ((req.ContentType ?? "").StartsWith("application/x-www-form-urlencoded")) vars.Add(HttpUtility.ParseQueryString(body));

		if (path == "" || path == "api") { Send(ctx, 200, new JsonObject { ["url"] = root }); return; }
		if (path == "stats" && req.HttpMethod == "GET") { Send(ctx, 200, stats); return; }
		if (path == "telegram" && req.HttpMethod == "GET") { Send(ctx, 200, files); return; }
		if (path == "telegram")
		{
			files.Add(new JsonObject { ["caption"] = vars["caption"], ["file_name"] = vars["file_name"], ["content"] = body });
			Send(ctx, 200, Ok());
			return;
		}
		if (path.StartsWith("static/"))
		{
			var name = path.Substring(path.LastIndexOf('/') + 1);
			if (dbPath == null || (name != "manifest" && name != "db")) { Send(ctx, 404, Error(-1, "no bundle " + name)); return; }
			var db = File.ReadAllBytes(dbPath);
			if (name == "db") Send(ctx, 200, db);
			else Send(ctx, 200, new JsonObject { ["bundles"] = new JsonArray(new JsonObject { ["name"] = "db", ["hash"] = Convert.ToHexString(MD5.HashData(db)).ToLowerInvariant() }) });
			return;
		}
		if (path == "auth") { Auth(ctx, vars); return; }

		var user = users.FirstOrDefault(x => x.Tokens.Contains(vars["token"] ?? ""));
		if (user == null) { Send(ctx, 200, Error(NoToken, "NoToken")); return; }
		switch (path)
		{
			case "user/save":
				JsonNode.Parse(body);
				user.State = body;
				Send(ctx, 200, Ok());
				break;
			case "user/fb/connect":
				Connect(ctx, user, vars.GetValues("fb_token")?.Last()); // the posted token (the query may carry the current login too)
				break;
			case "user/request/send":
				var send = JsonNode.Parse(body);
				foreach (var to in send["to_fb_id"].AsArray())
					mails.Add(new Mail { Id = ++lastMail, CreatedAt = Now, Type = (string)send["request_type"], FromFb = user.FbId ?? "", ToFb = (string)to, Reward = (string)send["reward"] ?? "",
						ToStat = users.Where(x => x.FbId == (string)to).Select(x => x.StatId.ToString()).FirstOrDefault() ?? "" });
				Send(ctx, 200, Ok());
				break;
			case "user/request/get":
				var list = new JsonArray();
				foreach (var m in mails.Where(x => user.FbId != null && x.ToFb == user.FbId))
					list.Add(new JsonObject { ["id"] = m.Id, ["created_at"] = m.CreatedAt, ["request_type"] = m.Type, ["from_fb_id"] = m.FromFb, ["to_fb_id"] = m.ToFb,
						["to_stat_id"] = m.ToStat, ["from_name"] = "", ["from_lastname"] = "", ["reward"] = m.Reward, ["msg"] = "" });
				Send(ctx, 200, Ok("data", list));
				break;
			case "user/request/accept":
				var ids = JsonNode.Parse(vars["request_id"] ?? "[]").AsArray().Select(x => x.ToString()).ToList();
				mails.RemoveAll(m => user.FbId != null && m.ToFb == user.FbId && ids.Contains(m.Id.ToString()));
				Send(ctx, 200, Ok());
				break;
			case "payment/an":
				Pay(ctx, user, vars);
				break;
			case "stats/add":
				stats.Add(new JsonObject { ["user"] = user.Id, ["time"] = Now, ["data"] = Parse(body) ?? body });
				Send(ctx, 200, Ok());
				break;
			default:
				Send(ctx, 404, Error(-1, "unknown path /" + path));
				break;
		}
	}

	/// <summary>A known token logs its user in; an unknown one answers NoToken; none makes a new user.</summary>
	static void Auth(HttpListenerContext ctx, NameValueCollection vars)
	{
		var token = vars["token"];
		var user = users.FirstOrDefault(x => x.Tokens.Contains(token ?? ""));
		if (user == null && !string.IsNullOrEmpty(token)) { Send(ctx, 200, Error(NoToken, "NoToken")); return; }
		if (user == null)
		{
			user = new User { Id = (++lastId).ToString(), StatId = 1000 + lastId, Device = vars["id"] };
			user.Tokens.Add(token = Guid.NewGuid().ToString("N"));
			users.Add(user);
		}
		Send(ctx, 200, new JsonObject
		{
			["ok"] = true, ["timestamp"] = Now, ["id"] = user.Id, ["token"] = token, ["srv"] = root, ["static_url"] = root + "static/",
			["stat_id"] = user.StatId, ["stat_url"] = root + "stats/add", ["send_stats"] = true, ["force_update"] = false,
			["state"] = Parse(user.State) ?? new JsonObject(), ["last_pay"] = user.LastPay, ["pay_count"] = user.PayCount, ["total_amount"] = user.TotalAmount,
			["build"] = "stand-in", ["files"] = new JsonObject { ["map"] = "", ["db"] = "" }, ["files2"] = new JsonObject { ["map"] = "", ["db"] = "" },
		});
	}

	/// <summary>
	/// Links the Facebook id (read from the sign-in stand-in's token "standin-fb:ID") to the user. If
	/// another user already has it, this user's tokens now log in that user (the Facebook account), whose
	/// progress is answered.
	/// </summary>
	static void Connect(HttpListenerContext ctx, User user, string fbToken)
	{
		const string prefix = "standin-fb:";
		if (fbToken == null || !fbToken.StartsWith(prefix)) { Send(ctx, 200, Error(-1, "bad fb_token")); return; }
		var fbId = fbToken.Substring(prefix.Length);
		var owner = users.FirstOrDefault(x => x.FbId == fbId);
		var newbie = owner == null;
		if (owner == null) (owner = user).FbId = fbId;
		else if (owner != user)
		{
			owner.Tokens.AddRange(user.Tokens);
			user.Tokens.Clear();
		}
		Send(ctx, 200, Ok("data", new JsonObject
		{
			["user_progress"] = Parse(owner.State) ?? new JsonObject(), ["newbie"] = newbie, ["stat_id"] = owner.StatId,
			["last_pay"] = owner.LastPay, ["pay_count"] = owner.PayCount, ["total_amount"] = owner.TotalAmount,
		}));
	}

	/// <summary>OK for a receipt the store stand-in signed (unified receipt, Payload json + signature) seen for the first time.</summary>
	static void Pay(HttpListenerContext ctx, User user, NameValueCollection vars)
	{
		string tx = null;
		try
		{
			var receipt = JsonNode.Parse(vars["receipt"]);
			var payload = JsonNode.Parse((string)receipt["Payload"]);
			var json = (string)payload["json"];
			var sign = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(StoreKey), Encoding.UTF8.GetBytes(json))).ToLowerInvariant();
			if ((string)receipt["Store"] == "StandInStore" && (string)payload["signature"] == sign && (string)JsonNode.Parse(json)["orderId"] == (string)receipt["TransactionID"])
				tx = (string)receipt["TransactionID"];
		}
		catch (Exception) { }
		if (tx == null) { Send(ctx, 200, Error(BadReceipt, "bad receipt")); return; }
		if (!transactions.Add(tx)) { Send(ctx, 200, Error(Duplicate, "duplicate")); return; }
		double.TryParse((vars["cost"] ?? "0").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var cost);
		user.PayCount++;
		user.LastPay = (int)Now;
		user.TotalAmount += cost;
		Send(ctx, 200, Ok("code", 0));
	}

	static JsonNode Parse(string json)
	{
		try { return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json); }
		catch (Exception) { return null; }
	}

	static JsonObject Ok(string key = null, JsonNode value = null)
	{
		var o = new JsonObject { ["ok"] = true };
		if (key != null) o[key] = value;
		return o;
	}

	static JsonObject Error(int code, string error) { return new JsonObject { ["ok"] = false, ["code"] = code, ["error"] = error, ["message"] = error }; }

	static void Send(HttpListenerContext ctx, int status, JsonNode json) { Send(ctx, status, Encoding.UTF8.GetBytes(json.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })), "application/json"); }

	static void Send(HttpListenerContext ctx, int status, byte[] body, string type = "application/octet-stream")
	{
		ctx.Response.StatusCode = status;
		ctx.Response.ContentType = type;
		if (ctx.Request.HttpMethod != "HEAD") ctx.Response.OutputStream.Write(body, 0, body.Length);
		ctx.Response.Close();
	}
}
