/*
 * Mixes black-screen clips on a Timeline track. Each frame the panel's ShowValue is set to the
 * weight of the heaviest input. In play mode, once the playhead enters a clip's hold section, the
 * mixer pauses the director, moves it to the start of the ease-out and runs the panel's Play. The
 * callback from Play resumes the director. In the editor, the writing progress follows the
 * playhead instead. The timing fields read from each behaviour are filled in by the track.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Mouse
{
	public class BlackScreenWithTextMixer : PlayableBehaviour
	{
		private PlayableDirector m_PlayableDirector;
		private BlackScreenWithTextPanel m_BlackScreenWithTextPanel;
		private bool m_IsOnPause;

		public override void OnPlayableCreate(Playable playable)
		{
			// The cast gives the director only when one is playing this graph, and null otherwise.
			this.m_PlayableDirector = (playable.GetGraph().GetResolver() as PlayableDirector);
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			if (this.m_BlackScreenWithTextPanel == null)
			{
				// Finds the panel lazily. If it is still missing, the frame is skipped.
				this.m_BlackScreenWithTextPanel = App.UI.Get<BlackScreenWithTextPanel>();
			}
			if (this.m_BlackScreenWithTextPanel == null)
			{
				return;
			}
			this.m_BlackScreenWithTextPanel.gameObject.SetActive(true);
			// Reset every frame, so when no input has weight the panel is fully transparent.
			this.m_BlackScreenWithTextPanel.ShowValue = 0f;
			int inputCount = playable.GetInputCount();
			float maxWeight = 0f;
			for (int i = 0; i < inputCount; i++)
			{
				float inputWeight = playable.GetInputWeight(i);
				ScriptPlayable<BlackScreenWithTextBehaviour> scriptPlayable = (ScriptPlayable<BlackScreenWithTextBehaviour>)playable.GetInput(i);
				BlackScreenWithTextBehaviour behaviour = scriptPlayable.GetBehaviour();
				// Only a weight strictly above all earlier ones applies, and a tie keeps the
				// earlier clip. With weights 0.3 then 0.8, the 0.3 clip's logic runs first and the
				// 0.8 clip's logic overrides it.
				if (inputWeight > maxWeight)
				{
					this.m_BlackScreenWithTextPanel.ShowValue = inputWeight;
					if (Application.isPlaying)
					{
						// During the ease-in the text is hidden, and the instruction alpha is kept
						// out of the fade.
						if (this.m_PlayableDirector.time > behaviour.StartTime && this.m_PlayableDirector.time < behaviour.StartTime + behaviour.EaseInDuration)
						{
							this.m_BlackScreenWithTextPanel.ShowTextValue = 0f;
							this.m_BlackScreenWithTextPanel.IncludeTextInstructionAlphaInShowValue = false;
						}
						// m_IsOnPause makes the hold fire once per clip. Moving to EndTime -
						// EaseOutDuration sends the director straight into the fade-out after the
						// click. All comparisons are strict, so a frame exactly on a boundary
						// matches neither window.
						if (this.m_PlayableDirector.time > behaviour.StartTime + behaviour.EaseInDuration && this.m_PlayableDirector.time < behaviour.EndTime - behaviour.EaseOutDuration && !this.m_IsOnPause)
						{
							this.m_IsOnPause = true;
							this.m_PlayableDirector.Pause();
							this.m_PlayableDirector.time = behaviour.EndTime - behaviour.EaseOutDuration;
							this.m_BlackScreenWithTextPanel.Play(App.Translate(behaviour.PhraseKey, null, new string[0]), delegate
							{
								this.m_IsOnPause = false;
								this.m_PlayableDirector.Play();
								this.m_BlackScreenWithTextPanel.IncludeTextInstructionAlphaInShowValue = true;
							});
						}
					}
					else
					{
						// Editor preview. With StartTime 2, EaseIn 0.5, EndTime 5, EaseOut 0.5 and
						// Duration 3, the hold lasts 2 s. At time 3.5 the progress is (3.5 - 2.5)
						// / 2 = 0.5, so ShowTextValue is 0.6.
						this.m_BlackScreenWithTextPanel.IncludeTextInstructionAlphaInShowValue = true;
						if (this.m_PlayableDirector.time > behaviour.StartTime && this.m_PlayableDirector.time < behaviour.StartTime + behaviour.EaseInDuration)
						{
							this.m_BlackScreenWithTextPanel.ShowTextValue = 0f;
						}
						double holdDuration = behaviour.Duration - (behaviour.EaseInDuration + behaviour.EaseOutDuration);
						if (this.m_PlayableDirector.time > behaviour.StartTime + behaviour.EaseInDuration && this.m_PlayableDirector.time < behaviour.EndTime - behaviour.EaseOutDuration)
						{
							this.m_BlackScreenWithTextPanel.Text = App.Translate(behaviour.PhraseKey, null, new string[0]);
							double holdProgress = (this.m_PlayableDirector.time - (behaviour.StartTime + behaviour.EaseInDuration)) / holdDuration;
							this.m_BlackScreenWithTextPanel.ShowTextValue = (float)holdProgress + 0.1f;
						}
					}
					maxWeight = inputWeight;
				}
			}
		}

		public override void OnPlayableDestroy(Playable playable)
		{
			// Hides the panel and clears the pause flag, so the next graph starts fresh.
			if (this.m_BlackScreenWithTextPanel != null)
			{
				this.m_BlackScreenWithTextPanel.gameObject.SetActive(false);
			}
			this.m_IsOnPause = false;
		}
	}
}
