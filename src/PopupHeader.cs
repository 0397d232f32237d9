/*
 * Stores header text and copies it into every TextMeshProUGUI on the direct children of this
 * object; OnValidate reapplies the stored value after inspector edits.
 */
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Компонент для установки текста в шапку попапа.
/// </summary>
using UnityEngine;

public class PopupHeader : MonoBehaviour
{
	[SerializeField]
	private string m_Text;

	public string Text
	{
		get
		{
			return m_Text;
		}
		set
		{
			m_Text = value;
			// Iterating a Transform visits direct children only, not deeper descendants.
			foreach (Transform child in transform)
			{
				var textMeshProUGUI = child.GetComponent<TextMeshProUGUI>();
				if (textMeshProUGUI != null)
				{
					textMeshProUGUI.text = m_Text;
				}
			}
		}
	}

	private void OnValidate()
	{
		Text = m_Text;
	}
}
