/*
 * Drives a Character bound to the track from CharacterBehaviour clips. Each frame it resolves the
 * binding, clears the one-shot animator action flags on the first frame only, and then, for each
 * clip with positive weight, positions the character, rotates its 3D avatar toward the clip's end
 * point and fires the clip's animator actions. Clip timing (Start, End, Duration, ease lengths) is
 * read from the behaviour's own fields and compared with the director's time. On destroy, the
 * bound character's alpha goes back to 1.
 */
using UnityEngine;
using UnityEngine.Playables;
using DG.Tweening;

namespace Mouse
{
    public class CharacterMixerBehaviour : PlayableBehaviour {
        private PlayableDirector m_PlayableDirector;
        private Character m_TrackBinding;
        private CharacterBehaviour m_Input;
        private bool m_IsReseted;
        private int m_ClipPlaying = 0;
        private Quaternion m_AvatarStartRotation;

        /// <summary>
        /// Changing the index records the avatar's current local rotation through OnClipChange;
        /// assigning the same index does nothing.
        /// </summary>
        public int ClipPlaying {
            get { return m_ClipPlaying; }
            set {
                if (m_ClipPlaying != value) {
                    m_ClipPlaying = value;
                    OnClipChange();
                }
            }
        }

        public override void OnPlayableCreate (Playable playable) {
            m_PlayableDirector = playable.GetGraph().GetResolver() as PlayableDirector;
        }

        public override void PrepareFrame (Playable playable, FrameData info) {
            
        }

        public override void ProcessFrame (Playable playable, FrameData info, object playerData) {
            // Without a bound Character the frame is skipped entirely, including the flag reset.
            m_TrackBinding = playerData as Character;
            if (!m_TrackBinding) {
                return;
            }
            int inputCount = playable.GetInputCount();
            float blendIn = 0f;
            float totalWeight = 0f;
            // Reset acts only on the first processed frame of this mixer, so each animator action
            // fires once per mixer rather than each time its clip is entered.
            Reset(playable);
            for (int i = 0; i < inputCount; i++) {
                ScriptPlayable<CharacterBehaviour> playableInput = (ScriptPlayable<CharacterBehaviour>)playable.GetInput (i);
                Animator animatorCharacter = m_TrackBinding.AnimatorCharacter;
                m_Input = playableInput.GetBehaviour ();
                // This is the clip's normalized local time, 0 at its start and 1 at its end, used
                // as the movement fraction.
                float progress = (float)(playableInput.GetTime () / playableInput.GetDuration ());
                float inputWeight = playable.GetInputWeight (i);
                totalWeight += inputWeight;
                // When the director time is strictly inside the clip's range, this clip's index
                // becomes the current one.
                if (m_Input.Start < m_PlayableDirector.time && m_Input.End > m_PlayableDirector.time)
                    ClipPlaying = m_Input.Index;
                // blendIn is never raised, so each clip with weight above zero is applied in input
                // order, and later clips overwrite what earlier ones set.
                if (inputWeight > blendIn) {
                    double elapsed = m_PlayableDirector.time - m_Input.Start;
                    var clipFraction = elapsed / m_Input.Duration;
                    // During the clip's ease-out the rotation blend is forced to 1; otherwise it
                    // is the weight summed so far. For example, with End 10 and EaseOutDuration 2,
                    // any time after 8 gives 1.
                    float lerpValue = m_PlayableDirector.time > m_Input.End - m_Input.EaseOutDuration ? 1 : totalWeight;
                    if (m_Input.ClipActionType == CharacterBehaviour.ActionType.Rotate && m_Input.RotateToEndLocation)
                        m_TrackBinding.Avatar3d.transform.localRotation = GetLocalRotateTo(lerpValue);

                    // A Stay clip needs a StartLocation; it pins the character to Point1 with zero
                    // walk speed.
                    if (m_Input.ClipActionType == CharacterBehaviour.ActionType.Stay && m_Input.StartLocation) {
                        m_TrackBinding.transform.position = m_Input.Point1;
                        if (m_Input.RotateToEndLocation)
                            m_TrackBinding.Avatar3d.transform.localRotation = GetLocalRotateTo(lerpValue);
                        m_TrackBinding.WalkSpeed (0);
                    } else if (m_Input.ClipActionType == CharacterBehaviour.ActionType.Move && m_Input.IsMoveValid) {
                        // With no ease-in the movement is linear; otherwise it follows an in-out
                        // sine curve, so progress 0.25 maps to about 0.146 and 0.5 stays 0.5.
                        float time = m_Input.EaseInDuration <= 0 ? progress : DOVirtual.EasedValue(0, 1, progress, Ease.InOutSine);
                        Vector3 result = Vector3.Lerp (m_Input.Point1, m_Input.Point2, time);
                        m_TrackBinding.transform.position = result;
                        if (m_Input.RotateToEndLocation)
                            m_TrackBinding.Avatar3d.transform.localRotation = GetLocalRotateTo(lerpValue);
                            // WalkSpeed runs on every valid Move frame whether or not the rotation
                            // above runs, and it uses the summed weight.
                            m_TrackBinding.WalkSpeed(totalWeight);
                    } else if (m_Input.ClipActionType == CharacterBehaviour.ActionType.Rotate) {
                        // A Rotate clip replaces the blend with elapsed time over Duration,
                        // spreading the turn across the whole clip, and this overrides any
                        // rotation set earlier in the frame.
                        lerpValue = (float)clipFraction;
                        m_TrackBinding.Avatar3d.transform.localRotation = GetLocalRotateTo(lerpValue);
                        m_TrackBinding.WalkSpeed(totalWeight);
                    }
                    AnimationActions();
                    // Alpha is the weight scaled by MaxAlpha; weight 0.5 with MaxAlpha 0.8 gives
                    // 0.4.
                    if (m_Input.ControlAlpha)
                        m_TrackBinding.AlphaChannel = inputWeight * m_Input.MaxAlpha;
                }
            }
        }

