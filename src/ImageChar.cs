/*
 * Shows the sprite mapped to a character. Setting Char looks up the first Chars entry for that
 * character. It shows that entry's icon or hides the image when no entry matches, so '~' hides the
 * image unless an entry for it exists.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ImageChar : MonoBehaviour
{
	[System.Serializable]
	public class CharView
	{
		public char Char;
		public Sprite Icon;
	}


	private Image m_Image;
	public Image Image
	{
		get { return m_Image != null ? m_Image : m_Image = GetComponent<Image> (); }
	}

	[SerializeField]
	private char m_Char = '~';
	public char Char
	{
		get { return m_Char; }
		set
		{
			m_Char = value;
			SetChar (value);
		}
	}

	public CharView[] Chars;

	/// <summary>
	/// Re-applies the stored character in the editor so the sprite follows inspector edits.
	/// </summary>
	void OnValidate () => Char = m_Char;

	public void SetChar (char c)
	{
		var charView = Chars.FirstOrDefault (x => x.Char == c);
		if (charView != null)
		{
			Image.enabled = true;
			Image.sprite = charView.Icon;
		}
		else
		{
			Image.enabled = false;
		}
	}
}
