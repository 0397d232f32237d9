using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Кнопка заданий на карте: открывает доску (DeskPopup) на заданиях и исполняет выбор игрока.
/// </summary>
public class QuestsPanel : BasePanel
{
	[SerializeField] private Button m_Button;

	private void Start()
	{
		m_Button.onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
		// Run on the UI object: this panel is hidden, and so stopped, while the desk is open.
		App.UI.StartCoroutine(OpenDesk());
	}

	private IEnumerator OpenDesk()
	{
		var desk = App.UI.Get<DeskPopup>();
		yield return desk.Open(DeskPopup.Section.Quests);
		// The desk's Promise is resolved at the end of its Hide, with null after a plain close.
		desk.Promise.Then<UserQuest>(OnQuestChosen);
	}

	/// <summary>
	/// An affordable quest was completed on the desk (the star has flown already); any other was
	/// picked to play for, so a level starts, or the lives popup opens when no life is left.
	/// </summary>
	private void OnQuestChosen(UserQuest quest)
	{
		if (quest == null)
		{
			return;
		}
		if (App.User.NumCheese >= quest.Cost)
		{
			App.Do<QuestCompleteTask>().SetQuest(quest).Begin();
		}
		else if (App.User.NumLifes > 0 || App.User.NumLifesUnlim > 0)
		{
			App.UI.Get<StartPopup>().Open(StartPopup.SourceEnum.QuestsPopup);
		}
		else
		{
			App.UI.Get<LifePopup>().Open(LifePopup.SourceEnum.QuestsPopup);
		}
	}
}
