/*
 * Rebuilds the map's visual state from saved user data on demand. RestoreMap first resets every
 * MapObjectStateble to its default state, then applies saved decor states, then replays the state
 * changes of each completed quest's timeline. After that it applies restored cutscene actions,
 * restores the idle characters and places one character for a specific quest stage. Later steps
 * overwrite earlier ones where they touch the same object.
 */
using System.Linq;
using StringLoggingExtensions;
using UnityEngine;
using UnityEngine.Timeline;
using Sirenix.OdinInspector;

public class Progress : MonoBehaviour
{
    private CharactersIdleArea m_CharactersIdleArea;
    
    public MapController MapController
    {
        get => GetComponent<MapController>();
    }

    public CharactersIdleArea CharactersIdleArea
    {
        get => m_CharactersIdleArea == null ? m_CharactersIdleArea = GetComponent<CharactersIdleArea>() : m_CharactersIdleArea;
    }
    
    [Button]
    public void RestoreMap()
    {
        // The reset is done without animation, so objects with no saved record end in state 0.
        foreach (MapObjectStateble stateble in FindObjectsOfType<MapObjectStateble>())
            stateble.SetStateIndex(0, false);

        foreach (var decor in App.User.Decors)
        {
            App.Log(this, "Restore ID: {0}", decor.ID);
            // decor.ID is a path under the "Decor" object, the form produced by
            // MapObjectStateble.DecorID.
            var targetToRestore = GameObject.Find("Decor").transform.Find($"{decor.ID}");
            if (targetToRestore != null)
            {
                var statebleObject = targetToRestore.GetComponent<MapObjectStateble>();
                if (statebleObject == null)  continue;
                
                // Saved states are offset by one because index 0 is the default state, so a saved
                // state 0 selects index 1.
                statebleObject.SetStateIndex(decor.State + 1, false);
            }
            else
            {
                Debug.Log(("Restore Decor ID : " + decor.ID + " not founded").Red());
            }
        }

        var timelinePlayableControllers = FindObjectsOfType<TimelinePlayableController>();
        foreach (var quest in App.User.Quests.Where(quest => quest.State == UserQuest.QuestState.Completed))
        {
            // Each completed quest needs a controller with the same ID; First throws when none
            // matches.
            var timelinePlayableController = timelinePlayableControllers.First(x => x.ID == quest.ID);
            
            var pbs = timelinePlayableController.PlayableDirector.playableAsset.outputs;
            var mapStatebleTracks =
                pbs.Where(x => x.sourceObject.GetType() == typeof(MapObjectStatebleTrack))
                    .Select(x => (MapObjectStatebleTrack) x.sourceObject);

            foreach (var track in mapStatebleTracks)
            {
                // Clips are applied in start order without animation, so the last clip's target
                // state is the one that remains.
                var clips = track.GetClips().OrderBy(x => x.start);
                var mapStateble = (MapObjectStateble) timelinePlayableController.PlayableDirector.GetGenericBinding(track);

                foreach (TimelineClip clip in clips)
                {
                    var mapStatebleClip = (MapObjectStatebleClip) clip.asset;

                    var stateTo = mapStatebleClip.template.ToStateIndex;
                    mapStateble.SetStateIndex(stateTo, false);

                    App.Log(this, "{0}: {1} to {2} (time {3})", timelinePlayableController.name, mapStateble.name, stateTo,
                        clip.start);
                }
            }
        }
        
        var currentQuest = App.User.Quests.FirstOrDefault(x => x.State == UserQuest.QuestState.Started);
        
        // questId is used only in the log line below; when every quest in the data is completed,
        // the last user quest's ID is reported.
        string questId = currentQuest != null ? currentQuest.ID : "0";
        var completedQuestsCount =  App.User.Quests.Where(x => x.State == UserQuest.QuestState.Completed).Count();
        if (completedQuestsCount == App.Data.Quests.Count)
        {
            questId = App.User.Quests.Last().ID;
        }
        
        var cutscenes = FindObjectsOfType<TimelinePlayableController>().Where(x => x.GetRestoredClip() != null)
            .Where(x => x.IsCompleted);

        foreach (var cutscene in cutscenes) {
            var action = cutscene.GetRestoredClip();
            
            var mapTransform = GameObject.Find("Map").transform;
            
            var toTransform = mapTransform.Find(action.MapObjectPath);

            // A missing object or component ends the whole method here. The remaining cutscenes,
            // the character restore and the Ringo placement are then skipped.
            if (toTransform == null)
            {
                Debug.LogError("Can't find : " + action.MapObjectPath);
                return;
            }

            var stateble = toTransform.GetComponent<IMapStatebleObject>();

            if (stateble == null)
            {
                Debug.LogError("Can't find IMapStatebleObject at : " + action.MapObjectPath);
                return;
            }

            stateble.SetState(action.MapObjectStateTo, false);
        }
        
        App.Log(this, "Restore {0}", questId);

        CharactersIdleArea.Restore();

        // If the Ringo placement quest is completed but the loudspeaker quest is not, Ringo is
        // moved to a fixed position and set sleeping. Once both are completed, nothing is changed.
        if (App.User.Quests.Where(x => x.State == UserQuest.QuestState.Completed).FirstOrDefault(x => x.ID == "UncleHouse_RingoPlace") != null)
        {
            if (App.User.Quests.Where(x => x.State == UserQuest.QuestState.Completed).FirstOrDefault(x => x.ID == "UncleHouse_LoudspeakerOn") != null)
            {
                return;
            }
            
            
            var ringo = FindObjectsOfType<Character>().First(x => x.name == "Ringo");
            ringo.transform.localPosition = new Vector3(-3.45f, 15.24f, 273f);
            ringo.AnimatorCharacter.SetBool("Sleep", true);
        }
    }
}
