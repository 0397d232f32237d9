/*
 * Defines a Timeline track whose clips carry one-off cutscene commands: starting the game,
 * restoring a map object through the build panel, setting a map object's state, or fading named
 * characters. The track creates one CutsceneActionMixerBehaviour per graph. Each frame it walks
 * the clip inputs, and for each clip with positive weight it runs that clip's command once,
 * guarded by the clip's CommandExecuted flag. Character fading is the exception: it runs again on
 * each frame the clip has weight, so alpha follows the blend. Destroying the graph fades the last
 * examined clip's characters back to full.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


[System.Serializable]
public class CutsceneActionBehaviour : PlayableBehaviour
{

    public enum ComandType
    {
        StartGame,
        ShowUIPanels,
        HideUIPanels, 
        Restore,
        Gift,
        CharractersAlphaChannel,
        MapObjectSetState,

    }
    public ComandType Command;
    public string RestoreID;
    /// <summary>
    /// Names are matched against the GameObject names of Character components found in the scene,
    /// both for the alpha command and for the fade-back on destroy.
    /// </summary>
    public string[] CharractersName;

    /// <summary>
    /// This path sits below the scene object named "Map" and is resolved with Transform.Find for
    /// MapObjectSetState; MapObjectStateTo is passed unchanged to SetState.
    /// </summary>
    public string MapObjectPath;
    public string MapObjectStateTo;

    /// <summary>
    /// The mixer sets this once a one-off command has run, so later frames of the same clip skip
    /// it; the alpha command does not check it.
    /// </summary>
    public bool CommandExecuted;
}

#region CLIP

[System.Serializable]
public class CutsceneActionClip : PlayableAsset, ITimelineClipAsset
{
    /// <summary>
    /// Timeline builds each clip's behaviour from a copy of this template, so runtime changes such
    /// as CommandExecuted stay on the copy.
    /// </summary>
    public CutsceneActionBehaviour template = new CutsceneActionBehaviour();

    public ClipCaps clipCaps
    {
        // Blending lets clips ease in and out, which produces the fractional input weights the
        // mixer uses for fading.
        get { return ClipCaps.Blending; }
    }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        return ScriptPlayable<CutsceneActionBehaviour>.Create(graph, template);
    }
}
#endregion

#region MIXERBEHAVIOUR
public class CutsceneActionMixerBehaviour : PlayableBehaviour
{
    PlayableDirector m_PlayableDirector;
    CutsceneActionBehaviour m_input;
    static System.Action s_Callback;
    public override void OnPlayableCreate(Playable playable)
    {
        // The graph's resolver is the PlayableDirector playing this timeline; the cast yields null
        // otherwise, and Restore needs the director to pause and resume.
        m_PlayableDirector = playable.GetGraph().GetResolver() as PlayableDirector;
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        int inputCount = playable.GetInputCount();

        float blendIn = 0f;
        int blendCount = 0;

        float blendOut = 0f;
        for (int i = 0; i < inputCount; i++)
        {
            var inputWeight = playable.GetInputWeight(i);


            ScriptPlayable<CutsceneActionBehaviour> playableInput = (ScriptPlayable<CutsceneActionBehaviour>)playable.GetInput(i);
            m_input = playableInput.GetBehaviour();
    
            blendIn += inputWeight;
            if (!Mathf.Approximately(inputWeight, 0f))
                blendCount++;

            // blendOut is never raised, so this holds for any input whose weight is above zero.
            if (inputWeight > blendOut)
            {
                if (!m_input.CommandExecuted)
                {
                    // StartGame acts only in play mode; in the editor the clip is just marked
                    // executed.
                    if (m_input.Command == CutsceneActionBehaviour.ComandType.StartGame && Application.isPlaying)
                    {
                        // Opens the load panel. Once its promise resolves, it closes the panel
                        // over half a second and opens level 0, disabling the super game while the
                        // user's progress is below the configured setting.
                        App.UI
                         .Get<LoadPanel>()
                         .Open(0)
                         .Then(() =>
                         {
                             App.UI.Get<LoadPanel>().Close(0.5f);

                            
                             LevelInfo _level = App.User.GetLevelOrNull(0);

                             App.OpenLevel(_level, new OpenLevelOptions
                             {
                                 DisableSuperGame = App.User.Progress < App.Data.Setting.DisableSuperGameBefore
                             });
                         });
                    }
                    if (m_input.Command == CutsceneActionBehaviour.ComandType.Restore)
                    {
                        // With its default argument, Log prints only outside play mode, so this
                        // line shows up during editor preview.
                        this.Log("Восстанавливаем декор id : " + m_input.RestoreID);
                        if (Application.isPlaying)
                        {
                            GameObject item = App.MapManager.GetObject(m_input.RestoreID);

                            MapObjectStateble mapObject = item.GetComponent<MapObjectStateble>();

                            BuildPanel buildPanel = App.UI.Get<BuildPanel>();
                           
                            buildPanel.Open(mapObject);
                           

                            // The timeline is paused after the build panel opens and resumes only
                            // when that panel's current promise resolves, so the cutscene waits on
                            // the panel.
                            m_PlayableDirector.Pause();
                            buildPanel.CurrentPromise.Then(() =>
                            {
                                m_PlayableDirector.Play();
                            });
                        }
                    }
                    else if (m_input.Command == CutsceneActionBehaviour.ComandType.Gift)
                    {
                    }
                    else  if (m_input.Command == CutsceneActionBehaviour.ComandType.MapObjectSetState)
                    {
                        // Returning early on either lookup failure ends the whole frame and leaves
                        // CommandExecuted false, so the lookup and the error repeat on each later
                        // frame while the clip has weight.
                        Transform map = GameObject.Find("Map").transform;
                        Transform itemForChange = map.Find(m_input.MapObjectPath);

                        if (itemForChange == null)
                        {
                            Debug.LogError("Can't find : " + m_input.MapObjectPath);
                            return;
                        }

                        IMapStatebleObject statebleObject = itemForChange.GetComponent<IMapStatebleObject>();

                        if (statebleObject == null)
                        {
                            Debug.LogError("Can't find IMapStatebleObject at : " + m_input.MapObjectPath);
                            return;
                        }

                        statebleObject.SetState(m_input.MapObjectStateTo);

                    }

                    // StartGame and Restore seen in edit mode are marked here too, as is Gift, so
                    // none of them runs again for this copy of the clip.
                    m_input.CommandExecuted = true;
                }
                
         
                // Because this sits outside the executed guard, alpha tracks the clip weight; for
                // example, a clip halfway through its ease-in with weight 0.5 sets each named
                // character to 0.5.
                if (m_input.Command == CutsceneActionBehaviour.ComandType.CharractersAlphaChannel)
                {
                    Character[] chars = GameObject.FindObjectsOfType<Character>();
                    foreach (string charracterName in m_input.CharractersName)
                    {
                        Character ch = chars.FirstOrDefault(x => x.name == charracterName);
                        // In play mode the weight goes to FadeTo; in edit mode it is applied
                        // through Fade.
                        if (Application.isPlaying)
                        {
                            if (ch)
                            {
                                ch.FadeTo = inputWeight;
                            }
                        }
                        else
                        {
                            if (ch)
                                ch.Fade(inputWeight);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// m_input holds the last input examined in ProcessFrame, so only that clip's characters return
    /// to alpha 1; nothing happens if no frame was processed.
    /// </summary>
    public override void OnPlayableDestroy(Playable playable)
    {
        Character[] chars = GameObject.FindObjectsOfType<Character>();
        if (m_input != null)
        {
            foreach (string charracterName in m_input.CharractersName)
            {
                Character ch = chars.FirstOrDefault(x => x.name == charracterName);
                if (ch)
                    ch.Fade(1);
            }
        }
    }

    /// <summary>
    /// With logOnlyInPlayMode left true, the message is dropped in play mode and printed only
    /// outside it; passing false prints in both.
    /// </summary>
    public void Log(string message, bool logOnlyInPlayMode = true)
    {
        if(Application.isPlaying)
        {
           if(logOnlyInPlayMode)
            {
                return;
            }
        }
        Debug.Log(message);
    }

}
#endregion

#region TRACK
[TrackColor(1f, 0f, 0.6384296f)]
[TrackClipType(typeof(CutsceneActionClip))]
public class CutsceneActionTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<CutsceneActionMixerBehaviour>.Create(graph, inputCount);
    }
}
#endregion
