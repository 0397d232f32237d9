/*
 * Timeline track for VideoScriptPlayableAsset clips. Its mixer is a scheduler that receives the
 * director found on the bound GameObject and this track's clip list.
 */
using System;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[TrackColor(0.008f, 0.698f, 0.655f)]
	[TrackClipType(typeof(VideoScriptPlayableAsset))]
	[Serializable]
	public class VideoScriptPlayableTrack : TrackAsset
	{
		
		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			// GetComponent returns null when the GameObject has no director.
			var director = go.GetComponent<PlayableDirector>();
			var scheduleMixer = ScriptPlayable<VideoSchedulerPlayableBehaviour>.Create(graph, inputCount);
			var mixer = scheduleMixer.GetBehaviour();
			if (mixer != null)
			{
				mixer.director = director;
				// GetClips yields clips in input order, which the scheduler relies on when pairing
				// clips with inputs.
				mixer.clips = GetClips();
			}
				
			return scheduleMixer;
		}

	}
}
