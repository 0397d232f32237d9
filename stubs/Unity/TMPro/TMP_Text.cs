// Stand-in for TextMeshPro (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField,
// TMP_FontAsset, TextAlignmentOptions): texts keep what is set; sizes are simple estimates.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject { }

	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4610, Baseline = 2050
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
		public TMP_FontAsset font;
		public float fontSize = 36f;
		public bool enableAutoSizing;
		public bool richText = true;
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
		// Text without rich-text tags, as it would show.
		public string GetParsedText() { return richText ? Regex.Replace(m_text, "<[^>]*>", "") : m_text; }
		// Estimate: half an em a character, one line per newline.
		public float preferredWidth { get { float w = 0; foreach (string l in GetParsedText().Split('\n')) w = Math.Max(w, l.Length * fontSize * 0.5f); return w; } }
		public float preferredHeight { get { return GetParsedText().Split('\n').Length * fontSize * 1.2f; } }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text
	{
		public int sortingOrder;
	}

	public class TMP_InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		public TMP_Text textComponent;
		public int characterLimit;
		[SerializeField] string m_Text = "";
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == m_Text) return;
				m_Text = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}
		public void SetTextWithoutNotify(string value) { m_Text = value ?? ""; if (textComponent != null) textComponent.text = m_Text; }
	}
}
