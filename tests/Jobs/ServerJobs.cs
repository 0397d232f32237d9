using System.Collections;
using System.Linq;
using Facebook.Unity;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.TestTools;

/// <summary>The server's jobs: a Facebook account's progress merged in, tracking posted.</summary>
public class ServerJobs : JobTest
{
	[System.Serializable]
	class Auth { public string token; }

	[UnityTest]
	public IEnumerator FacebookConnect_MergesTheAccountsProgressFromTheServer()
	{
		yield return Authorize();
		yield return OnTheMap();
		// Another device plays on the Facebook account "fb-far" and has saved progress 9 with 5000 coins.
		string token = JsonUtility.FromJson<Auth>(Server("auth?id=far-device")).token;
		var far = new AppUser { Device = "far-device", Progress = 9 };
		far.NumCoins = 5000;
		Server("user/save?token=" + token, JsonUtility.ToJson(far));
		Server("user/fb/connect?token=" + token + "&fb_token=standin-fb:fb-far");

		App.User.Progress = 2;
		App.User.NumCoins = 100;
		FB.LogOut();
		FB.UserId = "fb-far";
		yield return App.Do(new FacebookConnectTask());
		Assert.AreEqual(9, App.User.Progress);
		Assert.AreEqual(5000, App.User.NumCoins);
	}

	[UnityTest]
	public IEnumerator Tracking_PostsASettingsTapToTheServer()
	{
		yield return Authorize();
		yield return OnTheMap();
		Tap<SettingsPanel>();
		yield return Shown<SettingsPopup>();
		Assert.IsTrue(Device.Tap(App.UI.Get<SettingsPopup>().GetComponentInChildren<SettingsPopupSectionGeneral>().transform.Find("m_SoundButton").gameObject));
		yield return Until(() => Server("stats").Contains("\"sound\""), "the sound tap tracked on the server", 20);
	}
}
