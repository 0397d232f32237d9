/*
 * Timeline track for dialog clips. When the mixer is built, it normalizes each clip and fills its
 * template: a duration of at least 1 s, fixed 0.25 s eases, a display name from the phrase keys,
 * and the ID of the TimelinePlayableController on the GameObject passed in.
 */
using System;
using System.Linq;
using Mouse;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace Mouse {
	[Serializable]
	[TrackColor(0.82692f, 0, 1f)]
	[TrackClipType(typeof(DialogClip))]
	public class DialogTrack : TrackAsset {
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {

			foreach(var clip in GetClips().ToArray()) {

				DialogClip pc = clip.asset as DialogClip;

				if(pc) {

					if(clip.duration < 1) {
						clip.duration = 1;
					}

					clip.easeOutDuration = 0.25D;
					clip.easeInDuration = 0.25D;

					if(pc.Template.PhrasesInfo.Length == 1) {
						clip.displayName = pc.Template.PhrasesInfo[0].PhraseKey;

					} else if(pc.Template.PhrasesInfo.Length > 1) {
						// Several phrases show as first -> last, so keys a, b, c give "a -> c". An
						// empty phrase list leaves the name unchanged.
						clip.displayName = String.Format("{0} -> {1}", pc.Template.PhrasesInfo[0].PhraseKey, pc.Template.PhrasesInfo.Last().PhraseKey);
					}

					// The " :Q" suffix marks clips where any phrase shows a quest.
					if(pc.Template.PhrasesInfo.FirstOrDefault(x => x.ShowQuest) != null) {
						clip.displayName += " :Q";
					}

					// There is no null check, so the GameObject passed in must carry a
					// TimelinePlayableController.
					pc.Template.CurrentQuestId = go.GetComponent<TimelinePlayableController>().ID;
					pc.Template.Duration = clip.duration;
					pc.Template.EaseInDuration = clip.easeInDuration;
					pc.Template.EaseOutDuration = clip.easeOutDuration;
					pc.Template.StartTime = clip.start;
					pc.Template.EndTime = clip.end;
				}
			}

			return ScriptPlayable<DialogMixer>.Create(graph, inputCount);
		}
	}
}
