/*
 * Toggle button for the Facebook setting. A click runs the base toggle and, if the button ends up
 * active while the social manager is not connected, starts a connect task. Open and Close both run
 * the base behaviour first and then set the child Translater to the on key or the off key,
 * depending on IsActive.
 */
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsPopupButtonFacebook : TogglebleButton
{
	private Translater m_Translater;
	
	[SerializeField] private string m_ButtonTranslateKeyOn;
	[SerializeField] private string m_ButtonTranslateKeyOff;
	
	/// <summary>
	/// The Translater is searched for among the children on first use and then cached.
	/// </summary>
	public Translater Translater => m_Translater != null ? m_Translater : m_Translater = GetComponentInChildren<Translater>();


	/// <summary>
	/// Turning the button on connects the account to Facebook.
	/// </summary>
	public override void OnClick()
	{
		base.OnClick();
		if (IsActive && !App.SocialManager.IsConnected)
			App.Do(new FacebookConnectTask());
	}

	public override void Open()
	{
		base.Open();
		
		Refresh();
	}

	public override void Close()
	{
		base.Close();
		
		Refresh();
	}

	private void Refresh()
	{
		Translater.SetKey(IsActive ? m_ButtonTranslateKeyOn : m_ButtonTranslateKeyOff);
		Debug.Log("Facebook : " + (IsActive ? "Включить" : "Отключить"));
	}
}
