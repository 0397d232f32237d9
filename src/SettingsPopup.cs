/*
 * Runs the settings popup. The TogglebleController on the same object is looked up once and
 * cached. Show plays a click sound, raises the settings-opened event, selects the "General"
 * section and then waits for the Show animation. Hide plays the sound and waits for the Hide
 * animation.
 */
using System.Collections;
using UnityEngine;

public class SettingsPopup : BasePopup
{
    private TogglebleController m_TogglebleController;

    public SettingsPopup()
    {
    }

    public TogglebleController TogglebleController =>
        m_TogglebleController != null ? m_TogglebleController : m_TogglebleController = GetComponent<TogglebleController>();

    protected override IEnumerator Show()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);
        App.OnSettingsOpened.Invoke();

        this.TogglebleController.SetCurrentTogglable("General");

        yield return PlayAndWaitForComplete("Show");
    }

    protected override IEnumerator Hide()
    {
        App.Audio.Play(Sound.clickfx, 0.07f);

        yield return PlayAndWaitForComplete("Hide");
    }
}
