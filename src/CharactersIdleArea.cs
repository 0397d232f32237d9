/*
 * Places scene characters according to the player's completed quests: areas tied to completed
 * quests are applied in quest-depth order, and every other Character in the scene is moved to
 * (1000,1000,0). When no non-start area matches, the start areas with quest ID "0" are used
 * instead, and the player and HemmingMap instances are kept in place. All placement runs inside
 * one try block whose exceptions go to App.LogException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine; 

public class CharactersIdleArea : MonoBehaviour {
 
    public List<CharractersArea> Areas = new List<CharractersArea>();
    [Serializable]
    public class CharractersArea {
        public string QuestID;
        public bool IsStart;
        public Character Character;
        public bool UseWorldPosition;
        public Vector3 LocalPosition;
        public Vector3 WorldPosition;
        public float RotationY;
    }
    public void Restore() {
        try {
            var quests = App.User.Quests.Where(x => x.State == UserQuest.QuestState.Completed);
            // Find cannot miss here, because only areas whose quest is completed reach OrderBy.
            // Sorting by Depth means that if one character sits in several areas, the deepest
            // quest's area is applied last and wins.
            var validAreas = Areas.Where(a => quests.Any(q => q.ID == a.QuestID)).OrderBy(a => App.User.Quests.Find(q => q.ID == a.QuestID).Depth).Where(a=>!a.IsStart).ToList();
            var busyChars = FindObjectsOfType<Character>().Except(validAreas.Select(a=>a.Character)).ToList();
            if (validAreas.Count == 0) {
                validAreas = Areas.Where(a=> a.IsStart && a.QuestID == "0").ToList();
                busyChars = busyChars.Except(validAreas.Select(a=>a.Character)).ToList();
                busyChars.Remove(FindObjectOfType<PlayerController>());
                busyChars.Remove(FindObjectOfType<HemmingMap>());
            }
            foreach (var area in validAreas) { RestoreArea(area); }
            foreach (var busyChar in busyChars) { busyChar.transform.position = new Vector3(1000,1000); }
        } catch (Exception e) { App.LogException(this,e); }
    }

    public void RestoreArea(CharractersArea area) {
        if (area.Character == null) { return; }
        
        if (!area.UseWorldPosition) { area.Character.transform.localPosition = area.LocalPosition; }
        else { area.Character.transform.position = area.WorldPosition; }
        area.Character.Avatar3d.localRotation = Quaternion.Euler(0, area.RotationY, 0);
    }
}
