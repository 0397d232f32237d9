/*
 * Coins entry in the bank list: it keeps BankPopupItem's view update and lazily caches the first
 * child Image.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using UnityEngine.Purchasing;
using TMPro;

public class BankPopupCoinsItem : BankPopupItem
{
	[SerializeField] Sprite[]	m_Sprites;

	Image m_Image;
	public Image Image
	{
		get
		{
			if (m_Image != null)
			{
				return m_Image;
			}
			return m_Image = this.GetComponentInChildren<Image>();
		}
	}

	public override void UpdateView()
	{
		base.UpdateView();
    }
}
