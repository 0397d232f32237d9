/*
 * Drives the quests tab of the desk popup. On enable and on open it shows the first started quest
 * or an empty placeholder, a daily progress bar with gift markers and a day number, and an ad row.
 * Opening and closing play clips on animator layer 1. The tab is not interactable while a clip
 * plays. The static GetStars helpers sum quest costs.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class DeskPopupSectionQuests : DeskPopupSection 
{
	#region Variables
	#region Util view

	[BoxGroup("View"), SerializeField] private GameObject m_NoQuestsContainer;
	#region Items
	[BoxGroup("View/Items"), SerializeField] private DeskPopupSectionQuestsItem m_QuestItem;
	[BoxGroup("View/Items"), SerializeField] private DeskPopupSectionQuestsAdsItem m_AdsItem;
	#endregion

	#region Bar
	[BoxGroup("View/Bar"), SerializeField] private Image m_BarImage;
	[BoxGroup("View/Bar"), SerializeField] private Image m_GiftImageSmall;
	[BoxGroup("View/Bar"), SerializeField] private Image m_GiftImageMedium;
	[BoxGroup("View/Bar"), SerializeField] private Image m_GiftImageLarge;
	[BoxGroup("View/Bar"), SerializeField] private TextMeshProUGUI m_BarText;
	[BoxGroup("View/Bar"), SerializeField] private Translater m_DayInfoText;
	[SerializeField, Range(0, 1)] private float m_DayPercent;
	/// <summary>
	/// The setter writes the bar fill and a floored percent, so 0.456 shows "45%".
	/// </summary>
	public float DayPercent
	{
		get
		{
			return m_DayPercent;
		}
		set
		{
			m_DayPercent = value;
			m_BarImage.fillAmount = value;
			m_BarText.text = string.Format("{0}%", Mathf.Floor(value * 100));
		}
	}
	[SerializeField] private int m_Day;
	public int Day
	{
		get
		{
			return m_Day;
		}
		set
		{
			m_Day = value;
			// Pushes the day number into the translated label's arguments.
			m_DayInfoText.SetArgs(m_Day.ToString());
		}
	}
	#endregion
	#endregion
	#endregion
	#region MonoBehaviour methods

	private void OnEnable()
	{
		UpdateQuestsInfo();
		UpdateDayInfo();
		UpdateAdsInfo();
	}
	#endregion

	#region Methods
	public override void Open()
	{
		if (Application.isPlaying)
			StartCoroutine(OpenAnimation());
		else
			base.Open();
	}

	public override void Close()
	{
		if (Application.isPlaying)
			StartCoroutine(CloseAnimation());
		else
			base.Close();
	}

	public void UpdateViewInfo()
    {
		UpdateQuestsInfo();
		UpdateDayInfo();
		UpdateAdsInfo();
	}
	#endregion

	#region Coroutines
	private IEnumerator OpenAnimation()
	{
        base.Open();
        UpdateViewInfo();
        m_Tab.GetComponent<CanvasGroup>().interactable = false;
		var deskPopupAnimator = App.UI.Get<DeskPopup>().animator;
		deskPopupAnimator.Play("SectionQuestShow", 1, 0);
		deskPopupAnimator.Update(0f);
		// Waits for the layer 1 clip length, which is readable because Update(0f) has applied the
		// new state.
		yield return new WaitForSeconds(deskPopupAnimator.GetCurrentAnimatorStateInfo(1).length);
		m_Tab.GetComponent<CanvasGroup>().interactable = true;
	}

	private IEnumerator CloseAnimation()
	{
		m_Tab.IsActive = false;
		m_Tab.GetComponent<CanvasGroup>().interactable = false;
		var deskPopupAnimator = App.UI.Get<DeskPopup>().animator;
		deskPopupAnimator.Play("SectionQuestHide", 1, 0);
		deskPopupAnimator.Update(0f);
		yield return new WaitForSeconds(deskPopupAnimator.GetCurrentAnimatorStateInfo(1).length);
		m_Tab.GetComponent<CanvasGroup>().interactable = true;
		base.Close();
	}
	#endregion

	#region Private methods
	#region Work with data and view
	private void UpdateQuestsInfo()
	{
		// Only the first started quest is shown, even when several are started.
		var userQuestsList = App.User.Quests.Where(x => x.State == UserQuest.QuestState.Started).ToList();
		//Quest in progress
		if (userQuestsList.Count > 0)
		{
			m_QuestItem.Quest = userQuestsList[0];
			m_QuestItem.gameObject.SetActive(true);
			m_NoQuestsContainer.SetActive(false);
		}
		else
		{//NoQuests
			m_QuestItem.gameObject.SetActive(false);
			m_NoQuestsContainer.SetActive(true);
		}
	}

	private void UpdateDayInfo()
	{
		var userQuestsDay = App.User.GetQuestsInDay();
		var maxStars = userQuestsDay.Sum(x => x.Cost);
		var currentStars = userQuestsDay.Where(x => x.State == UserQuest.QuestState.Completed).Sum(x => x.Cost);
		// Divides completed quest cost by total cost. For example, costs 2, 3 and 5 with the first
		// two completed give 5/10 = 0.5.
		var fillBar = (float)currentStars / (float)maxStars;
		var isDayEnd = userQuestsDay.Any(x => x.IsDayEnd);
		// The bar is halved until some quest marks the day's end. In the example above it shows
		// 0.25 before the day ends and 0.5 after.
		DayPercent = fillBar * (!isDayEnd ? 0.5f : 1f);

		m_GiftImageSmall.gameObject.SetActive(false);
		m_GiftImageMedium.gameObject.SetActive(false);
		m_GiftImageLarge.gameObject.SetActive(false);
		var userQuestsReward = userQuestsDay.Where(x => x.RewardType != Database.Quest.QuestRewardType.None);
		foreach (var userQuest in userQuestsReward)
        {
			// The marker threshold is the cumulative cost up to and including the reward quest.
			// With costs 2, 3 and 5 and a reward on the second quest, the threshold is 0.5. The
			// gift shows while the bar is still below it.
			var currentStarsPercent = (float)GetStars(userQuestsDay, userQuest) / (float)maxStars;
			if (DayPercent < currentStarsPercent)//View
			{
				if (userQuest.RewardType == Database.Quest.QuestRewardType.Small)
					m_GiftImageSmall.gameObject.SetActive(true);
				else if (userQuest.RewardType == Database.Quest.QuestRewardType.Medium)
					m_GiftImageMedium.gameObject.SetActive(true);
				else if (userQuest.RewardType == Database.Quest.QuestRewardType.Large)
					m_GiftImageLarge.gameObject.SetActive(true);
			}
			App.Log(this, "At {0} reward: {1}", currentStarsPercent, userQuest.RewardType);
		}
		// The medium gift is shown when neither the medium nor the large gift is visible, so some
		// larger marker always stays on the bar.
		if (!m_GiftImageMedium.gameObject.activeSelf && !m_GiftImageLarge.gameObject.activeSelf)
        {
			m_GiftImageMedium.gameObject.SetActive(true);
		}

		//Day
		var dayIndex = App.User.GetQuestDayIndex();
		// The stored index is zero-based, and the label is one-based.
		Day = dayIndex + 1;
	}

	public static int GetStars(List<UserQuest> quests)
    {
		return quests.Sum(x => x.Cost);
    }
	public static int GetStars(List<UserQuest> quests, UserQuest lastIncluded)
    {
		// A quest not in the list gives IndexOf -1, so the loop adds nothing and returns 0.
		var indexOfLast = quests.IndexOf(lastIncluded);
		var starsSum = 0;
		for (int i = 0; i <= indexOfLast; i++)
			starsSum += quests[i].Cost;
		return starsSum;
    }

	private void UpdateAdsInfo()
	{
		var userQuestsList = App.User.Quests.Where(x => x.State == UserQuest.QuestState.Started).ToList();
		var hasQuestsStarted = userQuestsList.Count > 0;
		// PrepareAd is called on every refresh because it comes before the &&. The row shows only
		// when an ad is ready and a quest is started.
		var adsActive = App.AdManager.PrepareAd(AdPlacement.QuestPanel) && hasQuestsStarted;

		m_AdsItem.gameObject.SetActive(adsActive);
	}

	private void Refresh()
	{
		// Reassigning runs both setters again to redraw the bar and the day label from the stored
		// values.
		DayPercent = DayPercent;
		Day = Day;
	}
    #endregion
    #endregion
}
