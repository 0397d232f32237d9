using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Запрос к серверу с разбором ответа в T.
/// Переменные идут в query string; данные POST из одной строки уходят телом как есть (JSON), из
/// пар ключ/значение — формой. Ответ — JSON для JsonUtility (для string — сырой текст); "ok": false
/// или неразборчивый ответ — неуспех, код ошибки берётся из "code".
/// </summary>
public class Loader<T>
{
	private readonly MonoBehaviour owner;
	private readonly string url;
	private readonly List<KeyValuePair<string, string>> variables = new List<KeyValuePair<string, string>>();
	private string method = "GET";
	private string[] postData;
	private int numTries = 3;

	public bool IsSuccess { get; private set; }
	public T Response { get; private set; }
	public ServerManager.ResponseErrorCode ErrorCode { get; private set; }

	public Loader(MonoBehaviour owner, string url)
	{
		this.owner = owner;
		this.url = url;
	}

	public void SetMethod(string method)
	{
		this.method = method;
	}

	public void SetPostData(string[] data)
	{
		postData = data;
	}

	/// <summary>
	/// A null value leaves the variable out of the request.
	/// </summary>
	public void SetVariable(string name, string value)
	{
		variables.RemoveAll(x => x.Key == name);
		if (value != null)
		{
			variables.Add(new KeyValuePair<string, string>(name, value));
		}
	}

	public void SetNumTries(int numTries)
	{
		this.numTries = numTries;
	}

	public Coroutine Run()
	{
		return owner.StartCoroutine(RunCoroutine());
	}

	/// <summary>
	/// Only a network error or a server fault (5xx) is tried again, a second later; any other answer
	/// is decoded once.
	/// </summary>
	private IEnumerator RunCoroutine()
	{
		IsSuccess = false;
		ErrorCode = ServerManager.ResponseErrorCode.CodeNotProvided;
		for (int attempt = 1; attempt <= Math.Max(1, numTries); attempt++)
		{
			UnityWebRequest request = CreateRequest();
			yield return request.SendWebRequest();

			bool retry = request.isNetworkError || request.responseCode == 0 || request.responseCode >= 500;
			string text = retry ? null : request.downloadHandler.text;
			string error = request.error;
			request.Dispose();

			if (retry)
			{
				App.LogWarning(this, "{0} try {1}: {2}", url, attempt, error);
				yield return new WaitForSecondsRealtime(1f);
				continue;
			}

			try
			{
				Decode(text);
				IsSuccess = true;
			}
			catch (Exception e)
			{
				App.LogWarning(this, "{0}: {1} {2}", url, e.GetType().Name, ErrorCode);
			}
			yield break;
		}
	}

	private UnityWebRequest CreateRequest()
	{
		StringBuilder query = new StringBuilder(url);
		foreach (var pair in variables)
		{
			query.Append(query.ToString().Contains("?") ? "&" : "?");
			query.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
		}

		string body = null;
		string contentType = null;
		if (postData != null && postData.Length == 1)
		{
			body = postData[0] ?? string.Empty;
			contentType = "application/json";
		}
		else if (postData != null && postData.Length > 1)
		{
			StringBuilder form = new StringBuilder();
			for (int i = 0; i + 1 < postData.Length; i += 2)
			{
				form.Append(i > 0 ? "&" : string.Empty).Append(Uri.EscapeDataString(postData[i] ?? string.Empty))
					.Append('=').Append(Uri.EscapeDataString(postData[i + 1] ?? string.Empty));
			}
			body = form.ToString();
			contentType = "application/x-www-form-urlencoded";
		}

		UploadHandler upload = body != null ? new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)) : null;
		UnityWebRequest request = new UnityWebRequest(query.ToString(), method, new DownloadHandlerBuffer(), upload);
		if (contentType != null)
		{
			request.SetRequestHeader("Content-Type", contentType);
		}
		return request;
	}

	/// <summary>
	/// Throws NoDecodeException for an empty or broken answer, NoOkException for "ok": false.
	/// </summary>
	private void Decode(string text)
	{
		if (typeof(T) == typeof(string))
		{
			Response = (T)(object)text;
			return;
		}

		try
		{
			Response = JsonUtility.FromJson<T>(text);
		}
		catch (Exception)
		{
			throw new ServerManager.NoDecodeException();
		}
		if (string.IsNullOrEmpty(text) || Response == null)
		{
			throw new ServerManager.NoDecodeException();
		}

		if (Regex.IsMatch(text, "\"ok\"\\s*:\\s*false"))
		{
			Match code = Regex.Match(text, "\"code\"\\s*:\\s*(-?\\d+)");
			if (code.Success)
			{
				ErrorCode = (ServerManager.ResponseErrorCode)int.Parse(code.Groups[1].Value);
			}
			throw new ServerManager.NoOkException();
		}
	}
}
