/*
 * Applies MapObjectStateble clips to the bound map object each frame. In the editor it scrubs
 * animations by hand: the transition clip between two states when the root animator allows it,
 * otherwise the target state's Appear animation, both sampled at the clip's local time. In play
 * mode it switches state once per clip. Each clip's particle systems are simulated to match.
 * Destroying it in the editor returns the object to the from-state.
 */
using System.Collections.Generic;
using System.Linq;
using Mouse;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class MapObjectStatebleMixerBehaviour : PlayableBehaviour {
	private MapObjectStatebleBehaviour m_Input;
	private MapObjectStateble m_trackBinding;

	private IEnumerable<TimelineClip> m_Clips;

	internal IEnumerable<TimelineClip> clips {
		get {
			return m_Clips;
		}
		set {
			m_Clips = value;
		}
	}

	public override void OnPlayableCreate(Playable playable) {
		
	}

	public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
		m_trackBinding = playerData as MapObjectStateble;

		if(!m_trackBinding) {
			return;
		}

		// The track sets the clips when it builds the mixer. Until then, frames are ignored.
		if(m_Clips == null) {
			return;
		}

		int inputCount = playable.GetInputCount();
		float totalWeight = 0f;
		int processedInputs = 0;
		float MaxWeight = 0;
		for(int i = 0; i < inputCount; i++) {
			float inputWeight = playable.GetInputWeight(i);
			ScriptPlayable<MapObjectStatebleBehaviour> inputPlayable = (ScriptPlayable<MapObjectStatebleBehaviour>)playable.GetInput(i);
			m_Input = inputPlayable.GetBehaviour();

			totalWeight += inputWeight;

			if(!Mathf.Approximately(inputWeight, 0f)) {				
				processedInputs++;
			}

			// MaxWeight is never raised, so every input with weight above zero is applied in turn.
			if(inputWeight > MaxWeight) {
				float localTime = (float)inputPlayable.GetTime();

				if(!Application.isPlaying) {
					
					if(m_trackBinding.IsRootAnimatorValid(m_Input.FromStateIndex, m_Input.ToStateIndex)) {
						var animator = m_trackBinding.CurrentState.transform.parent.GetComponent<Animator>();
						var clip = m_trackBinding.GetTransitionClip(m_Input.FromStateIndex, m_Input.ToStateIndex);

						if(clip != null) {
							// For example, 0.5 s into a 2 s clip plays at 0.25. A positive time
							// over a zero-length clip gives infinity, which is replaced by 1.
							var normalizedTime = localTime / clip.length;

							if(float.IsInfinity(normalizedTime))
								normalizedTime = 1;

							animator.Play(clip.name, 0, normalizedTime);
							// Updating by hand makes the sampled pose show while the player loop
							// is not running.
							animator.Update(Time.deltaTime);
						}
					} else {
						// With no valid transition, the object jumps to the to-state and that
						// state's Appear clip is scrubbed instead.
						m_trackBinding.SetStateIndex(m_Input.ToStateIndex, false);

						var state = m_trackBinding.CurrentState;
						var clip = state.Animator.GetAnimationClip("Appear");

						if(clip != null) {
							var normalizedTime = localTime / clip.length;

							if(float.IsInfinity(normalizedTime))
								normalizedTime = 1;

							state.Animator.Play("Appear", 0, normalizedTime);
							state.Animator.Update(Time.deltaTime);
						}

					}
				} else {
					// ClipStarted is stored on the clip's own behaviour, so the state switch runs
					// once per playable rather than every frame.
					if(!m_Input.ClipStarted) {

						m_trackBinding.SetStateIndex(m_Input.ToStateIndex, true);
						m_Input.ClipStarted = true;
					}
				}


				foreach(var particleSystem in m_Input.ParticleSystems) {
					if(particleSystem && particleSystem.gameObject)
					{
						particleSystem.gameObject.SetActive(true);
						// The time is offset by the delay. For example, with a 0.5 s delay, 2 s
						// into the clip simulates 1.5 s.
						particleSystem.Simulate(localTime - m_Input.ParticleSystemDelay);
					}

				}
			}
		}
	}

	private void SaveDecor() {
		if(Application.isPlaying) {
			if(!m_trackBinding.IsDecorObject) {
				return;
			}

			m_trackBinding.SetStateIndex(m_Input.ToStateIndex, false);

			UserDecor data = App.User.Decors.FirstOrDefault(x => x.ID == m_trackBinding.DecorID);

			if(data == null) {
				Debug.Log(data + " Save");

				data = new UserDecor();
				data.ID = m_trackBinding.DecorID;
				data.State = m_Input.ToStateIndex;

				App.User.Decors.Add(data);

				App.Do(new SaveTask(false));
			} else if(data.State != m_Input.ToStateIndex) {
				data.State = m_Input.ToStateIndex;
				App.Do(new SaveTask(false));
			}
		}
	}

	/// <summary>
	/// m_Input stays null until ProcessFrame has found a binding, clips and at least one input.
	/// </summary>
	public override void OnPlayableDestroy(Playable playable) {
		if(m_Input == null) {
			return;
		}

		
		// In the editor, the object returns to the last processed input's from-state, undoing the
		// previewed transition.
		if(!Application.isPlaying && m_trackBinding != null) {
			m_trackBinding.SetStateIndex(m_Input.FromStateIndex, false);
		}
	}
}
