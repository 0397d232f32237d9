using System.Linq;
using Mouse;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Blends dialog clips onto the bound DialogPanel and handles click-to-pause, skipping and quest
/// pop-ups.
/// </summary>
public class DialogPanelMixerBehaviour : PlayableBehaviour {
	private bool m_FirstFrameHappened;

	private PlayableDirector m_PlayableDirector;
	private DialogPanel m_TrackBinding;
	private double m_LastClipEndTime;
	private bool m_SkipDialog;

	public override void OnPlayableCreate(Playable playable) {
		// The graph resolver is the PlayableDirector, whose time is moved for pausing and
		// skipping.
		m_PlayableDirector = playable.GetGraph().GetResolver() as PlayableDirector;
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
		m_TrackBinding = playerData as DialogPanel;

		if(!m_TrackBinding) {
			return;
		}

		if(!m_FirstFrameHappened) {
			m_TrackBinding.gameObject.SetActive(true);
			m_FirstFrameHappened = true;
		}

		m_TrackBinding.gameObject.SetActive(true);
		int inputCount = playable.GetInputCount();
		float totalWeight = 0f;
		int contributingInputs = 0;
		float MaxWeight = 0;
		for(int i = 0; i < inputCount; i++) {
			float inputWeight = playable.GetInputWeight(i);
			ScriptPlayable<DialogPanelBehaviour> inputPlayable = (ScriptPlayable<DialogPanelBehaviour>)playable.GetInput(i);
			DialogPanelBehaviour input = inputPlayable.GetBehaviour();
			totalWeight += inputWeight;

			if(!Mathf.Approximately(inputWeight, 0f)) {
				contributingInputs++;
			}

			if(input.TypeDialog == DialogPanelBehaviour.Type.Init) {
				if (inputWeight > MaxWeight)
				{
					// The character's view is moved to the last sibling index so later entries
					// draw on top; Find returning null throws here.
					if (input.Charracters.Length > 0)
					{
						foreach (var ch in input.Charracters)
						{
							var character = m_TrackBinding.view.ActorsPool.Find(x => x.СharacterName == ch.Name);
							m_TrackBinding.SetCharracter(ch.IsLeft, ch.Name, ch.Emoji, ch.OffsetX);
							character.transform.SetSiblingIndex(character.transform.childCount - 1);
						}
					}
					else
					{
						m_TrackBinding.SetCharracter(true, input.Charracter1, input.EmojiCharracter1, 0);
						m_TrackBinding.SetCharracter(false, input.Charracter2, input.EmojiCharracter2, 0);
					}
				}
			} else if(input.TypeDialog == DialogPanelBehaviour.Type.Show) {			

				if(inputWeight > MaxWeight) {					
					m_TrackBinding.ShowCharracter(inputWeight, input.CharracterToShow);
				}
			} else if(input.TypeDialog == DialogPanelBehaviour.Type.Dialog) {
				// The final input is taken as the last clip, and its end is where skipping jumps
				// to.
				if(i == inputCount - 1) {
					m_LastClipEndTime = input.StartTime + inputPlayable.GetDuration();
				}

				if(inputWeight > MaxWeight) {

					// A skip is applied only during an ease, when weight is below 1, so a clip's
					// full-weight middle is not cut.
					if(m_SkipDialog && inputWeight < 1) {
						m_PlayableDirector.time = m_LastClipEndTime;
					}

					// Text reveal covers only the full-weight part of the clip. For example, a 3 s
					// clip with 0.25 s eases at local time 1.5 gives (1.5-0.25)/2.5 = 0.5.
					float textPercent = (float)((inputPlayable.GetTime() - input.EaseInDuration) / (inputPlayable.GetDuration() - (input.EaseInDuration + input.EaseOutDuration)));
					textPercent = Mathf.Max(0, textPercent);
					textPercent = Mathf.Min(1, textPercent);

					m_TrackBinding.DialogShow(inputWeight, input.DialogCharracter, input.DialogEmoji, input.DialogText);
					m_TrackBinding.SetTextPercent(textPercent);

					if(input.IsBlackScreenText) {
						m_TrackBinding.SetTextBlackScreenPercent(textPercent);
					}

					// MaxWeight stops a clip from running this block when an earlier clip had a
					// greater weight.
					MaxWeight = inputWeight;

					double time = input.StartTime + inputPlayable.GetTime();

					if(!input.QuestShowed && input.ShowQuest) {
						if(Application.isPlaying) {

							UserQuest taskData = !string.IsNullOrEmpty(input.ShowQuestID) ? App.User.Quests.FirstOrDefault(x => x.ID == input.ShowQuestID) : App.User.Quests.FirstOrDefault(x => x.ID == m_PlayableDirector.gameObject.GetComponent<TimelinePlayableController>().ID);

							if(taskData != null) {
								App.UI.Get<TaskPanel>().Appear(taskData);
							}
						}
						input.QuestShowed = true;
					}

					// The quest panel is hidden once, after half the text is shown and the clip
					// has started to fade out.
					if(!input.QuestHiden && input.ShowQuest && textPercent > 0.5f && inputWeight < 1) {
						if(Application.isPlaying) {

							UserQuest taskData = App.User.Quests.FirstOrDefault(x => x.ID == m_PlayableDirector.gameObject.GetComponent<TimelinePlayableController>().ID);

							if(taskData != null) {
								App.UI.Get<TaskPanel>().Disappear();
							}
						}
						input.QuestHiden = true;
					}

					// A click in the full-weight part pauses the clip; if the skip button shows
					// "Highlighted", it also starts skipping.
					if(time > input.StartTime + input.EaseInDuration && time < input.EndTime - input.EaseOutDuration && Input.GetMouseButtonDown(0)) {
						var anim = m_TrackBinding.view.btnSkip.GetComponent<Animator>();
						AnimatorStateInfo animStateInfo = anim.GetCurrentAnimatorStateInfo(0);
						bool isSkipHighlighted = animStateInfo.IsName("Highlighted");

						if(isSkipHighlighted) {
							m_SkipDialog = true;
						}

						Pause(input);
						return;
					}

					if(!input.WasPaused) {
						// Auto-pause at the start of the fade out, only once per clip.
						if(time >= input.EndTime - input.EaseOutDuration) {
							Pause(input);
						}
					}

					if(input.IsPause) {
						// Holding director time at the fade-out start freezes the clip with all
						// its text shown until a click.
						m_PlayableDirector.time = input.EndTime - input.EaseOutDuration;
						m_TrackBinding.SetTextPercent(1);

						if(Input.GetMouseButtonDown(0)) {

							var anim = m_TrackBinding.view.btnSkip.GetComponent<Animator>();
							AnimatorStateInfo animStateInfo = anim.GetCurrentAnimatorStateInfo(0);
							bool isSkipHighlighted = animStateInfo.IsName("Highlighted");

							if(isSkipHighlighted) {
								m_SkipDialog = true;
							}

							input.IsPause = false;
						}

						if(m_SkipDialog) {
							input.IsPause = false;
						}
					}
				}
			}
		}

		// When the clips leave the track mostly empty, the dialog is scaled to 0.
		if(contributingInputs != 1) {
			if(1f - totalWeight > MaxWeight) {
				m_TrackBinding.SetDialogScale(0f);
			}
		}
	}

	private void Pause(DialogPanelBehaviour input) {
		// Pausing only happens in play mode, so scrubbing in the editor never gets stuck.
		if(!Application.isPlaying) {
			return;
		}
		input.IsPause = true;
		input.WasPaused = true;
	}

	/// <summary>
	/// Gives the panel back to its normal state when the graph is destroyed.
	/// </summary>
	public override void OnPlayableDestroy(Playable playable) {
		m_FirstFrameHappened = false;

		if(m_TrackBinding == null)
			return;

		m_TrackBinding.ResetAfterTimeline();
	}
}
