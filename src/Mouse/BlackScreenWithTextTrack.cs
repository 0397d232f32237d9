/*
 * Builds the Timeline track for BlackScreenWithTextClip. While the mixer is built, each clip's
 * duration and easing are normalized, the clip is labelled with its translated phrase, and its
 * timing is copied into the clip's Template fields that carry the same names the mixer reads.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Mouse
{
	[TrackColor(0f, 0f, 0f), TrackClipType(typeof(BlackScreenWithTextClip))]
	public class BlackScreenWithTextTrack : TrackAsset
	{
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			foreach (TimelineClip clip in base.GetClips())
			{
				BlackScreenWithTextClip blackScreenWithTextClip = clip.asset as BlackScreenWithTextClip;
				if (blackScreenWithTextClip)
				{
					// Clips shorter than 1.2 s are stretched to 1.2 s. With AutoEasing, each ease
					// is 0.5 s, which leaves at least 0.2 s of hold.
					if (clip.duration < 1.2000000476837158)
					{
						clip.duration = 1.2000000476837158;
					}
					if (blackScreenWithTextClip.Template.AutoEasing)
					{
						clip.easeOutDuration = 0.5;
						clip.easeInDuration = 0.5;
					}
					clip.displayName = App.Translate(blackScreenWithTextClip.Template.PhraseKey, null, new string[0]);
					// Overwritten every time the mixer is built, so these values follow later
					// edits to the clip's position and easing.
					blackScreenWithTextClip.Template.EaseInDuration = clip.easeInDuration;
					blackScreenWithTextClip.Template.EaseOutDuration = clip.easeOutDuration;
					blackScreenWithTextClip.Template.StartTime = clip.start;
					blackScreenWithTextClip.Template.EndTime = clip.end;
					blackScreenWithTextClip.Template.Duration = clip.duration;
				}
			}
			return ScriptPlayable<BlackScreenWithTextMixer>.Create(graph, inputCount);
		}
	}
}
