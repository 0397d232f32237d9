/*
 * Plays the intro screen. DoPlay runs the "Show" animation: a first click reveals a pulsing footer
 * early, and a second click ends the intro at once. Otherwise the footer appears when the
 * animation ends, and the intro then waits for a click. FooterShowValue maps 0 to 1 onto the
 * footer's vertical slide, and DoClose releases the panels required here.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IntroPanel : BasePanel
{
	public Animator Animator
	{
		get
		{
			Animator result;
			if (this.m_Animator != null)
			{
				result = this.m_Animator;
			}
			else
			{
				result = (this.m_Animator = base.GetComponent<Animator>());
			}
			return result;
		}
	}

	public float FooterShowValue
	{
		get
		{
			return this.m_FooterShowValue;
		}
		set
		{
			this.m_FooterShowValue = value;
			// The value is eased with InOutSine and then lerped, so 0 gives y -50, 0.5 gives y 0
			// and 1 gives y 50.
			float eased = DOVirtual.EasedValue(0f, 1f, value, Ease.InOutSine);
			this.m_Footer.anchoredPosition = new Vector2(0f, Mathf.Lerp(-50f, 50f, eased));
		}
	}

	private void OnValidate()
	{
		this.FooterShowValue = this.m_FooterShowValue;
	}

	public IEnumerator DoPlay()
	{
		int numClicks = 0;
		App.UI.Get<IntroPanel>().Require(this, 1, false);
		this.Animator.Play("Show", 0, 0f);
		// Yields one frame before reading the state length, so the animator has entered "Show".
		yield return null;
		float timer = 0f;
		float animationLength = this.Animator.GetCurrentAnimatorStateInfo(0).length;
		while (timer < animationLength)
		{
			if (Input.GetMouseButtonDown(0))
			{
				// The first click starts the footer alongside the animation and play continues.
				// The second click exits straight away and skips the final wait for a click.
				if (numClicks == 0)
				{
					base.StartCoroutine(this.ShowFooter());
				}
				if (numClicks == 1)
				{
					yield break;
				}
				numClicks++;
			}
			timer += Time.deltaTime;
			yield return null;
		}
		// With no click during the animation, the footer is shown now and awaited. With one click
		// it is already running. Either way a further click ends the intro.
		if (numClicks == 0)
		{
			yield return this.ShowFooter();
		}
		yield return new WaitUntil(delegate()
		{
			return Input.GetMouseButtonDown(0);
		});
		yield break;
	}

	public IEnumerator ShowFooter()
	{
		TextMeshProUGUI text = this.m_Footer.GetComponentInChildren<TextMeshProUGUI>();
		// The fade repeats without end (-1 loops) between the current alpha and 0.7. The coroutine
		// waits only for the 0.35 s slide.
		text.DOFade(0.7f, 0.45f).SetLoops(-1, LoopType.Yoyo);
		yield return DOVirtual.Float(0f, 1f, 0.35f, delegate(float v)
		{
			this.FooterShowValue = v;
		}).WaitForCompletion();
		yield break;
	}

	public void DoClose()
	{
		App.UI.ResetAll(this);
	}

	private Animator m_Animator;

	[SerializeField]
	private RectTransform m_Footer;

	[Range(0f, 1f), SerializeField]
	private float m_FooterShowValue;
}
