/*
 * Shows the strongbox popup in one of two layouts: a progress layout while coins are still
 * building up, and a complete layout once the manager reports the box is full. Show picks the
 * layout, then animates the coin fill bar, the coin text and the coin panel, shakes whichever cat
 * is visible and sets the button label to the price or to a translated text. The OK button buys
 * when the manager allows it. It disables interaction, waits on the manager's BuyStrongbox
 * promise, then plays the buy animation that shoots coins into the coin panel and closes the
 * popup. A failed purchase turns interaction back on, and a click when buying is not allowed just
 * closes the popup.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StrongboxPopup : BasePopup
{
    [Header("Links")]
    [SerializeField] private GameObject m_PopupProgress;
    [SerializeField] private GameObject m_PopupComplete;
    [SerializeField] private Slider m_MidCoinSlider;
    [SerializeField] private Image m_CoinProgress;
    [SerializeField] private GameObject m_SadCat;
    [SerializeField] private GameObject m_HappyCat;
    [SerializeField] private GameObject m_CompleteCat;
    [SerializeField] private TextMeshProUGUI m_ProgressOkButtonText;
    [SerializeField] private TextMeshProUGUI m_CompleteOkButtonText;
    [SerializeField] private StrongboxCoinText m_ProgressMoney;
    [SerializeField] private StrongboxCoinText m_CompleteMoney;
    [SerializeField] private CanvasGroup m_ProgressCoinPanel;
    [SerializeField] private CanvasGroup m_CompleteCoinPanel;

    [Header("Money appearing animation")]
    [SerializeField] private float m_MoneyTime;
    [SerializeField] private Ease m_MoneyEase;

    [Header("Cat Shake animation")]
    [SerializeField] private float m_CatShakeTime;
    [SerializeField] private Vector3 m_CatShakeStrength;
    [SerializeField] private float m_CatShakeAngle;
    [SerializeField] private int m_CatShakeVibrato;
    [SerializeField] private float m_CatShakeRandomness;
    [SerializeField] private bool m_CatShakeFadeOut;
    [SerializeField] private Ease m_CatShakeEase;

    [Header("Buy animation")]
    [SerializeField] private float m_BuyTime = 1.5f;
    [SerializeField] private int m_BuyCoins = 5;
    
    /// <summary>
    /// Both flags are read live from the manager on each access, so they can change between Show
    /// and a click.
    /// </summary>
    private bool Filled => App.StrongboxManager.StrongboxFilled;
    private bool CanBuy => App.StrongboxManager.CanBuyStrongbox;

    protected override IEnumerator Show()
    {
        UpwardPanel<CoinPanel>();

        m_PopupProgress.SetActive(!Filled);
        m_PopupComplete.SetActive(Filled);

        // The base show runs first, so the fill and shake animations start once the popup is
        // visible.
        yield return base.Show();
        ShakeCat();
        if (!Filled)
        {
            int min = App.Data.Setting.StrongboxMinCoins;
            int max = App.Data.Setting.StrongboxMaxCoins;
            int curr = App.User.NumStrongboxCoins;

            // The slider marks the minimum threshold on a 0 to max scale; with min 100 and max 400
            // the marker sits at a quarter.
            m_MidCoinSlider.minValue = 0;
            m_MidCoinSlider.maxValue = max;
            m_MidCoinSlider.value = min;
            // The float cast avoids integer division; 300 coins of 400 gives a fill of 0.75,
            // tweened up from 0.
            float val = (float)curr / max;

            // Killing any earlier tween lets a reopened popup restart the fill from empty.
            m_CoinProgress.DOKill();
            m_CoinProgress.fillAmount = 0;
            m_CoinProgress.DOFillAmount(val, m_MoneyTime)
                .SetEase(m_MoneyEase);
            m_SadCat.SetActive(!CanBuy);
            m_HappyCat.SetActive(CanBuy);
            m_ProgressMoney.Animate(m_MoneyTime, m_MoneyEase, 0);
            AnimateCoinPanel(m_ProgressCoinPanel, m_MoneyTime, m_MoneyEase);

            m_ProgressOkButtonText.text = !CanBuy
                ? App.Translate("int_offer_deposit_notfull_btn")
                : BuyText();
        }
        else
        {
            m_CompleteMoney.Animate(m_MoneyTime, m_MoneyEase, 0);
            AnimateCoinPanel(m_CompleteCoinPanel, m_MoneyTime, m_MoneyEase);
            m_CompleteOkButtonText.text = BuyText();
        }
    }
    
    public void ShakeCat()
    {
        // Uses the same choice as Show: the complete cat when full, otherwise the happy cat if
        // buying is possible, else the sad cat.
        GameObject cat = !Filled
            ? !CanBuy
                ? m_SadCat
                : m_HappyCat
            : m_CompleteCat;
        RectTransform rt = cat.GetComponent<RectTransform>();
        // Killing first triggers the earlier shake's OnKill reset, so the position saved next is
        // the resting one and not a mid-shake offset.
        rt.DOKill();

        Vector2 pos = rt.anchoredPosition;
        rt.DOShakeAnchorPos(m_CatShakeTime, m_CatShakeStrength,
                m_CatShakeVibrato, m_CatShakeRandomness, false, m_CatShakeFadeOut)
            .SetEase(m_CatShakeEase)
            .OnKill(() => rt.anchoredPosition = pos);

        Quaternion rot = rt.rotation;
        rt.DOShakeRotation(m_CatShakeTime, new Vector3(0, 0, m_CatShakeAngle),
                m_CatShakeVibrato, m_CatShakeRandomness, m_CatShakeFadeOut)
            .SetEase(m_CatShakeEase)
            .OnKill(() => rt.rotation = rot);
    }

    private void AnimateCoinPanel(CanvasGroup panel, float time, Ease ease)
    {
        panel.DOKill();
        // The panel starts invisible and 20 units below its place, then fades in and slides up;
        // OnKill forces the final values if the tweens are cut short.
        panel.alpha = 0;
            
        panel.DOFade(1, time).SetEase(ease)
            .OnKill(() => panel.alpha = 1);

        RectTransform rt = panel.GetComponent<RectTransform>();
        rt.DOKill();
        Vector2 pos = rt.anchoredPosition;
        rt.anchoredPosition = new Vector2(pos.x, pos.y - 20);
        rt.DOAnchorPos(pos, time).SetEase(ease)
            .OnKill(() => rt.anchoredPosition = pos);
    }

    private string BuyText() => FormatUtil.GetLocalizedProductCost(App.Data.Setting.StrongboxProduct);

    protected override IEnumerator Hide()
    {
        yield return base.Hide();
    }

    public void OnOKButtonClick()
    {
        if (App.StrongboxManager.CanBuyStrongbox)
        {
            interactable = false;
            // Captured before the purchase because Filled reads the manager, and its value may
            // change once the buy completes.
            bool wasFilled = Filled;
            App.StrongboxManager.BuyStrongbox()
                .Then((int amount) => StartCoroutine(BuyAnimationCoroutine(wasFilled, amount)))
                .Catch(_ =>
                {
                    interactable = true;
                    return true;
                });
        }
        else
        {
            Close();
        }
    }

    private IEnumerator BuyAnimationCoroutine(bool wasFilled, int amount)
    {
        // Animates the coin text of the layout that was showing at click time, up to the purchased
        // amount.
        StrongboxCoinText money = wasFilled ? m_CompleteMoney : m_ProgressMoney;
        money.Animate(m_BuyTime, m_MoneyEase, amount);
        m_CoinProgress.DOFillAmount(0, m_BuyTime)
            .SetEase(m_MoneyEase)
            .WaitForCompletion();
        
        CoinPanel coinPanel = App.UI.Get<CoinPanel>();
        Vector3 fromPoint = (wasFilled ? m_CompleteCat : m_HappyCat).transform.position;
        // Coins are spaced to fill the buy time; 1.5 seconds over 5 coins gives one every 0.3
        // seconds.
        yield return coinPanel.ShootCoinFrom(fromPoint, m_BuyCoins,
            m_BuyTime / m_BuyCoins);
        // The coin panel text is synced only after the flying coins arrive.
        coinPanel.SyncCoinsText();
        
        Close();
        // Interaction is turned back on after closing, so the popup instance works again when it
        // is next opened.
        interactable = true;
    }

    public void OnInfoButtonClick()
    {
        App.UI.OpenPopup<StrongboxInfoPopup>();
    }
}
