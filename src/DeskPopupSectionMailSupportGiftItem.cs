/*
 * Shows a support mail row built from the first mail's attachments. One attachment gets its own
 * icon and amount. Several get a generic gift icon. A click accepts the mail, then either shoots
 * coins or opens a gift popup with all items, and finally rebuilds the mail list.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class DeskPopupSectionMailSupportGiftItem : Toggleble, IInfinityScrollItem
{
	[System.Serializable]
	public class ItemIcon
	{
		public Item.Enum Item;
		public Sprite Sprite;
	}

	#region Variables
	private DeskPopupMailItem.Data data;

	#region Util views
	[FoldoutGroup("View"), SerializeField] private Image m_IconImage;
	[FoldoutGroup("View"), SerializeField] private TextMeshProUGUI m_TitleText;
	[FoldoutGroup("View"), SerializeField] private TextMeshProUGUI m_CountText;
	[FoldoutGroup("View"), SerializeField] private TextMeshProUGUI m_CountTextForCoins;
	#endregion

	[FoldoutGroup("View"), SerializeField] private Button m_AcceptButton;
	[FormerlySerializedAs("ItemIcons")]
	[FoldoutGroup("Parametrs"), SerializeField] private ItemIcon[] m_ItemIcons;
	[FoldoutGroup("Parametrs"), SerializeField] private Sprite m_GiftIcon;
	[DisableInPlayMode, DisableInEditorMode, SerializeField] private List<Quantity> m_Items = new List<Quantity>();
	#endregion

	#region IInfinityScrollItem methods
	/// <summary>
	/// Implemented explicitly, so it is reachable only through IInfinityScrollItem. It copies the
	/// first mail's attachments into m_Items before drawing.
	/// </summary>
	object IInfinityScrollItem.Item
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
				//Type
				m_Items.Clear();
				m_Items.AddRange(data.Mails[0].attachments);

				//Views
				UpdateView();
			}
		}
	}
	#endregion

	#region Methods
	[Button]
	public void UpdateView()
	{
		if (m_Items.Count == 1)
		{
			var item = m_Items[0];
			// Icons are matched by enum name against the attachment ID. An ID with no entry falls
			// back to the gift icon.
			var icon = m_ItemIcons.FirstOrDefault(x => x.Item.ToString() == item.ID);
			m_IconImage.sprite = icon == null ? m_GiftIcon : icon.Sprite;
			m_CountText.text = item.Amount.ToString();
			m_CountTextForCoins.text = item.Amount.ToString();
			if (item.ID == "Life_Unlim")
				m_CountText.text = FormatUtil.GetLocalizedTimer(item.Amount * App.Data.Setting.LifeUnlimTimeout, true);
			// Coins use their own text field, and the regular count holder is hidden for them.
			var isCoin = item.ID == "Coin";
			m_CountText.transform.parent.gameObject.SetActive(!isCoin);
			m_CountTextForCoins.gameObject.SetActive(isCoin);
		}
		else
		{
			// With several attachments, or none, only the gift icon shows and both counts are
			// hidden.
			m_IconImage.sprite = m_GiftIcon;
			m_CountText.transform.parent.gameObject.SetActive(false);
			m_CountTextForCoins.gameObject.SetActive(false);
		}
		m_TitleText.text = data.Mails[0].message;
	}
	#endregion

	#region UI
	public void OnClick()
	{
		StartCoroutine(GiveGift());
		Debug.Log("Получай подарочек");
	}

	private IEnumerator GiveGift()
	{
		// The mail is accepted before any reward feedback plays.
		yield return App.MailboxManager.Accept(data.Mails);

		if (m_Items.Count == 1)
		{
			var item = m_Items[0];
			if (item.ID == "Coin")
			{
				// Coins fly from the accept button's position, and the list refresh waits for that
				// to finish.
				yield return App.UI.Get<MoneyPanel>().ShootCoinFrom(m_AcceptButton.transform.position, 5, 1.15f, true);
			}
		}
		else
		{
			var item = m_Items[0];
			App.UI.Get<GiftPopup>().Open(m_Items);
		}

		// Rebuilding the list removes this row, since the accepted mail no longer qualifies.
		App.UI.Get<DeskPopup>().GetComponent<DeskPopupSectionMail>().Refresh();
	}
	#endregion
}
