/*
 * Runs the pre-level popup. Open(source) records where the popup was opened from and returns the
 * base Open enumerator. Show picks the ad or no-ad section, then sets up danger mode, the
 * level-number title, the lock and tutorial state of each booster, and the target views from the
 * current level; it requires the shared panels, hides the others and waits for the Show animation.
 * The two play buttons build a Booster flag set, and PlayGame closes the popup, opens the load
 * panel and then the level. Exit either closes the load panel or returns to the map.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UI;
using UnityEngine;
using UnityEngine.UI;
using static OpenLevelOptions;
using static QuestsService;
using Image = UnityEngine.UI.Image;

public class StartPopup : BasePopup
{
    /// <summary>
    /// In the shown code only LosePopup changes behaviour, because it is the one source that can
    /// bring up the ad section in Show.
    /// </summary>
    public enum SourceEnum
    {
        None,
        Map,
        QuestsPopup,
        LifePopup,
        LosePopup,
    }

    private TogglebleController m_TogglebleController;
    private StartPopupSection m_AdSection;
    private StartPopupSection m_NoAdSection;

    [SerializeField] private Translater m_Title;

    [SerializeField] private Image m_AdBoosterImage;
    [SerializeField] private StartPopupBooster[] m_Boosters;
    [SerializeField] private BoardTargetView[] m_Targets;

    private StartPopupBooster m_CurrentAdBooster;
    
    [SerializeField] private bool m_IsDangerMode;

    public List<DangerModeImage> DangerModes;
    

    public TogglebleController TogglebleController =>
        m_TogglebleController != null ? m_TogglebleController : m_TogglebleController = GetComponent<TogglebleController>();

    /// <summary>
    /// The section is looked up by the name "Ad" and cached. If the found Toggleble is not a
    /// StartPopupSection, the as-cast gives null and the lookup runs again on the next access.
    /// </summary>
    public StartPopupSection AdSection =>
        m_AdSection != null
            ? m_AdSection
            : m_AdSection = TogglebleController.GetTogglebleByName("Ad") as StartPopupSection;

    public StartPopupSection NoAdSection =>
        m_NoAdSection != null
            ? m_NoAdSection
            : m_NoAdSection = TogglebleController.GetTogglebleByName("NoAd") as StartPopupSection;

    public SourceEnum Source { get; protected set; }

    /// <summary>
    /// The setter swaps the sprite of every listed image and then stores the flag, while the getter
    /// only returns the flag, so the images change only when this setter runs.
    /// </summary>
    public bool IsDangerMode
    {
        get => m_IsDangerMode;
        set
        {
            foreach (var dangerModeImage in DangerModes)
            {
                dangerModeImage.Image.sprite = value ? dangerModeImage.SpriteDanger : dangerModeImage.SpriteDefault;
            }

            m_IsDangerMode = value;
        }
    }

    public IEnumerator Open(SourceEnum source)
    {
        Source = source;
        // Source has to be set before Open so that Show can read it.
        return Open();
    }

    private void Update()
    {
        // Pressing K switches to the ad section without animation, whatever Source is.
        if (Input.GetKeyDown(KeyCode.K))
            ActiveSection(true);
    }

    protected override IEnumerator Show()
    {
        App.Log(this, "StartPopup Show from " + Source);
        
        // Because of the &&, PrepareAd is called only when the popup came from LosePopup.
        if (Source == SourceEnum.LosePopup && App.AdManager.PrepareAd(AdPlacement.StartPopup))
        {
            // The chosen booster is kept for OnPlayAdClick, and its front icon is shown on the ad
            // section.
            m_CurrentAdBooster = m_Boosters.GetRandom();
            m_AdBoosterImage.sprite = m_CurrentAdBooster.IconFront.sprite;
            ActiveSection(true);
        }
        else
        {
            ActiveSection(false);
        }
        
        App.UI.Get<LoadPanel>().Close();

        var level = App.User.GetLevelOrNull();

        IsDangerMode = level.IsDanger;
        
        // With Progress 9, the title gets the argument "10".
        m_Title.SetArgs($"{App.User.Progress + 1}");

        // Each booster is a tutorial only when Progress equals its threshold, and unlocked once
        // Progress reaches it: with a threshold of 5, Progress 4 is locked, 5 is unlocked and a
        // tutorial (the IsTutorial setter gives it a count of 1), and 6 is unlocked. IsUnlocked is
        // set second, and its setter re-applies Count.
        m_Boosters[0].IsTutorial = App.User.Progress == App.Data.Setting.Booster1AfterLevel;
        m_Boosters[0].IsUnlocked = App.User.Progress >= App.Data.Setting.Booster1AfterLevel;
        m_Boosters[1].IsTutorial = App.User.Progress == App.Data.Setting.Booster2AfterLevel;
        m_Boosters[1].IsUnlocked = App.User.Progress >= App.Data.Setting.Booster2AfterLevel;
        m_Boosters[2].IsTutorial = App.User.Progress == App.Data.Setting.Booster3AfterLevel;
        m_Boosters[2].IsUnlocked = App.User.Progress >= App.Data.Setting.Booster3AfterLevel;
        
        var targets = level.GetTargets();
        // Slots past the level's target count get null: two targets and three slots give
        // Refresh(null) for the third slot.
        for (int index = 0; index < m_Targets.Length; index++)
            m_Targets[index].Refresh(targets.Count <= index ? null : targets[index]);
       
        App.UI.Get<LifePanel>().Require(this, -1);
        App.UI.Get<CoinPanel>().Require(this, -1);
        App.UI.Get<ScorePanel>().Require(this, -1);
        App.UI.Get<SettingsPanel>().Require(this, -1);
        App.UI.Get<QuestsPanel>().Require(this, -1);
        App.UI.Get<StartPanel>().Require(this, -1);
        App.Audio.Play(Sound.clickfx, 0.07f);
        
        this.HidePanel<OfferPanel>();
        this.HidePanel<StrongboxPanel>();
        this.HidePanel<DailyPanel>();

        yield return PlayAndWaitForComplete("Show");
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);

        yield return PlayAndWaitForComplete("Hide");
    }

    public void OnPlayClick()
    {
        // Every selected booster is ORed in; if boosters 1 and 3 are selected, the result is
        // Booster_1 | Booster_3.
        var flags = Booster.None;
        foreach (var booster in m_Boosters.Where(x => x.IsSelected))
            flags |= booster.BoosterType;

        PlayGame(flags);
    }

    public void OnPlayAdClick()
    {
        // After the ad task, exactly one booster is granted, the one whose ItemID matches the
        // booster chosen in Show; an unmatched ID leaves None.
        App.Do(new ShowAdTask(AdPlacement.StartPopup, false)).Then(() =>
        {
            Booster flags = Booster.None;
            if (m_CurrentAdBooster.ItemID == "Booster_1")
                flags = Booster.Booster_1;
            if (m_CurrentAdBooster.ItemID == "Booster_2")
                flags = Booster.Booster_2;
            if (m_CurrentAdBooster.ItemID == "Booster_3")
                flags = Booster.Booster_3;

            Debug.Log(flags);

            PlayGame(flags);
        });
    }

    public override void OnExitButtonClick()
    {
        CloseMe();
        // If the map is already active, only the load panel is closed; otherwise the load panel
        // opens first and the map is opened after it.
        if (App.MapManager.IsActive)
        {
            App.UI.Get<LoadPanel>().Close();
        }
        else
        {
            App.UI.Get<LoadPanel>().Open().Then(() => App.OpenMap());
        }
    }

    public void OnCancelAdClick()
    {
        // Switches back to the no-ad section with its animation.
        ActiveSection(false, true);
    }
    
    private void PlayGame(Booster boosters)
    {
        CloseMe();
        var level = App.User.GetLevelOrNull();
        // DisableSuperGame is true while Progress is below the setting's threshold.
        var options = new OpenLevelOptions(null)
        {
            Boosters = boosters,
            DisableSuperGame = App.User.Progress < App.Data.Setting.DisableSuperGameBefore
        };
        // The level opens only after the load panel's Open completes, whereas OnPopupStartPlay is
        // invoked at once, before the level opens.
        App.UI.Get<LoadPanel>().Open().Then(() => App.OpenLevel(level, options));
        App.OnPopupStartPlay.Invoke(options);
    }

    private void CloseMe()
    {
        Close();
    }

    /// <summary>
    /// The two sections always get opposite values, so one is set active and the other inactive.
    /// </summary>
    private void ActiveSection(bool isAdSection, bool animation = false)
    {
        AdSection.SetActive(isAdSection, animation);
        NoAdSection.SetActive(!isAdSection, animation);
    }
}
