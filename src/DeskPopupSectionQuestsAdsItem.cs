/*
 * Listens to its button only while enabled. A click runs the quest panel ad task and then
 * refreshes the quests section found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeskPopupSectionQuestsAdsItem : MonoBehaviour
{
	[SerializeField] Button Button;

	private void OnEnable()
	{
		Button.onClick.AddListener(OnClick);
	}


	private void OnDisable()
	{
		Button.onClick.RemoveListener(OnClick);
	}

	private void OnClick()
	{
		App.Do(new ShowAdTask(AdPlacement.QuestPanel, true)).Then(() =>
		{
			FindObjectOfType<DeskPopupSectionQuests>().UpdateViewInfo();
		});
	}
}
