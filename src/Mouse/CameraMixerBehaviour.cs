/*
 * Drives the main camera's orthographic position and size from the camera-shot clips on a timeline
 * track. Each frame it reads every input's weight and shot behaviour, picks the shot whose
 * Start–End window contains the director time, and blends toward it. The blend starts either from
 * the shot with the previous Index or, when there is none, from the camera pose captured when the
 * mixer was created. The result is shifted by the map manager's bounds offset and then written to
 * the camera. The shot fields Index, Start and End are set by CameraShotTrack before this mixer is
 * created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Mouse
{
    //Track mixer
    public class CameraMixerBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// Resolved once at creation; its time, not the playable's local time, decides which shot
        /// is playing.
        /// </summary>
        private PlayableDirector m_PlayableDirector;

        private float m_CurrentCameraSize;

        /// <summary>
        /// Captured in OnPlayableCreate. It is the blend origin for a shot with no predecessor, and
        /// its z is kept as the camera depth in every branch.
        /// </summary>
        private Vector3 m_CameraStartPosition = Vector3.zero;
        private float m_CameraStartSize = 5;

        private Vector3 m_CurrentCameraPosition = Vector3.zero;

        /// <summary>
        /// Reset to -1 every frame; if no shot's window covers the director time it stays -1 and
        /// the camera is left untouched.
        /// </summary>
        public int m_ClipPlayingIndex = 0;

        /// <summary>
        /// SmoothDamp velocities persist across frames so following stays continuous; they are
        /// zeroed again at creation.
        /// </summary>
        private float m_SmoothTime = 0.25f;
        private Vector3 m_SmoothVelocityMove = Vector3.zero;
        private float m_SmoothVelocityScale = 0;
        private Camera m_Camera;

        /// <summary>
        /// Caches Camera.main on first use; a null result is not cached, so the lookup repeats
        /// until a main camera exists.
        /// </summary>
        public Camera MainCamera
        {
            get
            {
                if (m_Camera != null)
                {
                    return m_Camera;
                }
                else
                {
                    return m_Camera = Camera.main;
                }
            }
        }

        /// <summary>
        /// Records wherever the camera is when the graph builds the mixer, so the first shot eases
        /// in from that pose rather than from a fixed default.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            m_PlayableDirector = playable.GetGraph().GetResolver() as PlayableDirector;
            m_CameraStartPosition = MainCamera.transform.position;
            m_CurrentCameraPosition = m_CameraStartPosition;
            m_CameraStartSize = MainCamera.orthographicSize;
            m_CurrentCameraSize = m_CameraStartSize;

            m_SmoothVelocityMove = Vector3.zero;
            m_SmoothVelocityScale = 0f;
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            base.ProcessFrame(playable, info, playerData);

            var inputCount = playable.GetInputCount();

            float totalWeight = 0f;
            var activeInputCount = 0;

            var clips = new List<ClipInfo>();

            m_ClipPlayingIndex = -1;

            for (int i = 0; i < inputCount; i++)
            {
                var weight = playable.GetInputWeight(i);

                var input = (ScriptPlayable<CameraShotPlayable>)playable.GetInput(i);
                var clip = input.GetBehaviour();

                var clipInfo = new ClipInfo
                {
                    Shot = clip,
                    Weight = weight,
                    LocalTime = input.GetTime(),
                    Duration = input.GetDuration(),
                };

                // When the follow target has a MapObjectStateble, CameraOffset is overwritten
                // every frame with its local focus point plus the shot's own
                // MapObjectFocusPointOffset, so any serialized CameraOffset is replaced.
                if (clip != null && clip.FollowTarget != null)
                {
                    var mapObjectStateble = clip.FollowTarget.GetComponent<MapObjectStateble>();
                    if (mapObjectStateble != null)
                    {
                        clip.CameraOffset = (Vector3)mapObjectStateble.FocusPointLocal + clip.MapObjectFocusPointOffset;
                    }
                }

                clips.Add(clipInfo);
                totalWeight += weight;

                if (!Mathf.Approximately(weight, 0f))
                {
                    activeInputCount++;
                }

                // The bounds are strict, so a time exactly on a clip edge matches neither. If
                // windows overlap, the later input in the loop wins; for example, windows [0,2]
                // and [1.5,3] at time 1.8 select the second.
                if (clip.Start < m_PlayableDirector.time && clip.End > m_PlayableDirector.time)
                {
                    m_ClipPlayingIndex = clip.Index;
                }
            }


            // ClipInfo is a struct, so Find returns a default value with a null Shot when nothing
            // matches. The null check below relies on that.
            var clipB = clips.Find(x => x.Shot != null && x.Shot.Index == m_ClipPlayingIndex);

            if (clipB.Shot == null)
            {
                return;
            }


            // The preceding shot is found by Index minus one, which is its position in the track's
            // clip list.
            var clipA = clips.Find(x => x.Shot != null && x.Shot.Index == clipB.Shot.Index - 1);

            // First shot, or a shot whose predecessor is absent: blend from the camera start pose.
            if (clipA.Shot == null && clipB.Shot != null && clipB.Shot.IsValid)
            {
                Vector3 cameraPreviewPosition;
                var targetPosition = clipB.Shot.FollowTarget.position;
                cameraPreviewPosition = new Vector3(targetPosition.x, clipB.Shot.FollowTarget.position.y, m_CameraStartPosition.z) + clipB.Shot.CameraOffset;

                // While easing in, the camera lerps from the start pose. For example, start
                // (0,0,-10), target (4,2,-10) and weight 0.5 give (2,1,-10), and sizes 5 to 3 give
                // 4.
                if (clipB.Weight < 1)
                {
                    Vector3 position = Vector3.Lerp(m_CameraStartPosition, cameraPreviewPosition, clipB.Weight);

                    position.z = m_CameraStartPosition.z;

                    m_CurrentCameraPosition = position;

                    m_CurrentCameraSize = Mathf.Lerp(m_CameraStartSize, clipB.Shot.CameraSize, clipB.Weight);
                }
                else if ((MainCamera.transform.position - cameraPreviewPosition).magnitude > 0.01f)
                {
                    // At full weight the camera follows the moving target with a 0.25 s smooth
                    // time. Within 0.01 units it stops updating and the previously computed values
                    // are written again.
                    m_CurrentCameraPosition = Vector3.SmoothDamp(MainCamera.transform.position, cameraPreviewPosition, ref m_SmoothVelocityMove, m_SmoothTime);
                    m_CurrentCameraSize = Mathf.SmoothDamp(MainCamera.orthographicSize, clipB.Shot.CameraSize, ref m_SmoothVelocityScale, m_SmoothTime);
                }
            }

            // Crossfade between the previous and current shot, driven by the current shot's
            // weight. For example, sizes 5 and 3 at weight 0.25 give 4.5.
            if (clipA.Shot != null && clipA.Shot.IsValid && clipB.Shot != null && clipB.Shot.IsValid)
            {
                Vector3 position = Vector3.Lerp(clipA.Shot.FollowTarget.position + clipA.Shot.CameraOffset,
                    clipB.Shot.FollowTarget.position + clipB.Shot.CameraOffset,
                    clipB.Weight);

                // The lerped z comes from target positions plus offsets, so it is replaced with
                // the start depth.
                position.z = m_CameraStartPosition.z;
                m_CurrentCameraPosition = position;

                m_CurrentCameraSize = Mathf.Lerp(clipA.Shot.CameraSize, clipB.Shot.CameraSize, clipB.Weight);
            }

            // Only when the map manager and its touch control exist; the returned offset is
            // subtracted so the chosen position and size are corrected before being applied.
            if (App.MapManager && App.MapManager.CameraTouchControl)
            {
                var boundsOffset = App.MapManager.CameraTouchControl.CalculateBoundsOffset(m_CurrentCameraPosition, m_CurrentCameraSize);
                m_CurrentCameraPosition -= (Vector3)boundsOffset;
            }

            // Written whenever a playing shot was found, even if neither blend branch ran; in that
            // case the last computed values are reapplied.
            MainCamera.orthographicSize = m_CurrentCameraSize;
            MainCamera.transform.position = m_CurrentCameraPosition;
        }

        /// <summary>
        /// Per-frame snapshot of one input, gathered into a fresh list each frame.
        /// </summary>
        private struct ClipInfo
        {
            public CameraShotPlayable Shot;
            public float Weight;
            public double LocalTime;
            public double Duration;
        }
    }
}
