/*
 * Serializable data holders for cutscene steps: two single-flag types built on OneValue, a camera
 * follow target, a character with two transforms, and a dialog entry for a character.
 */
using UnityEngine;

namespace Cutscene {
    [System.Serializable]
    public class UserInteraction:OneValue {}
    
    [System.Serializable]
    public class FrameEffect:OneValue {}

    [System.Serializable]
    public class CameraFollowTo {
        public Transform target;
    }
    
    [System.Serializable]
    public class CharacterMoveFromTo {
        public Character character;
        public Transform p1;
        public Transform p2;
    }
    
    [System.Serializable]
    public class AddDialogToCharacter {
        public Character character;
        [Multiline(3)]
        public string text;
        public Vector3 offset;
        /// <summary>
        /// Defaults to true for newly created entries.
        /// </summary>
        public bool holdWithinCamera = true;
    }

    public abstract class OneValue {
        public bool value;
    }
}
