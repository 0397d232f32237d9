/*
 * Runs the bank (shop) popup, which lists purchasable products and buys one when an item is
 * clicked. Show waits on WaitForPurchaseManagerOrClose, refreshes every child BankPopupItem,
 * slides the coin panel to x 100 and hides the other HUD panels. A product click, which arrives
 * through BankPopupItem.OnClick, runs a PurchaseTask, can fire a coin flight and then closes. Hide
 * waits for that flight, slides the coin panel back to the x saved in Show, and collapses both
 * sections. The popup has a first section and a scroll section, and OnScrollPacksClick swaps
 * between them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BankPopup : BasePopup
{
	TogglebleAnimation m_FirstSection = null;
	public TogglebleAnimation FirstSection
	{
		get
		{
			if (m_FirstSection == null)
			{
				// First throws if no TogglebleAnimation on this GameObject has the name
				// "FirstSection", so the popup needs that component on it.
				m_FirstSection = GetComponents<TogglebleAnimation>().First(x => x.TogglebleName == "FirstSection");
			}
			return m_FirstSection;
		}
	}

	TogglebleAnimation m_ScrollSection = null;
	public TogglebleAnimation ScrollSection
	{
		get
		{
			if (m_ScrollSection == null)
			{
				m_ScrollSection = GetComponents<TogglebleAnimation>().First(x => x.TogglebleName == "ScrollSection");
			}
			return m_ScrollSection;
		}
	}

	/// <summary>
	/// Set in Show before the coin panel is moved, and read back in Hide to return the panel to its
	/// earlier x.
	/// </summary>
	Vector2                 m_CoinPanelAnchorPos;
	Coroutine               m_CoinsFlyCoroutine;

	[SerializeField]
	private ScrollRect      m_ScrollRect;

	/// <summary>
	/// Becomes true only after the coin panel has been moved, so a Hide that runs before that point
	/// does not move the panel back.
	/// </summary>
	bool m_WasShowed = false;

	protected override IEnumerator Show()
	{
		FirstSection.SetActive(true, false);
		ScrollSection.SetActive(false, false);
		canvasGroup.interactable = true;
		yield return WaitForPurchaseManagerOrClose();
		m_ScrollRect.horizontalNormalizedPosition = 0;
		var items = GetComponentsInChildren<BankPopupItem>(true);
		foreach (var item in items)
		{
			item.UpdateProduct();
			item.UpdateView();
		}
        App.Audio.Play(Sound.clickfx, 0.07f);
        m_WasShowed = true;
		var coinPanel = App.UI.Get<CoinPanel>();
		m_CoinPanelAnchorPos = coinPanel.rectTransform.anchoredPosition;
		coinPanel.rectTransform.DOAnchorPosX(100, 0.25f);
		
		HidePanel<QuestsPanel>(true);
		HidePanel<StartPanel>(true);
		HidePanel<OfferPanel>(true);
		HidePanel<DailyPanel>(true);
		HidePanel<SettingsPanel>(true);
		HidePanel<ScorePanel>(true);
		HidePanel<LifePanel>(true);
		UpwardPanel<CoinPanel>();

        yield return PlayAndWaitForComplete("Show");
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);
        // Waits for any coin flight from a purchase before the coin panel slides back.
        yield return m_CoinsFlyCoroutine;
        if (m_WasShowed)
            App.UI.Get<CoinPanel>().rectTransform.DOAnchorPosX(m_CoinPanelAnchorPos.x, 0.25f);
        m_WasShowed = false;
		ScrollSection.SetActive(false, true);
		FirstSection.SetActive(false, true);
        yield return PlayAndWaitForComplete("Hide");
        Restore();
    }

	IEnumerator OnProductClick_Coroutine(AppProduct product, Vector3 worldPoint)
	{
		// Blocks further product clicks while the purchase is pending, and turns them back on once
		// App.Do finishes.
		this.interactable = false;
		PurchaseTask task = new PurchaseTask();
		task.Product = product;
		yield return App.Do(task)
			.Then(() =>
			{
				if (App.MapManager.IsActive)
				{
					// Five coins fly for 1.0 s from the clicked item's cost text, and only while
					// the map is active.
					m_CoinsFlyCoroutine = App.UI.Get<CoinPanel>().ShootCoinFrom(worldPoint, 5, 1.0f);
				}
				Close();
			});
		this.interactable = true;
	}

	public void OnProductClick(AppProduct product, Vector3 worldPoint)
	{
		StartCoroutine(OnProductClick_Coroutine(product, worldPoint));
	}

	public void OnScrollPacksClick()
	{
		this.canvasGroup.interactable = false;
		this.ScrollSection.SetActive(true, true);
		this.FirstSection.SetActive(false, true);
		// Input is re-enabled after 0.3 s, while the section-switch animations play.
		DOVirtual.DelayedCall(0.3f, () => this.canvasGroup.interactable = true);
	}

	public override void OnExitButtonClick()
	{
		// Input stays off until the next Show turns it back on.
		canvasGroup.interactable = false;
		Close();
	}
}
