// Stand-in for the Spine runtime (namespace Spine): Skeleton, Animation, AnimationState and
// TrackEntry. Nothing is posed or drawn; every animation lasts 1 s, track time advances when the
// owning component ticks, and Complete fires each time a track entry reaches its animation's end.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration) { Name = name; Duration = duration; }
		public string Name { get; private set; }
		public float Duration { get; private set; }
	}

	public class Skeleton
	{
		public float A = 1f;
		public void SetToSetupPose() { }
	}

	public class TrackEntry
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public event TrackEntryDelegate Complete;

		public Animation Animation { get; internal set; }
		public bool Loop;
		public float TrackTime, AnimationLast, TimeScale = 1f;
		public float AnimationEnd { get { return Animation.Duration; } }

		internal void Advance(float delta)
		{
			float before = TrackTime, len = AnimationEnd;
			TrackTime += delta * TimeScale;
			AnimationLast = Loop ? TrackTime % len : System.Math.Min(TrackTime, len);
			if ((int)(TrackTime / len) > (int)(before / len) && (Loop || before < len) && Complete != null) Complete(this);
		}
	}

	public class AnimationState
	{
		readonly Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return m_Tracks[trackIndex] = new TrackEntry { Animation = new Animation(animationName, 1f), Loop = loop };
		}

		public TrackEntry GetCurrent(int trackIndex) { TrackEntry e; return m_Tracks.TryGetValue(trackIndex, out e) ? e : null; }

		internal void Update(float delta) { foreach (var e in new List<TrackEntry>(m_Tracks.Values)) e.Advance(delta); }
	}
}
