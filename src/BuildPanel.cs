/*
 * Lets the player choose a visual variant for a decor object on the map. Open fills one item
 * button for each state after state 0 and preselects state 1 when nothing is placed yet. It
 * returns a Promise. Each item click switches the object's state, refocuses the camera and appends
 * the index to Sequence. OnAcceptClick plays effects and runs a BuildTask with the chosen variant,
 * then closes the panel and fulfills the promise. The promise's Then handler clears CurrentPromise
 * and removes the outside-click check, so OnAcceptClick must come after Open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BuildPanel : BasePanel
{
	private BuildPanel()
	{
		// Sequence is created here, so Open can Clear it without a null check.
		this.Sequence = new List<int>();
	}

	/// <summary>
	/// Holds the state indices chosen in this session, in order and with repeats: the automatic 1
	/// when the object starts empty, then one entry per item click.
	/// </summary>
	public List<int> Sequence { get; private set; }

	private void CheckClickPosition()
	{
		// Tests whether the click's screen point falls inside the panel's rect, using the canvas
		// camera. A click outside gives the accept button a punch-scale. Killing the tweens and
		// resetting the scale first keeps repeated clicks from stacking tweens and drifting the
		// size, and turning off the Animator stops it from overriding the scale.
		bool inside = RectTransformUtility.RectangleContainsScreenPoint(base.rectTransform, Input.mousePosition, base.GetComponentInParent<Canvas>().worldCamera);
		if (!inside)
		{
			this.view.acceptButton.transform.localScale = Vector3.one;
			this.view.acceptButton.transform.DOKill(false);
			this.view.acceptButton.GetComponent<Animator>().enabled = false;
			this.view.acceptButton.transform.DOPunchScale(Vector3.one * 0.1f, 0.25f, 2, 1f).OnComplete(delegate()
			{
				this.view.acceptButton.GetComponent<Animator>().enabled = false;
			});
		}
	}

	protected override IEnumerator Show()
	{
		// Each overlay panel is required with this panel as the requester. Hide releases them
		// through ResetAll(this).
		App.UI.Get<MattePanel>().Require(this, -1, false);
		App.UI.Get<LifePanel>().Require(this, -1, false);
		App.UI.Get<CoinPanel>().Require(this, -1, false);
		App.UI.Get<ScorePanel>().Require(this, -1, false);
		App.UI.Get<SettingsPanel>().Require(this, -1, false);
		App.UI.Get<QuestsPanel>().Require(this, -1, false);
		App.UI.Get<StartPanel>().Require(this, -1, false);
		return base.Show();
	}

	protected override IEnumerator Hide()
	{
		App.UI.ResetAll(this);
		return base.Hide();
	}

	public Promise Open(MapObjectStateble statable)
	{
		this.Open();
		// Turns off the glow on the previously edited object before switching to the new one.
		if (this.m_CurrentStatable != null)
		{
			this.m_CurrentStatable.PlayGlowAnimation(false);
		}
		App.OnDecorRestoreBegin.Invoke(statable.DecorID);
		this.Sequence.Clear();
		// The index is captured before the automatic switch to state 1 below, so OnAcceptClick can
		// tell a first placement (0) from a change.
		this.m_PrevStateIndex = statable.CurrentStateIndex;
		this.m_CurrentStatable = statable;
		if (statable.DecorID == "Room/Bed" && statable.CurrentStateIndex == 0)
		{
			// The bed's arrow hint appears 0.25 s later, and the true makes the delay ignore the
			// time scale. An item click hides the arrow through the animator trigger, and accept
			// deactivates it.
			DOVirtual.DelayedCall(0.25f, delegate()
			{
				this.view.ArrowAnimation.gameObject.SetActive(true);
			}, true);
		}
		// When the current state carries its own MapObjectStateble and the state's Animator has
		// both "Appear" and "1" clips, the nested object's animator is reset to "0".
		if (this.m_PrevStateIndex != 0 && this.m_CurrentStatable.CurrentState.GetComponent<MapObjectStateble>() != null && this.m_CurrentStatable.CurrentState.Animator.GetAnimationClip("Appear") != null && this.m_CurrentStatable.CurrentState.Animator.GetAnimationClip("1") != null)
		{
			this.m_CurrentStatable.CurrentState.GetComponent<MapObjectStateble>().Animator.Play("0");
		}
		// State 0 has no button, so item i-1 shows state i. With 4 states, items 0 to 2 are
		// filled, so items needs at least States.Count - 1 entries.
		for (int i = 1; i < statable.States.Count; i++)
		{
			BuildPanelItem item = this.view.items[i - 1];
			MapObjectState currentState = statable.States[i];
			item.view.image.sprite = currentState.Icon;
			item.view.image.SetNativeSize();
			item.view.imageActive.enabled = false;
			item.view.button.onClick.RemoveAllListeners();
			// Old listeners are removed first, so buttons reused across Opens fire only for the
			// current object. The closure captures this pass's item and currentState. The object
			// glows again only when SetStateIndex actually changed the index.
			item.view.button.onClick.AddListener(delegate()
			{
				this.ResetItems();
				item.IsActive = true;
				int previousIndex = statable.CurrentStateIndex;
				statable.SetStateIndex(currentState.Index, true);
				if (previousIndex != statable.CurrentStateIndex)
				{
					statable.PlayGlowAnimation(true);
				}
				App.MapManager.FocusTo(currentState.Parent.FocusPointGlobal, -1f);
				App.MapManager.FocusZoomToDefault();
				this.view.ArrowAnimation.GetComponent<Animator>().SetTrigger("Hide");
				this.Sequence.Add(currentState.Index);
			});
		}
		App.MapManager.FocusTo(statable.FocusPointGlobal, -1f);
		App.MapManager.FocusZoomToDefault();
		// An empty object gets state 1 at once, so the panel never shows with nothing selected,
		// and Sequence records that choice.
		if (statable.CurrentStateIndex == 0)
		{
			this.Sequence.Add(1);
			this.m_NeedToPlayPlacing = true;
			statable.SetStateIndex(1, true);
		}
		// State k maps to item k-1. At this point the state is at least 1, unless SetStateIndex
		// refused the change.
		this.view.items[statable.CurrentStateIndex - 1].IsActive = true;
		statable.PlayGlowAnimation(true);
		// The handler is added on each Open and removed only by the promise's Then handler once it
		// is fulfilled.
		App.UI.OnClick += this.CheckClickPosition;
		this.CurrentPromise = new Promise();
		this.CurrentPromise.Then(delegate()
		{
			this.CurrentPromise = null;
			App.UI.OnClick -= this.CheckClickPosition;
		}, null);
		return this.CurrentPromise;
	}

	private void ResetItems()
	{
		this.view.items.ForEach(delegate(BuildPanelItem x)
		{
			x.view.imageActive.enabled = false;
		});
	}

	public void OnAcceptClick()
	{
		this.view.ArrowAnimation.gameObject.SetActive(false);
		this.m_CurrentStatable.PlayGlowAnimation(false);
		// A state below 1 means nothing is chosen. The items punch one after another, 0.05 s apart
		// (item 3 starts at 0.15 s), and no build runs, even though the glow and the arrow are
		// already off.
		if (this.m_CurrentStatable.CurrentStateIndex < 1)
		{
			for (int i = 0; i < this.view.items.Count; i++)
			{
				Transform itemTransform = this.view.items[i].transform;
				itemTransform.DOKill(false);
				itemTransform.localScale = Vector3.one;
				itemTransform.DOPunchScale(Vector3.one * 0.1f, 0.25f, 2, 1f).SetDelay(i * 0.05f);
			}
			return;
		}
		// A first placement from empty plays the appearing effect, and a change of an existing
		// variant plays the changing effect.
		if (this.m_PrevStateIndex == 0)
		{
			this.m_CurrentStatable.CurrentState.PlayAppearingSpineFX();
		}
		else if (this.m_PrevStateIndex != 0)
		{
			this.m_CurrentStatable.CurrentState.PlayChangingSpineFX();
		}
		if (this.m_PrevStateIndex != 0 && this.m_CurrentStatable.CurrentState.GetComponent<MapObjectStateble>() != null && this.m_CurrentStatable.CurrentState.Animator.GetAnimationClip("Appear") != null && this.m_CurrentStatable.CurrentState.Animator.GetAnimationClip("1") != null)
		{
			MapObjectStateble stateStatable = this.m_CurrentStatable.CurrentState.GetComponent<MapObjectStateble>();
			// A nested object is set to the parent's index, unless the nested one is still at
			// state 0.
			if (stateStatable.CurrentStateIndex != 0)
			{
				stateStatable.SetStateIndex(this.m_CurrentStatable.CurrentStateIndex, true);
			}
		}
		// BuildTask takes a zero-based variant, so state 2 is sent as 1. The panel closes before
		// the promise is fulfilled.
		App.Do<BuildTask>().SetDecor(this.m_CurrentStatable.DecorID, this.m_CurrentStatable.CurrentStateIndex - 1).Begin().Then(delegate()
		{
			this.Close();
			this.CurrentPromise.Fulfill();
		}, null);
	}

	public BuildPanel.View view;

	private MapObjectStateble m_CurrentStatable;

	private int m_PrevStateIndex;

	/// <summary>
	/// Set by Open and set back to null when it is fulfilled. OnAcceptClick calls Fulfill on it
	/// directly.
	/// </summary>
	public Promise CurrentPromise;

	private bool m_NeedToPlayPlacing;

	[Serializable]
	public class View
	{
		public List<BuildPanelItem> items;

		public Button acceptButton;

		public GameObject ArrowAnimation;
	}
}
