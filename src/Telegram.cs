using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Отправка файлов (логов, уровней) тестировщикам. Файл уходит POST-запросом телом как есть на
/// адрес из настройки url, подпись и имя файла — в query string.
/// </summary>
public class Telegram : MonoBehaviour
{
	public static Telegram Instance { get; private set; }

	[SerializeField] private string url = null;

	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Fulfils when the address answers without an error; rejects without an address or on error.
	/// </summary>
	public Promise SendFile(byte[] data, string caption, string fileName)
	{
		Promise promise = new Promise();
		if (string.IsNullOrEmpty(url))
		{
			promise.Reject(new Exception("Telegram url is not set"));
			return promise;
		}
		StartCoroutine(SendCoroutine(promise, data, caption, fileName));
		return promise;
	}

	private IEnumerator SendCoroutine(Promise promise, byte[] data, string caption, string fileName)
	{
		string address = url + (url.Contains("?") ? "&" : "?") + "caption=" + Uri.EscapeDataString(caption ?? string.Empty)
			+ "&file_name=" + Uri.EscapeDataString(fileName);
		UnityWebRequest request = new UnityWebRequest(address, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(data));
		request.SetRequestHeader("Content-Type", "application/octet-stream");
		yield return request.SendWebRequest();

		if (request.isNetworkError || request.isHttpError)
		{
			App.LogWarning(this, "SendFile {0}: {1}", fileName, request.error);
			promise.Reject(new Exception(request.error));
		}
		else
		{
			promise.Fulfill();
		}
		request.Dispose();
	}
}
