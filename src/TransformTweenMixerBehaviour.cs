/*
 * Captures the bound Transform's position and rotation on the first processed frame as its
 * default. Each frame it then adds each positively weighted clip's lerped position times its
 * weight, and slerps rotation toward each clip that tweens rotation and has an end. Missing weight
 * is made up with the default position. Clearing the flag on destroy makes a rebuilt graph capture
 * the pose anew.
 */
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Mixer of TransformTweenTrack: blends each clip's tween by its weight; where no clip plays, the
/// Transform keeps its own position and rotation.
/// </summary>
public class TransformTweenMixerBehaviour : PlayableBehaviour
{
	private bool m_FirstFrameHappened;
	private Vector3 m_DefaultPosition;
	private Quaternion m_DefaultRotation;

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		Transform trackBinding = playerData as Transform;
		if (trackBinding == null)
			return;

		if (!m_FirstFrameHappened)
		{
			m_DefaultPosition = trackBinding.position;
			m_DefaultRotation = trackBinding.rotation;
			m_FirstFrameHappened = true;
		}

		Vector3 position = Vector3.zero;
		Quaternion rotation = m_DefaultRotation;
		float totalWeight = 0f;
		for (int i = 0; i < playable.GetInputCount(); i++)
		{
			float weight = playable.GetInputWeight(i);
			if (weight <= 0f)
				continue;
			var input = (ScriptPlayable<TransformTweenBehaviour>)playable.GetInput(i);
			TransformTweenBehaviour behaviour = input.GetBehaviour();
			double duration = input.GetDuration();
			// Clip progress from 0 to 1, e.g. time 1.5 of duration 3 gives 0.5; a zero-length clip
			// sits at its end.
			float t = duration > 0 ? (float)(input.GetTime() / duration) : 1f;
			Vector3 start = behaviour.startLocation != null ? behaviour.startLocation.position : m_DefaultPosition;
			Vector3 end = behaviour.endLocation != null ? behaviour.endLocation.position : start;
			position += (behaviour.tweenPosition ? Vector3.Lerp(start, end, t) : m_DefaultPosition) * weight;
			if (behaviour.tweenRotation && behaviour.endLocation != null)
			{
				Quaternion startRotation = behaviour.startLocation != null ? behaviour.startLocation.rotation : m_DefaultRotation;
				rotation = Quaternion.Slerp(rotation, Quaternion.Slerp(startRotation, behaviour.endLocation.rotation, t), weight);
			}
			totalWeight += weight;
		}

		// Weight below one is filled with the default position: a total of 0.25 adds 0.75 of it,
		// and a total above one adds none.
		trackBinding.position = position + m_DefaultPosition * (1f - Mathf.Min(1f, totalWeight));
		trackBinding.rotation = rotation;
	}

	public override void OnPlayableDestroy(Playable playable)
	{
		m_FirstFrameHappened = false;
	}
}
