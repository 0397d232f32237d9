/*
 * Per-shot data read by the camera mixer: the follow target, timing stamped by the track, the
 * orthographic size and the offsets. IsValid gates every mixer branch that dereferences
 * FollowTarget. GetFollowTargetPath builds a slash-separated hierarchy path for a transform.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Mouse
{
    [Serializable]
    public class CameraShotPlayable : PlayableBehaviour
    {
        public Transform FollowTarget;
        public string FollowTargetPath;

        /// <summary>
        /// Index, Start, End, Duration and both easing values are overwritten by CameraShotTrack
        /// each time the mixer is created.
        /// </summary>
        public int Index;
        public double Start;
        public double End;
        public double Duration;

        public double EaseInDuration;
        public double EaseOutDuration;


        /// <summary>
        /// Orthographic size the camera reaches at full weight.
        /// </summary>
        public float CameraSize = 5;
        public Vector3 CameraOffset = Vector3.zero;

        public Vector3 MapObjectFocusPointOffset = Vector3.zero;

        public bool IsValid
        {
            get
            {
                return FollowTarget != null;
            }
        }

        /// <summary>
        /// Falls back from the argument to FollowTarget and then to the stored FollowTargetPath.
        /// For example, Cat under Map under Root yields "Root/Map/Cat".
        /// </summary>
        public string GetFollowTargetPath(Transform go)
        {

            Transform targetTransform = go;
            if (targetTransform == null)
            {
                targetTransform = FollowTarget;
            }

            if (targetTransform == null)
            {
                return FollowTargetPath;
            }

            Transform parent = targetTransform.parent;

            string resultName = targetTransform.name;

            while (parent != null)
            {
                resultName = string.Format("{0}/{1}", parent.name, resultName);
                parent = parent.parent;
            }

            return resultName;
        }

        public override string ToString()
        {
            return string.Format("CameraShotPlayable :: {0}", FollowTarget);
        }
    }
}
