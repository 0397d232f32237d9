/*
 * Refreshes the lives HUD every frame, choosing one of four toggle states (unlimited, mail, full,
 * plus) in that priority and filling the timer and count texts. Its button opens whichever lives
 * UI matches the current state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;

public class LifePanel : BasePanel
{
	private const string FULL_LIFE_KEY = "int_life_map";
	
	private Animator m_Animator;
	public Animator Animator
	{
		get { return m_Animator != null
			? m_Animator
			: m_Animator = GetComponent<Animator>(); }
	}

	private TogglebleController m_TogglebleController;
	public TogglebleController TogglebleController
	{
		get { return m_TogglebleController != null
			? m_TogglebleController
			: m_TogglebleController = GetComponent<TogglebleController>(); }
	}
	
	[SerializeField]
	private TextMeshProUGUI textTimer;
	
	[SerializeField]
	private TextMeshProUGUI textCount;

	/// <summary>
	/// True when any inbox message carries an attachment whose ID is "Life".
	/// </summary>
	private bool m_HasLifesInMailbox
	{
		get
		{
			return App.User.Mailbox.Any(x =>
				x.inbox
				&& x.attachments.Any(y => y.ID == "Life"));
		}
	}

	public bool Paused { get; set; }

	private void Update()
	{
		UpdateView();
	}

	private void UpdateView()
	{
		if (App.User.NumLifesUnlim > 0)
		{
			TogglebleController.SetCurrentTogglable("UnlimLifes");
			// Remaining unlimited time is the per-unit timeout times the number of units, minus
			// the time since the start; for example, 3600 × 2 − 1000 = 6200.
			var timeLeft = (long)App.Data.Setting.LifeUnlimTimeout * (long)App.User.NumLifesUnlim - (App.Timestamp - App.User.LifeUnlimTimestamp);
			textTimer.text = FormatUtil.GetTimer2((int)timeLeft);
			
			return;
		}

		textCount.text = App.User.NumLifes.ToString();
		var time = (long)App.Data.Setting.LifeTimeout - (App.Timestamp - App.User.LifeTimestamp);
		textTimer.text = FormatUtil.GetTimer2((int)time);

		// The mail icon wins only when the user has no lives and lives are waiting in the mail;
		// the full state then replaces the timer with "limit/limit".
		if (m_HasLifesInMailbox && App.User.NumLifes == 0)
		{
			TogglebleController.SetCurrentTogglable("ShowMailIcon");
			return;
		}

		if (App.User.NumLifes >= App.Data.Setting.LifeLimit)
		{
			TogglebleController.SetCurrentTogglable("FullLifes");
			textTimer.text = string.Format("{0}/{1}", App.Data.Setting.LifeLimit, App.Data.Setting.LifeLimit);
			
			return;
		}

		TogglebleController.SetCurrentTogglable("ShowPlusIcon");
	}

	public void OpenLifeBank()
	{
		// First closes any shown popup. Otherwise it does nothing if the life popup is already
		// open, sends a user with no lives but mailed lives to the desk's mail section, and else
		// opens the life popup.
		UIBase.UIPopup popup = App.UI.GetTopmostPopup();
		
		if (popup != null && popup.IsShow)
		{
			popup.Close();
			return;
		}
		
		if (App.UI.Get<LifePopup>().IsShow)
		{
			return;
		}
		
		if (m_HasLifesInMailbox && App.User.NumLifes == 0)
		{
			DeskPopup deskPopup = App.UI.OpenPopup<DeskPopup>();
			deskPopup.CurrentSection = DeskPopup.Section.Mail;
			return;
		}
		
		App.UI.Get<LifePopup>().Open(LifePopup.SourceEnum.LivePanel);
	}
}
