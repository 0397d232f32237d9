using System.Collections;
using UnityEngine;

/// <summary>
/// Панель: показывается и прячется по запросам Require (см. UIBase.UIPanel).
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class BasePanel : UIBase.UIPanel
{
	/// <summary>
	/// The named form of a request: None withdraws it, Show asks for the panel.
	/// </summary>
	public enum State
	{
		None,
		Show
	}

	/// <summary>
	/// 1 shows, -1 hides, -2 hides over any 1 (also one re-made every frame), 0 withdraws this
	/// owner's request. Immediately skips the show or hide animation.
	/// </summary>
	public void Require(object owner, int value, bool immediately = false)
	{
		Request(owner, value, immediately);
	}

	/// <summary>
	/// Without a state, Require(owner) withdraws the owner's request, as Require(owner, 0) does.
	/// </summary>
	public void Require(object owner, State state = State.None, bool immediately = false)
	{
		Request(owner, (int)state, immediately);
	}

	public void Open()
	{
		Require(this, 1);
	}

	public void Close()
	{
		Require(this, 0);
	}

	public float alpha
	{
		get { return canvasGroup.alpha; }
		set { canvasGroup.alpha = value; }
	}

	public bool blocksRaycasts
	{
		get { return canvasGroup.blocksRaycasts; }
		set { canvasGroup.blocksRaycasts = value; }
	}

	protected override IEnumerator Show()
	{
		return PlayCustom(true, !Immediately);
	}

	protected override IEnumerator Hide()
	{
		return PlayCustom(false, !Immediately);
	}

	/// <summary>
	/// Plays the animator's "Show" or "Hide" state; without an animator, or not animated, it is
	/// immediate.
	/// </summary>
	protected virtual IEnumerator PlayCustom(bool active, bool animate)
	{
		if (animate)
		{
			yield return PlayAndWaitForComplete(active ? "Show" : "Hide");
		}
	}


	/// <summary>
	/// Moves the panel to x, the place its show and hide animations run at.
	/// </summary>
	public void SetAnimationPositionX(float x)
	{
		rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
	}
}
