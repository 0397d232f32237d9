/*
 * Reveals text character by character in a TextMeshPro label, with a short sound at regular steps.
 * It works in two ways: StartWrite runs a timer in Update that moves an index forward, and the
 * PlayWriting coroutine tweens Percent from 0 to 1 over a time that grows with the text length.
 * Percent renders LabelText followed by the text marked up to the reached index by
 * TextWriterUtil.Colorize. A mouse click during PlayWriting reveals everything and records whether
 * the skip button was hit.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Utils.General;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextWriter : MonoBehaviour
{
    TextMeshProUGUI m_Text;
    TextMeshProUGUI Text
    {
        get
        {
            return m_Text != null ? m_Text : m_Text = GetComponent<TextMeshProUGUI>();
        }
    }
    /// <summary>
    /// True only while the Update reveal started by StartWrite is running.
    /// </summary>
    bool IsActive;
    [SerializeField, Range(0, 1)] float m_Percent;
    public float Percent
    {
        get
        {
            // Outside the Update reveal this always reports 1.
            return !IsActive ? 1 : (float)m_CurrentCharIndex / CurrentText.Length;
        }
        set
        {
            m_Percent = value;
            if (Text == null || CurrentText == null)
                return;
            // Truncates: a 10-character text at 0.35 reaches index 3.
            int currentCharIndex = (int)(CurrentText.Length * m_Percent);
            Text.text = LabelText + TextWriterUtil.Colorize(CurrentText, currentCharIndex);
        }
    }
    void OnValidate()
    {
        Percent = m_Percent;
    }
    public string LabelText;
    public string CurrentText;
    int m_CurrentCharIndex;

    float m_Timer;
    int m_SoundStep;


    /// <summary>
    /// Each step sets the timer to m_Interval and the next frame counts it down, so steps come at
    /// most every second frame when frames are longer than 0.01 s. Each step moves 2 characters and
    /// renders without LabelText.
    /// </summary>
    void Update()
    {
        if (IsActive)
        {
            if (m_Timer <= 0)
            {
                m_Timer = m_Interval;
                // Once the index reaches the end the reveal stops after this last render.
                if (m_CurrentCharIndex >= CurrentText.Length)
                    IsActive = false;
                // A sound plays on the first step and then on every third step after it.
                m_SoundStep++;
                if (m_CurrentCharIndex == 0)
                {
                    App.Audio.PlayShot(Sound.gems_collision_2);
                    m_SoundStep = 0;
                }
                if (m_SoundStep >= SOUND_INTERVAL)
                {
                    App.Audio.PlayShot(Sound.gems_collision_2);
                    m_SoundStep = 0;
                }
                Text.text = TextWriterUtil.Colorize(CurrentText, m_CurrentCharIndex);
                m_CurrentCharIndex += CHAR_STEP;
            }
            else
                m_Timer -= Time.deltaTime;
        }
    }

    const int CHAR_STEP = 2;
    const int SOUND_INTERVAL = 3;
    float m_Interval = 0.01f;

    public IEnumerator PlayWriting()
    {
        return PlayWriting(string.Empty, CurrentText);
    }
    public IEnumerator PlayWriting(string text)
    {
        return PlayWriting(string.Empty, text);
    }
    /// <summary>
    /// Play time is length × 0.01 s, so 50 characters take 0.5 s.
    /// </summary>
    public IEnumerator PlayWriting(string textLabel, string text)
    {
        LabelText = textLabel;
        CurrentText = text;
        bool textReady = false;
        DialogPanel dialogPanel = App.UI.Get<DialogPanel>();
        float timer = 0;
        float playTime = CalculatePlayTimeByTextLength(CurrentText);
        float soundInterval = 0;
        // A sound plays on the first tween callback and then on every fourth one.
        var tweener = DOVirtual.Float(0, 1, playTime, (value) =>
        {
            if (textReady)
                return;
            if (soundInterval == 0)
                App.Audio.PlayShot(Sound.gems_collision_2);
            if (soundInterval++ >= SOUND_INTERVAL)
                soundInterval = 0;
            Percent = value;
        });

        // Waits out playTime using its own timer, independently of the tween.
        while (timer < playTime)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Records whether the click landed on the skip button, then stops the tween and
                // shows the whole text.
                dialogPanel.SkipDialog = UnityUtils.HitCheckMouseUI(dialogPanel.SkipButton.gameObject);
                tweener.Kill();
                Percent = 1;
                timer = playTime;
            }
            timer += Time.deltaTime;
            yield return null;
        }
    }
    public float CalculatePlayTimeByTextLength(string text)
    {
        return text.Length * m_Interval;
    }
    /// <summary>
    /// Starts the Update reveal from index 0 with an empty label.
    /// </summary>
    public void StartWrite(string text)
    {
        IsActive = true;
        CurrentText = text;
        m_CurrentCharIndex = 0;
        Text.text = string.Empty;
    }
    /// <summary>
    /// Ends the Update reveal, renders with Colorize at index -1 and sets the index to -1.
    /// </summary>
    public void StopWrite()
    {
        IsActive = false;
        Text.text = TextWriterUtil.Colorize(CurrentText, -1);
        m_CurrentCharIndex = -1;
    }
}
