/*
 * Asks whether to leave the level: on show it copies the level panel's visible targets, plays a
 * click and half-opens the load panel. While open, each frame drives the unlimited-lives animation
 * and countdown. The continue and exit buttons set Result before closing, and Hide reads it to
 * either fully open or close the load panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ExitPopup: BasePopup
{
    public BoardTargetView Target1;
    public BoardTargetView Target2;
    
    [SerializeField] Animator lifeIcon;

    public PopupHeader TextTitle;
    public TextMeshProUGUI TextDescription;
    public TextMeshProUGUI TextButtonContinue;
    public TextMeshProUGUI TextButtonExit;
    public Translater UnlimTimer;

    public bool Result;

    private void Reset()
    {
        UpdateTargets();
    }

    private void Update()
    {
        animator.SetBool("UnlimLifes", App.User.NumLifesUnlim > 0);
        if (App.User.NumLifesUnlim > 0) {
            // Remaining time is the per-life timeout times the unlimited count, minus time elapsed
            // since the timestamp; timeout 3600, count 2, elapsed 1000 gives 6200.
            long seconds = App.Data.Setting.LifeUnlimTimeout * App.User.NumLifesUnlim - (App.Timestamp - App.User.LifeUnlimTimestamp);
            UnlimTimer.SetArgs(FormatUtil.GetTimer2((int)seconds));
        }
    }

    void UpdateTargets()
    {
        var target1 = App.UI.Get<LevelPanel>().Target1;
        var target2 = App.UI.Get<LevelPanel>().Target2;

        // Both views start hidden so a target missing from the level panel doesn't remain visible
        // from an earlier showing.
        Target1.gameObject.SetActive(false);
        Target2.gameObject.SetActive(false);

        if (target1.gameObject.activeInHierarchy)
        {
            Target1.gameObject.SetActive(true);
            Target1.Refresh(target1.Target);
            // A zero count marks the target as met (Good).
            Target1.SetStatus(target1.Count > 0 ? BoardTargetView.Status.None : BoardTargetView.Status.Good);
        }
        if (target2.gameObject.activeInHierarchy)
        {
            Target2.gameObject.SetActive(true);
            Target2.Refresh(target2.Target);
            Target2.SetStatus(target2.Count > 0 ? BoardTargetView.Status.None : BoardTargetView.Status.Good);
        }
    }

    protected override IEnumerator Show()
    {
        // Targets are refreshed on every show.
        Reset();
        App.Audio.Play(Sound.clickfx);
        App.UI.Get<LoadPanel>().OpenHalf();

        yield return PlayAndWaitForComplete("Show");
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx);
        if (Result) {
            App.UI.Get<LoadPanel>().Open();
        } else {
            App.UI.Get<LoadPanel>().Close();
        }

        yield return PlayAndWaitForComplete("Hide");
        yield return new WaitForSeconds(0.25f);
    }

    public void OnContinueButton()
    {
        // Result must be set before Close, since Hide reads it.
        Result = false;
        Close();
    }

    public override void OnExitButtonClick()
    {
        Result = true;
        Close();
    }
}
