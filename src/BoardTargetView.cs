/*
 * Shows one level goal as an icon with a remaining count. Refresh binds a target, picks its sprite
 * from TargetViews, and hides the whole view when the target is null. Change punches the icon and
 * rewrites the label with the count parsed from it plus the delta. Any count at or below zero
 * switches to Good status, which hides the number, shows the status image and sets the animator's
 * IsGood flag every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine.UI;
using Sirenix.OdinInspector;

[Serializable]
public class TargertView {
	public BoardObjectType Type;
	public int Counter;
	public Sprite Sprite;
}

public class BoardTargetView : MonoBehaviour {
	public List<TargertView> TargetViews;
	public Image Image;
	public Image ImageStatus;
	public Animator Animator;
	public TextMeshProUGUI Text;
	public bool IsPunching;
	public Status status;

	public enum Status {
		None, Good, Bad
	}

	public BoardTarget Target { get; set; }

	public int Count { get {
			// The label text is the only place the count is stored, so Change depends on it
			// holding an integer; int.Parse throws otherwise.
			return int.Parse(Text.text);
		}}

	private Sprite GetSpriteFor(BoardTarget target) {
		// Only chips are matched on their counter; every other type looks up the entry whose
		// Counter is 0.
		var counter = target.type == BoardObjectType.Chip ? target.counter : 0;
		var res = TargetViews.Find(x => x.Type == target.type && x.Counter == counter);
		return res == null ? null : res.Sprite;
	}

	public void Refresh(BoardTarget target) {
	  Target = target;
		if (target != null) {
		  gameObject.SetActive(true);
			Image.sprite = GetSpriteFor(target);
			RefreshText(target.amount);
			SetStatus(Status.None);
		} else {
			gameObject.SetActive(false);
		}
	}

	public void RefreshText(int counter) {
		Image.enabled = true;
		Text.text = counter.ToString();

		if (counter <= 0) {
			this.SetStatus(Status.Good);
		}
	}

	public void Change(int delta) {
		this.Punch();
		RefreshText(Count + delta);
	}

	public void Punch() {
		// A punch requested while another is running is dropped; the tween's OnComplete clears the
		// flag.
		if (IsPunching) return;
		IsPunching = true;
		Image.transform.DOPunchScale(-0.1f * Vector3.one, 0.3f, 0).OnComplete(() => IsPunching = false);
	}

	void Update() {
	  if (status != Status.None) {
		  Animator.SetBool("IsGood", status == Status.Good);
		}
	}

	[Button]
	public void SetStatus(Status status) {
		this.status = status;
		switch (status) {
		  case Status.None:
			  this.ImageStatus.enabled = false;
			  this.Text.enabled = true;
				break;
		  case Status.Bad:
		  case Status.Good:
			  this.ImageStatus.enabled = true;
			  Animator.gameObject.SetActive(true);
				this.Text.enabled = false;
				break;
		}
	}
}
