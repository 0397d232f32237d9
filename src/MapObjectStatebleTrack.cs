/*
 * Timeline track bound to a MapObjectStateble that creates the mixer and gives it this track's
 * clips.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1f, 0.9538098f, 0f)]
[TrackClipType(typeof(MapObjectStatebleClip))]
[TrackBindingType(typeof(MapObjectStateble))]
public class MapObjectStatebleTrack : TrackAsset {

	public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
		var scriptPlayable = ScriptPlayable<MapObjectStatebleMixerBehaviour>.Create(graph, inputCount);
		MapObjectStatebleMixerBehaviour mixer = scriptPlayable.GetBehaviour();

		if(mixer != null) {
			// Without this assignment, the mixer's ProcessFrame returns early on every frame.
			mixer.clips = GetClips();
		}

		foreach(var clip in GetClips().ToArray()) {
			MapObjectStatebleClip pc = clip.asset as MapObjectStatebleClip;

			if(pc) {

			}
		}

		return scriptPlayable;
	}

	public override void GatherProperties(PlayableDirector director, IPropertyCollector driver) {
		base.GatherProperties(director, driver);
	}
}
