/*
 * Timeline track bound to a DialogPanel. While building its mixer, it copies each dialog clip's
 * eases, start, end and duration into that clip's template, so behaviours can read their own
 * timing.
 */
using System;
using Mouse;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1f, 0.1011107f, 0f)]
[TrackClipType(typeof(DialogPanelClip))]
[TrackBindingType(typeof(DialogPanel))]
public class DialogPanelTrack : TrackAsset {

	public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {

		foreach(TimelineClip clip in GetClips()) {

			DialogPanelClip pc = clip.asset as DialogPanelClip;

			if(pc) {

				var translate = App.Translate(pc.template.DialogText);
				// A null translation returns the mixer at once, so clips after this one are not
				// updated.
				if(translate == null) {
					return ScriptPlayable<DialogPanelMixerBehaviour>.Create(graph, inputCount);
				}

				if(!pc.template.LockedChangeDuration && pc.template.TypeDialog == DialogPanelBehaviour.Type.Dialog && !Application.isPlaying) {
					// Each unit of translate.Length adds 0.01 s. For example, a length of 200 with
					// 0.5 s eases gives 2 + 0.5 + 0.5 = 3 s.
					clip.duration = translate.Length * 0.01f + clip.easeInDuration + clip.easeOutDuration;
				}

				pc.template.EaseInDuration = clip.easeInDuration;
				pc.template.EaseOutDuration = clip.easeOutDuration;
				pc.template.StartTime = clip.start;
				pc.template.EndTime = clip.end;
				pc.template.Duration = clip.duration;
			}
		}

		return ScriptPlayable<DialogPanelMixerBehaviour>.Create(graph, inputCount);
	}
}
