using TMPro;
using UnityEngine;

/// <summary>
/// Число из цифр; показывается текстом на этом объекте, если он есть.
/// </summary>
public class UIDigits : MonoBehaviour
{
	private int m_Count;

	public int Count
	{
		get { return m_Count; }
		set
		{
			m_Count = value;
			var text = GetComponent<TextMeshProUGUI>();
			if (text != null)
			{
				text.text = value.ToString();
			}
		}
	}
}
