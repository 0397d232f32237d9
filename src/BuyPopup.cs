/*
 * Popup for buying one product with coins, and it reports the outcome through a Promise. Open
 * stores the product, fills the view from the matching ProductInfo and returns a new promise.
 * OnBuyClick runs a PurchaseTask, which can set the purchase flag and close the popup. Hide
 * settles the promise only after its animation: fulfilled if the purchase went through, rejected
 * with null otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class BuyPopup : BasePopup
{
	public PopupHeader TextTitle;
	public TextMeshProUGUI TextDescription;
	public TextMeshProUGUI TextCost;

	[Space(10)]
	public Image ImageGlow1;
	public Image ImageGlow2;
	public Image ImageCoinOnPlayButton;
	public ParticleSystem ParticleSystem;
	public SpriteRenderer BoosterIcon;
	public SpriteRenderer BoosterIconText;

	public List<ProductInfo> PoductsInfo;

	public GameObject Shadable;

	AppProduct currentProduct;
	Promise currentPromise;
	/// <summary>
	/// Reset on each Open, so closing without buying always rejects.
	/// </summary>
	bool currentPurchase;

	public Promise Open(AppProduct product)
	{
		currentPurchase = false;
		currentPromise = new Promise();
		currentProduct = product;
		UpdateView();
		Open(false);
		// The caller waits on this promise. It is settled in Hide, not when the purchase finishes.
		return currentPromise;
	}

	void UpdateView()
	{
		if (currentProduct == null)
			return;
		var info = PoductsInfo.Find(x => x.ID == currentProduct.ID);
		// If the product ID has no ProductInfo, the fields keep their earlier content.
		if (info != null)
		{
			BoosterIcon.sprite = info.Sprite;
			TextTitle.Text = App.Translate(info.Title, null);
			TextDescription.text = App.Translate(info.Description, null);
			TextCost.text = currentProduct.Coins.ToString();
		}
	}

	protected override IEnumerator Show()
	{
		App.Audio.Play(Sound.clickfx, 0.07f);
		UpdateView();
		// Stops and resets the glows before each show. Their tweens loop forever (-1), so without
		// this they would stack up over repeated opens.
		Reset();
		yield return PlayAndWaitForComplete("Show");
		// Glow 1 swings between 0 and -5 degrees every 0.05 s, and glow 2 between -20 and 1
		// degrees every 0.2 s, until the next Reset.
		ImageGlow1.transform.DORotate(new Vector3(0, 0, -5), 0.05f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
		ImageGlow2.transform.DORotate(new Vector3(0, 0, 1), 0.2f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
	}

	void Reset()
	{
		BoosterIcon.DOKill();
		ImageGlow1.transform.DOKill();
		ImageGlow2.transform.DOKill();
		ImageGlow1.transform.eulerAngles = Vector3.zero;
		ImageGlow2.transform.eulerAngles = new Vector3(0, 0, -20);
	}

	public override void Shade(bool value)
	{
		// Shading hides the Shadable object, and unshading shows it again.
		Shadable.SetActive(!value);
	}

	protected override IEnumerator Hide()
	{
		App.Audio.Play(Sound.clickfx, 0.07f);
		yield return PlayAndWaitForComplete("Hide");
		if (currentPurchase)
			currentPromise.Fulfill();
		else
			currentPromise.Reject(null);
	}

	public void OnBuyClick()
    {
		StartCoroutine(OnBuyClick_Coroutine());
    }

	IEnumerator OnBuyClick_Coroutine()
	{
		this.interactable = false;
		PurchaseTask task = new PurchaseTask();
		task.Product = currentProduct;
		yield return App.Do(task)
			.Then(() =>
			{
				// Set before Close so the Hide run by Close fulfills the promise.
				currentPurchase = true;
				App.UI.Get<CoinPanel>().SyncCoinsText();
				Close();
			});
		this.interactable = true;
	}

	[Serializable]
	public class ProductInfo
	{
		public string ID;
		public Sprite Sprite;
		public string Title;
		public string Description;
	}
}
