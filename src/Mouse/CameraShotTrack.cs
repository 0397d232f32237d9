/*
 * Timeline track that holds CameraShot clips. Before creating the mixer it labels each clip and
 * stamps its template with the clip's list position, timing and easing, which the mixer uses to
 * find the playing and previous shots.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Mouse
{
    //Track asset
    [TrackColor(0.3450980f, 0.1137255f, 0.1019608f)]
    [TrackClipType(typeof(CameraShot))]
    [Serializable]
    public class CameraShotTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var clips = GetClips().ToArray();

            for (int i = 0; i < clips.Length; i++)
            {
                var clip = clips[i];
                var asset = clip.asset as CameraShot;
                if (asset)
                {
                    var target = asset.FollowTarget.Resolve(graph.GetResolver());
                    // A clip whose target does not resolve is labelled "none", for example "2 :
                    // none".
                    var name = target == null ? "none" : target.name;

                    clip.displayName = i.ToString() + " : " + name;

                    // A clip at time zero is forced to a 0.75 s ease-in, so the camera blends from
                    // its start pose instead of jumping.
                    if (clip.start == 0)
                    {
                        clip.easeInDuration = 0.75f;
                    }

                    // Index is the clip's order in GetClips; the mixer treats Index minus one as
                    // the preceding shot.
                    asset.Template.Index = i;
                    asset.Template.Start = clip.start;
                    asset.Template.End = clip.end;
                    asset.Template.Duration = clip.duration;

                    asset.Template.EaseInDuration = clip.easeInDuration;
                    asset.Template.EaseOutDuration = clip.easeOutDuration;
                }
            }

            // One mixer input per clip, created after the templates are stamped.
            return ScriptPlayable<CameraMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
