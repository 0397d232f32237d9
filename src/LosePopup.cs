/*
 * Popup shown after losing a level. With a product, Open offers continuing via an ad (the Ads
 * view, when one is prepared) or a coin purchase (the Reward view) and lays out the product's
 * rewards. Without a product, it shows the Sand view. It also shows up to two remaining targets
 * and the caterpillar state. Result resets to None on each Open. The buttons set it to Continue
 * after a successful purchase or ad, or to Exit.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class LosePopup : BasePopup
{
	public enum LosePopupResult
	{
		None,
		Exit,
		Continue,
	}

	private TogglebleController m_TogglebleController;
	public TogglebleController TogglebleController
	{
		get
		{
			if (m_TogglebleController != null)
			{
				return m_TogglebleController;
			}
			return (m_TogglebleController = GetComponent<TogglebleController>());
		}
	}

	[SerializeField]
	private TextMeshProUGUI m_TextCost;
	[SerializeField]
	private List<BoardTargetView> m_TargetsViewList;
	[SerializeField]
	private TogglebleController m_CaterpillarToggle;
	[SerializeField]
	private Caterpillar m_Caterpillar;

	[SpaceAttribute (10)]
	[BoxGroup ("Reward")]
	[SerializeField]
	private Image m_RewarPlusImage;
	[BoxGroup ("Reward")]
	[SerializeField]
	private LosePopupReward[] m_Rewards;

	private AppProduct m_Product;
	private int m_LifeDelta;
	public LosePopupResult Result { get; set; }

	public LosePopup Open (AppProduct product, bool allowAdIfAvailable = true)
	{
		Result = LosePopupResult.None;

		if (product != null)
		{
			// An ad is offered only when the caller allows it and PrepareAd reports one ready.
			// Otherwise the paid Reward view shows.
			var adAvailable = allowAdIfAvailable && App.AdManager.PrepareAd(AdPlacement.LosePopup);
			if (adAvailable)
			{
				TogglebleController.SetCurrentTogglable("Ads");
			}
			else
			{
				TogglebleController.SetCurrentTogglable("Reward");
			}

			m_Product = product;
			m_TextCost.text = product.Coins.ToString();

			// Rebuilds the cost label's parent layout so its size matches the new text at once.
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_TextCost.transform.parent.GetComponent<RectTransform>());
			SetProductsView(product.Items);
		}
		else
		{
			TogglebleController.SetCurrentTogglable("Sand");
		}



		UpdateTargets();

		m_CaterpillarToggle.SetCurrentTogglable(!App.CaterpillerManager.IsActive ? "Standart" : "Caterpillar");
		m_Caterpillar.Setup(App.CaterpillerManager.CurrentBodyNumber, App.CaterpillerManager.CurrentLumpIndex);

		Open(false);
		return this;
	}

	private void Update()
	{
		if (App.CaterpillerManager.IsActive)
		{
			m_Caterpillar.SetTimer(App.CaterpillerManager.Timeout);
		}
	}

	void SetProductsView(Quantity[] items)
	{
		// Slots left over from a previous product are hidden first. The items must not outnumber
		// m_Rewards.
		for (int i = 0; i < m_Rewards.Length; i++)
		{
			m_Rewards[i].gameObject.SetActive(false);
		}

		m_RewarPlusImage.gameObject.SetActive(items.Length > 1);

		float startPositionX = m_Rewards[0].gameObject.transform.localPosition.x;
		float lastPositionX = startPositionX;

		for (int i = 0; i < items.Length; i++)
		{
			var item = items[i];

			if (i == items.Length - 1)
			{
				lastPositionX = m_Rewards[i].transform.localPosition.x;
			}

			m_Rewards[i].gameObject.SetActive(true);
			m_Rewards[i].UpdateView(item.ID, item.Amount);
		}


		if (items.Length > 0)
		{
			var rewardParent = m_Rewards[0].transform.parent;
			// Centres the active slots by shifting their parent. A start of -150 and a last of -50
			// give 50, while mirrored slots at -100 and 100 give 0.
			float offsetX = (Mathf.Abs(startPositionX) - Mathf.Abs(lastPositionX)) / 2;

			// With one item, start and last match, so the offset is the start's magnitude. A slot
			// at -60 gives 60, cancelling a negative start.
			if (startPositionX == lastPositionX)
			{
				offsetX = Mathf.Abs(startPositionX);
			}

			rewardParent.GetComponent<RectTransform>().anchoredPosition = new Vector2(offsetX, rewardParent.GetComponent<RectTransform>().anchoredPosition.y);
		}
	}


	private void Reset()
	{
		// Relies on m_Product having been set by Open. Targets refresh after a 0.2 s delay.
		m_TextCost.text = m_Product.Coins.ToString();
		DOVirtual.DelayedCall(0.2f, () =>
		{
			UpdateTargets();
		});
	}

	protected override IEnumerator Show()
	{
		var level = App.User.GetLevelOrNull(0);

		LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

		yield return PlayAndWaitForComplete("Show");
	}

	protected override IEnumerator Hide()
	{
		App.UI.IsLocked = true;

		App.UI.IsLocked = false;

		yield return PlayAndWaitForComplete("Hide");
	}

	void UpdateTargets()
	{
		var targets = App.LevelManager.GetTargetRest();

		m_TargetsViewList.ForEach(x => x.gameObject.SetActive(false));
		if (targets.Count > 0)
		{
			m_TargetsViewList[0].gameObject.SetActive(true);
			m_TargetsViewList[0].Refresh(targets[0]);
			// A target with amount above 0 shows Good, otherwise Bad. At most the first two
			// targets are shown, so the list needs two views.
			m_TargetsViewList[0].SetStatus(targets[0].amount > 0 ? BoardTargetView.Status.Good : BoardTargetView.Status.Bad);
		}

		if (targets.Count > 1)
		{
			m_TargetsViewList[1].gameObject.SetActive(true);
			m_TargetsViewList[1].Refresh(targets[1]);
			m_TargetsViewList[1].SetStatus(targets[1].amount > 0 ? BoardTargetView.Status.Good : BoardTargetView.Status.Bad);
		}
	}

	public void OnPlayButton()
	{
		StartCoroutine(OnPlayButtonCoroutine());
	}

	IEnumerator OnPlayButtonCoroutine()
	{
		App.OnBuyTurnsPushed.Invoke();
		// Input stays off until the purchase task finishes. On failure, Result stays None and the
		// popup stays open.
		interactable = false;

		var task = new PurchaseTask();
		task.Product = m_Product;

		yield return App.Do(task)
			.Then(() =>
			{
				App.UI.Get<CoinPanel>().SyncCoinsText();

				Result = LosePopupResult.Continue;
				Close();
			});

		interactable = true;
	}

	public void OnAdButtonClick()
	{
		StartCoroutine(OnAdButtonClickCoroutine());
	}

	IEnumerator OnAdButtonClickCoroutine()
	{
		interactable = false;
		
		yield return App.Do(new ShowAdTask(AdPlacement.LosePopup))
			.Then(() =>
			{
				Result = LosePopupResult.Continue;
				Close();
			})
			.Catch(e =>
			{

				// A failed ad falls back to the paid Reward view so the player can still continue
				// with coins.
				TogglebleController.SetCurrentTogglable("Reward");
			});

		interactable = true;
	}

	public override void OnExitButtonClick()
	{
		Result = LosePopupResult.Exit;
		Close();
	}
}
