/*
 * Timeline track bound to a MattePanel. Its MatteMixerBehaviour mixer sets the panel's matte from
 * clip weights.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(0.3018868f, 0.3018868f, 0.3018868f)]
[TrackClipType(typeof(MatteClip))]
[TrackBindingType(typeof(MattePanel))]
public class MatteTrack : TrackAsset {

	public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
		return ScriptPlayable<MatteMixerBehaviour>.Create(graph, inputCount);
	}

	public override void GatherProperties(PlayableDirector director, IPropertyCollector driver) {
		base.GatherProperties(director, driver);
	}
}
