/*
 * Serializable per-clip settings for a character action. They include start and end locations with
 * offsets, the action type, rotation and alpha flags, and a list of animator parameter actions.
 * Its OnPlayableCreate and ProcessFrame overrides are empty, so the behaviour itself only carries
 * data through its fields and properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Mouse
{
    [Serializable]
    public class CharacterBehaviour : PlayableBehaviour
    {
        public enum ActionType
        {
            None,
            Stay,
            Move,
            Rotate
        }

        public enum AnimatorParametrsType
        {
            Boolean,
            Float,
            Trigger,
            Play
        }

        [Serializable]
        public class AnimatorAction
        {
            public string Label;
            public string Value;
            public AnimatorParametrsType Type;
            public bool Triggered;
        }

        public Transform StartLocation;
        public Transform EndLocation;
        /// <summary>
        /// Keeps values that were serialized under the old name LocationsOffset.
        /// </summary>
        [FormerlySerializedAs("LocationsOffset")]
        public Vector3 StartLocationsOffset;
        public Vector3 EndLocationsOffset;

        public ActionType ClipActionType = ActionType.Stay;
        public bool RotateWithLerp = true;
        public bool RotateToEndLocation = true;
        public bool ControlAlpha = false;
        public float MaxAlpha = 1;

        public List<AnimatorAction> AnimatorActionClip = new List<AnimatorAction>();

        public int Index;
        public double Start;
        public double End;
        public double Duration;

        public double EaseInDuration;
        public double EaseOutDuration;
        /// <summary>
        /// Both fields start at -1.
        /// </summary>
        public double RecommendedDuration = -1;
        public double RecommendedEase = -1;

        /// <summary>
        /// Point1 and Point2 dereference both locations, so check this before reading them.
        /// </summary>
        public bool IsMoveValid
        {
            get
            {
                return StartLocation != null && EndLocation != null;
            }
        }

        /// <summary>
        /// Location plus offset; for example, a start at (1,0,0) with offset (0,2,0) gives (1,2,0).
        /// </summary>
        public Vector3 Point1
        {
            get
            {
                return StartLocation.position + StartLocationsOffset;
            }
        }

        public Vector3 Point2
        {
            get
            {
                return EndLocation.position + EndLocationsOffset;
            }
        }

        public override void OnPlayableCreate(Playable playable)
        {
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            
        }
        
    }
}
