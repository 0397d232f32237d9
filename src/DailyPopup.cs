using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Coffee.UIEffects;

public class DailyPopup : BasePopup
{
	public List<DailyPopupDay> Days;

	protected override IEnumerator Show()
	{
		// DayPreset wraps around the preset count, as the manager does, and the preset needs at
		// least as many days as Days has entries.
		var presets = App.Data.Setting.DailyRewards.Presets;
		var preset = presets[App.DailyBonusManager.DayPreset % presets.Length];
		for (int i = 0; i < Days.Count; i++)
		{
			var items = preset.Days[i].Items.ToList();
			var day = Days[i];
			day.SetReward(items);
			// Days before DayIndex are claimed, DayIndex is today's open reward, and later days
			// stay closed.
			if (App.DailyBonusManager.DayIndex > i)
			{
				day.SetIsRewarded(true);
				day.SetIsOpen(true);
			}
			else if (App.DailyBonusManager.DayIndex == i)
			{
				// Текущее состояние
				day.SetIsRewarded(false);
				day.SetIsOpen(true);
			}
			else
			{
				// Показ ненаступевших дней
				day.SetIsRewarded(false);
				day.SetIsOpen(false);
			}
		}

		yield return PlayAndWaitForComplete("Show");
	}

	protected override IEnumerator Hide()
	{
		// The daily bonus is accepted when the popup closes, before the hide animation.
		yield return App.Do(new DailyBonusAccept());

		yield return PlayAndWaitForComplete("Hide");
	}
}
