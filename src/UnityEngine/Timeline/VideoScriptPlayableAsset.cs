using System;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	/// <summary>
	/// Clip asset of VideoScriptPlayableTrack; every playable gets its own copy of the template.
	/// </summary>
	[Serializable]
	public class VideoScriptPlayableAsset : PlayableAsset
	{
		public VideoPlayableBehaviour template = new VideoPlayableBehaviour();

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return ScriptPlayable<VideoPlayableBehaviour>.Create(graph, template);
		}
	}
}
