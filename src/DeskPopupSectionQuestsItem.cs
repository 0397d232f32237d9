/*
 * Renders one quest row in the desk popup: its icon, its title, the player's cheese against the
 * quest cost, and either a play button or a complete button depending on whether the cheese covers
 * the cost. Setting Quest or enabling the object re-renders the row through Refresh. A complete
 * click raises OnClickCompleteButton and then runs a coroutine. That coroutine locks the UI, flies
 * a cheese effect from the score panel icon to the button's star, and animates the day progress
 * and the displayed score. It then unlocks the UI and closes the desk popup with this quest. A
 * play click raises OnClickPlayButton and closes the popup with the quest at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeskPopupSectionQuestsItem : MonoBehaviour
{
    [SerializeField] private UserQuest m_Quest;

    [FoldoutGroup("View")] [SerializeField] private Image m_QuestIcon;
    [FoldoutGroup("View")] [SerializeField] private Translater m_TitleText;

    [FoldoutGroup("View/ExtraInfo")] [SerializeField]
    private TextMeshProUGUI m_ExtraInfoStarCountText;

    [FoldoutGroup("View/ExtraInfo")] [SerializeField]
    private Image m_ExtraInfoStarIcon;

    [FoldoutGroup("View/PlayButton")] [SerializeField]
    private Button m_PlayButton;

    [FoldoutGroup("View/CompleteButton")] [SerializeField]
    private Button m_CompleteButton;

    [FoldoutGroup("View/CompleteButton")] [SerializeField]
    private Image m_CompleteButtonStarImage;

    [FoldoutGroup("View/CompleteButton")] [SerializeField]
    private TextMeshProUGUI m_CompleteButtonStarCountText;

    [FoldoutGroup("FX")] [SerializeField] private GameObject m_FlyCheeseFX;
    [FoldoutGroup("FX")] [SerializeField] private BezierCurve m_FlyCheeseCurve;

    /// <summary>
    /// The backing delegates start as no-op lambdas, so they can be invoked without a null check.
    /// Outside code cannot remove the private no-op, so the field stays non-null.
    /// </summary>
    private System.Action m_OnClickCompleteButton = (() => { });
    private System.Action m_OnClickPlayButton = (() => { });

    /// <summary>
    /// The accessors read the current delegate and build the combined one. They swap it in only if
    /// the field still holds what was read; otherwise they retry with the newer value, so
    /// concurrent subscriptions are not lost.
    /// </summary>
    public event System.Action OnClickCompleteButton
    {
        add
        {
            System.Action action = m_OnClickCompleteButton;
            System.Action expected;
            do
            {
                expected = action;
                action = System.Threading.Interlocked.CompareExchange(ref m_OnClickCompleteButton,
                    (System.Action) System.Delegate.Combine(expected, value), action);
            } while (action != expected);
        }
        remove
        {
            System.Action action = m_OnClickCompleteButton;
            System.Action expected;
            do
            {
                expected = action;
                action = System.Threading.Interlocked.CompareExchange(ref m_OnClickCompleteButton,
                    (System.Action) System.Delegate.Remove(expected, value), action);
            } while (action != expected);
        }
    }

    /// <summary>
    /// Uses the same compare-exchange retry loop as OnClickCompleteButton, applied to the play
    /// handler.
    /// </summary>
    public event System.Action OnClickPlayButton
    {
        add
        {
            System.Action action = m_OnClickPlayButton;
            System.Action expected;
            do
            {
                expected = action;
                action = System.Threading.Interlocked.CompareExchange(ref m_OnClickPlayButton,
                    (System.Action) System.Delegate.Combine(expected, value), action);
            } while (action != expected);
        }
        remove
        {
            System.Action action = m_OnClickPlayButton;
            System.Action expected;
            do
            {
                expected = action;
                action = System.Threading.Interlocked.CompareExchange(ref m_OnClickPlayButton,
                    (System.Action) System.Delegate.Remove(expected, value), action);
            } while (action != expected);
        }
    }

    public UserQuest Quest
    {
        get { return m_Quest; }
        set
        {
            m_Quest = value;
            Refresh();
        }
    }

    /// <summary>
    /// Uses an inclusive comparison: with 12 cheese and a cost of 12, the quest is completable.
    /// </summary>
    public bool CanQuestBeCompleted => App.User.NumCheese >= Quest.Cost;

    private void OnEnable()
    {
        // PlayCompleteQuestAnimation fades this button's CanvasGroup to 0, so alpha is restored
        // whenever the row is re-enabled.
        m_CompleteButton.GetComponent<CanvasGroup>().alpha = 1f;
        Refresh();
        // Listeners are added here and removed in OnDisable, so repeated enable cycles do not
        // stack duplicate handlers.
        m_CompleteButton.onClick.AddListener(CompleteButtonClicked);
        m_PlayButton.onClick.AddListener(PlayButtonClicked);
    }

    private void OnDisable()
    {
        m_CompleteButton.onClick.RemoveListener(CompleteButtonClicked);
        m_PlayButton.onClick.RemoveListener(PlayButtonClicked);
    }

    private void CompleteButtonClicked()
    {
        m_OnClickCompleteButton();
        StartCoroutine(PlayCompleteQuestAnimation());
    }

    private void PlayButtonClicked()
    {
        m_OnClickPlayButton();
        App.UI.Get<DeskPopup>().CloseWithQuest(Quest);
    }

    private IEnumerator PlayCompleteQuestAnimation()
    {
        // Input stays locked for the whole sequence and is released only after the final
        // one-second wait.
        App.UI.IsLocked = true;

        App.Audio.Play(Sound.task_complete);

        var scorePanelIcon = App.UI.Get<ScorePanel>().view.icon;
        var cheeseFX = Instantiate(m_FlyCheeseFX, scorePanelIcon.transform.position, Quaternion.identity);
        cheeseFX.transform.SetParent(transform.parent, false);
        cheeseFX.transform.position = scorePanelIcon.transform.position;

        var hasDayEnd = App.User.GetQuestsInDay().Any(x => x.IsDayEnd);
        // The progress fraction is halved when no quest in the day is a day-end quest. For
        // example, with total 20, before 8 and cost 4, after is 12. That gives 0.2 to 0.3 without
        // a day-end quest and 0.4 to 0.6 with one.
        float k = !hasDayEnd ? 0.5f : 1f;
        int total = App.User.GetStarsInDay();
        int before = App.User.GetStartInDayCompleted();
        int after = before + Quest.Cost;

        float beforePercent = (float) before / total * k;
        float afterPercent = (float) after / total * k;


        var questSection = FindObjectOfType<DeskPopupSectionQuests>();
        // Over one second, the tween writes each interpolated value into the quests section's
        // DayPercent.
        DOVirtual.Float(beforePercent, afterPercent, 1f, v => { questSection.DayPercent = v; });

        // Shows the balance minus the cost on the score panel; this method itself never changes
        // App.User.NumCheese.
        App.UI.Get<ScorePanel>().FakeTextUpdate(App.User.NumCheese - Quest.Cost);

        float flyTime = 1.35f;
        // Only the curve's first and last points are moved, so the path starts where the effect
        // spawned and ends on the button's star; intermediate points keep their layout.
        m_FlyCheeseCurve.Points[0].transform.position = scorePanelIcon.transform.position;
        m_FlyCheeseCurve.Points[m_FlyCheeseCurve.Points.Length - 1].transform.position =
            m_CompleteButtonStarImage.transform.position;
        var flyPath = m_FlyCheeseCurve.GetFullPath();

        // Rotation and shrink run for 90% of the flight time (1.35 × 0.9 = 1.215 s), so they
        // finish just before the path ends.
        cheeseFX.transform.DORotate(new Vector3(0f, 0f, 360f), flyTime * 0.9f, RotateMode.FastBeyond360);
        cheeseFX.transform.DOScale(Vector3.one * 0.65f, flyTime * 0.9f).SetEase(Ease.InOutSine);

        // The coroutine resumes only after the linear path tween finishes.
        yield return cheeseFX.transform.DOPath(flyPath.ToArray(), flyTime, PathType.Linear, PathMode.Full3D, 10)
            .OnComplete(() =>
            {
            })
            .WaitForCompletion();

        // These 0.25 s fades and the scale reset all fit inside the following one-second wait, so
        // they complete before the effect is destroyed.
        cheeseFX.GetComponent<Image>().DOFade(0f, 0.25f);
        cheeseFX.transform.DOScale(Vector3.one, 0.25f);
        m_CompleteButton.GetComponent<CanvasGroup>().DOFade(0f, 0.25f);

        yield return new WaitForSeconds(1f);

        Destroy(cheeseFX);
        App.UI.IsLocked = false;

        App.UI.Get<DeskPopup>().CloseWithQuest(Quest);
    }

    /// <summary>
    /// The icon is set only when the quests helper exists; otherwise the previous sprite stays. The
    /// count reads cheese over cost, such as "7/10", and exactly one of the two buttons is visible.
    /// </summary>
    private void Refresh()
    {
        if (App.MapManager.QuestsHelper != null)
        {
            m_QuestIcon.sprite = App.MapManager.QuestsHelper.GetQuestSprite(Quest.ID);
        }

        m_TitleText.SetKey(Quest.Title);
        m_ExtraInfoStarCountText.text = App.User.NumCheese + "/" + Quest.Cost.ToString();
        m_CompleteButtonStarCountText.text = Quest.Cost.ToString();
        m_CompleteButton.gameObject.SetActive(CanQuestBeCompleted);
        m_PlayButton.gameObject.SetActive(!CanQuestBeCompleted);
    }
}
