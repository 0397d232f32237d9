/*
 * Shows a dialog on the DialogPanel UI from Timeline clips that hold the speakers and an ordered
 * list of phrases. The stretch of each clip between the end of its ease-in and the start of its
 * ease-out is split evenly into one slot per phrase. In play mode the mixer hands the phrases to
 * the panel once and pauses the director near the end of each slot. The panel's per-phrase
 * callback then nudges time into the next slot and resumes, and its completion callback skips to
 * the ease-out. In edit mode the mixer renders the phrase under the playhead directly, and when no
 * clip is playing it hides the dialog body.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Mouse
{
    [Serializable]
    public class DialogBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// Per-speaker setup passed to the panel; OffsetX is limited to -1..1 in the inspector.
        /// </summary>
        [Serializable]
        public class Character
        {
            public DialogPanelChar.Name Name;
            public string EmojiKey;
            public string FXEmojiKey;
            public bool IsLeft;
            [Range(-1f, 1f)] public float OffsetX;
        }

        public Character[] InitCharacters;
        public DialogPanel.CharacterPhraseInfo[] PhrasesInfo;
        public string CurrentQuestId;
        public string PhraseIdFrom;
        public int PhraseIdTo;

        /// <summary>
        /// These times are in director time; the mixer compares them with PlayableDirector.time
        /// rather than with the clip's local time.
        /// </summary>
        public double EaseInDuration;
        public double EaseOutDuration;
        public double StartTime;
        public double EndTime;
        public double Duration;

        public override void OnPlayableCreate(Playable playable)
        {

        }
    }


    public class DialogClip : PlayableAsset, IPropertyPreview
    {
        public DialogBehaviour Template = new DialogBehaviour();

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable  = ScriptPlayable<DialogBehaviour>.Create(graph, Template);
            DialogBehaviour clone = playable.GetBehaviour();
            return playable;
        }

        /// <summary>
        /// Registers the dialog panel and each of its characters with the collector so that
        /// edit-mode preview changes to them are reverted; nothing is registered in play mode or
        /// when no panel exists.
        /// </summary>
        public void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            if (!Application.isPlaying)
            {
                var dialogUI = App.UI.Get<DialogPanel>();
                if(dialogUI == null)
                {
                    return;
                }
                foreach (DialogPanelChar ch in dialogUI.Characters)
                {
                    driver.AddFromComponent(
                    ch.gameObject,
                    ch
                    );
                }
                driver.AddFromComponent(
                    dialogUI.gameObject,
                    dialogUI
                    );
            }
        }
    }

    public class DialogMixer : PlayableBehaviour
    {
        private DialogPanel m_DialogPanel;
        private PlayableDirector m_PlayableDirector;
        /// <summary>
        /// These persist across frames: the phrase index, whether the director is held at a phrase
        /// end, and whether PlayDialog has already been called for the current dialog.
        /// </summary>
        private int m_CurrentPhraseIndex;
        private bool m_PlayingClip;
        private bool m_IsOnPause;
        private bool m_IsDialogStartedInPlayMode;

        public override void OnPlayableCreate(Playable playable)
        {
            m_PlayableDirector = playable.GetGraph().GetResolver() as PlayableDirector;
            if (m_DialogPanel != null)
            {
                foreach (DialogPanelChar ch in m_DialogPanel.Characters)
                {
                    ch.ShowValueX = -1;
                }
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            base.ProcessFrame(playable, info, playerData);

            // The panel is looked up lazily, and without one the frame does nothing.
            if (m_DialogPanel == null)
                m_DialogPanel = App.UI.Get<DialogPanel>();
            if (m_DialogPanel == null)
            {
                return;
            }

            m_DialogPanel.gameObject.SetActive(true);

            // Cleared each frame and set again only while a clip is handled, so the reset at the
            // end runs when the playhead is outside the clips.
            m_PlayingClip = false;
            int inputCount = playable.GetInputCount();
            float blendMax = 0;
            for (int i = 0; i < inputCount; i++)
            {
                var inputWeight = playable.GetInputWeight(i);

                ScriptPlayable<DialogBehaviour> playableInput = (ScriptPlayable<DialogBehaviour>)playable.GetInput(i);
                DialogBehaviour input = playableInput.GetBehaviour();

                // blendMax rises to each handled weight, so an overlapping clip later in the input
                // order is handled only if its weight is strictly higher.
                if (inputWeight > blendMax)
                {
                    m_DialogPanel.MatteValue = inputWeight;

                    if (Application.isPlaying)
                    {
                        // Ease-in and ease-out are both subtracted here, so this slot length
                        // matches durationOfOnePhrase.
                        double durationWithoutEasing = input.Duration - (input.EaseInDuration + input.EaseOutDuration);
                        m_PlayingClip = m_PlayableDirector.time >= input.StartTime && m_PlayableDirector.time <= input.EndTime;
                        // For example, with StartTime 0, EndTime 12, ease-in and ease-out of 1
                        // each and five phrases, the phrase span is 10 and each slot is 2.
                        double durationWithoutEasingAndEnding = input.EndTime - input.EaseOutDuration - (input.StartTime + input.EaseInDuration);
                        double durationOfOnePhrase = durationWithoutEasingAndEnding / input.PhrasesInfo.Length;

                        if (m_PlayableDirector.time > input.StartTime + input.EaseInDuration && m_PlayableDirector.time < input.EndTime - input.EaseOutDuration)
                        {
                            double toOnePhraseTime = durationWithoutEasing / input.PhrasesInfo.Length;
                            double toCurrentPhraseTime = m_PlayableDirector.time - (input.StartTime + input.EaseInDuration);

                            // Continuing the example at time 6.9: 5.9 into the span gives index 2
                            // and 1.9 into that slot, so progress is 0.95, past 0.9, and the
                            // director pauses.
                            m_CurrentPhraseIndex = (int)(toCurrentPhraseTime / toOnePhraseTime);
                            m_CurrentPhraseIndex = Mathf.Clamp(m_CurrentPhraseIndex, 0, input.PhrasesInfo.Length - 1);
                            double timeIntoPhrase = toCurrentPhraseTime - (m_CurrentPhraseIndex * durationOfOnePhrase);
                            double progress = timeIntoPhrase / durationOfOnePhrase;

                            // The pause flag stops Pause from being called on every frame while
                            // held; the per-phrase callback clears it.
                            if (!m_IsOnPause && progress > 0.9f)
                            {
                                m_PlayableDirector.Pause();
                                m_IsOnPause = true;
                            }

                            if (!m_IsDialogStartedInPlayMode)
                            {
                                // PlayDialog is called once per dialog, and its callbacks capture
                                // this frame's input and slot length.
                                m_DialogPanel.PlayDialog(input.InitCharacters, input.PhrasesInfo,
                                (int phraseIndex) =>
                                {
                                    // Advancing by a tenth of a slot moves the playhead from the
                                    // 90% mark into the next slot before resuming; in the example
                                    // this adds 0.2.
                                    m_PlayableDirector.time += durationOfOnePhrase * 0.1f;
                                    Debug.Log(durationWithoutEasingAndEnding + " " + durationOfOnePhrase + " " + input.PhrasesInfo.Length + " " + m_PlayableDirector.time);
                                    m_IsOnPause = false;
                                    m_PlayableDirector.Play();
                                },
                                () =>
                                {
                                    m_IsDialogStartedInPlayMode = false;
                                    m_IsOnPause = false;
                                    // If the panel finishes early, time jumps to the start of the
                                    // ease-out so the clip can blend out, and the start flag is
                                    // cleared so a later dialog can start.
                                    if (m_PlayableDirector.time < input.EndTime - input.EaseOutDuration)
                                    {
                                        m_PlayableDirector.time = input.EndTime - input.EaseOutDuration;
                                    }
                                    m_PlayableDirector.Play();
                                });

                                m_IsDialogStartedInPlayMode = true;
                            }
                        }
                    }
                    else
                    {
                        
                        // In edit-mode preview the task panel stays hidden unless the current
                        // phrase asks for a quest. Each initial character's view is scaled by the
                        // weight and sorted by its list position.
                        App.UI.Get<TaskPanel>().gameObject.SetActive(false);

                        for (int j = 0; j < input.InitCharacters.Length; j++)
                        {
                            DialogBehaviour.Character characterInfo = input.InitCharacters[j];
                            DialogPanelChar ch = m_DialogPanel.Characters.Find(x => x.СharacterName == characterInfo.Name);
                            ch.UpdateView(characterInfo.IsLeft, characterInfo.EmojiKey, characterInfo.FXEmojiKey, characterInfo.OffsetX, inputWeight);
                            ch.SortingIndex = j;
                        }

                        if (m_PlayableDirector.time > input.StartTime && m_PlayableDirector.time < input.StartTime + input.EaseInDuration)
                        {
                        }

                        // With no phrases, only the characters are previewed and m_PlayingClip
                        // stays false, so the end-of-frame reset also runs.
                        if (input.PhrasesInfo.Length > 0)
                        {

                            double durationWithoutEasing = input.Duration - (input.EaseInDuration + input.EaseOutDuration);
                            m_PlayingClip = m_PlayableDirector.time >= input.StartTime && m_PlayableDirector.time <= input.EndTime;

                            if (m_PlayableDirector.time > input.StartTime + input.EaseInDuration && m_PlayableDirector.time < input.EndTime - input.EaseOutDuration)
                            {
                                double toOnePhraseTime = durationWithoutEasing / input.PhrasesInfo.Length;
                                double toCurrentPhraseTime = m_PlayableDirector.time - (input.StartTime + input.EaseInDuration);

                                m_CurrentPhraseIndex = (int)(toCurrentPhraseTime / toOnePhraseTime);
                                m_CurrentPhraseIndex = Mathf.Clamp(m_CurrentPhraseIndex, 0, input.PhrasesInfo.Length - 1);

                                // The phrase index is found as in play mode and that phrase is
                                // shown statically; a phrase with ShowQuest shows the user's quest
                                // whose ID equals ShowQuestID.
                                DialogPanel.CharacterPhraseInfo currentPhrase = input.PhrasesInfo[m_CurrentPhraseIndex];
                                m_DialogPanel.ShowPhraseInEditorMode(currentPhrase);
                                if (currentPhrase.ShowQuest)
                                {
                                    App.UI.Get<TaskPanel>().gameObject.SetActive(true);
                                    UserQuest quest = App.User.Quests.Find(x => x.ID == currentPhrase.ShowQuestID);
                                    App.UI.Get<TaskPanel>().ShowInEditor(quest, 0, false);
                                }
                            }

                            // During the ease-out the last phrase stays shown, and FX emojis are
                            // reset on the panel's characters before the last one in its list.
                            if (m_PlayableDirector.time > input.EndTime - input.EaseOutDuration && m_PlayableDirector.time < input.EndTime)
                            {
                                m_DialogPanel.ShowPhraseInEditorMode(input.PhrasesInfo[input.PhrasesInfo.Length - 1]);
                                for (int characterIndex = 0; characterIndex < m_DialogPanel.Characters.Count - 1; characterIndex++)
                                {
                                    m_DialogPanel.Characters[characterIndex].DialogPanelCharacterFX.ResetFXEmoji();
                                }

                            }
                        }
                        // The dialog body scales with the clip weight, so it grows during ease-in
                        // and shrinks during ease-out.
                        m_DialogPanel.DialogBody.Scale = inputWeight;
                    }

                    // Walks the phrases up to the current one, so each speaker ends with the emoji
                    // from its latest phrase; the walk stops at the first null entry.
                    for (int phraseIndex = 0; phraseIndex < m_CurrentPhraseIndex + 1 && phraseIndex < input.PhrasesInfo.Length; phraseIndex++)  
                    {
                        if (input.PhrasesInfo.Length == 0)
                        {
                            break;
                        }
                        DialogPanel.CharacterPhraseInfo phraseInfo = input.PhrasesInfo[phraseIndex];
                        if (phraseInfo == null) break;
                        DialogPanelChar ch = m_DialogPanel.Characters.Find(x => x.СharacterName == phraseInfo.CharacterName);
                        ch.EmojiKey = phraseInfo.EmojiKey;
                    }

                    blendMax = inputWeight;
                }
            }

            // Outside the clips the panel is reset: matte and body go to 0, the phrase index and
            // pause flag are cleared, and each character's ShowValueX is set to -1.
            if (!m_PlayingClip)
            {
                m_CurrentPhraseIndex = 0;
                m_DialogPanel.MatteValue = 0;

                m_IsOnPause = false;

                m_DialogPanel.DialogBody.Scale = 0;

                foreach (DialogPanelChar ch in m_DialogPanel.Characters)
                {
                    ch.ShowValueX = -1;
                }
            }
        }

        /// <summary>
        /// On teardown the task panel and dialog panel are hidden, each character's FX emoji is
        /// reset, and the pause flag is cleared.
        /// </summary>
        public override void OnPlayableDestroy(Playable playable)
        {
            
            App.UI.Get<TaskPanel>().gameObject.SetActive(false);

            if (m_DialogPanel != null)
            {
                m_DialogPanel.gameObject.SetActive(false);
            }

            if(m_DialogPanel != null)
            {
                foreach (DialogPanelChar ch in m_DialogPanel.Characters)
                {
                    ch.DialogPanelCharacterFX.ResetFXEmoji();
                }
            }
            m_IsOnPause = false;
        }
    }
}
