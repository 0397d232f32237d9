using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Попап: открывается поверх остальных (UIBase.queue), закрывается кнопкой выхода.
/// </summary>
[RequireComponent(typeof(Animator), typeof(CanvasGroup))]
public class BasePopup : UIBase.UIPopup
{
	/// <summary>
	/// Taps on the shade and the back key leave this popup open.
	/// </summary>
	public bool ShadeClickIgnore;

	private readonly List<KeyValuePair<Transform, int>> m_Upwarded = new List<KeyValuePair<Transform, int>>();

	protected override IEnumerator Show()
	{
		return PlayAndWaitForComplete("Show");
	}

	protected override IEnumerator Hide()
	{
		return PlayAndWaitForComplete("Hide");
	}

	public virtual void OnExitButtonClick()
	{
		Close();
	}


	/// <summary>
	/// Waits for the store under the lock panel; if it could not start, the popup closes, which
	/// also ends the Show that waits here.
	/// </summary>
	protected IEnumerator WaitForPurchaseManagerOrClose()
	{
		if (App.PurchaseManager.Initialized)
		{
			yield break;
		}
		yield return App.UI.Get<LockPanel>().Open(App.PurchaseManager.Initialize());
		if (!App.PurchaseManager.Initialized)
		{
			Close();
		}
	}

	/// <summary>
	/// Hides the panel while this popup is open; the request goes when the popup has closed.
	/// </summary>
	protected void HidePanel<T>(bool immediately = false) where T : BasePanel
	{
		App.UI.Get<T>().Require(this, -1, immediately);
	}

	/// <summary>
	/// Draws the panel above this popup until Restore.
	/// </summary>
	protected void UpwardPanel<T>() where T : BasePanel
	{
		Transform panel = App.UI.Get<T>().transform;
		m_Upwarded.Add(new KeyValuePair<Transform, int>(panel, panel.GetSiblingIndex()));
		panel.SetAsLastSibling();
	}

	/// <summary>
	/// Puts raised panels back in their places and withdraws the panel requests of this popup;
	/// it also runs by itself once the popup has closed.
	/// </summary>
	protected void Restore()
	{
		for (int i = m_Upwarded.Count - 1; i >= 0; i--)
		{
			m_Upwarded[i].Key.SetSiblingIndex(m_Upwarded[i].Value);
		}
		m_Upwarded.Clear();
		App.UI.ResetAll(this);
	}

	internal override void Hidden()
	{
		Restore();
	}
}
