using System.Collections;
using UnityEngine;

/// <summary>
/// Сохранение пользователя: JSON в PlayerPrefs (его читает LoadTask) и копия на сервер
/// </summary>
public class SaveTask : AppTask
{
	public const string LOCAL_SAVE_KEY = "AppUser";

	/// <summary>
	/// False keeps the save local: frequent saves (timeline decor states, the worm event, purchase
	/// consume inside the server chain) do not each post to the server.
	/// </summary>
	private readonly bool remote;

	public SaveTask(bool remote = true)
	{
		this.remote = remote;
	}

	/// <summary>
	/// Fulfils once the local save is written; the server copy is queued and a failure there is only
	/// logged. The device id lets MergeTask tell saves from different devices apart.
	/// </summary>
	public override IEnumerator Run()
	{
		App.User.Device = SystemInfo.deviceUniqueIdentifier;
		string json = JsonUtility.ToJson(App.User);
		PlayerPrefs.SetString(LOCAL_SAVE_KEY, json);
		PlayerPrefs.Save();

		if (remote && App.ServerManager.Authorized)
		{
			App.ServerManager.Post("user/save", json).Catch(e => App.LogWarning(this, "remote save failed"));
		}
		yield break;
	}
}
