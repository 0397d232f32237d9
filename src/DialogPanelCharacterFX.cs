/*
 * Shows one reaction effect object above a dialog character, picked by key from an inspector list.
 * Setting FXEmojiKey first hides every effect, then activates the match if one exists. Text
 * effects are re-flipped through the parent character's side so that their writing is not shown
 * mirrored. The inspector can fill the keys from the effect object names.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class DialogPanelCharacterFX : MonoBehaviour
{
    [SerializeField] string m_FXEmojiKey;
    public string FXEmojiKey
    {
        get
        {
            return m_FXEmojiKey;
        }
        set
        {
            // Every effect is switched off before the key is stored, so at most one effect from
            // this setter is left active.
            ResetFXEmoji();
            m_FXEmojiKey = value;
            if (string.IsNullOrEmpty(m_FXEmojiKey))
                return;
            var emoji = FXEmojiList.Find(x => x.FXEmojiKey == m_FXEmojiKey);
            if (emoji == null)
                return;
            // Orientation is fixed before the effect is switched on, so it never appears mirrored.
            ReflectionDisabling();
            emoji.FX.SetActive(true);
        }
    }

    /// <summary>
    /// Only these keys hold readable text and need their orientation corrected.
    /// </summary>
    List<string> m_TextEmojies = new List<string>()
    {
        "woof", "meow"
    };

    [FoldoutGroup("FXEmojies")]
    [SerializeField]
    bool autoFillFXEmojiKeys = true;

    [FoldoutGroup("FXEmojies")]
    public List<FXEmoji> FXEmojiList = new List<FXEmoji>();
    [Serializable]
    public class FXEmoji
    {
        public string FXEmojiKey;
        public GameObject FX;
    }
    void OnValidate()
    {
        if (autoFillFXEmojiKeys == true)
            FillByReaction();
        // Re-applies the stored key so the active effect matches the inspector.
        FXEmojiKey = m_FXEmojiKey;
    }


    [ButtonAttribute]
    void FillByReaction()
    {
        foreach (FXEmoji fxEmoji in FXEmojiList)
        {
            // Takes the part after the first 'X' in the object name; an unassigned object or a name
            // without 'X' has none.
            string[] nameParts = fxEmoji.FX != null ? fxEmoji.FX.name.Split('X') : new string[0];
            string reactionName = nameParts.Length > 1 ? nameParts[1] : null;
            // Only these reactions get a short lower-case key; an object named "FXWoof" splits
            // into "F" and "Woof" and gets "woof", while any other object keeps its full name as
            // its key.
            List<string> names = new List<string>{
                "Woof",
                "Meow",
                "Love",
            };
            if(names.Contains(reactionName))
                fxEmoji.FXEmojiKey = reactionName.ToLower();
            else if (fxEmoji.FX != null)
                fxEmoji.FXEmojiKey = fxEmoji.FX.name;
            else
                fxEmoji.FXEmojiKey = string.Empty;
        }
    }
    /// <summary>
    /// Starts the "Disappear" animation of the current effect; the object itself is not deactivated
    /// here.
    /// </summary>
    public void HideFXEmoji()
    {
        var emoji = FXEmojiList.Find(x => x.FXEmojiKey == m_FXEmojiKey);
        if (emoji == null)
            return;
        emoji.FX.GetComponent<Animator>().SetTrigger("Disappear");
    }
    /// <summary>
    /// Switches off every listed effect object.
    /// </summary>
    public void ResetFXEmoji()
    {
        foreach (FXEmoji fxEmoji in FXEmojiList)
        {
            fxEmoji.FX.SetActive(false);
        }
    }
    /// <summary>
    /// Leaves the effect untouched when there is no parent character, the key is not a text effect,
    /// or nothing matches the key.
    /// </summary>
    public void ReflectionDisabling()
    {
        DialogPanelChar dialogPanelChar = transform.GetComponentInParent<DialogPanelChar>();
        if (dialogPanelChar == null)
            return;
        
        if (m_TextEmojies.Contains(FXEmojiKey) == false)
            return;

        var emoji = FXEmojiList.Find(x => x.FXEmojiKey == m_FXEmojiKey);
        if (emoji == null)
            return;
        // The outer scale cancels the mirroring of a right-hand character, and the first child is
        // left unflipped, so the text reads the right way on either side.
        if (dialogPanelChar.IsLeft == false)
        {
            emoji.FX.GetComponent<RectTransform>().localScale = new Vector2(-1, 1);
            emoji.FX.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector2(1, 1);
        }
        else
        {
            emoji.FX.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
            emoji.FX.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector2(1, 1);
        }
    }
}
