/*
 * Timeline clip asset that allows blending and creates its playable from a serialized
 * ParticleSystemControlPlayable template. The go argument is not used.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class ParticleSystemControlClip : PlayableAsset, ITimelineClipAsset {

	public ParticleSystemControlPlayable template = new ParticleSystemControlPlayable();

	public ClipCaps clipCaps {
		get {
			return ClipCaps.Blending;
		}
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject go) {
		return ScriptPlayable<ParticleSystemControlPlayable>.Create(graph, template);
	}
}
