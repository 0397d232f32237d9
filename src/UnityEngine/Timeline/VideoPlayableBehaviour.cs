using System;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	/// <summary>
	/// Clip of VideoScriptPlayableTrack: the scheduler prepares its video preloadTime seconds before
	/// the clip starts and stops it outside the clip. The video is the clip's own state here.
	/// </summary>
	[Serializable]
	public class VideoPlayableBehaviour : PlayableBehaviour
	{
		public double preloadTime = 0.3;

		public bool IsPrepared { get; private set; }

		public void PrepareVideo()
		{
			IsPrepared = true;
		}

		public void StopVideo()
		{
			IsPrepared = false;
		}
	}
}
