/*
 * Inspector list of actions for a map navigation point; Odin's ShowIf shows only the field
 * matching each entry's type: speech text, animation name or Y rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

using UnityEngine.Serialization;
public class MapNavPointAction : MonoBehaviour {
    public List<ActionPoint> actions;
   
    [Serializable]
    public class ActionPoint {
        public ActionType actionType;
        [ShowIf("actionType", ActionType.Speech)]
        public string text;
        [ShowIf("actionType", ActionType.Animation)]
        public string animationName;
        [ShowIf("actionType", ActionType.Rotate)]
        public float rotateY;
    }
    
    public enum ActionType {
        Speech,
        Animation,
        Rotate
    }
    
}
