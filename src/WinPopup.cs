/*
 * Runs the level-win popup. Show resets the star and particles, picks the caterpillar or standard
 * layout, and shifts the coin and score panels into view. It then waits out the popup animation
 * before accepting a click. That click closes the popup, and Hide flies coins and the star into
 * the panels, lets the caterpillar eat when it is active, plays the Hide animation and restores
 * the panel positions that Show saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Sirenix.OdinInspector;

public class WinPopup : BasePopup
{
    [SerializeField, BoxGroup("View")]
    private Image m_CoinsImage;

    [SerializeField, BoxGroup("View")]
    private TextMeshProUGUI m_CoinsText;

    [SerializeField, BoxGroup("View")]
    private Animator m_TitleAnimator;

    [SerializeField, BoxGroup("View")]
    private BezierCurve m_MoneyCurve;

    [SerializeField, BoxGroup("View")]
    private BezierCurve m_ScoreCurve;

    [SerializeField, BoxGroup("View")]
    private Image m_StarImage;

    [SerializeField, BoxGroup("View")]
    private Image m_StarBackground;

    [SerializeField, BoxGroup("View")]
    private GameObject m_FXScore;

    [SerializeField, BoxGroup("View")]
    private ParticleSystem m_FXBGParticles;

    [SerializeField, BoxGroup("View")]
    private Animator m_SpineMouseAnimator;

    [SerializeField, BoxGroup("View")]
    private Caterpillar m_Caterpillar;

    private Vector2 m_CoinPanelStartAnchorPosition;
    private Vector2 m_ScorePanelStartAnchorPosition;

    private const string COINS_FORMAT = "{0}";

    /// <summary>
    /// Holds the coins won this level, parsed from LevelPanel's coin text, which must be a plain
    /// integer.
    /// </summary>
    private int m_CurrentAward;

    /// <summary>
    /// Undoes what Hide leaves behind: the star disabled with its child active, and background
    /// emission at 0.
    /// </summary>
    private void Reset()
    {
        m_StarImage.enabled = true;
        m_StarImage.gameObject.SetActive(true);
        m_StarImage.transform.GetChild(0).gameObject.SetActive(false);
        
        ParticleSystem.EmissionModule fxBGEmissionModule = m_FXBGParticles.emission; 
        fxBGEmissionModule.rateOverTime = 15;
        m_FXBGParticles.gameObject.SetActive(true);
    }

    private void Update()
    {
        if (App.CaterpillerManager.IsActive)
        {
            m_Caterpillar.SetTimer(App.CaterpillerManager.Timeout);
        }
    }

    protected override IEnumerator Show()
    {
        Reset();

        // Toggle
        TogglebleController toggle = GetComponent<TogglebleController>();

        if (App.CaterpillerManager.IsActive)
        {
            toggle.SetCurrentTogglable("Caterpiller");

            // Shows one body segment fewer when GrowNow is set, the same flag that Hide later
            // passes to Eat.
            m_Caterpillar.Setup(App.CaterpillerManager.CurrentBodyNumber - (App.CaterpillerManager.GrowNow ? 1 : 0), App.CaterpillerManager.CurrentLumpIndex - 1, false); 
        }
        else 
        {
            toggle.SetCurrentTogglable("Standart");
        }

        // Save start points
        m_CurrentAward = int.Parse(App.UI.Get<LevelPanel>().CoinText.text);
        m_CoinsText.text = string.Format(COINS_FORMAT, m_CurrentAward);

        m_CoinPanelStartAnchorPosition = App.UI.Get<CoinPanel>().rectTransform.anchoredPosition;
        m_ScorePanelStartAnchorPosition = App.UI.Get<ScorePanel>().rectTransform.anchoredPosition;

        // Moves the panels to x 100 and -50 while keeping their y.
        App.UI.Get<CoinPanel>().rectTransform.anchoredPosition = new Vector2(100f, m_CoinPanelStartAnchorPosition.y);
        App.UI.Get<ScorePanel>().rectTransform.anchoredPosition = new Vector2(-50f, m_ScorePanelStartAnchorPosition.y);
        App.UI.Get<CoinPanel>().SetAnimationPositionX(100f);
        App.UI.Get<ScorePanel>().SetAnimationPositionX(-50f);

        App.UI.Get<ScorePanel>().Require(this, 1, true);
        App.UI.Get<CoinPanel>().Require(this, 1, true);
        App.UI.Get<ScorePanel>().Require(this, 1, true);
        App.UI.Get<LifePanel>().Require(this, -2, false);
        App.UI.Get<StartPanel>().Require(this, -2, false);

        this.UpwardPanel<ScorePanel>();
        this.UpwardPanel<CoinPanel>();

        // Shows coins minus this level's award and cheese minus one. The star's arrival in Hide
        // writes the real cheese count.
        App.UI.Get<CoinPanel>().SetCoinsText(App.User.NumCoins - m_CurrentAward);
        App.UI.Get<ScorePanel>().FakeTextUpdate(App.User.NumCheese - 1);

        m_TitleAnimator.enabled = true;

        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        
        // Subscribed only after the show animation's length has passed, so earlier clicks do not
        // close the popup.
        App.UI.OnClick += OnExitButtonClick;
    }

    protected override IEnumerator Hide()
    {
        // Freezes the popup animator while the flights run. It is enabled again for the Hide clip.
        animator.enabled = false;

        ParticleSystem.EmissionModule fxBGEmissionModule = m_FXBGParticles.emission;
        fxBGEmissionModule.rateOverTime = 0;

        // Moves the money curve's last point onto the coin icon so that the coin path ends there.
        m_MoneyCurve.Points[m_MoneyCurve.pointCount - 1].transform.position = App.UI.Get<CoinPanel>().imageCoin.transform.position;

        List<Vector3> coinPath = m_MoneyCurve.GetFullPath();
        App.UI.Get<CoinPanel>().ShootCoinPath(coinPath.ToArray(), 5, 1.15f);

        m_CoinsImage.DOFade(0f, 0.25f);
        m_CoinsText.DOFade(0f, 0.25f);
        // Counts the coin label down from 70 to 0 while it fades over 0.25 s.
        DOVirtual.Float(from: 70f, to: 0f, duration: 0.25f, onVirtualUpdate: (v) =>
        {
            m_CoinsText.text = string.Format(COINS_FORMAT, (int)v);
        });

        float starTimeMove = 1.6f;

        Vector3 starTargetPoint = App.UI.Get<ScorePanel>().view.icon.transform.position;

        // Both ends of the score curve are set before GetFullPath reads them: from the star's
        // current spot to the score icon.
        m_ScoreCurve.Points[0].transform.position = m_StarImage.transform.position;
        m_ScoreCurve.Points[m_ScoreCurve.pointCount - 1].transform.position = starTargetPoint;

        List<Vector3> starPath = m_ScoreCurve.GetFullPath();
        
        // Star Animation
        m_StarBackground.DOFade(0f, 0.25f);
        m_StarImage.transform.GetChild(0).gameObject.SetActive(true);
        // Over the 1.6 s flight the star spins one full turn and shrinks to 0.4 during the first
        // half. On arrival it fades and scales to 0.5 over 0.3 s, and then its image is disabled.
        m_StarImage.transform.DORotate(new Vector3(0, 0, 360), starTimeMove, RotateMode.FastBeyond360).SetEase(Ease.InOutSine); 
        m_StarImage.transform.DOScale(Vector3.one * 0.4f, starTimeMove * 0.5f).SetEase(Ease.InOutSine); 
        m_StarImage.transform.DOPath(starPath.ToArray(), starTimeMove, PathType.Linear, PathMode.Full3D, 10).OnComplete(
            () =>
            {
                App.UI.Get<ScorePanel>().FakeTextUpdate(App.User.NumCheese);
                m_StarImage.DOFade(0f, 0.3f);
                m_StarImage.transform.DOScale(Vector3.one * 0.5f, 0.3f).OnComplete(
                    () => 
                    {
                        m_StarImage.enabled = false;
                    });
            }).SetEase(Ease.InOutSine);
         
        // Mouse Animation
        m_SpineMouseAnimator.SetTrigger("Happy");

        if (App.CaterpillerManager.IsActive)
        {
            yield return m_Caterpillar.Eat(App.CaterpillerManager.GrowNow, App.CaterpillerManager.GrowReward);
        }

        yield return new WaitForSeconds(1f);

        m_StarImage.gameObject.SetActive(false);

        App.UI.Get<CoinPanel>().Require(this, 0, false);
        App.UI.Get<ScorePanel>().Require(this, 0, false);

        animator.enabled = true;
        // Play takes effect only on the next animator update. Update(0f) applies it now, so the
        // following wait reads the Hide clip's length.
        animator.Play("Hide", 0, 0);
        animator.Update(0f);
        m_TitleAnimator.enabled = false;
	    
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        
        m_FXBGParticles.gameObject.SetActive(false);

        // Restore start anchor position
        App.UI.Get<CoinPanel>().rectTransform.anchoredPosition = m_CoinPanelStartAnchorPosition;
        App.UI.Get<ScorePanel>().rectTransform.anchoredPosition = m_ScorePanelStartAnchorPosition;
        App.UI.Get<CoinPanel>().SetAnimationPositionX(m_CoinPanelStartAnchorPosition.x);
        App.UI.Get<ScorePanel>().SetAnimationPositionX(m_ScorePanelStartAnchorPosition.x);
    }

    /// <summary>
    /// Unsubscribing right after Close keeps handlers from piling up across later Show calls.
    /// </summary>
    public override void OnExitButtonClick()
    {
        Close();

        App.UI.OnClick -= OnExitButtonClick;
    }
}
