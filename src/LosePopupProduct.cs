/*
 * Shows a product sprite with a count of up to two digits drawn by ImageChar slots, plus an
 * optional plus sign. Setting Count redraws the digits.
 */
using UnityEngine;
using UnityEngine.UI;

public class LosePopupProduct : MonoBehaviour
{
	private Image m_Image;
	public Image Image
	{
		get { return m_Image != null ? m_Image : m_Image = GetComponent<Image> (); }
	}

	[SerializeField]
	private ImageChar m_ImageChar1;
	[SerializeField]
	private ImageChar m_ImageChar2;
	[SerializeField]
	private Image m_PlusImage;
	[SerializeField]
	private int m_Count;

	public int Count
	{
		get { return m_Count; }
		set
		{
			m_Count = value;
			SetCount (value);
		}
	}

	public void SetView (Sprite sprite, int count, bool isPlus)
	{
		Image.sprite = sprite;
		Image.SetNativeSize ();
		m_PlusImage.enabled = isPlus;
		Count = count;
	}

	void SetCount (int count)
	{
		// Counts clamp to 0–99. Counts of 0 or 1 blank both slots with '~'. The value 7 fills only
		// the second slot ('~','7'), 42 gives '4','2', and 150 shows 99.
		count = Mathf.Clamp (count, 0, 99);
		if (count <= 1)
		{
			m_ImageChar1.Char = '~';
			m_ImageChar2.Char = '~';
		}
		else if (count < 10)
		{
			m_ImageChar1.Char = '~';
			m_ImageChar2.Char = count.ToString ()[0];
		}
		else
		{
			m_ImageChar1.Char = count.ToString ()[0];
			m_ImageChar2.Char = count.ToString ()[1];
		}
	}
}
