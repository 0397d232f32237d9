/*
 * Drives a collapsible settings panel that slides between maximized and minimized animator states
 * and holds music and sound toggles bound to App.Config. Setting IsMaximazed fires the matching
 * animator trigger, raises App.OnSettingsOpened only when opening, and refreshes both toggles from
 * the config. Any UI click outside m_HitZone collapses an open panel. The main button either
 * toggles the panel or, when MaximizeOnClick is off, works through popups instead.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

public class SettingsPanel : BasePanel {
  [SerializeField] bool m_IsMaximazed;

  [FoldoutGroup("View"), SerializeField] RectTransform m_HitZone;
  [FoldoutGroup("View"), SerializeField] TogglebleButton m_MusicButton;
  [FoldoutGroup("View"), SerializeField] TogglebleButton m_SoundButton;

  Animator m_Animator;

  public Animator Animator {
    // The Animator is looked up on first use and cached.
    get { return m_Animator != null ? m_Animator : m_Animator = GetComponent<Animator>(); }
  }

  public bool IsMaximazed {
    get { return m_IsMaximazed; }
    set {
      m_IsMaximazed = value;
      if (m_IsMaximazed)
        App.OnSettingsOpened.Invoke();
      Animator.SetTrigger(!m_IsMaximazed ? "Minimaze" : "Maximaze");
      UpdateButtonsView();
    }
  }

  public bool MaximizeOnClick { get; set; }

  public event Action OnExit;

  void Start() {
    App.UI.OnClick += OnUIClick;
    m_MusicButton.OnActive += OnMusicClick;
    m_SoundButton.OnActive += OnSoundsClick;
  }

  void OnUIClick() {
    // The click is tested against the canvas's world camera, so m_HitZone must sit under a Canvas.
    var pointerClickInBg = RectTransformUtility.RectangleContainsScreenPoint(m_HitZone, Input.mousePosition, GetComponentInParent<Canvas>().worldCamera);
    if (IsMaximazed && !pointerClickInBg)
      IsMaximazed = false;
  }

  void UpdateButtonsView() {
    m_MusicButton.IsActive = App.Config.EnableMusic;
    m_SoundButton.IsActive = App.Config.EnableSounds;
  }

  public void OnClick() {
    if (MaximizeOnClick)
      IsMaximazed = !IsMaximazed;
    else {
      // With MaximizeOnClick off, a click first closes the topmost shown popup; only when none is
      // showing does it open the settings popup.
      var popup = App.UI.GetTopmostPopup();
      if (popup != null && popup.IsShow) {
        popup.Close();
      }
      else
        App.UI.Get<SettingsPopup>().Open();
    }
  }

  void OnMusicClick(bool value) {
    // The handler ignores its bool argument and reads the button's IsActive instead.
    App.Config.EnableMusic = m_MusicButton.IsActive;
    App.OnSettingsMusicTap.Invoke();
  }

  void OnSoundsClick(bool value) {
    App.Config.EnableSounds = m_SoundButton.IsActive;
    App.OnSettingsSoundsTap.Invoke();
  }

  public void OnExitClick() {
    if (OnExit != null)
      OnExit();

    // OnExit listeners run before the panel collapses and before the exit-tap event.
    IsMaximazed = false;
    App.OnSettingsExitTap.Invoke();
  }
}
