/*
 * Popup for the user's active offer. Show waits on the purchase manager, hides the HUD panels,
 * derives the pre-discount price and plays the Show clip. Update rewrites the countdown every
 * frame. Buying runs a purchase task, then refreshes offers, closes, saves and syncs coins, or
 * re-enables input on failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class OfferPopupBase : BasePopup
{
	[SerializeField]
	private TextMeshProUGUI m_CountText;
	[SerializeField]
	private TextMeshProUGUI m_CurrentPrice;
	[SerializeField]
	private TextMeshProUGUI m_OldPrice;
	[SerializeField]
	private TextMeshProUGUI m_SalePrecentText;

	private UserOffer m_Offer;

	public UserOffer Offer
	{
		get { return m_Offer; }
	}

 	void Update()
 	{
 		// Reads the offer timeout every frame, so the countdown stays current while open.
 		int timeout = App.OfferManager.GetOfferTimeout();
	    m_CountText.text = FormatUtil.GetLocalizedTimer(timeout);
	}
	
	private bool m_AutoOpened;

	protected override IEnumerator Show()
	{
		yield return WaitForPurchaseManagerOrClose();

		m_Offer = App.OfferManager.GetActiveOffer();
		// Cleared after the purchase-manager wait, so a SetAutoOpened call made before that point
		// is undone.
		m_AutoOpened = false;
		
		this.HidePanel<QuestsPanel>(true);
		this.HidePanel<StartPanel>(true);
		this.HidePanel<OfferPanel>(true);
		this.HidePanel<StrongboxPanel>(true);
		this.HidePanel<DailyPanel>(true);
		this.HidePanel<LifePanel>(true);
		this.HidePanel<CoinPanel>(true);
		this.HidePanel<ScorePanel>(true);
		this.HidePanel<SettingsPanel>(true);

		var offerInfo = m_Offer.GetInfo();

		int discount = offerInfo.Discount;

		if (float.TryParse(offerInfo.Product.StoreCost, out var cost))
		{
			// Rebuilds the undiscounted price: a cost of 4.99 at 50% gives 4.99 / 0.5 = 9.98.
			var oldPrice = cost / (1 - (discount / 100f));
			SetPrices(oldPrice, cost, offerInfo.Product.StoreCurrency);
		}
		
		SetSalePercent(discount);

		App.Audio.Play(Sound.clickfx, 0.07f);
	    animator.Play("Show", 0, 0);
	    // Evaluating the animator once makes the state info report the Show clip's length, not the
	    // previous state's.
	    animator.Update(0f);
	    yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

	}

	protected override IEnumerator Hide()
	{
		App.Audio.Play(Sound.clickfx, 0.07f);
		animator.Play("Hide", 0, 0);
		animator.Update(0f);
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
	}

	public void SetPrices(float oldPrice, float currentPrice, string currency)
	{
		m_OldPrice.text = string.Format("{0} {1:F2}", currency, oldPrice);
		// The argument order differs, but both labels read as currency then a two-decimal price.
		m_CurrentPrice.text = string.Format("{1} {0:F2}", currentPrice, currency);
	}

	public void SetSalePercent(int percent)
	{
		if(m_SalePrecentText != null)
			m_SalePrecentText.text = string.Format("-{0}%", percent.ToString());
	}
	
	public void OnBuyButtonClick()
	{
		interactable = false;

		var task = new PurchaseTask();
		task.Product = m_Offer.GetInfo().Product;
		
		App.Do(task)
			.Then(() =>
			{
				App.OfferManager.Refresh();
				Close();
				App.Do(new SaveTask());
				App.UI.Get<CoinPanel>().SyncCoinsText();
			}, _ =>
			{
				interactable = true;
			});
	}

	public void SetAutoOpened()
	{
		m_AutoOpened = true;
	}

	public bool IsAutoOpened
	{
		get
		{
			return m_AutoOpened;
		}
	}
}
