/*
 * Draws one row of up to several life mails, either lives received or lives requested. The row
 * takes the state from the first mail's type. The Item setter builds a friend profile per mail,
 * sets the type, which toggles the matching button and icon, and fills the title, count and friend
 * avatars. A click either shows a tutorial message or asks the mail section to accept the whole
 * group.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class DeskPopupSectionMailItemLifes : Toggleble, IInfinityScrollItem
{
	public enum MailItemLifesType : int
	{
		Receive,
		Send
	}

	#region Variables
	private DeskPopupMailItem.Data data;

	#region Util views
	[SerializeField] private MailItemLifesType m_CurrentType;
	public List<SocialProfile> Friends;
	[FoldoutGroup("View"), SerializeField] private Image m_IconImage;
	[FoldoutGroup("View"), SerializeField] private Image[] m_FriendsIcons;
	[FoldoutGroup("View"), SerializeField] private Translater m_TitleText;
	[FoldoutGroup("View"), SerializeField] private TextMeshProUGUI m_LifesCountText;
    #endregion

	#region Button
	[FoldoutGroup("Receive"), SerializeField] private Button m_ReceiveButton;
	[FoldoutGroup("Receive"), SerializeField] private Sprite m_ReceiveIcon;
	[FoldoutGroup("Send"), SerializeField] private Button m_SendButton;
	[FoldoutGroup("Send"), SerializeField] private Sprite m_SendIcon;
	#endregion

	private const string RECEIVE_FROM_SEVERAL_FRIENDS = "int_mail_lives_several";
	private const string RECEIVE_FROM_ONE_FRIEND = "int_mail_lives_one";
	private const string SEND_TO_SEVERAL_FRIENDS = "int_mail_lives_request_several";
	private const string SEND_TO_ONE_FRIEND = "int_mail_lives_request_one";
	#endregion

	#region IInfinityScrollItem methods
	public object Item
	{
		get
		{
			return data;
		}

		set
		{
			if (data != value)
			{
				data = (DeskPopupMailItem.Data)value;
				// Gives one profile per mail, in the same order as the mails, so Friends.Count
				// equals the number of mails in the row.
				Friends = data.Mails.Select(x => App.SocialManager.GetProfileOrUnknown(x.userId)).ToList();

				//Type
				CurrentType = (MailItemLifesType)(data.Mails[0].type == "life" ? 0 : 1);

				//Views
				UpdateView();
			}
		}
	}
	#endregion

	#region Methods
	public MailItemLifesType CurrentType
	{
		get
		{
			return m_CurrentType;
		}
		set
		{
			m_CurrentType = value;
			//GameObject for Send
			m_SendButton.gameObject.SetActive(false);
			//GameObject for Receive
			m_ReceiveButton.gameObject.SetActive(false);

			if (m_CurrentType == MailItemLifesType.Receive)
			{
				m_ReceiveButton.gameObject.SetActive(true);
				m_IconImage.sprite = m_ReceiveIcon;
			}
			else if (m_CurrentType == MailItemLifesType.Send)
			{
				m_SendButton.gameObject.SetActive(true);
				m_IconImage.sprite = m_SendIcon;
			}

			m_IconImage.SetNativeSize();
		}
	}

	[Button]
	private void UpdateView()
	{
		// Reassigning runs the setter again, which resyncs buttons and icon with the serialized
		// value when this is invoked from the inspector button.
		CurrentType = m_CurrentType;

		//Text
		if (m_CurrentType == MailItemLifesType.Receive)
		{
			// A count of zero or one picks the single-friend key.
			m_TitleText.Key = Friends.Count <= 1 ? RECEIVE_FROM_ONE_FRIEND : RECEIVE_FROM_SEVERAL_FRIENDS;
		}
		else if (m_CurrentType == MailItemLifesType.Send)
		{
			m_TitleText.Key = Friends.Count <= 1 ? SEND_TO_ONE_FRIEND : SEND_TO_SEVERAL_FRIENDS;
		}

		// Only the first friend's name is passed as a title argument.
		if (Friends.Count > 0)
			m_TitleText.Args = new string[] { Friends[0].Name };
		
		m_TitleText.Translate();

		//Count
		m_LifesCountText.text = Mathf.Clamp(Friends.Count, 1, m_FriendsIcons.Length).ToString();

		// All avatar holders are hidden, then the first min(Friends.Count, slots) are shown. A
		// missing photo falls back to the default photo.
		foreach (var icon in m_FriendsIcons)
			icon.transform.parent.gameObject.SetActive(false);

		for (var i = 0; i < m_FriendsIcons.Length; i++)
		{
			if (Friends.Count > i)
			{
				var friend = Friends[i];
				var icon = m_FriendsIcons[i];
				icon.transform.parent.gameObject.SetActive(true);
				icon.sprite = friend.Photo != null ? friend.Photo : App.SocialManager.DefaultUserPhoto;
			}
		}
	}
	#endregion

	#region UI
	public void OnClick()
	{
		if (data.Mails[0].type == "life")
		{
			// For received lives, a player who still has lives or unlimited lives gets a centered
			// fullscreen message and nothing is accepted. Requests, and players with no lives, go
			// on to acceptance.
			if (App.User.NumLifes > 0 || App.User.NumLifesUnlim > 0)
			{
				var tutorPanel = App.UI.Get<TutorPanel>();
				tutorPanel.Open(new TriggerActionTutor.Info()
				{
					Shade = new TriggerActionTutor.ShadeData()
					{
						Position = TriggerActionTutor.ShadeData.ShadePosition.Fullscreen,
					},
					Message = new TriggerActionTutor.MessageData()
					{
						Message = "int_life_text",
						Anchor = TriggerActionTutor.MessageData.MessageAnchor.Center,
					},
					Cancel = TriggerActionTutor.CancelAction.OnClick
				});
				return;
			}
		}
		// The mail section is looked up on the DeskPopup's own GameObject.
		App.UI.Get<DeskPopup>().GetComponent<DeskPopupSectionMail>().OnAcceptLifes(data);
	}
	#endregion
}
