using System.Linq;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Mouse
{
    [TrackColor (0f, 0.5f, 1f)]
    [TrackClipType (typeof (CharacterClip))]
    [TrackBindingType (typeof (Character))]
    public class CharacterTrack : TrackAsset {
        public override Playable CreateTrackMixer (PlayableGraph graph, GameObject go, int inputCount) {
            var timelineClips = GetClips ().ToArray ();
            for (int i = 0; i < timelineClips.Length; i++) {
                TimelineClip item = timelineClips[i];
                CharacterClip clip = item.asset as CharacterClip;
                if (clip) {
                    if (clip.Template.RecommendedDuration > 0) {
                        item.duration = clip.Template.RecommendedDuration;
                        clip.Template.RecommendedDuration = -1;
                    }
                    item.displayName = string.Format("{0} : {1}", i.ToString(),clip.Template.ClipActionType);
                    clip.Template.Index = i;
                    clip.Template.Start = item.start;
                    clip.Template.End = item.end;
                    clip.Template.Duration = item.duration;
                    clip.Template.EaseInDuration = item.easeInDuration;
                    clip.Template.EaseOutDuration = item.easeOutDuration;
                }
            }
            return ScriptPlayable<CharacterMixerBehaviour>.Create (graph, inputCount);
        }
        public override void GatherProperties (PlayableDirector director, IPropertyCollector driver) {
#if UNITY_EDITOR
            base.GatherProperties(director, driver);
#else
            base.GatherProperties(director, driver);
#endif
        }
    }
}