        private void Reset(Playable playable)
        {
            if (!m_IsReseted)
            {
                int inputCount = playable.GetInputCount();
                for (int i = 0; i < inputCount; i++)
                {
                    ScriptPlayable<CharacterBehaviour> playableInput = (ScriptPlayable<CharacterBehaviour>)playable.GetInput(i);
                    CharacterBehaviour input = playableInput.GetBehaviour();
                    foreach (CharacterBehaviour.AnimatorAction item in input.AnimatorActionClip)
                        item.Triggered = false;
                }
                m_IsReseted = true;
            }
        }

        /// <summary>
        /// Each action is applied once and then flagged. Boolean values go through bool.Parse, and
        /// Float values are parsed with the invariant culture, so 0.5 reads the same under any
        /// locale. Play restarts the named state on layer 0 at normalized time 0.
        /// </summary>
        private void AnimationActions () {
            foreach (var item in m_Input.AnimatorActionClip) {
                if (!item.Triggered)
                {
                    if (item.Type == CharacterBehaviour.AnimatorParametrsType.Boolean)
                        m_TrackBinding.AnimatorCharacter.SetBool(item.Label, bool.Parse(item.Value));
                    else if (item.Type == CharacterBehaviour.AnimatorParametrsType.Trigger && !item.Triggered)
                        m_TrackBinding.AnimatorCharacter.SetTrigger(item.Label);
                    else if (item.Type == CharacterBehaviour.AnimatorParametrsType.Float)
                        m_TrackBinding.AnimatorCharacter.SetFloat(item.Label, float.Parse(item.Value, System.Globalization.CultureInfo.InvariantCulture));
                    else if(item.Type == CharacterBehaviour.AnimatorParametrsType.Play)
                        m_TrackBinding.AnimatorCharacter.Play(item.Label, 0,0);
                    item.Triggered = true;
                }
            }

            // Outside play mode the animator is stepped by hand so parameter changes show while
            // scrubbing.
            if (!Application.isPlaying)
                m_TrackBinding.AnimatorCharacter.Update(Time.deltaTime);
        }

        /// <summary>
        /// Yaw is minus atan2 of the XY direction, in degrees, so a direction of (0, 1) gives -90.
        /// With RotateWithLerp the avatar moves from its current rotation by lerpValue each frame
        /// instead of snapping.
        /// </summary>
        private Quaternion GetLocalRotateTo (float lerpValue) {
            if (m_Input.IsMoveValid) {
                Vector3 dir = m_Input.Point2 - m_Input.Point1;
                float rot = -Mathf.Atan2 (dir.y , dir.x) * Mathf.Rad2Deg;
                return m_Input.RotateWithLerp ? Quaternion.Lerp (m_TrackBinding.Avatar3d.transform.localRotation, Quaternion.Euler (0, rot, 0), lerpValue) : Quaternion.Euler (0, rot, 0);
            } else if (!m_Input.IsMoveValid && m_Input.EndLocation != null) {
                Vector3 dir = m_Input.Point2 - m_TrackBinding.transform.position;
                var rot = -Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                return m_Input.RotateWithLerp ? Quaternion.Lerp(m_TrackBinding.Avatar3d.transform.localRotation, Quaternion.Euler(0, rot, 0), lerpValue) : Quaternion.Euler(0, rot, 0);
            }
            return m_TrackBinding.transform.localRotation;
        }

        private void OnClipChange () {
            m_AvatarStartRotation = m_TrackBinding.Avatar3d.transform.localRotation;
        }

        public override void OnPlayableDestroy (Playable playable) {
            // Alpha returns to 1 for the last bound character when the graph is torn down.
            if (m_TrackBinding != null)
                m_TrackBinding.AlphaChannel = 1; 
        }
    }
}
