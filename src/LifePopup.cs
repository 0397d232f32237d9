/*
 * Life popup that picks one of several views from the user's life and unlimited-life counts. Once
 * Show sets m_RefreshOnLateUpdate, Update re-runs Refresh every frame outside transitions, so
 * timers and views stay live. The buy and ad handlers clear that flag while their task runs and
 * restore it in both Then and Catch. The send and ask buttons open a friend picker limited to
 * friends with no pending outgoing mail of that type.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using DG.Tweening;
using TMPro;

public class LifePopup : BasePopup
{
	public enum SourceEnum
	{
		LivePanel,
		PlayPanel,
		LosePopup,
		QuestsPopup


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

	[FoldoutGroup("View")]
	[SerializeField]
	private SpriteRenderer m_SpriteLifeText;
	[FoldoutGroup("View")]
	[SerializeField]
	private TextMeshProUGUI m_CostText;
	[FoldoutGroup("View")]
	[SerializeField]
	private Translater m_TimerText;
	[FoldoutGroup("View")]
	[SerializeField]
	private Translater m_LifeUnlimTimerText;
	[FoldoutGroup("View")]
	[SerializeField]
	private Sprite[] m_SpritesLifeText;
	[FoldoutGroup("View")]
	[SerializeField]
	private GameObject m_WorldItemsContainer;
	[FoldoutGroup("View")]
	[SerializeField]
	private Button m_AskButton;
	[FoldoutGroup("View")]
	[SerializeField]
	private Button m_SendButton;
	[Space]
	private AppProduct m_Product;
	private bool m_OpenPlayPopup;
	public SourceEnum Source { get; protected set; }

	private void OnEnable()
	{
		m_OpenPlayPopup = false;
	}

	private bool m_RefreshOnLateUpdate;

	private void Update()
	{
		if (m_RefreshOnLateUpdate)
		{
			// Refresh is skipped while the popup animates, so the view never switches
			// mid-transition.
			if (!IsTransit)
			{
				Refresh();
			}
		}
	}

	private bool m_AdAvailable;

	public IEnumerator Open(SourceEnum source)
	{
		Source = source;
		Refresh();
		return base.Open(false);
	}

	private void Refresh()
	{
		int lifes = App.User.NumLifes;

		// Unlimited lives take priority over any life count. With no lives of either kind, the Ad
		// view appears only if an ad was prepared.
		if (lifes > 0 && App.User.NumLifesUnlim <= 0)
		{
			TogglebleController.SetCurrentTogglable("General");
		}
		else if (lifes <= 0 && App.User.NumLifesUnlim <= 0)
		{
			TogglebleController.SetCurrentTogglable(!m_AdAvailable ? "GeneralNoLifes" : "Ad");
		}
		else if (App.User.NumLifesUnlim > 0)
		{
			TogglebleController.SetCurrentTogglable("UnlimLife");
		}

		if (lifes <= 0)
		{
			// Seconds left until the next life: a 1800 s timeout with 600 s elapsed since
			// LifeTimestamp gives 1200.
			long remained = App.Data.Setting.LifeTimeout - (App.Timestamp - App.User.LifeTimestamp);
			m_TimerText.SetArgs(FormatUtil.GetTimer2((int)remained));
		}

		if (App.User.NumLifesUnlim > 0)
		{
			// Unlimited time stacks per unit: a 3600 s timeout × 2 units with 1000 s elapsed gives
			// 6200.
			long remainedUnlim = App.Data.Setting.LifeUnlimTimeout * App.User.NumLifesUnlim - (App.Timestamp - App.User.LifeUnlimTimestamp);
			m_LifeUnlimTimerText.SetArgs(FormatUtil.GetTimer2((int)remainedUnlim));
		}

		// The life count indexes the sprite array directly, so m_SpritesLifeText needs an entry
		// for every count from 0 to the maximum.
		m_SpriteLifeText.sprite = m_SpritesLifeText[lifes];
		m_SendButton.interactable = App.SocialManager.IsConnected;
		m_AskButton.interactable = App.SocialManager.IsConnected;
	}

	protected override IEnumerator Show()
	{
		App.Audio.Play(Sound.clickfx, 0.07f);

		// This Refresh runs before PrepareAd, so the first frame cannot pick the Ad view. Update
		// picks it once the flag is set.
		Refresh();

		m_AdAvailable = App.AdManager.PrepareAd(AdPlacement.LifePopup);
		
		m_RefreshOnLateUpdate = true;
		
		// A product with PRODUCT_LIFE must exist, because the next line reads its Coins without a
		// null check.
		m_Product = App.Data.Products.FirstOrDefault(x => x.ID == AppProduct.PRODUCT_LIFE);

		m_CostText.text = m_Product.Coins.ToString();


		App.UI.Get<LoadPanel>().OpenHalf(0, this);

		yield return PlayAndWaitForComplete("Show");
	}

	protected override IEnumerator Hide()
	{
		App.Audio.Play(Sound.clickfx, 0.07f);

		App.UI.Get<LoadPanel>().Close(0, this);
		yield return PlayAndWaitForComplete("Hide");
	}

	public override void Shade(bool value)
	{
		m_WorldItemsContainer.SetActive(!value);
	}

	private IEnumerator OpenListAndSendMail(string type, FriendsPopup.ActionType actionType)
	{
		var friendsList = App.SocialManager.Friends.Where(f => CanSendTo(f, type));

		var friendsPopup = App.UI.OpenPopup<FriendsPopup>();
		yield return friendsPopup.SetData(friendsList, actionType).Open();

		var friends = friendsPopup.Friends;
		// A null Friends list means the picker closed without a selection, so nothing is sent.
		if (friends != null)
		{

			// Only a send carries a single Life item; an ask sends no items.
			var items = type == "life" ?
				new System.Collections.Generic.List<Quantity>()
				{
					new Quantity("Life", 1),
				}
				: null;


			App.MailboxManager.Send(friends, type, items);
		}

	}

	private bool CanSendTo(SocialProfile friend, string type)
	{
		// Blocks a friend who already has an outgoing, unexpired mail of the same type from this
		// user, so duplicates are not sent.
		bool haveMail = App.User.Mailbox.Any(mail => mail.userId == friend.ID && mail.type == type && !mail.inbox && !mail.IsOutdate);
		return !haveMail;
	}

	public void OnBuyClick()
	{
		m_RefreshOnLateUpdate = false;
		var purchaseTask = new PurchaseTask();
		purchaseTask.Product = m_Product;
		App.Do(purchaseTask)
			.Then(() =>
			{
				App.UI.Get<CoinPanel>().SyncCoinsText();

				if (Source == SourceEnum.LosePopup)
				{
					// Only a popup opened from LosePopup closes after buying, which returns the
					// player to that flow.
					Close();
				}

				m_RefreshOnLateUpdate = true;
			})
			.Catch(e =>
			{
				m_RefreshOnLateUpdate = true;
			});
	}

	public void OnAdClick()
	{
		m_RefreshOnLateUpdate = false;
		// Cleared before showing so later refreshes stop offering the Ad view for this opening.
		m_AdAvailable = false;
		App.Do(new ShowAdTask(AdPlacement.LifePopup))
			.Then(() =>
			{
				// A watched ad adds a full LifeLimit of lives and saves at once.
				App.User.NumLifes += App.Data.Setting.LifeLimit;
				App.Do(new SaveTask());
				m_RefreshOnLateUpdate = true;
			})
			.Catch(e =>
			{
				m_RefreshOnLateUpdate = true;
			});
	}

	public void OnPlayButton()
	{
		Close();
		App.UI.Get<StartPopup>().Open(StartPopup.SourceEnum.LifePopup);
	}

	public void OnSendLifes()
	{
		StartCoroutine(OpenListAndSendMail("life", FriendsPopup.ActionType.Send));
	}

	[Button]
	public void OnAskForLifes()
	{
		StartCoroutine(OpenListAndSendMail("life_ask", FriendsPopup.ActionType.Ask));
	}
}
