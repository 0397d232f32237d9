/*
 * Places characters by completed quests: areas whose quest ID matches a completed quest restore
 * themselves in ascending quest Depth, and every Character not assigned to one of them is moved to
 * (1000,1000,0). With no match, all areas with quest ID "0" are used, and only the player is kept
 * from being moved away. Errors are caught and passed to App.LogException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine; 

public class CharractersIdleArea : MonoBehaviour {
 
    public List<CharractersArea> Areas = new List<CharractersArea>();
    [Serializable]
    public class CharractersArea {
        public string QuestID;
        public Character Character;
        public bool UseWorldPosition;
        public Vector3 LocalPosition;
        public Vector3 WorldPosition;
        public float RotationY;

        /// <summary>
        /// Puts the character at its stored local or world position and turns its Avatar3d to
        /// RotationY degrees about the vertical axis; an area without a character is skipped.
        /// </summary>
        public void Restore() {
            if (Character == null) { return; }
            Debug.Log("Restore : " + QuestID + " " + Character + " " + LocalPosition + " " + WorldPosition + " " + UseWorldPosition);
            if (!UseWorldPosition) { Character.transform.localPosition = LocalPosition; }
            else { Character.transform.position = WorldPosition; }
            Character.Avatar3d.localRotation = Quaternion.Euler(0, RotationY, 0);
        }
    }
    public void Restore() {
        try {
            var quests = App.User.Quests.Where(x => x.State == UserQuest.QuestState.Completed);
            var validAreas = Areas.Where(a => quests.Any(q => q.ID == a.QuestID)).OrderBy(a => App.User.Quests.Find(q => q.ID == a.QuestID).Depth).ToList();
            var busyChars = FindObjectsOfType<Character>().Except(validAreas.Select(a=>a.Character)).ToList();
            Debug.Log("AREA COUNT " + validAreas.Count);
            if (validAreas.Count == 0) {
                validAreas = Areas.Where(a=> a.QuestID == "0").ToList();
                busyChars = busyChars.Except(validAreas.Select(a=>a.Character)).ToList();
                busyChars.Remove(FindObjectOfType<PlayerController>());
            }
            foreach (var area in validAreas) { area.Restore(); }
            foreach (var busyChar in busyChars) { busyChar.transform.position = new Vector3(1000,1000); }
        } catch (Exception e) { App.LogException(this,e); }
    }
}
