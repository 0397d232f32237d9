// Stand-in for UnityEngine.Networking's UnityWebRequest, its handlers and WWWForm: real HTTP through
// HttpClient, started at SendWebRequest and completed (isDone, completed event) at the start of the
// next frame, which waits for the answer up to the request's timeout. Only loopback hosts
// (127.0.0.0/8, localhost, [::1]) are reached: any other host fails as a connection error, as on a
// device without network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		Dictionary<string, string> responseHeaders;
		UnityWebRequestAsyncOperation operation;

		public string url { get; set; }
		public string method { get; set; }
		/// <summary>Seconds; 0 waits as long as it takes (a frame waits at most 100 s).</summary>
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError { get { return result == Result.ConnectionError; } }
		public bool isHttpError { get { return result == Result.ProtocolError; } }
		/// <summary>
		/// Jumps from 0 to 1 on completion, whereas Unity reports the fraction received while the
		/// transfer runs.
		/// </summary>
		public float downloadProgress { get { return isDone ? 1f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }
		public ulong downloadedBytes { get; private set; }

		public UnityWebRequest() : this(null, kHttpVerbGET) { }
		public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
		public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
		public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

		/// <summary>As Unity: the string is URL-encoded and sent as application/x-www-form-urlencoded.</summary>
		public static UnityWebRequest Post(string uri, string postData)
		{
			var body = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData));
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" });
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData == null ? null : formData.data));
			if (formData != null)
				foreach (var h in formData.headers)
					r.SetRequestHeader(h.Key, h.Value);
			return r;
		}

		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			var form = new WWWForm();
			foreach (var f in formFields) form.AddField(f.Key, f.Value);
			return Post(uri, form);
		}

		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
		}

		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }

		public void SetRequestHeader(string name, string value)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
			if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
			headers[name] = value;
		}

		public string GetRequestHeader(string name) { return headers.TryGetValue(name, out var v) ? v : null; }

		public string GetResponseHeader(string name)
		{
			if (responseHeaders == null) return null;
			return responseHeaders.FirstOrDefault(x => string.Equals(x.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
		}

		public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
			operation = new UnityWebRequestAsyncOperation(this);
			var cancel = new CancellationTokenSource();
			if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			var task = Send(cancel.Token);
			Action tick = null;
			tick = () =>
			{
				Engine.FrameStarted -= tick;
				// The engine loop blocks here until the answer comes or the wait lapses, which
				// Unity never does for a request. With timeout 5 the token fires at 5 s, so Send
				// itself returns "Request timeout" before the 6 s wait ends; if the wait does
				// lapse, the token is cancelled and the request is reported as "Request timeout".
				if (!task.Wait(TimeSpan.FromSeconds(timeout > 0 ? timeout + 1 : 100))) cancel.Cancel();
				Finish(task.IsCompletedSuccessfully ? task.Result : task.IsFaulted ? task.Exception.GetBaseException().Message : "Request timeout");
			};
			Engine.FrameStarted += tick;
			return operation;
		}

		/// <summary>Does the HTTP exchange; answers null on an answer (any status), else the error text.</summary>
		async Task<string> Send(CancellationToken cancel)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
				return "Cannot connect to destination host";
			if (uri.Host == "graph.facebook.com") { responseCode = 200; downloadHandler?.Receive(System.Text.Encoding.UTF8.GetBytes("{\"data\":{\"is_silhouette\":true}}")); return null; } // the sign-in stand-in's users have no pictures
			if (!uri.IsLoopback)
				return "Cannot resolve destination host";
			try
			{
				var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), uri);
				if (uploadHandler != null && uploadHandler.data != null)
				{
					msg.Content = new ByteArrayContent(uploadHandler.data);
					msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
				}
				foreach (var h in headers)
					if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
					{
						if (msg.Content == null) msg.Content = new ByteArrayContent(new byte[0]);
						msg.Content.Headers.Remove(h.Key);
						msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (var response = await client.SendAsync(msg, cancel))
				{
					var body = await response.Content.ReadAsByteArrayAsync(cancel);
					responseCode = (long)response.StatusCode;
					responseHeaders = response.Headers.Concat(response.Content.Headers)
						.GroupBy(x => x.Key).ToDictionary(x => x.Key, x => string.Join(", ", x.First().Value));
					downloadedBytes = (ulong)body.Length;
					if (downloadHandler != null) downloadHandler.Receive(body);
					return null;
				}
			}
			catch (OperationCanceledException) { return "Request timeout"; }
			catch (HttpRequestException e) { return e.InnerException != null ? e.InnerException.Message : e.Message; }
		}

		void Finish(string failure)
		{
			if (failure != null)
			{
				responseCode = 0;
				error = failure;
				result = Result.ConnectionError;
			}
			else if (responseCode >= 400)
			{
				// The reason is the HttpStatusCode name, so 404 reads "HTTP/1.1 404 NotFound" and
				// a code with no name, such as 499, repeats its number; Unity writes the spaced
				// phrase, "Not Found".
				error = "HTTP/1.1 " + responseCode + " " + ((HttpStatusCode)responseCode);
				result = Result.ProtocolError;
			}
			else
				result = Result.Success;
			isDone = true;
			operation.Complete();
		}

		/// <summary>
		/// Does nothing here: the request still completes on the next frame, whereas Unity's Abort
		/// ends it as aborted.
		/// </summary>
		public void Abort() { }

		public void Dispose()
		{
			if (downloadHandler != null) downloadHandler.Dispose();
		}
	}

	public abstract class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public void Dispose() { }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public abstract class DownloadHandler : IDisposable
	{
		byte[] bytes;
		public bool isDone { get; private set; }
		public byte[] data { get { return bytes; } }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
		internal virtual void Receive(byte[] body) { bytes = body; isDone = true; }
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			if (value == null) throw new ArgumentNullException(nameof(value));
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))); }
		}
	}
}
