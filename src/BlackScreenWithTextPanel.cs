/*
 * Shows a full-screen dark panel that writes out a phrase, then slides an instruction line into
 * view and waits for a click before running a callback. ShowValue sets the alpha of the background
 * and the written text, and of the instruction text only when
 * IncludeTextInstructionAlphaInShowValue is set. ShowTextValue passes the writing progress to the
 * TextWriter. OnValidate sends the serialized values through the setters, so edits in the
 * inspector appear at once.
 */
using System;
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlackScreenWithTextPanel : BasePanel
{
	[FoldoutGroup("View", 0), SerializeField]
	private TextWriter m_ShowText;

	[FoldoutGroup("View", 0), SerializeField]
	private TextMeshProUGUI m_InstructionText;

	[FoldoutGroup("View", 0), SerializeField]
	private Image m_BackgroundImage;

	private TextMeshProUGUI m_ShowTextMeshProUGUI;

	[SerializeField]
	private string m_Text;

	[Range(0f, 1f), SerializeField]
	private float m_ShowValue = 1f;

	/// <summary>
	/// When false, ShowValue leaves the instruction text's alpha alone, so the white set by
	/// PlayCoroutine is not overwritten by a fade.
	/// </summary>
	public bool IncludeTextInstructionAlphaInShowValue;

	[Range(0f, 1f), SerializeField]
	private float m_ShowTextValue = 1f;

	public TextMeshProUGUI ShowTextMeshProUGUI
	{
		get
		{
			TextMeshProUGUI result;
			if (this.m_ShowTextMeshProUGUI != null)
			{
				result = this.m_ShowTextMeshProUGUI;
			}
			else
			{
				// Looks up the TextMeshProUGUI on the writer's object on first access and caches
				// it for later calls.
				result = (this.m_ShowTextMeshProUGUI = this.m_ShowText.GetComponent<TextMeshProUGUI>());
			}
			return result;
		}
	}

	public string Text
	{
		get
		{
			return this.m_Text;
		}
		set
		{
			this.m_Text = value;
			this.m_ShowText.CurrentText = value;
		}
	}

	public float ShowValue
	{
		get
		{
			return this.m_ShowValue;
		}
		set
		{
			this.m_ShowValue = value;
			Color backgroundColor = this.m_BackgroundImage.color;
			Color instructionColor = this.m_InstructionText.color;
			Color showTextColor = this.ShowTextMeshProUGUI.color;
			// All three colors take the same alpha. For example, ShowValue 0.5 makes the
			// background and the text half transparent, and the instruction too only if the flag
			// is set.
			backgroundColor.a = this.m_ShowValue;
			instructionColor.a = this.m_ShowValue;
			showTextColor.a = this.m_ShowValue;
			this.m_BackgroundImage.color = backgroundColor;
			this.ShowTextMeshProUGUI.color = showTextColor;
			if (this.IncludeTextInstructionAlphaInShowValue)
			{
				this.m_InstructionText.color = instructionColor;
			}
		}
	}

	public float ShowTextValue
	{
		get
		{
			return this.m_ShowTextValue;
		}
		set
		{
			this.m_ShowTextValue = value;
			// The Range attribute keeps this between 0 and 1 when it is edited in the inspector.
			this.m_ShowText.Percent = this.m_ShowTextValue;
		}
	}

	private void OnEnable()
	{
		// Both texts stop being UI raycast targets, so they do not catch clicks meant for what
		// lies under them.
		this.m_InstructionText.raycastTarget = false;
		this.m_ShowText.GetComponent<TextMeshProUGUI>().raycastTarget = false;
	}

	private void OnValidate()
	{
		this.ShowValue = this.m_ShowValue;
		this.Text = this.m_Text;
		this.ShowTextValue = this.m_ShowTextValue;
	}

	public void Play(string text, Action callback = null)
	{
		this.Text = text;
		// Text is set before the coroutine starts, so PlayWriting writes the new phrase.
		base.StartCoroutine(this.PlayCoroutine(callback));
	}

	private IEnumerator PlayCoroutine(Action callback = null)
	{
		// The instruction starts 40 units below its anchor. After the writing ends it tweens to 40
		// above in 0.35 s, and OutBack makes it overshoot slightly.
		this.m_InstructionText.rectTransform.anchoredPosition = new Vector2(0f, -40f);
		yield return this.m_ShowText.PlayWriting();
		this.m_InstructionText.color = Color.white;
		yield return this.m_InstructionText.rectTransform.DOAnchorPos(new Vector2(0f, 40f), 0.35f, false).SetEase(Ease.OutBack, 1f).WaitForCompletion();
		// Waits for a left mouse press. A null callback just lets the coroutine end.
		yield return new WaitUntil(delegate()
		{
			return Input.GetMouseButtonDown(0);
		});
		if (callback != null)
		{
			callback();
		}
	}
}
