/*
 * A click opens the daily bonus popup only while a bonus is available, and does nothing otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyPanel : BasePanel
{
	public void OnClick()
	{
		if (App.DailyBonusManager.IsAvailable)
		{
			App.UI.Get<DailyPopup>().Open(false);
		}
	}
}
