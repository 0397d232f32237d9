/*
 * Component, also run in edit mode, that binds the outputs of a PlayableDirector's timeline to
 * scene objects and queries that timeline's tracks and clips. Fill walks the playable asset's
 * outputs and sets each generic binding according to its stream name or output type. UI targets
 * are resolved under the "Container/" child of the object named UILayer, and map targets under the
 * object named Map; FillItem handles the "FindUI:" and "FindMap:" stream forms. The query methods
 * scan outputs for CutsceneActionTrack or DialogPanelTrack and return the first clip that meets a
 * condition, while SetLockedDialogClips edits dialog clip templates in place. IsCompleted checks
 * ID against the user's completed quests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public class TimelinePlayableController : MonoBehaviour
{
    public string ID;
    public bool IsStart;
    /// <summary>
    /// Filled lazily by the PlayableDirector property rather than in Awake, so the component also
    /// works in edit mode.
    /// </summary>
    private PlayableDirector m_PlayableDirector;

    public PlayableDirector PlayableDirector
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed director as null, which
            // triggers a fresh GetComponent.
            if (m_PlayableDirector != null) return m_PlayableDirector;
            return m_PlayableDirector = GetComponent<PlayableDirector>();
        }
    }

    /// <summary>
    /// Prefix added to FindUI paths and the two panel lookups; the Black lookups spell
    /// "Container/Black" out in full instead.
    /// </summary>
    private string m_UILayerPath = "Container/";

    private Transform m_RootUILayer
    {
        get
        {
            // Looked up by name on every access and never cached; GameObject.Find sees only active
            // objects, so an inactive or missing UILayer makes .transform throw.
            return GameObject.Find("UILayer").transform;
        }
    }

    private Transform m_RootMap
    {
        get
        {
            return GameObject.Find("Map").transform;
        }
    }

    public bool IsCompleted
    {
        get
        {
            // Both the ID and the Completed state must match; a quest with this ID in any other
            // state counts as not completed.
            var quest = App.User.Quests.FirstOrDefault(x => x.ID == ID && x.State == UserQuest.QuestState.Completed);
            return quest != null;
        }
    }

    [Button]
    public void Fill()
    {
        // Renames the GameObject after the timeline asset, so each controller is named after the
        // timeline it drives.
        gameObject.name = PlayableDirector.playableAsset.name;
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            // These first two checks are separate ifs rather than part of the chain below, so an
            // output matched here can still be rebound by a later branch, and the later binding
            // wins.
            if (item.streamName == "Camera")
                PlayableDirector.SetGenericBinding(item.sourceObject, Camera.main.gameObject);
            if (item.outputTargetType == typeof(CinemachineBrain))
                PlayableDirector.SetGenericBinding(item.sourceObject, FindObjectOfType<CinemachineBrain>());
            // From here on the first matching branch wins, and the output-type checks come before
            // the stream-name checks.
            if (item.outputTargetType == typeof(MattePanel))
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    m_RootUILayer.Find(m_UILayerPath + "MattePanel").GetComponent<MattePanel>());
            else if (item.outputTargetType == typeof(DialogPanel))
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    m_RootUILayer.Find(m_UILayerPath + "DialogPanel").GetComponent<DialogPanel>());
            else if (item.streamName == "BlackScreen")
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    m_RootUILayer.Find("Container/Black").gameObject);
            else if (item.streamName == "BlackScreenImage")
            {
                Debug.Log(gameObject);
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    m_RootUILayer.Find("Container/Black").GetComponent<Image>());
            }
            else if (item.streamName.Split(':')[0] == "FindUI")
            {
                // A stream named "FindUI:Panel/Icon" resolves to UILayer/Container/Panel/Icon; any
                // text after a second colon is dropped.
                FillItem(item, m_RootUILayer, m_UILayerPath + item.streamName.Split(':')[1]);
            }
            else if (item.streamName.Split(':')[0] == "FindMap")
            {
                // Map paths get no "Container/" prefix and are taken relative to the Map object
                // directly.
                FillItem(item, m_RootMap, item.streamName.Split(':')[1]);
            }
        }
    }

    private void FillItem(PlayableBinding item, Transform root, string path)
    {
        // Exceptions are logged instead of thrown, so one bad path does not stop Fill from binding
        // the remaining outputs.
        try
        {
            // An output with no target type is bound as a GameObject; target types not listed here
            // are left unbound without a message.
            if (item.outputTargetType == typeof(GameObject) || item.outputTargetType == null)
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    root.Find(path).gameObject);
            else if (item.outputTargetType == typeof(Image))
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    root.Find(path).GetComponent<Image>());
            else if (item.outputTargetType == typeof(Animator))
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    root.Find(path).GetComponent<Animator>());
            else if (item.outputTargetType == typeof(Character))
                PlayableDirector.SetGenericBinding(item.sourceObject,
                    root.Find(path).GetComponent<Character>());
        }
        catch (Exception e)
        {
            // root.Find(path) is evaluated again for the message, so a missing path shows up as an
            // empty value next to the path.
            Debug.LogErrorFormat(
                "FillItem :: Timeline <color=yellow>{0}</color>, GameObject by path {1} <color=green>{2}</color>, Error <color=red>{3}</color>",
                gameObject, path, root.Find(path), e);
        }
    }

    /// <summary>
    /// Returns the first Restore command's RestoreID with every "Decor/" removed; for example,
    /// "Decor/Fountain" becomes "Fountain". If no such clip exists it returns an empty string.
    /// </summary>
    public string GetRestoreDecorID()
    {
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            // GetType equality matches the exact track class only; subclasses of
            // CutsceneActionTrack are skipped.
            if (item.sourceObject.GetType() == typeof(CutsceneActionTrack))
            {
                CutsceneActionTrack track = (CutsceneActionTrack)item.sourceObject;
                foreach (TimelineClip clip in track.GetClips())
                {
                    CutsceneActionClip actionClip = (CutsceneActionClip)clip.asset;
                    if (actionClip.template.Command == CutsceneActionBehaviour.ComandType.Restore)
                        return actionClip.template.RestoreID.Replace("Decor/", string.Empty);
                }
            }
        }

        return string.Empty;
    }

    [Button]
    public void LockDurationClips()
    {
        SetLockedDialogClips(true);
    }

    [Button]
    public void UnlockDurationClips()
    {
        SetLockedDialogClips(false);
    }

    /// <summary>
    /// Sets LockedChangeDuration on the template of every clip in every DialogPanelTrack; clips
    /// with no asset are skipped by the null check.
    /// </summary>
    public void SetLockedDialogClips(bool value)
    {
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            if (item.sourceObject.GetType() == typeof(DialogPanelTrack))
            {
                DialogPanelTrack track = (DialogPanelTrack)item.sourceObject;
                foreach (TimelineClip clip in track.GetClips())
                {
                    DialogPanelClip dialogClip = (DialogPanelClip)clip.asset;
                    if (dialogClip != null)
                    {
                        dialogClip.template.LockedChangeDuration = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the template of the first clip whose command is MapObjectSetState, searching in
    /// output and clip order, or null if none is found.
    /// </summary>
    public CutsceneActionBehaviour GetRestoredClip()
    {
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            if (item.sourceObject.GetType() == typeof(CutsceneActionTrack))
            {
                CutsceneActionTrack track = (CutsceneActionTrack)item.sourceObject;
                foreach (TimelineClip clip in track.GetClips())
                {
                    // Skips clips without an asset before the cast, so empty clips are ignored.
                    if (clip.asset == null) continue;
                    CutsceneActionClip actionClip = (CutsceneActionClip)clip.asset;
                    if (actionClip.template.Command == CutsceneActionBehaviour.ComandType.MapObjectSetState)
                        return actionClip.template;
                }
            }
        }

        return null;
    }

    [Button]
    public List<T> GetBindingsWithType<T>() where T : Component
    {
        List<T> ret = new List<T>();
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            // Exact type match on the output's target type; an output with nothing bound to it
            // adds a null entry to the list.
            if (item.outputTargetType == typeof(T))
            {
                var obj = PlayableDirector.GetGenericBinding(item.sourceObject);
                ret.Add((T)obj);
            }
        }

        return ret;
    }

    public struct ClipInfo
    {
        public CinemachineVirtualCamera VCam;
        public TimelineClip Clip;
    }

    /// <summary>
    /// Searches every output regardless of track kind, so each output's source object must be a
    /// TrackAsset; only assets of exactly type T are collected.
    /// </summary>
    public List<T> GetClips<T>() where T : PlayableAsset
    {
        List<T> ret = new List<T>();
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            var track = (TrackAsset)item.sourceObject;
            IEnumerable<TimelineClip> clips = track.GetClips();
            foreach (var clip in clips)
            {
                // Null clips and clips without an asset are skipped before the type test.
                if (clip == null || clip.asset == null) continue;
                if (clip.asset.GetType() == typeof(T))
                    ret.Add((T)clip.asset);
            }
        }

        return ret;
    }

    public DialogPanelClip GetDialogClipByQuestID(string questID)
    {
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            if (item.sourceObject.GetType() == typeof(DialogPanelTrack))
            {
                DialogPanelTrack track = (DialogPanelTrack)item.sourceObject;
                foreach (TimelineClip clip in track.GetClips())
                {
                    DialogPanelClip dialogClip = (DialogPanelClip)clip.asset;
                    // Matches only Dialog-type clips whose DialogText equals questID, returning
                    // the first one found in output and clip order.
                    if (dialogClip.template.TypeDialog == DialogPanelBehaviour.Type.Dialog && dialogClip.template.DialogText == questID)
                    {
                        return dialogClip;
                    }
                }
            }
        }

        return null;
    }

    public DialogPanelClip GetDialogClipWithShowQuests()
    {
        var outputs = PlayableDirector.playableAsset.outputs;
        foreach (var item in outputs)
        {
            if (item.sourceObject.GetType() == typeof(DialogPanelTrack))
            {
                DialogPanelTrack track = (DialogPanelTrack)item.sourceObject;
                foreach (TimelineClip clip in track.GetClips())
                {
                    DialogPanelClip dialogClip = (DialogPanelClip)clip.asset;
                    // Returns the first Dialog-type clip that has ShowQuest set, or null when no
                    // clip qualifies.
                    if (dialogClip.template.TypeDialog == DialogPanelBehaviour.Type.Dialog && dialogClip.template.ShowQuest)
                    {
                        return dialogClip;
                    }
                }
            }
        }

        return null;
    }
}
