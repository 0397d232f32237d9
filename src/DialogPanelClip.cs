/*
 * Timeline clip asset for the dialog panel. It allows blending and creates each playable from its
 * serialized template behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class DialogPanelClip : PlayableAsset, ITimelineClipAsset {
	public DialogPanelBehaviour template = new DialogPanelBehaviour();

	public ClipCaps clipCaps {
		get {
			return ClipCaps.Blending;
		}
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
		return ScriptPlayable<DialogPanelBehaviour>.Create(graph, template);
	}
}
