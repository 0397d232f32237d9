/*
 * Shows a speech bubble for one phrase: the bubble sits beside the speaking character, its tail is
 * moved over that character, and the text is revealed through a TextWriter. The play-mode
 * coroutine sets the speaker's emoji and effect, pops the bubble open and then types out the
 * translated phrase. The editor-mode method shows the whole phrase at once. PhraseInfo must be set
 * before IsLeft, because the tail is placed by looking up the speaker from it.
 */
using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class DialogPanelTextBody : MonoBehaviour
{
    [FoldoutGroup("View")][SerializeField]private Image m_BodyTextImage;
    [FoldoutGroup("View")][SerializeField]private Image m_BodyTextCorner;
    [FoldoutGroup("View")][SerializeField]private TextWriter m_Text;
    public float offsetFromEdge = 0.1f;
    [SerializeField] private int m_BodyTextCornerOffset = 20; 

    /// <summary>
    /// The phrase currently shown; IsLeft and both show methods use its character name to find the
    /// speaking character in the dialog panel.
    /// </summary>
    public DialogPanel.CharacterPhraseInfo PhraseInfo;

    [SerializeField] bool m_IsLeft;
    public bool IsLeft
    {
        get
        {
            return m_IsLeft;
        }
        set
        {
            m_IsLeft = value;
            // Without a main camera only the flag is stored and no layout is done.
            if (Camera.main == null)
                return;
            // Half the bubble width plus offsetFromEdge gives the bubble centre's distance from
            // its anchor edge. For a 600-wide bubble this is 300.1, negated to -300.1 on the right
            // side.
            float sizeAnchorX = m_BodyTextImage.rectTransform.sizeDelta.x / 2;
            m_BodyTextImage.rectTransform.pivot = Vector2.one * 0.5f;
            var offset = new Vector2(sizeAnchorX + offsetFromEdge, 0);
            if (m_IsLeft == false)
                offset *= -1;
            // The vertical offset is always 24, whichever side the bubble is on.
            offset.y = 24;

            m_BodyTextImage.rectTransform.SetAnchor(m_IsLeft == false ? AnchorPresets.MiddleRight : AnchorPresets.MiddleLeft);
            m_BodyTextImage.rectTransform.anchoredPosition = offset;
            Scale = 1;

            // The tail starts 200 in from the top corner on the speaker's side and is mirrored for
            // the right side.
            Vector2 offsetCorner = new Vector2(m_IsLeft == false ? -200 : 200, 7.5f);
            m_BodyTextCorner.transform.localScale = m_IsLeft == false ? new Vector2(-1, 1) : new Vector2(1, 1);
            m_BodyTextCorner.rectTransform.SetAnchor(IsLeft == false ? AnchorPresets.TopRight : AnchorPresets.TopLeft);
            m_BodyTextCorner.rectTransform.anchoredPosition = offsetCorner;

            DialogPanelChar characterObject = App.UI.Get<DialogPanel>().Characters.Find(x => x.СharacterName == PhraseInfo.CharacterName);
            // Only the tail's world X is moved to the speaker's X; this requires PhraseInfo to
            // name a character present in the panel.
            m_BodyTextCorner.transform.position = m_BodyTextCorner.transform.position.WithNewX(characterObject.transform.position.x);

            // Shifts the tail a further m_BodyTextCornerOffset (20 by default) in the direction of
            // the side the bubble is on.
            float cornerOffsetValue;
            if (IsLeft)
                cornerOffsetValue = m_BodyTextCorner.rectTransform.anchoredPosition.x + m_BodyTextCornerOffset;
            else
                cornerOffsetValue = m_BodyTextCorner.rectTransform.anchoredPosition.x - m_BodyTextCornerOffset;
            m_BodyTextCorner.rectTransform.anchoredPosition = new Vector2(cornerOffsetValue, m_BodyTextCorner.rectTransform.anchoredPosition.y);
        }
    }

    [SerializeField] float m_Scale;
    public float Scale
    {
        get
        {
            return m_Scale;
        }
        set
        {
            m_Scale = value;
            m_BodyTextImage.transform.localScale = Vector3.one * m_Scale;
        }
    }


    /// <summary>
    /// Sets PhraseInfo, then fills in the full text at once along with the speaker's emoji and
    /// effect; side and layout are left as they are.
    /// </summary>
    public void ShowPhraseInEditorMode(DialogPanel.CharacterPhraseInfo phraseInfo)
    {
        PhraseInfo = phraseInfo;
        // The speaker name is translated under the key "Char" plus the enum name and shown in
        // white before the translated phrase.
        string phrase = string.Format("<color=white>{0} : </color>{1}", App.Translate("Char" + PhraseInfo.CharacterName), App.Translate(PhraseInfo.PhraseKey));
        DialogPanelChar characterObject = App.UI.Get<DialogPanel>().Characters.Find(x => x.СharacterName == PhraseInfo.CharacterName);

        // A mask value of 1 reveals the whole text.
        SetText(phrase, 1.0f);
        characterObject.EmojiKey = PhraseInfo.EmojiKey;
        characterObject.DialogPanelCharacterFX.FXEmojiKey = PhraseInfo.FXEmojiKey;
    }

    /// <summary>
    /// Order: set the speaker's emoji and effect, lay the bubble out on the speaker's side, clear
    /// the text, pop the bubble open over 0.35 s, then type the phrase.
    /// </summary>
    public IEnumerator ShowPhraseInPlayMode(DialogPanel.CharacterPhraseInfo phraseInfo, float time = 0.35f)
    {
        PhraseInfo = phraseInfo;
        DialogPanelChar characterObject = App.UI.Get<DialogPanel>().Characters.Find(x => x.СharacterName == PhraseInfo.CharacterName);
        characterObject.EmojiKey = PhraseInfo.EmojiKey;
        characterObject.DialogPanelCharacterFX.FXEmojiKey = PhraseInfo.FXEmojiKey;
        // PhraseInfo is assigned first, and the IsLeft setter needs it to find the speaker.
        IsLeft = characterObject.IsLeft;

        string characterName = string.Format("<color=white>{0} : </color>", App.Translate("Char" + PhraseInfo.CharacterName));
        m_Text.LabelText = characterName;
        m_Text.CurrentText = string.Empty;
        m_Text.Percent = 0;
        // Pivots at the top corner on the speaker's side, so the scale-up grows from that corner.
        m_BodyTextImage.rectTransform.SetPivot(m_IsLeft == false ? PivotPresets.TopRight : PivotPresets.TopLeft);
        m_BodyTextImage.transform.localScale = Vector2.zero;
        yield return m_BodyTextImage.transform.DOScale(Vector3.one, 0.35f).WaitForCompletion();

        // The label is passed again so that it stays in front of the phrase as it types.
        yield return m_Text.PlayWriting(characterName, App.Translate(PhraseInfo.PhraseKey));
    }
    /// <summary>
    /// Returns a wait that a coroutine can yield on until the bubble has shrunk to zero.
    /// </summary>
    public YieldInstruction HidePhrase(float time = 0.35f)
    {
        m_BodyTextImage.transform.localScale = Vector2.one;
        return m_BodyTextImage.transform.DOScale(Vector3.zero, 0.35f).WaitForCompletion();
    }


    /// <summary>
    /// Text is set before Percent because the Percent setter renders from CurrentText.
    /// </summary>
    public void SetText(string text, float maskValue)
    {
        m_Text.CurrentText = text;
        m_Text.Percent = maskValue;
    }
}
