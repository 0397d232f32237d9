/*
 * Shows an error character and translated description for a requested error type, plus only the
 * buttons whose flags are in the requested set. Open stores the request and calls the base Open;
 * Show applies the request and Hide resets it to Unknown and Cancel. Clicking any visible button
 * closes the popup, whatever its flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class ErrorPopup : BasePopup
{
    [SerializeField] List<TypeInfo> types = null;
    [SerializeField] List<ButtonInfo> buttons = null;
    [SerializeField] Image character = null;
    [SerializeField] TextMeshProUGUI description = null;

    ErrorPopupButton requestedButtons;
    ErrorPopupType requestedType;

    public void Start()
    {
        foreach (var info in buttons)
        {
            // Each lambda captures its own loop item, so each button reports its own flag.
            info.Button.onClick.AddListener(() => { OnButtonClick(info.Flag); });
        }
    }

    void OnButtonClick(ErrorPopupButton button)
    {
        Close();
    }

    public IEnumerator Open(ErrorPopupType type, ErrorPopupButton buttons = ErrorPopupButton.Cancel)
    {
        requestedType = type;
        requestedButtons = buttons;
        return base.Open(false);
    }

    protected override IEnumerator Show()
    {
        foreach (var b in buttons)
        {
            // A button is visible when its flag bit is in the requested mask; with the default
            // Cancel, only buttons flagged Cancel show.
            b.Button.gameObject.SetActive((requestedButtons & b.Flag) != 0);
        }

        // First throws if no entry matches, so types needs an entry for every type that is opened.
        var type = types.First(x => x.Type == requestedType);

        character.sprite = type.Sprite;
        description.text = App.Translate(type.Locale, null);

        App.Audio.Play(Sound.clickfx, 0.07f);
        yield return PlayAndWaitForComplete("Play");
    }

    protected override IEnumerator Hide()
    {
        requestedType = ErrorPopupType.Unknown;
        requestedButtons = ErrorPopupButton.Cancel;

        App.Audio.Play(Sound.clickfx, 0.07f);
        yield return PlayAndWaitForComplete("Hide");
    }

    [Serializable]
    class TypeInfo
    {
        public ErrorPopupType Type;
        public Sprite Sprite;
        public string Locale;
    }

    [Serializable]
    class ButtonInfo
    {
        public ErrorPopupButton Flag;
        public Button Button;
    }
}
