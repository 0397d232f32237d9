/*
 * General settings section. On enable it copies the music and sound flags from config into two
 * toggles, subscribes to their OnActive events, shows the support notification image only when
 * Zendesk has a notification, and hides the exit button on iPhone. On disable it unsubscribes. The
 * toggle handlers write the button's IsActive back to config and raise the matching settings
 * event.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPopupSectionGeneral : Toggleble
{
    [SerializeField] private Toggleble m_MusicButton;
    [SerializeField] private Toggleble m_SoundButton;
    [SerializeField] private Button m_ExitButton;
    [SerializeField] private Image m_SupportNotificationImage;

    private void OnEnable()
    {
        m_MusicButton.IsActive = App.Config.EnableMusic;
        m_SoundButton.IsActive = App.Config.EnableSounds;

        m_MusicButton.OnActive += OnMusicClick;
        m_SoundButton.OnActive += OnSoundsClick;

        m_SupportNotificationImage.enabled = App.ZendeskManager.HasNotification;
        
        m_ExitButton.gameObject.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
    }

    private void OnDisable()
    {
        // These match the subscriptions in OnEnable, so enabling the section again does not add a
        // second handler to each button.
        m_MusicButton.OnActive -= OnMusicClick;
        m_SoundButton.OnActive -= OnSoundsClick;
    }

    private void OnMusicClick(bool isActive)
    {
        // The new state is read from the button, not from the isActive parameter.
        App.Config.EnableMusic = m_MusicButton.IsActive;
        App.OnSettingsMusicTap.Invoke();
    }

    private void OnSoundsClick(bool isActive)
    {
        App.Config.EnableSounds = m_SoundButton.IsActive;
        App.OnSettingsSoundsTap.Invoke();
    }

    /// <summary>
    /// The LockPanel is opened with whatever ZendeskManager.Open() returns.
    /// </summary>
    public void OnHelpButtonClick() =>
        App.UI.Get<LockPanel>().Open(App.ZendeskManager.Open());

    public void OnTermsOfUseClick() =>
        Application.OpenURL("https://terms.example/terms-of-service");

    public void OnExitAppClick() => App.UI.OpenPopup<ExitMapPopup>();
}
