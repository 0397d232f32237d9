// Stand-in for TextMeshPro (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField,
// TextAlignmentOptions): texts keep what is set; sizes are simple estimates.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4610, Baseline = 2050
	}

	// Not abstract here, so that a serialized TMP_Text field can get a placeholder.
	public class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
		public float fontSize = 36f;
		public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
		public int maxVisibleCharacters = 99999;
		public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
		public void SetText(string sourceText) { text = sourceText; }
		// TMP's SetText(format, args): {0}, {1:2} (2 decimals) and so on.
		public void SetText(string sourceText, params float[] args)
		{
			text = Regex.Replace(sourceText ?? "", @"\{(\d+)(?::(\d+))?\}", m =>
			{
				int i = int.Parse(m.Groups[1].Value);
				if (i >= args.Length) return m.Value;
				return m.Groups[2].Success ? args[i].ToString("F" + m.Groups[2].Value) : args[i].ToString();
			});
		}
		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
		string Shown { get { return Regex.Replace(m_text, "<[^>]*>", ""); } }
		// Estimate: half an em a character, one line per newline.
		public float preferredWidth { get { float w = 0; foreach (string l in Shown.Split('\n')) w = Math.Max(w, l.Length * fontSize * 0.5f); return w; } }
	}

	public class TextMeshProUGUI : TMP_Text { }

	// The world-space text: not a UI raycast target.
	public class TextMeshPro : TMP_Text
	{
		public TextMeshPro() { raycastTarget = false; }
	}

	public class TMP_InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		[SerializeField] string m_Text = "";
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (v == m_Text) return;
				m_Text = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
