/*
 * Drives the mail tab of the desk popup. Refresh rebuilds a list of row data from the user's inbox
 * and hands it to the infinity scroll, which feeds each entry to a DeskPopupMailItem. Opening and
 * closing play clips on animator layer 2. The tab is not interactable while a clip plays.
 * Accepting a row waits on the mailbox manager and then rebuilds the list.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeskPopupSectionMail : DeskPopupSection
{
	#region Variables
	[SerializeField] private InfinityScroll m_InfinityScroll;
	[SerializeField] private Image m_AttentionImage;
	private List<DeskPopupMailItem.Data> m_ListData;
	#endregion

	#region MonoBehaviour methods
	private void Start()
	{
		try
		{
			// Removes the first child of the scroll content when the section starts. The empty
			// catch absorbs the failure when there is no child or a reference is unset.
			Destroy(m_InfinityScroll.ScrollRect.content.transform.GetChild(0).gameObject);
		}
		catch
		{

		}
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

	public void SetActiveAttention(bool active)
	{
		m_AttentionImage.gameObject.SetActive(active);
	}
	#endregion

	#region Coroutines
	private IEnumerator OpenAnimation()
	{
		base.Open();
		Refresh();
		m_Tab.GetComponent<CanvasGroup>().interactable = false;
		var deskPopupAnimator = App.UI.Get<DeskPopup>().animator;
		deskPopupAnimator.Play("SectionMailShow", 2, 0);
		// Update(0f) applies the state that was just played, so GetCurrentAnimatorStateInfo(2)
		// reports the new clip's length and not the previous one.
		deskPopupAnimator.Update(0f);
		yield return new WaitForSeconds(deskPopupAnimator.GetCurrentAnimatorStateInfo(2).length);
		m_Tab.GetComponent<CanvasGroup>().interactable = true;
	}

	private IEnumerator CloseAnimation()
	{
		// The tab is deactivated before the hide clip plays. The section itself closes only after
		// the wait.
		m_Tab.IsActive = false;
		m_Tab.GetComponent<CanvasGroup>().interactable = false;
		var deskPopupAnimator = App.UI.Get<DeskPopup>().animator;
		deskPopupAnimator.Play("SectionMailHide", 2, 0);
		deskPopupAnimator.Update(0f);
		yield return new WaitForSeconds(deskPopupAnimator.GetCurrentAnimatorStateInfo(2).length);
		base.Close();
		m_Tab.GetComponent<CanvasGroup>().interactable = true;
	}
	#endregion

	#region Work with data
	private void RefreshView()
	{
		m_InfinityScroll.Source = m_ListData;
		// The attention mark lights for any inbox mail of any type, not only for the types that
		// get rows.
		SetActiveAttention(App.User.Mailbox.Any(x => x.inbox));
	}

	private void RefreshData()
	{
		m_ListData = new List<DeskPopupMailItem.Data>();
		// Life requests are grouped first, then received lives. Each type is cut into rows of at
		// most five mails, so 12 inbox "life" mails become rows of 5, 5 and 2.
		var possibleTypes = new[] { "life_ask", "life" };
		foreach (var type in possibleTypes)
		{
			DeskPopupMailItem.Data data = null;
			var list = App.User.Mailbox.Where(x => x.type == type)
											.Where(x => x.inbox == true).ToList();
			for (var i = 0; i < list.Count; i++)
			{
				if (data == null || data.Mails.Count >= 5)
				{
					data = new DeskPopupMailItem.Data();
					m_ListData.Add(data);
				}
				data.Mails.Add(list[i]);
			}
		}

		// A support mail qualifies only if at least one attachment ID passes Item.IsValid. Each
		// one gets a row of its own after the life rows.
		var supportMails = App.User.Mailbox.Where(x => x.type == "support" && x.attachments.Where(y => Item.IsValid(y.ID)).Count() > 0)
									 .Where(x => x.inbox == true).ToList();
		for (var i = 0; i < supportMails.Count; i++)
		{
			var mail = supportMails[i];
			var data = new DeskPopupMailItem.Data();
			data.Mails.Add(mail);
			m_ListData.Add(data);
		}
	}

	public void Refresh()
	{
		RefreshData();
		RefreshView();
	}

	public void OnAcceptLifes(DeskPopupMailItem.Data data)
	{
		StartCoroutine(OnAcceptLifesCoroutine(data));
	}

	public IEnumerator OnAcceptLifesCoroutine(DeskPopupMailItem.Data data)
	{
		yield return App.MailboxManager.Accept(data.Mails);
		Refresh();
	}
	#endregion
}
