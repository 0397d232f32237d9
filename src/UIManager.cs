using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : UIBase {
	bool mouseDown;
	/// <summary>
	/// Empty default handlers let callers invoke these without subscribing.
	/// </summary>
	public Action<DialogInfo> OnDialogComplete = new System.Action<DialogInfo>( ( DialogInfo x ) => {
		return;
	} );
	public Action OnClick = new System.Action( () => {
		return;
	} );
	public UIManager() {
		PopupChanged += new System.Action<UIBase.UIPopup>( OnPopupChanged );
	}
	private void OnPopupChanged( UIBase.UIPopup popup ) {
		// State is reset only once a popup is fully hidden, not while it is still animating out.
		if( !popup.IsShow && !popup.IsTransit ) {
			ResetAll( popup );
		}
		// Opened and closed events fire only after a transition ends, and the popup is cast to
		// BasePopup for them.
		if( !popup.IsTransit ) {
			if( popup.IsShow ) {
				App.OnPopupOpened.Invoke( (BasePopup)popup );
			} else {
				App.OnPopupClosed.Invoke( (BasePopup)popup );
			}
		}
	}
	protected void Update() {
		// GetMouseButtonDown is true only on the press frame, so mouseDown goes true and then
		// false one frame later; OnClick fires on that next frame, unless the UI is locked.
		bool pressed = UnityEngine.Input.GetMouseButtonDown( 0 );
		if( mouseDown != pressed ) {
			mouseDown = pressed;
			if( !pressed && !IsLocked && OnClick != null ) {
				OnClick.Invoke();
			}
		}
		BackButtonAndroid();
		// The shade sits one sibling below the topmost shown popup so it renders just behind it;
		// while that popup closes, the shade moves behind the next queued one.
		UIPopup topmost = GetTopmostPopup();
		if( topmost != null && topmost.IsShow ) {
			Get<ShadePanel>().Require( this, 1 );
			Get<ShadePanel>().transform.SetSiblingIndex( topmost.transform.GetSiblingIndex() - 1 );
		} else if( topmost != null && !topmost.IsShow && queue.Count > 1 ) {
			Get<ShadePanel>().transform.SetSiblingIndex( queue[1].transform.GetSiblingIndex() - 1 );
		} else {
			Get<ShadePanel>().Require( this, 0 );
		}
	}
	public bool IsLocked {
		get {
			// Locking disables the root's GraphicRaycaster, which blocks pointer input to the UI.
			return !root.GetComponent<GraphicRaycaster>().enabled;
		}
		set {
			root.GetComponent<GraphicRaycaster>().enabled = !value;
		}
	}
	void BackButtonAndroid() {
		if( UnityEngine.Input.GetKeyDown( KeyCode.Escape ) ) {
			// Escape is ignored while lock, load, preloader or tutor panels are active.
			if( Get<LockPanel>().IsShow ) {
				return;
			}
			if( Get<LoadPanel>().IsAnimating ) {
				return;
			}
			if( Get<PreloaderPanel>().IsShow ) {
				return;
			}
			if( Get<TutorPanel>().IsShow ) {
				return;
			}
			BasePopup popup = GetTopmostPopup() as BasePopup;
			if( popup != null ) {
				if( popup.ShadeClickIgnore ) {
					return;
				}
				if( popup.IsTransit ) {
					return;
				}
				popup.OnExitButtonClick();
			} else {
				var panel = App.UI.Get<SettingsPanel>();
				if( panel.interactable && !App.UI.Get<ExitMapPopup>().IsShow ) {
					if( App.MapManager.IsActive ) {
						App.UI.Get<ExitMapPopup>().Open( false );
					} else {
						panel.OnExitClick();
					}
				}
			}
		}
	}
	public TPopup OpenPopup<TPopup>( bool modal = true ) where TPopup : BasePopup {
		TPopup popup = Get<TPopup>();
		// The modal flag is inverted before being passed to Open.
		return (TPopup)(object)popup.Open( !modal );
	}
}
