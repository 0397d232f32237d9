/*
 * Displays one dialog character as a UI image and drives its side, horizontal position, rise-in
 * height, darkening, draw order, scale and facial sprite through property setters. Each setter
 * writes straight to the RectTransform or Image, so a value takes effect as soon as it is
 * assigned. OnValidate pushes the serialized fields back through the same setters so inspector
 * edits show at once. UpdateView is the runtime entry point and assigns side, emoji and position
 * in an order that matters. The side setter also asks the child effect object to re-orient its
 * text effects.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class DialogPanelChar : MonoBehaviour
{
    /// <summary>
    /// Stored side; false means the character sits at the bottom-right and is drawn mirrored.
    /// </summary>
    [TooltipAttribute("Отражение по вертикали"), SerializeField]
    bool m_IsLeft = false;
    public bool IsLeft
    {
        get
        {
            return m_IsLeft;
        }
        set
        {
            m_IsLeft = value;
            // A right-hand character anchors to the bottom-right corner, so its anchored X is
            // measured from that edge.
            RectTransform.SetAnchor(m_IsLeft == false ? AnchorPresets.BottomRight : AnchorPresets.BottomLeft);
            // A negative X scale mirrors the sprite on the right; the magnitude always comes from
            // Scale.
            RectTransform.localScale = new Vector2(m_IsLeft == false ? -Scale : Scale, Scale);
            // Mirroring flips any child text effect too, so the effect object re-orients it.
            if (DialogPanelCharacterFX != null)
                DialogPanelCharacterFX.ReflectionDisabling();
        }
    }


    [TooltipAttribute("Свиг по X, используется для расстановки двух персонажей"), Range(-1, 1), SerializeField]
    float m_ShowValueX = 0;
    public float ShowValueX
    {
        get
        {
            return m_ShowValueX;
        }
        set
        {
            m_ShowValueX = value;
            if (Camera.main == null)
                return;
            // Half of this character's width. With a width of 400 it is 200, so 0 places the
            // centre at 180 from its anchor edge, 1 places it at the panel width minus 200, and -1
            // places it at -200, half off the edge.
            float sizeAnchorX = RectTransform.sizeDelta.x / 2;
            float x = 0;
            if (m_ShowValueX >= 0)
                x = Mathf.Lerp(sizeAnchorX * 0.9f, App.UI.Get<DialogPanel>().rectTransform.sizeDelta.x - sizeAnchorX, m_ShowValueX);
            else
                x = Mathf.Lerp(sizeAnchorX * 0.9f, -sizeAnchorX, Mathf.Abs(m_ShowValueX));

            // A right-anchored character counts inward with negative X, so the sign is flipped.
            if (IsLeft == false)
                x *= -1;
            RectTransform.anchoredPosition = new Vector2(x, RectTransform.anchoredPosition.y);
        }
    }


    [TooltipAttribute("Появление персонажа по Y с изингом"), Range(0, 1), SerializeField]
    float m_ShowValueY = 1f;
    public float ShowValueY
    {
        get
        {
            return m_ShowValueY;
        }
        set
        {
            m_ShowValueY = value;
            // Eases from -650 (below the panel) at 0 to 220 at 1; OutBack overshoots past 220
            // before settling, giving a bounce on entry.
            var result = DOVirtual.EasedValue(-650, 220, m_ShowValueY, Ease.OutBack, 1f);
            RectTransform.anchoredPosition = new Vector2(RectTransform.anchoredPosition.x, result);
        }
    }


    [TooltipAttribute("Затемнение персонажа (0 - нет затемнения)"), Range(0, 1), SerializeField]
    float m_BlackoutValue;
    public float BlackoutValue
    {
        get
        {
            return m_BlackoutValue;
        }
        set
        {
            m_BlackoutValue = value;
            // 0 leaves the sprite untinted, 1 tints it to about 53% grey, and 0.5 gives roughly
            // 0.765 on each channel.
            Image.color = Color.Lerp(Color.white, new Color(0.53f, 0.531f, 0.53f), m_BlackoutValue);
        }
    }


    [TooltipAttribute("Сортировка Sibling Index"), SerializeField]
    private int m_SortingIndex;
    public int SortingIndex
    {
        get
        {
            // Returns the live sibling index rather than the stored field.
            return transform.GetSiblingIndex();
        }
        set
        {
            // Clamped to 0..childCount before use; for example 9 under a parent with 5 children
            // becomes 5.
            m_SortingIndex = Mathf.Clamp(value, 0, transform.parent.childCount);
            transform.SetSiblingIndex(m_SortingIndex);
        }
    }


    [TooltipAttribute("Скейл персонажа"), SerializeField] float m_Scale = 1;
    public float Scale
    {
        get
        {
            return m_Scale;
        }
        set
        {
            m_Scale = value;
            // Keeps the current sign of X so that a mirrored character stays mirrored when
            // rescaled.
            transform.localScale = new Vector2(Mathf.Sign(transform.localScale.x) * 1 * m_Scale, m_Scale);
        }
    }


    [TooltipAttribute("Эмоция"), SerializeField] string m_EmojiKey;
    public string EmojiKey
    {
        get
        {
            return m_EmojiKey;
        }
        set
        {
            m_EmojiKey = value;
            // An empty or null key falls back to "neutral"; keys are compared in lower case.
            if (string.IsNullOrEmpty(m_EmojiKey))
                m_EmojiKey = "neutral";
            m_EmojiKey = m_EmojiKey.ToLower();
            // An unknown key leaves the current sprite in place.
            var emoji = EmojiList.Find(x => x.EmojiKey == m_EmojiKey);
            if (emoji == null)
                return;
            Image.sprite = emoji.Sprite;
            // Resizes the rect to the sprite, which changes the width that ShowValueX relies on.
            Image.SetNativeSize();
        }
    }
    private Image m_Image;
    public Image Image
    {
        get
        {
            // Looks the component up once and caches it; RectTransform below works the same way.
            return m_Image != null ? m_Image : m_Image = GetComponent<Image>();
        }
    }
    private RectTransform m_RectTransform;
    public RectTransform RectTransform
    {
        get
        {
            return m_RectTransform != null ? m_RectTransform : m_RectTransform = GetComponent<RectTransform>();
        }
    }

    public Name СharacterName;
    public enum Name { Mouse, Heming, Bonita, Ringo, Something, Frog, Jiro }


    [FoldoutGroup("Emoji")]
    [SerializeField]
    bool m_AutoFillEmojiKeys = true;

    [FoldoutGroup("Emoji")]
    public List<EmojiSprite> EmojiList = new List<EmojiSprite>();
    [Serializable]
    public class EmojiSprite
    {
        public string EmojiKey;
        public Sprite Sprite;
    }


    public DialogPanelCharacterFX DialogPanelCharacterFX;


    void OnValidate()
    {
        if (gameObject.activeInHierarchy == false)
            return;
        // Runs the serialized values through their setters; skipped while the object is inactive
        // in the hierarchy.
        IsLeft = m_IsLeft;
        ShowValueX = m_ShowValueX;
        ShowValueY = m_ShowValueY;
        BlackoutValue = m_BlackoutValue;
        Scale = m_Scale;
        EmojiKey = m_EmojiKey;

        if (m_AutoFillEmojiKeys == true)
            FillEmojiKeysBySpriteName();

        // The effect reference is refreshed after the setters run, so the IsLeft call above still
        // uses the previous reference.
        DialogPanelCharacterFX = gameObject.transform.GetComponentInChildren<DialogPanelCharacterFX>();
    }


    [ButtonAttribute]
    void FillEmojiKeysBySpriteName()
    {
        // Derives each key from the sprite name's second underscore-separated part, so a sprite
        // named "Char_Happy" gets the key "happy"; an empty slot gets an empty key.
        foreach (EmojiSprite emojiSprite in EmojiList)
        {
            if (emojiSprite.Sprite != null)
            {
                string[] splitedSpriteName = emojiSprite.Sprite.name.Split('_');
                emojiSprite.EmojiKey = splitedSpriteName[1].ToLower();
            }
            else
                emojiSprite.EmojiKey = string.Empty;
        }
    }
    /// <summary>
    /// Does nothing while there is no main camera.
    /// </summary>
    public void UpdateView(bool isLeft, string emojiKey = "neutral", string fxEmojiKey = null, float showValueX = 0, float showValueY = 0)
    {
        if (Camera.main == null)
            return;
        // Side comes first because ShowValueX negates X according to IsLeft.
        IsLeft = isLeft;
        EmojiKey = emojiKey;
        // Position follows EmojiKey, so the width measured here belongs to the newly set, natively
        // sized sprite.
        ShowValueX = showValueX;
        ShowValueY = showValueY;
        // A null key, the default, hides all effects.
        DialogPanelCharacterFX.FXEmojiKey = fxEmojiKey;
    }
}
