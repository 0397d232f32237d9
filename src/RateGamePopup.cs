/*
 * Runs a star-rating popup built from a row of toggles. Show clears the rate flag, plays a click
 * sound, starts the Show animation, hides the other panels and waits for the state's length, and
 * Hide does the same with the Hide state. While the popup is enabled, every star carries a
 * listener that turns on all stars up to the clicked one and turns off the rest. Rate saves a
 * PlayerPrefs flag, opens a store page when at least four stars are on, and then closes both the
 * popup and the load panel.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;
using UI;
using UnityEngine.Events;
using UnityEngine.UI;

public class RateGamePopup : BasePopup
{
    [SerializeField] private Toggle[] m_Stars;
    /// <summary>
    /// Cleared on every Show and set only by Rate, so IsRateClick tells a caller whether the popup
    /// was last left through Rate or through the exit button.
    /// </summary>
    private bool m_IsRateClick;

    public RateGamePopup()
    {
    }

    protected override IEnumerator Show()
    {
        m_IsRateClick = false;
        App.Audio.Play(Sound.clickfx, 0.07f);
        
        this.animator.Play("Show", 0, 0);
        this.animator.Update(0f);
       
        this.HidePanel<QuestsPanel>();
        this.HidePanel<StartPanel>();
        this.HidePanel<LifePanel>();
        this.HidePanel<CoinPanel>();
        this.HidePanel<ScorePanel>();
        this.HidePanel<SettingsPanel>();
        this.HidePanel<OfferPanel>();
        this.HidePanel<StrongboxPanel>();
        this.HidePanel<DailyPanel>();

        // Waits for the length of the Show state; the animator is updated right after Play.
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);

        this.animator.Play("Hide", 0, 0);
        // Calling Update(0f) right after Play moves the animator into the Hide state now, so the
        // length read below belongs to Hide and not to the state that was playing before.
        this.animator.Update(0f);

        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
    }

    public void OnStarToggled(bool value, int buttonIndex)
    {
        // Setting isOn raises onValueChanged, so the listeners are removed first; otherwise every
        // change in the loop would call OnStarToggled again.
        RemoveListenersFromStars();
        for (int index = 0; index < m_Stars.Length; index++)
        {
            Toggle toggle = m_Stars[index];
            // The value argument is ignored and only the index counts: clicking index 2 of five
            // stars turns on 0, 1 and 2 and turns off 3 and 4, and clicking a star that is already
            // on keeps it on.
            bool isOn = buttonIndex >= (index);
            if (toggle.isOn == isOn)
                continue;

            toggle.isOn = isOn;
        }

        AddListenersToStars();
    }

    public override void OnExitButtonClick()
    {
        Close();
        App.UI.Get<LoadPanel>().Close();
    }

    public void Rate()
    {
        m_IsRateClick = true;
        // The flag is written before the star count is checked, so a low rating marks the game as
        // rated too.
        PlayerPrefs.SetString("IsGameRated", "true");
        var starActives = m_Stars.Where(x => x.isOn);

        // With four or more stars on, the store page opens and then the popup closes; with three
        // or fewer it only closes.
        if (starActives.Count() >= 4)
            Application.OpenURL(
                "https://play.google.com/store/apps/details?id=ru.jalrinor.rat");

        OnExitButtonClick();
    }

    private void OnEnable()
    {
        AddListenersToStars();
    }

    private void OnDisable()
    {
        RemoveListenersFromStars();
    }

    private void AddListenersToStars()
    {
        for (int index = 0; index < m_Stars.Length; index++)
        {
            Toggle toggle = m_Stars[index];
            int number = index;
            // number is a fresh copy for each pass, so every lambda keeps its own index; capturing
            // index itself would give every listener the value left after the loop ends.
            toggle.onValueChanged.AddListener(value => OnStarToggled(value, number));
        }
    }

    private void RemoveListenersFromStars()
    {
        for (int index = 0; index < m_Stars.Length; index++)
        {
            Toggle toggle = m_Stars[index];
            // RemoveAllListeners clears the listeners added from script, including any added
            // outside this class, but leaves the ones set up in the inspector.
            toggle.onValueChanged.RemoveAllListeners();
        }
    }

    public bool IsRateClick => m_IsRateClick;
}
