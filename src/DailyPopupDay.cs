/*
 * One day tile of the daily reward popup, with a closed face and an open face and up to two reward
 * views. DailyPopup calls SetReward and then SetIsRewarded and SetIsOpen. OnValidate wires the
 * references in the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIEffects;

public class DailyPopupDay : MonoBehaviour
{
	public int Number;

	public Image Close;
	public Image CloseDay;
	public TextMeshProUGUI CloseDayLabel;

	public Image OpenBack;
	public Image OpenFront;
	public RewardView Reward1;
	public RewardView Reward2;
	
	public bool IsOpen;
	public bool IsRewarded;

	private void OnValidate()
	{
		// Inactive objects are skipped, and Find looks up children by exact name, so a missing
		// child makes the lookup throw.
		if (!gameObject.activeInHierarchy) 
			return;
		if (Close == null) Close = transform.Find("Close").GetComponent<Image>();
		if (OpenBack == null) OpenBack = transform.Find("OpenBack").GetComponent<Image>();
		if (OpenFront == null) OpenFront = transform.Find("OpenFront").GetComponent<Image>();
		if (CloseDay == null) CloseDay = transform.Find("CloseDay").GetComponent<Image>();
		if (CloseDayLabel == null) CloseDayLabel = CloseDay.GetComponentInChildren<TextMeshProUGUI>();
		if (Reward1 == null) Reward1 = transform.Find("OpenReward1").GetComponent<RewardView>();
		// OpenReward2 is optional, and days with one reward keep Reward2 null.
		if (Reward2 == null) Reward2 = transform.Find("OpenReward2") ? transform.Find("OpenReward2").GetComponent<RewardView>() : null;

		// Number 3 produces "Day" with a large "3" on the next line.
		CloseDayLabel.text = string.Format("Day\n<size=150%>{0}</size>", Number);

		SetIsOpen(IsOpen);
	}

	public void SetIsRewarded(bool value)
	{
		IsRewarded = value;
		// A claimed reward turns grey (saturation -1) and its animator switches from "Idle" to
		// "None".
		Reward1.GetComponentInChildren<ColorMatrix>().Saturation = value ? -1 : 0;
		Reward1.GetComponent<Animator>().Play(value ? "None" : "Idle");
	}

	public void SetIsOpen(bool value)
	{
		IsOpen = value;

		Close.gameObject.SetActive(!IsOpen);
		CloseDay.gameObject.SetActive(!IsOpen);

		OpenBack.gameObject.SetActive(IsOpen);
		OpenFront.gameObject.SetActive(IsOpen);

		// SetReward turns Reward1 on, so SetIsOpen must run after it for a closed day to hide its
		// reward.
		Reward1.gameObject.SetActive(IsOpen);
		if (Reward2 != null)
			Reward2.gameObject.SetActive(IsOpen);
	}
	
	public void SetReward(List<Quantity> reward)
	{	
		// No rewards hides only Reward1, and Reward2 keeps its state.
		if (reward == null || reward.Count == 0)
		{
			Reward1.gameObject.SetActive(false);
			return;
		}
		var item = reward[0];
		Reward1.gameObject.SetActive(true);
		Reward1.Item = item.ID;
		Reward1.Text = GetItemText(item);

		// A second reward needs Reward2 to be assigned.
		if (reward.Count > 1)
		{
			item = reward[1];
			Reward2.gameObject.SetActive(true);
			Reward2.Item = item.ID;
			Reward2.Text = GetItemText(item);
		}
	}

    private string GetItemText(Quantity item)
    {
        switch (item.ID)
        {
            case "Life_Unlim":

                // Worked example: amount 3 and a timeout of 1800 give 5400 seconds, so hours is 1
                // and minutes is 30, which gives "1h 30m". Zero seconds gives an empty string.
                var seconds = item.Amount * App.Data.Setting.LifeUnlimTimeout;
                var hours = Mathf.FloorToInt(seconds / 3600);
                var minutes = (seconds - hours * 3600) / 60;

                var list = new List<string>();

                if (hours > 0)
                {
                    list.Add(hours + "h");
                }

                if (minutes > 0)
                {
                    list.Add(minutes + "m");
                }

                return String.Join(" ", list.ToArray());

            default:
                // An amount of 0 shows no text, and 5 shows "x5".
                return item.Amount != 0 ? "x" + item.Amount : string.Empty;
        }
    }
}
