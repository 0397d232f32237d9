/*
 * Timeline clip asset for the matte. It allows blending, so eases drive its weight, and builds
 * playables from an empty template.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class MatteClip : PlayableAsset, ITimelineClipAsset {
	public MatteBehaviour template = new MatteBehaviour();

	public ClipCaps clipCaps {
		get {
			return ClipCaps.Blending;
		}
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
		return ScriptPlayable<MatteBehaviour>.Create(graph, template);
	}
}
