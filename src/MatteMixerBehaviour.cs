/*
 * Drives a MattePanel from the summed weights of the matte clips. The panel is activated on the
 * first processed frame and its MatteValue follows the total weight, so eased clips fade it in and
 * out. Destroying the playable zeroes the value and hides the panel.
 */
using UnityEngine;
using UnityEngine.Playables;

public class MatteMixerBehaviour : PlayableBehaviour {
	private bool m_FirstFrameHappened;

	private MattePanel m_TrackBinding;

	public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
		m_TrackBinding = playerData as MattePanel;

		if(!m_TrackBinding) {
			return;
		}

		if(!m_FirstFrameHappened) {
			m_TrackBinding.gameObject.SetActive(true);
			m_FirstFrameHappened = true;
		}

		int inputCount = playable.GetInputCount();
		float totalWeight = 0f;
		float MaxWeight = 0;
		for(int i = 0; i < inputCount; i++) {
			float inputWeight = playable.GetInputWeight(i);
			totalWeight += inputWeight;
			// This is set inside the loop, so the final value is the sum over all inputs; for
			// example, one clip halfway through its ease-in gives 0.5.
			m_TrackBinding.MatteValue = totalWeight;

			if(inputWeight > MaxWeight) {
				if(!m_TrackBinding.gameObject.activeInHierarchy) {
					m_TrackBinding.gameObject.SetActive(true);
				}

				MaxWeight = inputWeight;
			}
		}
	}

	public override void OnPlayableDestroy(Playable playable) {
		m_FirstFrameHappened = false;

		if(m_TrackBinding == null)
			return;

		m_TrackBinding.MatteValue = 0;
		m_TrackBinding.gameObject.SetActive(false);
	}
}
