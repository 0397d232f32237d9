/*
 * One section of DeskPopup. It sits on the same GameObject, which is how DeskPopup finds it with
 * GetComponents. The IsActive setter shows or hides the section's tab, header, sticker, items and
 * character through Open and Close.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(DeskPopup))]
public class DeskPopupSection : MonoBehaviour
{
	public DeskPopup.Section				SectionName;

	[SerializeField] protected DeskPopupTab	m_Tab;
	[SerializeField] protected RectTransform m_Header;
	[SerializeField] protected Image		m_Sticker;
	[SerializeField] protected GameObject	m_ItemsContainer;
	[SerializeField] protected RectTransform	m_Character;

	[SerializeField]	private bool		m_IsActive;
	private bool		m_IsValidating;

	public bool IsActive
	{
		get { return m_IsActive; }
		set
		{
			// Setting the same value does nothing, unless m_IsValidating is set, in which case
			// Open or Close always runs.
			if (!m_IsValidating && m_IsActive == value)
				return;

			m_IsActive = value;
			if (m_IsActive)
			{
				Open();
			}
			else
			{
				Close();
			}
		}
	}

	/// <summary>
	/// Virtual, so subclasses can add their own open behaviour on top of the shared show and hide.
	/// </summary>
	public virtual void Open()
	{
		m_Tab.IsActive = true;
		m_Header.gameObject.SetActive(true);
		m_Sticker.gameObject.SetActive(true);
		m_ItemsContainer.gameObject.SetActive(true);
		m_Character.gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		m_Tab.IsActive = false;
		m_Header.gameObject.SetActive(false);
		m_Sticker.gameObject.SetActive(false);
		m_ItemsContainer.gameObject.SetActive(false);
		m_Character.gameObject.SetActive(false);
	}
}
