/*
 * Desk popup with a Quests section and a Mail section. Each section is a DeskPopupSection
 * component on the same GameObject, and setting CurrentSection switches between them. Show creates
 * a new promise and flags the mail tab when any mail has inbox set. Hide fulfills that promise
 * with the quest passed to CloseWithQuest, or with null when the popup closes any other way.
 */
using System;
using System.Linq;
using DG.Tweening;
using Coffee.UIEffects;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MaskableGraphic = UnityEngine.UI.MaskableGraphic;

public class DeskPopup : BasePopup
{
    public enum Section
    {
        Quests,
        Mail
    }

    private Promise m_CurrentPromise;
    private UserQuest m_CurrentUserQuest;

    [SerializeField] 
    private Section m_CurrentSection;

    public DeskPopupSection[] AllSections
    {
        // GetComponents runs again on every access, nothing is cached.
        get { return GetComponents<DeskPopupSection>(); }
    }

    public Promise Promise
    {
        get { return m_CurrentPromise; }
    }

    public Section CurrentSection
    {
        get { return m_CurrentSection; }
        set
        {
            m_CurrentSection = value;
            foreach (var section in AllSections)
            {
                // Exactly the section with the matching name is opened, and every other section is
                // closed.
                section.IsActive = (section.SectionName == m_CurrentSection);
            }
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
        }
    }

    public void SetCurrentSection(string section)
    {
        // Enum.Parse is case-sensitive, so the string must match "Quests" or "Mail" exactly.
        CurrentSection = (Enum.Parse(typeof(Section), section) as Section?)??Section.Quests;
    }

    public IEnumerator Open(Section section)
    {
        var popup = base.Open(false); // first, so the sections animate on the shown popup
        CurrentSection = section;
        return popup;
    }

    protected override IEnumerator Show()
    {
        // Cleared on each show, so a quest from a previous open is not returned again.
        m_CurrentUserQuest = null;
        m_CurrentPromise = new Promise();

        var hasMail = App.User.Mailbox.Any(x => x.inbox);
        (AllSections.First(x => x.SectionName == Section.Mail) as DeskPopupSectionMail).SetActiveAttention(hasMail);

        App.Audio.Play(Sound.clickfx, 0.07f);
        HidePanel<QuestsPanel>(true);
        HidePanel<StartPanel>(true);
        HidePanel<OfferPanel>(true);
        HidePanel<DailyPanel>(true);
        UpwardPanel<LifePanel>();
        UpwardPanel<CoinPanel>();
        UpwardPanel<ScorePanel>();
        UpwardPanel<SettingsPanel>();
        yield return PlayAndWaitForComplete("Show");
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);
        yield return PlayAndWaitForComplete("Hide");
        m_CurrentPromise.Fulfill(m_CurrentUserQuest);
    }

    public void CloseWithQuest(UserQuest quest)
    {
        // Stored before Close so Hide delivers it through the promise.
        m_CurrentUserQuest = quest;
        Close();
    }

    public override void OnExitButtonClick()
    {
        Close();
    }
}
