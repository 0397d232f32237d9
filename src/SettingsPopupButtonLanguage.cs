/*
 * Language button. On enable it shows as active only when the configured locale equals its key; a
 * click makes it the controller's current toggle, sets the locale and raises the change event with
 * the old and the new locale.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPopupButtonLanguage : TogglebleButton
{
    [SerializeField] private string m_LanguageKey;

    public override void OnEnable()
    {
        base.OnEnable();

        IsActive = App.Config.Locale == m_LanguageKey;
    }

    public override void OnClick()
    {
        TogglebleController.CurrentToggle = this;
        var oldLocale = App.Config.Locale;
        App.Config.Locale = m_LanguageKey;
        App.OnSettingsLanguageChange.Invoke(oldLocale, App.Config.Locale);
    }
}
